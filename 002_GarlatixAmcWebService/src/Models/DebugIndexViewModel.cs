/*
 * Gives a debug index page its device rows and its event types paired with display text.
 */
using static Garlatix.AmcWebService.Models.Event.EventDefines;
using System.Collections.Generic;

namespace Garlatix.AmcWebService.Models
{
    public class DebugIndexViewModel
    {
        public IList<DebugDeviceItemViewModel> DeviceList { get; set; }
        public List<KeyValuePair<EventType, string>> EventList { get; set; }
    }
}
