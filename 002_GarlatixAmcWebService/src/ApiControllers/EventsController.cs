/*
 * Web API endpoints that turn a user's new notification records from EventDataService into
 * NotificationInfo items for a client to show. Each record is joined to its event, and the event's
 * host is looked up through SmpDataService to get a product name. The event type then picks a
 * localized message template that is filled with that name. The two Get overloads differ only in
 * how the target URL and post parameter are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Event;
using Garlatix.AmcWebService.Models.Sxsmp;

namespace Garlatix.AmcWebService.ApiControllers {
    public class NotificationInfo {
        /// <summary>
        /// appera側が遷移するURL
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Urlアクセス時にPostするパラメーター
        /// </summary>
        public string PostParameter { get; set; }
        /// <summary>
        /// ユーザー表示用の表示文
        /// </summary>
        public string Message { get; set; }
    }

    public class EventsController: ApiBaseController {
        public IEnumerable<NotificationInfo> Get(string userId) {
            var service = new EventDataService();
            var notificationRecords = service.GetNewNotification(userId);
            if(notificationRecords != null) {
                // Select is deferred, so GetEvent and the host lookup run only when the result is
                // enumerated, for example during serialization. They run again for each record
                // every time it is enumerated.
                return notificationRecords.Select(record => {
                    var eventRecord = service.GetEvent(record.EventId);

                    // Every item points to the Error/Index page and passes the event id as a form
                    // parameter; event id 42 gives "eventId=42".
                    return new NotificationInfo() {
                        Url = "Error/Index",
                        PostParameter = string.Format("eventId={0}", record.EventId),
                        Message = EventTypeToMessage(eventRecord.EventType, GetTargetName(eventRecord.HostId))
                    };
                });
            }
            // Returns null, not an empty list, when the service returns no records.
            return null;
        }

        public IEnumerable<NotificationInfo> Get(string userId, string host) {
            var service = new EventDataService();
            var notificationRecords = service.GetNewNotification(userId);
            if(notificationRecords != null) {
                return notificationRecords.Select(record => {
                    var eventRecord = service.GetEvent(record.EventId);

                    // Here the event id goes into the path instead, so id 42 gives "Error/Main/42"
                    // with an empty post parameter.
                    return new NotificationInfo() {
                        Url = string.Format("Error/Main/{0}", record.EventId),
                        PostParameter = "",
                        Message = EventTypeToMessage(eventRecord.EventType, GetTargetName(eventRecord.HostId))
                    };
                });
            }
            return null;
        }

        private string GetTargetName(byte[] hostId) {
            var smpService = new SmpDataService();
            // Requests only the properties listed by GetDisplayTagsList for this host. The
            // ProductName entry of the machine info tag is returned as a string, or null when
            // GetProperty returns null.
            var deviceInfo = smpService.GetProperties(hostId, PropertyBasicViewModel.GetDisplayTagsList());
            return deviceInfo.GetProperty(Models.Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();
        }

        private string EventTypeToMessage(int eventType, string targetName) {
            // The stored integer is converted with ToEnum, and each known type picks its resource
            // template, so the text follows the UI culture set in ApiBaseController. An unlisted
            // type gives a null Message.
            switch(eventType.ToEnum<EventDefines.EventType>()) {
                case EventDefines.EventType.DeviceNotFound:
                    return string.Format(Resources.StringResources.Notify_DeviceNotFound,targetName);
                case EventDefines.EventType.HighNoiseLevel:
                    return string.Format(Resources.StringResources.Notify_HighNoiseLevel, targetName);
                case EventDefines.EventType.ExcessiveStation:
                    return string.Format(Resources.StringResources.Notify_ExcessiveStation, targetName);
                case EventDefines.EventType.FrequentlyCrcError:
                    return string.Format(Resources.StringResources.Notify_FrequentlyCrcError, targetName);
                case EventDefines.EventType.HighCpuUtilization:
                    return string.Format(Resources.StringResources.Notify_HighCpuUtilization, targetName);
                case EventDefines.EventType.HighTransferLoad:
                    return string.Format(Resources.StringResources.Notify_HighTransferLoad, targetName);
                case EventDefines.EventType.ChannelMovedByDfsRader:
                    return string.Format(Resources.StringResources.Notify_ChannelMovedByDfsRader, targetName);
                case EventDefines.EventType.DetectOpenAuth:
                    return string.Format(Resources.StringResources.Notify_DetectOpenAuth, targetName);
                case EventDefines.EventType.FirmwareChanged:
                    return string.Format(Resources.StringResources.Notify_FirmwareChanged, targetName);
                case EventDefines.EventType.ConfigurationChanged:
                    return string.Format(Resources.StringResources.Notify_ConfigurationChanged, targetName);
                case EventDefines.EventType.ConfigurationInitialized:
                    return string.Format(Resources.StringResources.Notify_ConfigurationInitialized, targetName);
                case EventDefines.EventType.DeviceFirstDetected:
                    return string.Format(Resources.StringResources.Notify_DeviceFirstDetected, targetName);
                default:
                    return null;
            }
        }
    }
}
