/*
 * Records events per event type and host, fans each new one out as unread notifications to every
 * user, and marks events resolved. At most one unresolved event (status below Done) exists per
 * type and host: RegistNewEvent skips a repeat, and ResolveEvent closes the open one. Events and
 * notifications are saved through separate EventContext instances, so an event stays stored even
 * if notifying fails.
 */
using Garlatix.AmcManager.Service.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using static Garlatix.AmcManager.Service.Entity.EventDefines;

namespace Garlatix.AmcManager.Service
{
    public class EventService
    {
        /// <summary>
        /// 新規イベント登録
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="hostId"></param>
        private long InsertEvent(EventDefines.EventType eventType, byte[] hostId)
        {
            using (var context = EventContext.Create())
            {
                // An open event of the same type and host blocks a duplicate; 0 signals this to
                // RegistNewEvent.
                var found = context.EventTable.FirstOrDefault(r => r.EventType == (int)eventType && r.HostId == hostId && r.Status < (int)EventStatus.Done);
                if (found != null)
                {
                    // 解決されていないイベントが存在する場合には登録しない
                    return 0;
                }

                // Level comes from EventLevelMap for the type, and Date uses local time, unlike
                // the UTC times in the device status table.
                var record = new EventRecord
                {
                    Level = (int)EventLevelMap[eventType],
                    EventType = (int)eventType,
                    Date = DateTime.Now,
                    HostId = hostId,
                    Status = (int)EventStatus.NoOne
                };
                context.EventTable.Add(record);

                context.SaveChanges();

                // The Id is read after SaveChanges, once the row has been stored.
                return record.Id;
            }
        }

        private void InsertNotification(long eventId)
        {
            List<string> users = null;

            // ユーザ一覧を取得する
            using (var context = UserContext.Create())
            {
                // Without a user context no notification is written, but the event already saved
                // remains.
                if (context == null)
                {
                    return;
                }
                users = context.UserInfoTable.Select(user => user.Id).ToList();
            }

            // 通知テーブルに追加する
            using (var context = EventContext.Create())
            {
                // One NotRead notification per user ID; with no users, nothing is added.
                var records = users.Select(user => new NotificationRecord
                {
                    EventId = eventId,
                    UserId = user,
                    Status = (int)NotificationStatus.NotRead
                });

                context.NotificationTable.AddRange(records);
                context.SaveChanges();

            }
        }

        public long RegistNewEvent(EventDefines.EventType eventType, byte[] hostId)
        {
            // イベントテーブルに登録
            long eventId = InsertEvent(eventType, hostId);
            // 0 means an unresolved event already exists, which the caller sees as -1.
            if (eventId == 0)
            {
                return -1;
            }

            // 通知テーブルに登録
            InsertNotification(eventId);

            // 返却
            return eventId;
        }

        public long ResolveEvent(EventDefines.EventType eventType, byte[] hostId)
        {
            using (var context = EventContext.Create())
            {
                // SingleOrDefault relies on InsertEvent keeping at most one open event per type
                // and host; two would make it throw.
                var found = context.EventTable.SingleOrDefault(r => r.EventType == (int)eventType && r.HostId == hostId && r.Status < (int)EventStatus.Done);
                if (found != null)
                {
                    found.Status = (int)EventStatus.Done;
                    context.SaveChanges();

                    return found.Id;
                }

                // -1 means there was no open event to resolve.
                return -1;
            }
        }

        public byte[] GetHostId(long eventId)
        {
            using (var context = EventContext.Create())
            {
                var found = context.EventTable.FirstOrDefault(r => r.Id == eventId);
                if (found != null)
                {
                    return found.HostId;
                }
            }

            // An unknown event ID yields null.
            return null;
        }

        public List<EventRecord> GetEvents(EventType eventType, byte[] hostId)
        {
            using (var context = EventContext.Create())
            {
                return context.EventTable.Where(r => r.EventType == (int)eventType && r.HostId == hostId && r.Status < (int)EventStatus.Done)?.ToList();
            }
        }

    }
}
