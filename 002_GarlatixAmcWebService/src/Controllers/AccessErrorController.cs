/*
 * MVC controller whose Index action renders the AccessError Index view with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    public class AccessErrorController : Controller
    {
        // GET: AccessError
        public ActionResult Index()
        {
            return View();
        }
    }
}
