using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Xunit;

namespace Garlatix.AmcManager.Service.Tests
{
    [Collection("Service")]
    public class EventDateTests
    {
        private static readonly byte[] Mac = { 0x02, 0x00, 0x00, 0x00, 0x93, 0x02 };

        private static object Sql(string sql)
        {
            using(var connection = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service", "event.db");
                connection.Open();
                using(var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p0";
                    parameter.Value = Mac;
                    command.Parameters.Add(parameter);
                    return command.ExecuteScalar();
                }
            }
        }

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
                var stored = (string)Sql("SELECT CAST(Date AS TEXT) FROM EventTable WHERE HostId=@p0");
                Assert.InRange(DateTime.ParseExact(stored, "yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture), before.AddSeconds(-1), DateTime.Now);
            }
            finally
            {
                Sql("DELETE FROM NotificationTable WHERE EventId IN (SELECT Id FROM EventTable WHERE HostId=@p0); DELETE FROM EventTable WHERE HostId=@p0");
            }
        }
    }
}
