/*
 * Builds an Entity Framework context over a SQLite database opened through the ADO.NET provider
 * factory. Create works out the file path and connection string. CreateTable issues the schema for
 * both DbSets as raw SQL, with IF NOT EXISTS, so repeated calls leave existing tables and rows as
 * they are.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.IO;

namespace Garlatix.AmcManager.Service.Entity
{
    /// <summary>
    /// Entity Framework context over the SQLite file device.db under
    /// CommonApplicationData\garlatix\Sxsmp Service.
    /// </summary>
    public class DeviceManageContext : DbContext
    {
        public DbSet<DeviceStatusRecord> DeviceStatusTable { get; set; }
        public DbSet<DeviceControlRecord> DeviceControlTable { get; set; }

        private const string ProviderInvariantName = "System.Data.SQLite";

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes the connection.
        /// </summary>
        public DeviceManageContext(DbConnection connection) : base(connection, true)
        {

        }

        /// <summary>
        /// GetFactory needs "System.Data.SQLite" registered as a provider, usually in the
        /// application config, and throws otherwise. On a typical Windows install the file is
        /// C:\ProgramData\garlatix\Sxsmp Service\device.db.
        /// </summary>
        public static DeviceManageContext Create()
        {
            string databasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            databasePath = Path.Combine(databasePath, @"garlatix", @"Sxsmp Service", "device.db");
            DbConnection dbConnect = DbProviderFactories.GetFactory(ProviderInvariantName).CreateConnection();
            dbConnect.ConnectionString = $@"Data Source={databasePath}";
            return new DeviceManageContext(dbConnect);
        }

        public void CreateTable()
        {
            // HostId is UNIQUE, so inserting a second row for the same device fails. UpdateTime
            // falls back to SQLite's current UTC time only when an insert leaves the column out.
            Database.ExecuteSqlCommand(
                @"CREATE TABLE IF NOT EXISTS 'DeviceStatusTable' (" +
                @"'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                @"'HostId' BLOB NOT NULL UNIQUE, " +
                @"'FoundFlag' FLAG NOT NULL, " +
                @"'UpdateTime' TIMESTAMP NOT NULL DEFAULT(DateTime('now')), " +
                @"'ReadFlag' FLAG NOT NULL)"
            );

            // Id here is INTEGER PRIMARY KEY without AUTOINCREMENT, which makes it an alias for
            // the rowid, so SQLite may reuse the id of a deleted last row.
            Database.ExecuteSqlCommand(
                @"CREATE TABLE IF NOT EXISTS 'DeviceControlTable' (" +
                @"'Id' INTEGER PRIMARY KEY, " +
                @"'EventId' INTEGER, " +
                @"'HostId' BLOB, " +
                @"'ControlType' INTEGER NOT NULL, " +
                @"'ControlData' BLOB, " +
                @"'DoneControl' FLAG NOT NULL)"
            );
        }
    }
}
