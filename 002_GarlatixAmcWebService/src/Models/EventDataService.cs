/*
 * Reads and updates event and notification rows, opening a fresh EventContext for each call and
 * loading results before that context is disposed. RegistNewEvent records a new event, taking its
 * level from EventLevelMap, then adds one unread notification for each user in the user table.
 * SetCharge, ConfirmEvent and CompleteEvent move an event's status. GetNewNotification returns a
 * user's unread notifications and then calls CheckReadFlag for that user.
 */
namespace Garlatix.AmcWebService.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using Event;
    using Users;

    /// <summary>
    /// イベント情報等を取得する
    /// </summary>
    public class EventDataService
    {
        /// <summary>
        /// すべてのイベントを取得
        /// </summary>
        /// <param name="ignoreCompleted">完了ステータスを取得しない</param>
        /// <returns></returns>
        public IEnumerable<EventRecord> GetAllEvents(bool ignoreCompleted = false)
        {
            using (var context = EventContext.Create())
            {
                if (ignoreCompleted)
                {
                    // Only Complete is filtered out; Done events are still returned.
                    return context.EventTable.Where(record => record.Status != (int)EventDefines.EventStatus.Complete).ToList();
                }
                else
                {
                    // ToList runs inside the using block, so the rows are loaded before the
                    // context is disposed.
                    return context.EventTable.ToList();
                }
            }
        }

        public IEnumerable<EventRecord> GetCurrentErrorEvents(string macAddress)
        {
            // macAddress is parsed as hex into the bytes stored as the host id, which the query
            // then compares against each record.
            byte[] hostId = macAddress.ToByteArrayFromHexString();
            using (var context = EventContext.Create())
            {
                // Only Error-level events for this host that are neither Done nor Complete, so
                // NoOne, InTask and InConfirm events all count as current.
                return context.EventTable.Where(record => (record.Level == (int)EventDefines.EventLevel.Error) && (record.Status != (int)EventDefines.EventStatus.Done && record.Status != (int)EventDefines.EventStatus.Complete) && (record.HostId == hostId)).ToList();
            }
        }


        public EventRecord GetEvent(long eventId)
        {
            using (var context = EventContext.Create())
            {
                // Returns null when no event has this id.
                return context.EventTable.FirstOrDefault(evt => evt.Id == eventId);
            }
        }

        /// <summary>
        /// 対応者を設定
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="userId"></param>
        public void SetCharge(long eventId, string userId)
        {
            using (var context = EventContext.Create())
            {
                EventRecord record = context.EventTable.SingleOrDefault(evt => evt.Id == eventId);
                // An unknown event id is ignored without an error.
                if (record != null)
                {
                    record.ResponderId = userId ?? "";
                    // A null userId is stored as an empty string and sets status NoOne. Any other
                    // id sets InTask, replacing whatever status the event had.
                    record.Status = string.IsNullOrEmpty(record.ResponderId) ? (int)EventDefines.EventStatus.NoOne : (int)EventDefines.EventStatus.InTask;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// 完了報告を設定
        /// </summary>
        /// <param name="eventId"></param>
        public void ConfirmEvent(long eventId)
        {
            using (var context = EventContext.Create())
            {
                EventRecord record = context.EventTable.SingleOrDefault(evt => evt.Id == eventId);
                if (record != null)
                {
                    // Sets InConfirm whatever the current status is, even on a Complete event.
                    record.Status = (int)EventDefines.EventStatus.InConfirm;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// 終了ステータス
        /// </summary>
        /// <param name="eventId"></param>
        public void CompleteEvent(long eventId)
        {
            using (var context = EventContext.Create())
            {
                EventRecord record = context.EventTable.SingleOrDefault(evt => evt.Id == eventId);
                if (record != null)
                {
                    // Complete is the status that GetAllEvents(true) and GetCurrentErrorEvents
                    // leave out.
                    record.Status = (int)EventDefines.EventStatus.Complete;
                    context.SaveChanges();
                }
            }
        }

        public IEnumerable<NotificationRecord> GetNewNotification(string userId)
        {
            using (var context = EventContext.Create())
            {
                var records = context.NotificationTable.Where(ntf => ntf.UserId == userId && ntf.Status == (int)EventDefines.NotificationStatus.NotRead);
                // The query runs twice: once here for Count, then again for ToList below.
                if (records.Count() > 0)
                {
                    // The list is loaded before CheckReadFlag runs, so it holds the records found
                    // with NotRead status.
                    List<NotificationRecord> list = records.ToList();
                    context.CheckReadFlag(userId);
                    return list;
                }
            }

            // Returns null, not an empty list, when there is nothing unread.
            return null;
        }

        /// <summary>
        /// イベントレベルの判定用 Dictionary
        /// </summary>
        private static Dictionary<EventDefines.EventType, EventDefines.EventLevel> EventLevelMap = new Dictionary
            <EventDefines.EventType, EventDefines.EventLevel>()
        {
            { EventDefines.EventType.UnknownEvent, EventDefines.EventLevel.None },
            { EventDefines.EventType.DeviceNotFound, EventDefines.EventLevel.Error },
            { EventDefines.EventType.DeviceFirstDetected, EventDefines.EventLevel.Info },
            { EventDefines.EventType.FirmwareChanged, EventDefines.EventLevel.Warn },
            { EventDefines.EventType.ConfigurationChanged, EventDefines.EventLevel.Warn },
            { EventDefines.EventType.ConfigurationInitialized, EventDefines.EventLevel.Warn },
            { EventDefines.EventType.HighCpuUtilization, EventDefines.EventLevel.Error },
            { EventDefines.EventType.HighNoiseLevel, EventDefines.EventLevel.Error },
            { EventDefines.EventType.ExcessiveStation, EventDefines.EventLevel.Error },
            { EventDefines.EventType.FrequentlyCrcError, EventDefines.EventLevel.Error },
            { EventDefines.EventType.ChannelMovedByDfsRader, EventDefines.EventLevel.Warn },
            { EventDefines.EventType.DetectOpenAuth, EventDefines.EventLevel.Warn },
            { EventDefines.EventType.HighTransferLoad, EventDefines.EventLevel.Error },
        };

        /// <summary>
        /// The level comes from the EventLevelMap indexer, so an event type missing from the map
        /// throws KeyNotFoundException before anything is saved.
        /// </summary>
        private long InsertEvent(EventDefines.EventType eventType, byte[] hostId)
        {
            using (var context = EventContext.Create())
            {
                // Date uses local time, and every new event starts as NoOne.
                EventRecord record = new EventRecord()
                {
                    Level = (int)EventLevelMap[eventType],
                    EventType = (int)eventType,
                    Date = DateTime.Now,
                    HostId = hostId,
                    Status = (int)EventDefines.EventStatus.NoOne,
                };

                context.EventTable.Add(record);
                context.SaveChanges();
                // The Id assigned by the database can be read once SaveChanges has run.
                return record.Id;
            }
        }

        private void InsertNotification(long eventId)
        {
            List<string> users = null;
            using (var context = UserContext.Create())
            {
                // Only users present at this moment get a notification; users added later get none
                // for this event.
                users = context.UserInfoTable.Select(user => user.Id).ToList();
            }

            using (var context = EventContext.Create())
            {
                var records = users.Select(user =>
                    new NotificationRecord()
                    {
                        EventId = eventId,
                        UserId = user,
                        Status = (int)EventDefines.NotificationStatus.NotRead,
                    });

                // With no users, AddRange gets an empty set and no rows are added. These rows are
                // saved by their own SaveChanges, apart from the event insert.
                context.NotificationTable.AddRange(records);
                context.SaveChanges();
            }
        }

        public long RegistNewEvent(EventDefines.EventType eventType, byte[] hostId)
        {
            // The event is saved first so its Id can go into each notification. If the
            // notification insert throws, the event row stays saved.
            long id = InsertEvent(eventType, hostId);
            InsertNotification(id);
            return id;
        }
    }
}
