/*
 * Adds the conventional Web API route, under which for example "api/Catalogue" reaches
 * CatalogueController without an id.
 */
using System.Web.Http;

namespace TelleNo.Umbraco
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
