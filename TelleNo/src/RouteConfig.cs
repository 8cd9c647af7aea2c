/*
 * Sets MVC routes: .axd resource requests bypass routing, and other paths map as
 * controller/action/id, so an empty path reaches Home's Index with no id.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace TelleNo
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
