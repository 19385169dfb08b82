/*
 * Enables attribute-routed Web API controllers and maps convention routes under api/{controller}
 * with an optional id.
 */
using System.Web.Http;

namespace WebGardenService
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
