using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace Garlatix.AmcManager.Service.Tests
{
    /// <summary>
    /// The real database folder the service opens and the tests' own rows in its SQLite files.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service");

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

        /// <summary>Moves the files found in the database folder aside, so that a test's own take their place.</summary>
        public static void PutAside(params string[] files)
        {
            foreach(var file in files.Select(f => Path.Combine(Folder, f)).Where(File.Exists))
            {
                File.Move(file, file + ".aside");
            }
        }

        /// <summary>Deletes the test's files and puts back those <see cref="PutAside"/> moved.</summary>
        public static void PutBack(params string[] files)
        {
            foreach(var file in files.Select(f => Path.Combine(Folder, f)))
            {
                File.Delete(file);
                if(File.Exists(file + ".aside"))
                {
                    File.Move(file + ".aside", file);
                }
            }
        }

        /// <summary>
        /// Drops the device's status row and its events, so each test starts from nothing known.
        /// </summary>
        public static void Forget(string mac)
        {
            using(Entity.EventContext.Craete()) { }
            Sql("device.db", "DELETE FROM DeviceStatusTable WHERE HostId=@p0", mac.ToEthernetBytes());
            Sql("event.db", "DELETE FROM NotificationTable WHERE EventId IN (SELECT Id FROM EventTable WHERE HostId=@p0)", mac.ToEthernetBytes());
            Sql("event.db", "DELETE FROM EventTable WHERE HostId=@p0", mac.ToEthernetBytes());
        }
    }
}
