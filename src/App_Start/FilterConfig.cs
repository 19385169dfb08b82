/*
 * Registers HandleErrorAttribute globally, so every MVC action's exceptions pass through it.
 */
using System.Web.Mvc;

namespace WebGardenService
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
