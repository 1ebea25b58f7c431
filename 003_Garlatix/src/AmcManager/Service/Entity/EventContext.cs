/*
 * Keeps device events and per-user notifications in a SQLite file and makes sure both tables
 * exist. Create builds the connection, and the constructor runs CreateTable straight away, so
 * every new context issues the two CREATE TABLE IF NOT EXISTS statements before any query.
 * EventRecord and NotificationRecord map the two tables through their Table attributes, and
 * CheckReadFlag reads that attribute back to name the table in raw SQL. EventDefines holds
 * int-backed enums and a map from each event type to a level.
 */
using Garlatix.Landerex.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Reflection;

namespace Garlatix.AmcManager.Service.Entity
{
    public class EventContext : DbContext
    {
        public DbSet<EventRecord> EventTable { get; set; }
        public DbSet<NotificationRecord> NotificationTable { get; set; }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes the connection; the connection should not be reused afterwards.
        /// </summary>
        public EventContext(DbConnection connection) :
            base(connection, true)
        {
            CreateTable();
        }

        /// <summary>
        /// Resolves to ProgramData\garlatix\Sxsmp Service\event.db on a default Windows install.
        /// Unlike UserContext.Create, there is no check that the file exists.
        /// </summary>
        public static EventContext Create()
        {
            // CommonApplicationData is a machine-wide folder, so every process that calls Create
            // opens the same file.
            string eventDatabasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            eventDatabasePath = System.IO.Path.Combine(eventDatabasePath, "garlatix", "Sxsmp Service", "event.db");

            // DbProviderFactories.GetFactory throws if the System.Data.SQLite provider is not
            // registered.
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite");
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", eventDatabasePath);

            return new EventContext(conn);
        }

        public void CheckReadFlag(string userId)
        {
            // The table name comes from NotificationRecord's Table attribute, so changing the name
            // there is enough; if the attribute is missing the method returns without touching the
            // database.
            TableAttribute attr = (TableAttribute)Attribute.GetCustomAttribute(typeof(NotificationRecord), typeof(TableAttribute));
            if (attr == null)
            {
                return;
            }
            // Marks every notification of the user with Status 1 in one statement, whatever its
            // event; 1 matches NotificationStatus.HasRead. The user id goes in as parameter @p0,
            // and only the table name is formatted into the text.
            Database.ExecuteSqlCommand(string.Format("UPDATE {0} SET Status = 1 WHERE UserId=@p0", attr.Name), userId);
        }

        private void CreateTable()
        {
            // Column names follow the EventRecord properties, which is how EF maps them without
            // Column attributes; Date defaults to SQLite's current UTC time only for inserts that
            // leave it out.
            Database.ExecuteSqlCommand(
                "CREATE TABLE IF NOT EXISTS 'EventTable' (" +
                "'Id' INTEGER NOT NULL PRIMARY KEY, " +
                "'Level' INTEGER NOT NULL, " +
                "'EventType' INTEGER NOT NULL, " +
                "'HostId' BLOB, " +
                "'Status' INTEGER NOT NULL, " +
                "'ResponderId' TEXT, " +
                "'Date' TIMESTAMP NOT NULL DEFAULT (DateTime('now')))"
            );

            // EventId holds an EventTable Id by value only; no foreign key is declared, so
            // deleting an event leaves its notification rows behind.
            Database.ExecuteSqlCommand(
                "CREATE TABLE IF NOT EXISTS 'NotificationTable' (" +
                "'Id' INTEGER NOT NULL PRIMARY KEY, " +
                "'EventId' INTEGER NOT NULL, " +
                "'UserId' TEXT NOT NULL, " +
                "'Status' INTEGER NOT NULL " +
                ")"
            );
        }

    }

    public static class EventDefines
    {
        public enum EventLevel : int
        {
            None = 0,
            Error = 1,
            Warn = 2,
            Info = 3
        }

        public enum EventStatus : int
        {
            /// <summary>
            /// Members after NoOne number on from 0, so InTask is 1 and Complete is 4.
            /// </summary>
            NoOne = 0,
            InTask,
            InConfirm,
            Done,
            Complete
        }

        public enum NotificationStatus : int
        {
            NotRead = 0,
            HasRead
        }

        public enum EventType : int
        {
            UnknownEvent = 0,
            DeviceNotFound,
            DeviceFirstDetected,
            FirmwareChanged,
            ConfigurationChanged,
            ConfigurationInitialized,
            HighCpuUtilization,
            HighNoiseLevel,
            ExcessiveStation,
            FrequentlyCrcError,
            ChannelMovedByDfsRader,
            DetectOpenAuth,
            HighTransferLoad
        }

        /// <summary>
        /// Has an entry for each of the 13 EventType members; looking up an int cast outside 0 to
        /// 12 throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<EventType, EventLevel> EventLevelMap =
            new Dictionary<EventType, EventLevel>() {
                { EventType.UnknownEvent,               EventLevel.None},
                { EventType.DeviceNotFound,             EventLevel.Error},
                { EventType.DeviceFirstDetected,        EventLevel.Info},
                { EventType.FirmwareChanged,            EventLevel.Warn},
                { EventType.ConfigurationChanged,       EventLevel.Warn},
                { EventType.ConfigurationInitialized,   EventLevel.Warn},
                { EventType.HighCpuUtilization,         EventLevel.Error},
                { EventType.HighNoiseLevel,             EventLevel.Error},
                { EventType.ExcessiveStation,           EventLevel.Error},
                { EventType.FrequentlyCrcError,         EventLevel.Error},
                { EventType.ChannelMovedByDfsRader,     EventLevel.Warn},
                { EventType.DetectOpenAuth,             EventLevel.Warn},
                { EventType.HighTransferLoad,           EventLevel.Error}
            };
    }

    [Table("EventTable")]
    public class EventRecord
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }
        /// <summary>
        /// Level, EventType and Status are plain ints, so they accept values that no EventDefines
        /// enum names.
        /// </summary>
        public int Level { get; set; }
        public int EventType { get; set; }
        public byte[] HostId { get; set; }
        public int Status { get; set; }

        public string ResponderId { get; set; }
        /// <summary>
        /// EF sends this property on insert, so a new record written through EF gets its own Date,
        /// not the column default.
        /// </summary>
        public DateTime Date { get; set; }
    }

    [Table("NotificationTable")]
    public class NotificationRecord
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }
        public long EventId { get; set; }
        public string UserId { get; set; }
        public int Status { get; set; }
    }
}
