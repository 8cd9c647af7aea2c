// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the application class site/Global.asax inherits
// (<%@ Application Inherits="Umbraco.Web.UmbracoApplication" %>), which adds Umbraco's Web API routes to
// the start.
using System.Reflection;
using System.Web.Http;
using Umbraco.Core;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;

namespace Umbraco.Web
{
    public class UmbracoApplication : UmbracoApplicationBase
    {
        /// <summary>
        /// Routes each UmbracoApiController in the bin assemblies by its name: as
        /// umbraco/api/{name}/{action}/{id}, or, with [PluginController(area)] (trees and the back
        /// office's own controllers), as umbraco/backoffice/{area}/{name}/{action}/{id}.
        /// </summary>
        protected override void Boot()
        {
            GlobalConfiguration.Configure(config =>
            {
                foreach (var type in FindTypes(t => typeof(UmbracoApiController).IsAssignableFrom(t) && t.Name.EndsWith("Controller")))
                {
                    var name = type.Name.Substring(0, type.Name.Length - "Controller".Length);
                    var plugin = type.GetCustomAttribute<PluginControllerAttribute>();
                    var prefix = plugin == null ? "umbraco/api/" : "umbraco/backoffice/" + plugin.AreaName + "/";
                    config.Routes.MapHttpRoute(
                        name: "umbraco-" + prefix + name,
                        routeTemplate: prefix + name + "/{action}/{id}",
                        defaults: new { controller = name, id = RouteParameter.Optional });
                }
            });
        }
    }
}
