/*
 * Sets up conventional MVC routing and keeps .axd resource requests out of it.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace TelleNo.Umbraco
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handlers skip MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // For example, "/" goes to Home/Index, and "/Shop/List" goes to Shop/List with no id.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
