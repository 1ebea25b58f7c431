/*
 * Entity Framework context over a SQLite event database that holds events and per-user
 * notifications. Construction creates both tables when they are absent. Create supplies an owned
 * connection to the event.db file under the common application data folder, and CheckReadFlag
 * marks a user's notifications as read.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Web;

namespace Garlatix.AmcWebService.Models.Event
{
    public class EventContext : DbContext
    {
        public EventContext(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
            CreateTable();
        }

        public static EventContext Create()
        {
            String db_file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            db_file = System.IO.Path.Combine(db_file, "garlatix", "Sxsmp Service", "event.db");

            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", db_file);

            return new EventContext(conn);
        }

        public DbSet<EventRecord> EventTable { get; set; }
        public DbSet<NotificationRecord> NotificationTable { get; set; }

        public void CheckReadFlag(string userId)
        {
            var notifyAttr = (System.ComponentModel.DataAnnotations.Schema.TableAttribute)Attribute.GetCustomAttribute(typeof(Event.NotificationRecord), typeof(System.ComponentModel.DataAnnotations.Schema.TableAttribute));
            this.Database.ExecuteSqlCommand(String.Format("UPDATE {0} SET Status = 1 WHERE UserId=@p0", notifyAttr.Name), userId ?? string.Empty);
        }

        private void CreateTable()
        {
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'EventTable' ('Id' INTEGER NOT NULL PRIMARY KEY, 'Level' INTEGER NOT NULL, 'EventType' INTEGER NOT NULL, 'HostId' BLOB, 'Status' INTEGER NOT NULL, 'ResponderId' TEXT, 'Date' TIMESTAMP NOT NULL DEFAULT (DateTime('now')))");
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'NotificationTable' ('Id' INTEGER NOT NULL PRIMARY KEY, 'EventId' INTEGER NOT NULL, 'UserId' TEXT NOT NULL, 'Status' INTEGER NOT NULL )");
        }
    }
}
