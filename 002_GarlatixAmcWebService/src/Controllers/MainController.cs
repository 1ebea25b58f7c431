/*
 * Lists devices for signed-in users. Index shows only devices that have a detect status and
 * carries each status flag, while All shows every stored device with the flag set to false.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Sxsmp;
using System;
using System.Linq;
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    [Authorize]
    public class MainController : Controller
    {
        #region Controller public Methods

        public ActionResult Index()
        {
            // 機器リスト表示情報採取
            var service = new SmpDataService();
            DeviceStatusService deviceService = new DeviceStatusService();

            var statusList = deviceService.GetDeviceDetectStatusList();
            var deviceInfoList = service.GetDeviceBasicInfoList();

            // Without device info, the view gets no model.
            if(deviceInfoList == null)
            {
                return View();
            }

            // Join keeps the outer order, so devices stay newest-update first. A device without a
            // matching status entry is left out.
            var PublishList = deviceInfoList.OrderByDescending(dev => dev.UpdatedTime)
                .Join(statusList, device=>GarlatixLinq.ToEthernetString(device.HostId), detect=>GarlatixLinq.ToEthernetString(detect.HostId), (dev, det)=>new DeviceItemViewModel(dev, det.HasFlag));

            return View(PublishList);
        }

        public ActionResult All()
        {
            // 機器リスト表示情報採取
            var service = new SmpDataService();
            var deviceInfoList = service.GetDeviceInfoList(null);
            // The query is deferred and runs when the view enumerates it.
            var PublishList = deviceInfoList.OrderByDescending(dev => dev.UpdatedTime)
                .Select(dev => new DeviceItemViewModel(dev, false));

            return View(PublishList);
        }

        #endregion
    }
}
