/*
 * Maps Web API requests under Api/{controller}/{id}, with id optional. Since there is no action
 * segment, the HTTP verb selects the controller method.
 */
using System.Web.Http;

namespace Garlatix.AmcWebService
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "Api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
