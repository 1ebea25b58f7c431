/*
 * Sets the request thread's culture from the Accept-Language header before any Web API controller
 * built on this base runs, so resource strings and formatting follow the caller's language.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Garlatix.AmcWebService.ApiControllers {
    public abstract class ApiBaseController: ApiController {
        protected override void Initialize(HttpControllerContext context) {
            // 言語対応
            HttpHeaderValueCollection<StringWithQualityHeaderValue> allRequestedCultures = context?.Request?.Headers?.AcceptLanguage;
            if(allRequestedCultures != null) {
                // Only the first entry in header order is read, not the one with the highest
                // quality value. For example, "fr-FR, ja;q=0.8" gives fr-FR and so en-US. Any
                // value containing "ja" maps to ja-JP.
                string requestCultureString = allRequestedCultures.FirstOrDefault()?.Value;
                if(!string.IsNullOrEmpty(requestCultureString)) {
                    string requestCulture;
                    if(requestCultureString.Contains("ja")) {
                        requestCulture = "ja-JP";
                    }
                    else {
                        requestCulture = "en-US";
                    }

                    var culture = new System.Globalization.CultureInfo(requestCulture);
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
            // The culture is set before base initialization, so the action already sees it. A
            // missing or empty header leaves the thread culture unchanged.
            base.Initialize(context);
        }
    }
}
