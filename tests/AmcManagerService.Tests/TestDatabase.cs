using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using static Garlatix.Tests.DatabaseFiles;

namespace Garlatix.AmcManager.Service.Tests
{
    /// <summary>
    /// The tests' own rows in the SQLite files of the database folder the service opens.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>Runs the SQL on the file in the database folder with the arguments as @p0, @p1, ...; the rows it gives.</summary>
        public static List<object[]> Sql(string file, string sql, params object[] args)
        {
            using(var connection = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Path.Combine(Folder, file);
                connection.Open();
                using(var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for(int i = 0; i < args.Length; i++)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = args[i];
                        command.Parameters.Add(parameter);
                    }
                    var rows = new List<object[]>();
                    using(var reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                    return rows;
                }
            }
        }

        /// <summary>
        /// Drops the device's status row and its events, so each test starts from nothing known.
        /// </summary>
        public static void Forget(string mac)
        {
            using(Entity.EventContext.Create()) { }
            Sql("device.db", "DELETE FROM DeviceStatusTable WHERE HostId=@p0", mac.ToEthernetBytes());
            Sql("event.db", "DELETE FROM NotificationTable WHERE EventId IN (SELECT Id FROM EventTable WHERE HostId=@p0)", mac.ToEthernetBytes());
            Sql("event.db", "DELETE FROM EventTable WHERE HostId=@p0", mac.ToEthernetBytes());
        }
    }
}
