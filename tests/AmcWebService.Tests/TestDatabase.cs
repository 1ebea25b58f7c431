using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Garlatix.AmcWebService.Models.Users;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The real database folder the services open and the tests' own rows in its SQLite files, and a
    /// userinfo.db of a test's own.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service");

        /// <summary>Runs the SQL on the file in the database folder with the values as @p0, @p1, ... (null as NULL).</summary>
        public static void Execute(string file, string sql, params object[] values)
        {
            using (var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection())
            {
                conn.ConnectionString = $"Data Source={Path.Combine(Folder, file)}";
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = values[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The application's user context over the given userinfo.db file.</summary>
        public static UserContext OpenUsers(string file)
        {
            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = $"Data Source={file}";
            return new UserContext(conn);
        }

        /// <summary>Smpdevdb.db's machine tables and the MachineInfo tags table, made where missing.</summary>
        public static void CreateMachineTables()
        {
            Execute("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS MachineTable (id INTEGER PRIMARY KEY, EthernetAddress BLOB)");
            Execute("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS MachineInfoTable (MachineID INTEGER PRIMARY KEY, MonitoringFlag INTEGER, VendorID INTEGER, HostID BLOB, Hash INTEGER, IPAddress INTEGER, LastUpdateTime DATETIME)");
            Execute("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS UniqueIDTable (id INTEGER PRIMARY KEY AUTOINCREMENT, MachineID INTEGER, IFIndex INTEGER, UniqueID BLOB)");
            Execute("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS LocationInfoTable (MachineID INTEGER PRIMARY KEY, Location TEXT, ImagePath TEXT)");
            Execute("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS TagsID101202Table (id INTEGER PRIMARY KEY AUTOINCREMENT, MachineID INTEGER, TagsID INTEGER, UniqueID BLOB, Capabilities INTEGER, DataSize INTEGER, Data BLOB, GetTime DATETIME)");
        }

        /// <summary>
        /// A machine as the SmpService stand-in writes it: the machine, its interface 0 and MachineInfo
        /// (category, product name, host name), its location and image.
        /// </summary>
        public static void AddMachine(long id, byte[] mac, string product, string host, string location, string imagePath)
        {
            Execute("Smpdevdb.db", "INSERT INTO MachineTable VALUES (@p0, @p1)", id, mac);
            Execute("Smpdevdb.db", "INSERT INTO MachineInfoTable VALUES (@p0, 1, 1, @p1, 0, 0, @p2)", id, mac, DateTime.Now);
            Execute("Smpdevdb.db", "INSERT INTO UniqueIDTable (MachineID, IFIndex, UniqueID) VALUES (@p0, 0, @p1)", id, mac);
            Execute("Smpdevdb.db", "INSERT INTO LocationInfoTable VALUES (@p0, @p1, @p2)", id, location, imagePath);
            var data = new byte[] { 0, 0, 0, 1 }.Concat(Encoding.UTF8.GetBytes(product + "\0" + host + "\0")).ToArray();
            Execute("Smpdevdb.db", "INSERT INTO TagsID101202Table (MachineID, TagsID, UniqueID, Capabilities, DataSize, Data, GetTime) VALUES (@p0, 1053186, @p1, 19, @p2, @p3, @p4)", id, mac, data.Length, data, DateTime.Now);
        }

        /// <summary>Removes the machine's rows that <see cref="AddMachine"/> writes.</summary>
        public static void RemoveMachine(long id)
        {
            foreach (var table in new[] { "MachineTable WHERE id", "MachineInfoTable WHERE MachineID", "UniqueIDTable WHERE MachineID", "LocationInfoTable WHERE MachineID", "TagsID101202Table WHERE MachineID" })
                Execute("Smpdevdb.db", $"DELETE FROM {table} = @p0", id);
        }
    }
}
