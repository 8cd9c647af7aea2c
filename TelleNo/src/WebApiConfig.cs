/*
 * Maps Web API requests under api/{controller}/{id} with id optional, so api/orders and
 * api/orders/5 both reach the same controller.
 */
using System.Net.Http;
using System.Web.Http;

namespace TelleNo
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {

            //routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            
        }
    }
}
