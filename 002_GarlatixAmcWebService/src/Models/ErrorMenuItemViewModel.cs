/*
 * Builds one row of the error list from an EventRecord and the DeviceInfo it belongs to. The
 * constructor turns raw record fields into localized text through the static helpers. Those
 * helpers map an event type to its label and help text, render the event time relative to now, and
 * build a device's link URLs. GetLinkList is public and static so that DeviceMenuItemViewModel
 * builds its links the same way.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Garlatix.AmcWebService.Models.Event;
using Garlatix.AmcWebService.Controllers;

namespace Garlatix.AmcWebService.Models
{
    // <summary>
    /// The index view model.<br />
    /// エラー一覧のイベントブロック
    /// </summary>
    public class ErrorMenuItemViewModel
    {
        /// <summary>
        /// イベント種別(ルータがビープ音を発します)
        /// </summary>
        public string EventType { get; private set; }
        /// <summary>
        /// ヘルプ(ビープ音が停止しない場合は、筐体の…)
        /// </summary>
        public string Help { get; private set; }
        /// <summary>
        /// ホスト名(SMP日本語)
        /// </summary>
        public string HostName { get; private set; }
        /// <summary>
        /// 場所
        /// </summary>
        public string Location { get; private set; }
        /// <summary>
        /// 機器名
        /// </summary>
        public string DeviceName { get; private set; }
        /// <summary>
        /// 発生時刻(--分前)
        /// </summary>
        public string GenTimeStr { get; private set; }
        /// <summary>
        /// 発生時刻(SMPリファレンスの形式)
        /// </summary>
        public string GenTime { get; private set; }
        /// <summary>
        /// MACアドレス
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// MailAddress and EventStatus keep public setters, unlike the other fields, so they can
        /// change after construction.
        /// </summary>
        public string MailAddress { get; set; }
        public int Level { get; private set; }
        public int EventStatus { get; set; }
        
        public long ID { get; private set; }
        public List<string> LinkList { get; private set; }


        public ErrorMenuItemViewModel(EventRecord record, DeviceInfo device, string mailAddr, string userName)
        {
            this.ID = record.Id;

            // Enum.ToObject accepts any number, even one that matches no defined member. Such a
            // value reaches the default branches below and yields empty event and help text.
            EventDefines.EventType evType = (EventDefines.EventType)Enum.ToObject(typeof(EventDefines.EventType), record.EventType);
            this.EventType = ErrorMenuItemViewModel.GetEventText(evType);
            this.Help = ErrorMenuItemViewModel.GetHelpText(evType);

            this.HostName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString();
            this.Location = (String.IsNullOrEmpty(device.Location)) ? Resources.StringResources.UnregisteredLocation : device.Location;
            this.MailAddress = mailAddr;
            this.DeviceName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();
            // The relative text is computed against the clock once, at construction, and is not
            // refreshed afterwards.
            this.GenTimeStr = ErrorMenuItemViewModel.GetTimeText(record.Date);
            this.Level = record.Level;
            this.EventStatus = record.Status;
            // A fixed 14-digit, year-first timestamp that sorts correctly as a string, unlike the
            // localized GenTimeStr.
            this.GenTime = record.Date.ToString("yyyyMMddHHmmss");
            // Unlike DeviceMenuItemViewModel, this reads EthernetAddress, again with the colons
            // removed.
            this.MacAddress = device.EthernetAddress.ToEthernetString().Replace(":", "");

            this.LinkList = ErrorMenuItemViewModel.GetLinkList(device);
        }


        /// <summary>
        /// Maps twelve event types to resource strings; any other value gives an empty string.
        /// </summary>
        public static string GetEventText(EventDefines.EventType eventType)
        {
            switch(eventType)
            {
                case EventDefines.EventType.DeviceNotFound:
                    return Resources.StringResources.EventType_DeviceNotFound;
                case EventDefines.EventType.HighNoiseLevel:
                    return Resources.StringResources.EventType_HighNoiseLevel;
                case EventDefines.EventType.ExcessiveStation:
                    return Resources.StringResources.EventType_ExcessiveStation;
                case EventDefines.EventType.FrequentlyCrcError:
                    return Resources.StringResources.EventType_FrequentlyCrcError;
                case EventDefines.EventType.HighCpuUtilization:
                    return Resources.StringResources.EventType_HighCpuUtilization;
                case EventDefines.EventType.HighTransferLoad:
                    return Resources.StringResources.EventType_HighTransferLoad;
                case EventDefines.EventType.ChannelMovedByDfsRader:
                    return Resources.StringResources.EventType_ChannelMovedByDfsRader;
                case EventDefines.EventType.DetectOpenAuth:
                    return Resources.StringResources.EventType_DetectOpenAuth;
                case EventDefines.EventType.FirmwareChanged:
                    return Resources.StringResources.EventType_FirmwareChanged;
                case EventDefines.EventType.ConfigurationChanged:
                    return Resources.StringResources.EventType_ConfigurationChanged;
                case EventDefines.EventType.ConfigurationInitialized:
                    return Resources.StringResources.EventType_ConfigurationInitialized;
                case EventDefines.EventType.DeviceFirstDetected:
                    return Resources.StringResources.EventType_DeviceFirstDetected;
                default:
                    return "";
            }
        }


        /// <summary>
        /// Help text exists only for the first six types. FirmwareChanged, the configuration
        /// events, DeviceFirstDetected and unknown values all give an empty string.
        /// </summary>
        public static string GetHelpText(EventDefines.EventType eventType)
        {
            switch(eventType)
            {
                case EventDefines.EventType.DeviceNotFound:
                    return Resources.StringResources.Help_DeviceNotFound;
                case EventDefines.EventType.HighNoiseLevel:
                    return Resources.StringResources.Help_HighNoiseLevel;
                case EventDefines.EventType.ExcessiveStation:
                    return Resources.StringResources.Help_ExcessiveStation;
                case EventDefines.EventType.FrequentlyCrcError:
                    return Resources.StringResources.Help_FrequentlyCrcError;
                case EventDefines.EventType.HighCpuUtilization:
                    return Resources.StringResources.Help_HighCpuUtilization;
                case EventDefines.EventType.HighTransferLoad:
                    return Resources.StringResources.Help_HighTransferLoad;
                default:
                    return "";
            }
        }


        /// <summary>
        /// Picks a format by age. At least 365 days shows the full year format, 1 to 364 days the
        /// date format, then whole hours, then whole minutes, and otherwise the "now" text.
        /// Example: 26 hours ago has Days 1, so it uses the date format; 2 h 30 min ago shows 2
        /// hours. A future time gives a span whose parts are all negative or zero, so it returns
        /// the "now" text.
        /// </summary>
        public static string GetTimeText(DateTime time)
        {
            TimeSpan span = DateTime.Now - time;

            if (span.Days >= 365)
                return time.ToString(Resources.StringResources.GenTime_Year);   // 日本語版 "yyyy年MM月dd日 HH:mm:ss"
            else if (span.Days > 0)
                return time.ToString(Resources.StringResources.GenTime_Date);   // 日本語版 "MM月dd日 HH:mm:ss"
            else if (span.Hours > 0)
                return String.Format(Resources.StringResources.GenTime_Hours, span.Hours);  // 日本語版 "{0}時間前"
            else if (span.Minutes > 0)
                return String.Format(Resources.StringResources.GenTime_Minute, span.Minutes);  // 日本語版 "{0} 分前"
            else
                return Resources.StringResources.GenTime_Now;   // 日本語版 "最新"
        }


        /// <summary>
        /// Builds relative URLs from the status links: "/" plus the action name, with "/page" added
        /// unless the page is 0. Example: action "Lan" with page 2 gives "/Lan/2", and with page 0
        /// gives "/Lan".
        /// </summary>
        public static List<string> GetLinkList(DeviceInfo device)
        {
            List<string> linkList = null;
            var status = PropertyController.CreateStatusLink(device);

            var list = status
                .Select(link =>
                {
                    string url = "/" + link.ActionName;
                    if (link.PageNum == 0)
                    {
                        return url;
                    }
                    else
                    {
                        return url + "/" + link.PageNum;
                    }
                });
            linkList = list?.ToList();
            if (linkList == null)
            {
                linkList = new List<string>();
            }
            // "/Image" is always placed first, so the list has at least one entry even when the
            // device has no status links.
            linkList.Insert(0, "/Image");

            return linkList;
        }
    }
}
