// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the application context with its services, and the
// application event handlers the start creates and calls.
using Umbraco.Core.Services;

namespace Umbraco.Core
{
    public class ApplicationContext
    {
        /// <summary>Always there, also before the start and outside a request.</summary>
        public static ApplicationContext Current { get; } = new ApplicationContext();

        public ServiceContext Services { get; } = new ServiceContext();
    }

    /// <summary>
    /// The start (UmbracoApplicationBase.Application_Start) creates one instance of each non-abstract
    /// implementation in the site's bin assemblies and calls these three methods in this order.
    /// </summary>
    public interface IApplicationEventHandler
    {
        void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
        void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
        void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext);
    }

    /// <summary>A handler that need not implement all three methods; subclasses often subscribe to events in their constructor.</summary>
    public abstract class ApplicationEventHandler : IApplicationEventHandler
    {
        public virtual void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
        public virtual void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
        public virtual void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext) { }
    }
}
