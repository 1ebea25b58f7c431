/*
 * Checks that an event the service registers is stored with a local-time Date. It calls
 * EventService directly, reads the stored text back, and requires it to fall between just before
 * the call and now.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using static Garlatix.AmcManager.Service.Tests.TestDatabase;

namespace Garlatix.AmcManager.Service.Tests
{
    [Collection("Service")]
    public class EventDateTests
    {
        /// <summary>
        /// A MAC that no other shown test uses, so the cleanup removes only this test's rows.
        /// </summary>
        private static readonly byte[] Mac = { 0x02, 0x00, 0x00, 0x00, 0x93, 0x02 };

        /// <summary>
        /// The web application writes EventTable.Date as local time and reads it against DateTime.Now
        /// (EventDataService, ErrorMenuItemViewModel.GetTimeText); the service's events are stored the same way.
        /// </summary>
        [Fact]
        public void Service_event_date_is_stored_in_local_time_as_the_web_application_stores_it()
        {
            var before = DateTime.Now;
            try
            {
                new EventService().RegistNewEvent(Entity.EventDefines.EventType.DeviceNotFound, Mac);
                var stored = (string)Sql("event.db", "SELECT CAST(Date AS TEXT) FROM EventTable WHERE HostId=@p0", Mac).Single()[0];
                // FFFFFFF accepts zero to seven fraction digits; the lower bound allows one second
                // before the call.
                Assert.InRange(DateTime.ParseExact(stored, "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture), before.AddSeconds(-1), DateTime.Now);
            }
            finally
            {
                // Notifications go first because they refer to the event's Id.
                Sql("event.db", "DELETE FROM NotificationTable WHERE EventId IN (SELECT Id FROM EventTable WHERE HostId=@p0)", Mac);
                Sql("event.db", "DELETE FROM EventTable WHERE HostId=@p0", Mac);
            }
        }
    }
}
