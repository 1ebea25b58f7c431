/*
 * Turns one event's raw values into display strings for a debug event list. The constructor
 * resolves the device into a host and product label, formats the timestamp, and joins the status
 * and the responder into one Charge text. Every property is set once in the constructor and cannot
 * be changed from outside it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using static Garlatix.AmcWebService.Models.Event.EventDefines;
using Garlatix.AmcWebService.Models.Sxsmp;

namespace Garlatix.AmcWebService.Models
{
    public class DebugEventItemViewModel
    {
        public long Id { get; private set; }

        public EventStatus Status { get; private set; }

        public EventLevel Level { get; private set; }

        [Display(Name = "イベント種別")]
        public string EventType { get; private set; }

        [Display(Name = "機器の名前")]
        public string DeviceName { get; private set; }

        [Display(Name = "発生場所")]
        public string Location { get; private set; }

        [Display(Name = "発生時間")]
        public string DateTime { get; private set; }

        [Display(Name = "担当者")]
        public string Charge { get; private set; }

        public DebugEventItemViewModel(long id, string eventType, EventLevel level, DeviceInfo device, System.DateTime dateTime, string charge, EventStatus status)
        {
            this.Id = id;
            this.Level = level;
            this.EventType = eventType;
            // A null device gives a fixed placeholder. Otherwise two machine-info properties are
            // read, giving for example "host1 (model1)"; a property that comes back null formats
            // as empty, as in "host1 ()".
            this.DeviceName = device == null ? "NO Device Info" : string.Format("{0} ({1})", device?.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0x0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString(), device?.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0x0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString());
            this.Location = device?.Location;
            // The HH pattern gives a 24-hour clock, and every field is zero-padded.
            this.DateTime = dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            // An empty or null charge shows the unassigned text whatever the status. Otherwise,
            // status InTask with charge "u1" gives "対応中 (u1)".
            this.Charge = string.IsNullOrEmpty(charge) ? "未割当" : string.Format("{0} ({1})", GetStatusText(status), charge);
            this.Status = status;
        }

        private static string GetStatusText(EventStatus status)
        {
            switch (status)
            {
                case EventStatus.Done:
                    return "完了";
                case EventStatus.InConfirm:
                    return "確認中";
                case EventStatus.InTask:
                    return "対応中";
                case EventStatus.NoOne:
                    return "未割当";
                case EventStatus.Complete:
                    return "終了";
            }

            // Any status not listed returns null, which string.Format renders as empty, so Charge
            // reads " (u1)".
            return null;
        }
    }
}
