/*
 * Builds the device page by joining stored device info with detect status on the Ethernet-form
 * host ID, flagging devices that have open error events, and sorting them by host name. Both Index
 * actions call InitModel, which fills the _model field, and then render that model. After sorting,
 * the first device becomes SelectedItem and the rest stay in DeviceList.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Event;
using static Garlatix.AmcWebService.Models.Event.EventDefines;
using Garlatix.AmcWebService.Models.Sxsmp;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    public class DeviceController : Controller
    {
        #region Private Fields

        private const string Menu_Header = "Header";
        private const string Menu_Select = "Select";
        private const string Menu_List = "List";

        #endregion

        #region Private Methods

        /// <summary>
        /// Only InitModel fills this field, and both actions build it whenever it is still null.
        /// </summary>
        DeviceIndexViewModel _model;
        private void InitModel()
        {
            _model = new DeviceIndexViewModel();

            ApplicationUserManager userManager = HttpContext.GetOwinContext().Get<ApplicationUserManager>();
            ApplicationUser user = userManager != null ? userManager.FindById(User.Identity.GetUserId()) : null;
            if (user != null)
            {
                _model.LoginToken = Utilities.GetTokenString(user.Id, user.Password);
            }

            // 機器リスト表示情報採取
            var service = new SmpDataService();
            var events = new EventDataService().GetAllEvents(false);
            DeviceStatusService deviceService = new DeviceStatusService();

            var statusList = deviceService.GetDeviceDetectStatusList();
            var deviceInfoList = service.GetDeviceBasicInfoList();

            // If either source is missing, the page is empty with nothing selected, the same
            // result as an empty join below.
            if(statusList == null || deviceInfoList == null)
            {
                _model.SelectedItem = null;
                _model.DeviceList = new List<DeviceMenuItemViewModel>();

                return;
            }

            // This is an inner join, so only devices whose host ID also appears in the status list
            // survive. A host listed twice in statusList yields that device twice.
            var deviceList = deviceInfoList
                .OrderByDescending(dev => dev.UpdatedTime)
                .Join(statusList, device => GarlatixLinq.ToEthernetString(device.HostId), detect => GarlatixLinq.ToEthernetString(detect.HostId), (dev, det) => dev);
                
            if(deviceList.Count() == 0)
            {
                _model.SelectedItem = null;
                _model.DeviceList = new List<DeviceMenuItemViewModel>();

                return;
            }

            // Open errors are Error-level events whose status is neither Done nor Complete.
            // Grouping by host first leaves one entry per host, so ToDictionary never meets a
            // duplicate key. Only whether a key is present is used below.
            var errorDictionary = events
                .Where(a=> a.Level == (int)EventLevel.Error && a.Status != (int)EventStatus.Done && a.Status != (int)EventStatus.Complete)
                .GroupBy(a=>GarlatixLinq.ToEthernetString(a.HostId)).ToList()
                .ToDictionary(item=>GarlatixLinq.ToEthernetString(item.First().HostId), item=>item.First().Level);

            _model.DeviceList = deviceList
                .Select(device=> {
                    bool hasError = false;
                    if(errorDictionary.ContainsKey(GarlatixLinq.ToEthernetString(device.HostId)))
                    {
                        hasError = true;
                    }

                    return new DeviceMenuItemViewModel(device, hasError);
                })
                .OrderBy(dev => dev.HostName).ToList();
            // For example, sorted hosts A, B and C give SelectedItem A and DeviceList [B, C]. The
            // list cannot be empty here because the Select keeps every joined device.
            _model.SelectedItem = _model.DeviceList[0];

            _model.DeviceList.RemoveAt(0);
        }

        #endregion

        #region Controller public Methods

        public ActionResult Index()
        {
            if (_model == null)
            {
                InitModel();
            }

            return View(_model);
        }

        [HttpPost]
        public ActionResult Index(string eventId)
        {
            if (_model == null)
            {
                InitModel();
            }

            return View(_model);
        }

        #endregion
    }
}
