/*
 * Carries one device's host id, names, location and image source as settable strings for a debug
 * view.
 */
namespace Garlatix.AmcWebService.Models
{
    public class DebugDeviceItemViewModel
    {
        public string HostId { get; set; }
        public string DeviceName { get; set; }
        public string HostName { get; set; }
        public string Location { get; set; }
        public string ImageSrc { get; set; }
    }
}
