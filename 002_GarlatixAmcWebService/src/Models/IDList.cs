/*
 * Holds the HTML element IDs for one event row, each formed by joining a fixed prefix to the event
 * record ID. For example, eventID "15" gives "EventBlock_15", "HostNameTextCell_15" and
 * "Button_15".
 */
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// HTMLのdiv要素のIDを保持する。
    /// </summary>
    public class IDList
    {
        /// <summary>
        /// The prefixes must stay unique within this class so that no two elements of one row share
        /// an ID. HTML ids are case-sensitive, so "HiddenStatus_" here and "hiddenStatus_" in
        /// DeviceIDList are distinct.
        /// </summary>
        private const string ITEM = "Item_";
        private const string EVENTBLOCK = "EventBlock_";
        private const string DEVICEBLOCK = "DeviceBlock_";
        private const string STATUSBLOCK = "StatusBlock_";
        private const string EVENTTYPE = "EventType_";
        private const string HELP = "Help_";
        private const string HOSTTEXTCELL = "HostNameTextCell_";
        private const string LOCATIONTEXTCELL = "LocationTextCell_";
        private const string HOSTNAME = "HostName_";
        private const string LOCATION = "Location_";
        private const string DEVICENAME = "DeviceName_";
        private const string GENTIME = "GenTime_";
        private const string BUTTONCELL = "ButtonCell_";
        private const string BUTTON = "Button_";
        private const string LINKCOUNT = "LinkCount_";
        private const string LINKHEAD = "Link_";
        private const string HIDDENSTATUS = "HiddenStatus_";

        public string ID { get; set; }
        public string ItemID { get; set; }
        public string EventBlockID { get; set; }
        public string DeviceBlockID { get; set; }
        public string StatusBlockID { get; set; }
        public string EventTypeID { get; set; }
        public string HelpID { get; set; }
        public string HostNameID { get; set; }
        public string LocationID { get; set; }
        public string DeviceNameID { get; set; }
        public string GenTimeID { get; set; }
        public string HostTextCellID { get; set; }
        public string LocationTextCellID { get; set; }
        public string ButtonCellID { get; set; }
        public string ButtonID { get; set; }
        public string LinkCountID { get; set; }
        public string LinkHeadID { get; set; }
        public string HiddenStatusID { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventID">イベントレコードのID</param>
        public IDList(string eventID)
        {
            // The event ID is used unchanged; a null ID would leave each field as its bare prefix.
            this.ID = eventID;
            this.ItemID = ITEM + eventID;
            this.EventBlockID = EVENTBLOCK + eventID;
            this.DeviceBlockID = DEVICEBLOCK + eventID;
            this.StatusBlockID = STATUSBLOCK + eventID;
            this.EventTypeID = EVENTTYPE + eventID;
            this.HelpID = HELP + eventID;
            this.HostNameID = HOSTNAME + eventID;
            this.LocationID = LOCATION + eventID;
            this.DeviceNameID = DEVICENAME + eventID;
            this.GenTimeID = GENTIME + eventID;
            this.HostTextCellID = HOSTTEXTCELL + eventID;
            this.LocationTextCellID = LOCATIONTEXTCELL + eventID;
            this.ButtonCellID = BUTTONCELL + eventID;
            this.ButtonID = BUTTON + eventID;
            this.LinkCountID = LINKCOUNT + eventID;
            this.LinkHeadID = LINKHEAD + eventID;
            this.HiddenStatusID = HIDDENSTATUS + eventID;
        }
    }
}
