/*
 * Builds the error page by reading every event not marked Complete, newest first, and turning each
 * into a menu item with its device's properties and responder. One item is picked as SelectedItem.
 * _selectedEventID carries the event requested by the POST Index or Main action into InitModel,
 * and with no request the newest event is selected. Items whose device cannot be read are skipped,
 * and the rest form EventList in date order.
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
    public class ErrorController : Controller
    {
        #region Private Fields

        private const string Menu_Header = "Header";
        private const string Menu_Select = "Select";
        private const string Menu_List = "List";

        /// <summary>
        /// A negative value means no event was requested; the actions that take an ID set it before
        /// calling InitModel.
        /// </summary>
        private long _selectedEventID = -1;

        #endregion

        #region Private Methods

        ErrorIndexViewModel _model;
        private void InitModel()
        {
            _model = new ErrorIndexViewModel();

            ApplicationUserManager userManager = HttpContext.GetOwinContext().Get<ApplicationUserManager>();
            ApplicationUser user = userManager != null ? userManager.FindById(User.Identity.GetUserId()) : null;
            if (user != null)
            {
                _model.UserID = user.Id;
                _model.LoginToken = Utilities.GetTokenString(user.Id, user.Password);
            }

            _model.IsAdministrator = User.IsInRole("Administrator");

            _model.EventList = new List<ErrorMenuItemViewModel>();

            if (Request.UserLanguages != null)
            {
                // Each accepted language is appended followed by a newline, so "ja" and "en-US"
                // give both codes on separate lines. A missing or empty header falls back to en-US
                // below.
                for (int i = 0; i < Request.UserLanguages.Length; i++)
                {
                    _model.Language += Request.UserLanguages[i] + "\n";
                }
            }

            if (string.IsNullOrEmpty(_model.Language))
            {
                _model.Language = "en-US";
            }

            var allList = new EventDataService().GetAllEvents(false)
               .Where(a => a.Status != (int)EventStatus.Complete)
               .OrderByDescending(a => a.Date);

            if (allList.Count() == 0)
            {
                _model.SelectedItem = null;

                return;
            }

            var service = new SmpDataService();

            // With no requested ID, the newest event is chosen and the page lists all items. A
            // requested ID sets ShowSingle instead.
            if (_selectedEventID < 0)
            {
                _selectedEventID = allList.ToList()[0].Id;
            }
            else
            {
                _model.ShowSingle = true;
            }

            foreach (var record in allList)
            {
                if (record == null)
                {
                    continue;
                }

                var item = GetItem(service, record);
                if (item == null)
                {
                    continue;
                }

                // The matching item is kept out of EventList, so the selected event never appears
                // in the list a second time.
                if (_selectedEventID == item.ID)
                {
                    _model.SelectedItem = item;
                    _model.SelectedAddress = _model.SelectedItem.MacAddress;
                }
                else
                {
                    _model.EventList.Add(item);
                }
            }

            // This branch is reached when the chosen ID matched no readable item. For example, if
            // ID 42 is requested but only events 7 and 5 are read, ShowSingle is cleared, 7
            // becomes SelectedItem and EventList keeps 5.
            if (_model.SelectedItem == null)
            {
                _model.ShowSingle = false;

                // No event's device could be read: nothing is selected, as with no events.
                if (_model.EventList.Count == 0)
                {
                    return;
                }

                _model.SelectedItem = _model.EventList[0];
                _model.SelectedAddress = _model.SelectedItem.MacAddress;

                _model.EventList.RemoveAt(0);
            }
        }

        private ErrorMenuItemViewModel GetItem(SmpDataService smpService, EventRecord record)
        {
            // Asks for the interface, machine and interface-index tag groups, each with repeat 0.
            // A null result means the device could not be read, and the caller then drops the
            // event.
            DeviceInfo deviceInfo = smpService.GetProperties(record.HostId, new List<(int Code, int Repeat)>()
                    {
                        (Models.Sxsmp.System.Info.InterfaceInfo.TagsId, 0),
                        (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0),
                        (Models.Sxsmp.System.Info.InterfaceIndexInfo.TagsId, 0)
                    });
            if (deviceInfo == null)
            {
                return null;
            }

            ApplicationUserManager userManager = HttpContext.GetOwinContext().Get<ApplicationUserManager>();
            // The null-conditional lookups leave both responder fields null when the user manager
            // is missing or no user has record.ResponderId.
            string responderId = userManager != null ? userManager.FindById(record.ResponderId)?.Id : null;
            string responderName = userManager != null ? userManager.FindById(record.ResponderId)?.UserName : null;

            return new ErrorMenuItemViewModel(record, deviceInfo, responderId, responderName);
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
        public ActionResult Index(long eventId)
        {
            _selectedEventID = eventId;
            if (_model == null)
            {
                InitModel();
            }

            return View(_model);
        }

        /// <summary>
        /// Works like the POST Index but takes the ID from the route and names the Index view
        /// explicitly.
        /// </summary>
        public ActionResult Main(long id)
        {
            _selectedEventID = id;
            if (_model == null)
            {
                InitModel();
            }

            return View("Index", _model);
        }

        #endregion
    }
}
