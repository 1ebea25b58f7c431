/*
 * Renders the default view for this action with no model.
 */
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    public class LoginErrorController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
