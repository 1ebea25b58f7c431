/*
 * Returns the default Index view without passing any model.
 */
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    public class NoLicenseController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
