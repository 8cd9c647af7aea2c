// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: Umbraco's part of the start, in the HttpApplication that
// site/Global.asax inherits (through Umbraco.Web.UmbracoApplication).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

namespace Umbraco.Core
{
    public abstract class UmbracoApplicationBase : HttpApplication
    {
        /// <summary>
        /// Loads the content data file, creates each application event handler found in the bin
        /// assemblies once, and calls OnApplicationInitialized, then OnApplicationStarting on all of
        /// them, then Boot (Umbraco's routes), then OnApplicationStarted.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            // The data file is read now, so one that cannot be read stops the start.
            ContentStore.EnsureLoaded();
            var context = ApplicationContext.Current;

            var handlers = FindTypes(t => typeof(IApplicationEventHandler).IsAssignableFrom(t)
                                          && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IApplicationEventHandler)Activator.CreateInstance(t))
                .ToList();

            foreach (var handler in handlers)
                handler.OnApplicationInitialized(this, context);
            foreach (var handler in handlers)
                handler.OnApplicationStarting(this, context);
            Boot();
            foreach (var handler in handlers)
                handler.OnApplicationStarted(this, context);
        }

        /// <summary>Sets up what Umbraco itself serves, before the handlers' OnApplicationStarted.</summary>
        protected virtual void Boot()
        {
        }

        /// <summary>
        /// Public, non-abstract classes in the site's assemblies (bin) that match, ordered by assembly
        /// and type name. Types that cannot be loaded are passed over.
        /// </summary>
        internal static List<Type> FindTypes(Func<Type, bool> match)
        {
            var types = new List<Type>();
            foreach (var assembly in BuildManager.GetReferencedAssemblies().Cast<Assembly>().OrderBy(a => a.FullName))
            {
                Type[] exported;
                try
                {
                    exported = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    exported = ex.Types.Where(t => t != null).ToArray();
                }
                types.AddRange(exported.Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && match(t)).OrderBy(t => t.FullName));
            }
            return types;
        }
    }
}
