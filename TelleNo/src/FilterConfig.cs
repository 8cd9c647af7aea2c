/*
 * Registers HandleErrorAttribute as a global MVC filter, so it applies to every controller action.
 */
using System.Web;
using System.Web.Mvc;

namespace TelleNo
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
