/*
 * At startup, registers MVC areas, applies the Web API configuration, and then adds MVC routes to
 * the route table.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Garlatix.AmcWebService
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
