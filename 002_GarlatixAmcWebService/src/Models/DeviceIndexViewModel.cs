/*
 * Holds what a device index view renders: the device menu list with a count that is 0 when the
 * list is null, a login token, the selected item and a single-item flag.
 */
using System.Collections.Generic;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    public class DeviceIndexViewModel
    {
        public IList<DeviceMenuItemViewModel> DeviceList { get; set; }
        public int DeviceListCount { get { if (DeviceList == null) return 0; return DeviceList.Count; } }
        public string LoginToken { get; set; }
        public DeviceMenuItemViewModel SelectedItem { get; set; }
        public bool ShowSingle { get; set; }

    }
}
