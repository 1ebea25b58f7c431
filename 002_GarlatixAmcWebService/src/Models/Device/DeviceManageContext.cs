/*
 * Entity Framework context over a SQLite device database that makes sure its two tables exist
 * before use. Create builds a connection from the System.Data.SQLite provider factory and the
 * device.db file under the common application data folder, and the context owns and closes that
 * connection. SetReadFlag marks every device status row as read in one statement.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Web;

namespace Garlatix.AmcWebService.Models.Device
{
    public class DeviceManageContext : DbContext
    {
        public DeviceManageContext(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
            // These statements run on each construction; IF NOT EXISTS makes repeat runs harmless
            // and lets DbSet queries assume the tables exist.
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'DeviceStatusTable' ('Id' INTEGER PRIMARY KEY AUTOINCREMENT, 'HostId' BLOB NOT NULL UNIQUE, 'FoundFlag' FLAG NOT NULL, 'UpdateTime' TIMESTAMP NOT NULL DEFAULT(DateTime('now')), 'ReadFlag' FLAG NOT NULL)");
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'DeviceControlTable' ('Id' INTEGER PRIMARY KEY, 'EventId' INTEGER, 'HostId' BLOB, 'ControlType' INTEGER NOT NULL, 'ControlData' BLOB, 'DoneControl' FLAG NOT NULL)");
        }

        public static DeviceManageContext Create()
        {
            String db_file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            db_file = System.IO.Path.Combine(db_file, "garlatix", "Sxsmp Service", "device.db");

            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", db_file);

            return new DeviceManageContext(conn);
        }

        public DbSet<DeviceStatusRecord> DeviceStatusTable { get; set; }
        public DbSet<DeviceControlRecord> DeviceControlTable { get; set; }

        public void SetReadFlag()
        {
            var statusAttr = (System.ComponentModel.DataAnnotations.Schema.TableAttribute)Attribute.GetCustomAttribute(typeof(Device.DeviceStatusRecord), typeof(System.ComponentModel.DataAnnotations.Schema.TableAttribute));
            // The table name comes from the Table attribute on DeviceStatusRecord, so this SQL
            // follows that attribute; with no WHERE clause, every row is updated.
            this.Database.ExecuteSqlCommand(String.Format("UPDATE {0} SET ReadFlag = 1", statusAttr.Name));
        }
    }
}
