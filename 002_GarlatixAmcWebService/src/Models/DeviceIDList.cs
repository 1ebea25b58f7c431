/*
 * Builds the HTML element IDs for one device by joining a fixed prefix to its MAC address string.
 * For example, "001122AABBCC" gives "Item_001122AABBCC" and "Link_001122AABBCC". ID keeps the
 * address unchanged.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    public class DeviceIDList
    {
        private const string ITEM = "Item_";
        private const string HOSTNAME = "HostName_";
        private const string LOCATION = "Location_";
        private const string DEVICENAME = "DeviceName_";
        private const string MARKER = "Marker_";
        private const string LINKCOUNT = "LinkCount_";
        private const string LINKHEAD = "Link_";
        private const string HIDDENSTATUS = "hiddenStatus_";

        public string ID { get; set; }
        public string ItemID { get; set; }
        public string HostNameID { get; set; }
        public string LocationID { get; set; }
        public string DeviceNameID { get; set; }
        public string MarkerID { get; set; }
        public string LinkCountID { get; set; }
        public string LinkHeadID { get; set; }
        public string HiddenStatusID { get; set; }

        /// <summary>
        /// The address is used as given. A null address leaves each ID as its bare prefix, because
        /// C# string concatenation treats null as empty.
        /// </summary>
        public DeviceIDList(string macaddress)
        {
            this.ID = macaddress;
            this.ItemID = ITEM + macaddress;
            this.HostNameID = HOSTNAME + macaddress;
            this.LocationID = LOCATION + macaddress;
            this.DeviceNameID = DEVICENAME + macaddress;
            this.MarkerID = MARKER + macaddress;
            this.LinkCountID = LINKCOUNT + macaddress;
            this.LinkHeadID = LINKHEAD + macaddress;
            this.HiddenStatusID = HIDDENSTATUS + macaddress;
        }
    }
}
