/*
 * Holds the state of the error-list page: the event entries, the selected entry and address, login
 * and user details, an admin flag, a single-view flag and the language. It also provides the
 * static IsDebug switch.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using System.Collections.Generic;
using System.Web;
using Garlatix.AmcWebService.Models.Event;

namespace Garlatix.AmcWebService.Models
{
    // <summary>
    /// The index view model.<br />
    /// エラー一覧の中心となるやつ、ビューモデルに使う
    /// </summary>
    public class ErrorIndexViewModel
    {
        public IList<ErrorMenuItemViewModel> EventList { get; set; }
        public ErrorMenuItemViewModel SelectedItem { get; set; }
        public string SelectedAddress { get; set; }
        public string LoginToken { get; set; }
        public string UserID { get; set; }
        public bool IsAdministrator { get; set; }
        public bool ShowSingle { get; set; }
        public string Language { get; set; }


        /// <summary>
        /// Returns false as a constant. ClassList reads it to choose the dust-button image path.
        /// </summary>
        public static bool IsDebug()
        {
            return false;
        }
    }
}
