/*
 * Web API endpoint that returns a fixed two-item client menu, a device list entry and a
 * notification entry. Each item has a localized title from the resources, a site URL, and its icon
 * file from the site's Image folder encoded as Base64 text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Garlatix.AmcWebService.ApiControllers {
    public class MenuInfo {
        public string Title { get; set; }
        public string ImageString { get; set; }
        public string Url { get; set; }
    }

    public class MenuController: ApiBaseController {
        public IEnumerable<MenuInfo> Get(string userId) {
            // MapPath turns the virtual "~/Image" folder into the physical server path that the
            // icon file names are combined with.
            var basePath = HostingEnvironment.MapPath("~/Image");
            return new List<MenuInfo>() {
                new MenuInfo(){
                    Title = Resources.StringResources.Menu_Device,
                    ImageString = ImageToBase64(Path.Combine(basePath,"viewlist.png")),
                    Url = "/Device/Index"
                },
                new MenuInfo(){
                    Title = Resources.StringResources.Menu_Notify,
                    ImageString = ImageToBase64(Path.Combine(basePath,"notifications.png")),
                    Url = "/Error/Index"
                }
            };
        }

        /// <summary>
        /// イメージデータを文字列化直したものを取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string ImageToBase64(string filePath) {
            try {
                // Any error opening or reading the file, such as a missing icon, is swallowed, and
                // that menu item is sent with a null ImageString.
                using(var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                    var buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, (int)fs.Length);
                    return Convert.ToBase64String(buffer);
                }
            }
            catch { }
            return null;
        }
    }
}
