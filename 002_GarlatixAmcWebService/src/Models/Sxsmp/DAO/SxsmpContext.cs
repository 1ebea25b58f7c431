/*
 * Reads monitored device data from a SQLite database whose tables this context does not create.
 * Tag data is split over tables named from a tags id. Each tag query first checks the table name
 * against GetTagsTableList, and returns null when the table is missing or no rows match, never an
 * empty list. The host id overloads resolve a machine id through GetMachineId and pass it on
 * unchanged, even when it is 0.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;

namespace Garlatix.AmcWebService.Models.Sxsmp.DAO
{
    public class SxsmpContext : DbContext
    {
        public SxsmpContext(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
        }

        private SxsmpContext()
        {
        }

        public static SxsmpContext Create()
        {
            String db_file = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData);
            db_file = global::System.IO.Path.Combine(db_file, "garlatix", "Sxsmp Service", "Smpdevdb.db");

            var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", db_file);

            return new SxsmpContext(conn);
        }

        public DbSet<Machine> MachineTable { get; set; }
        public DbSet<MachineInfo> MachineInfoTable { get; set; }
        public DbSet<UniqueIdInfo> UniqueIdTable { get; set; }
        public DbSet<LocationInfo> LocationInfoTable { get; set; }

        public long GetMachineId(byte[] hostId)
        {
            // Compares the stored address with the given bytes in SQL; Count and First each run
            // the query, and no match gives 0.
            var result = this.MachineTable.Where(m => m.EthernetAddress == hostId);

            if (result == null || result.Count() == 0) {
                return 0;
            }

            return result.First().Id;
        }

        public List<TagsRecord> GetTagsDataList(byte[] hostId, int tagsId, int maxCount)
        {
            var machineId = GetMachineId(hostId);

            return GetTagsDataList(machineId, tagsId, maxCount);
        }

        /// <summary>
        /// Builds the table name from tagsId as six lower-case hex digits, so 255 gives
        /// TagsID0000ffTable. A table name cannot be a parameter, so the name is formatted into the
        /// SQL only after the existence check. Rows come newest first by GetTime, with id breaking
        /// ties.
        /// </summary>
        public List<TagsRecord> GetTagsDataList(long machineId, int tagsId, int maxCount)
        {
            // select tagsdata table name.
            String tagDataTable = String.Format("TagsID{0:x6}Table", tagsId);

            // check table exists.
            var tables = GetTagsTableList();
            if (!tables.Contains(tagDataTable)) {
                return null;
            }

            // select
            var result = this.Database.SqlQuery<TagsRecord>(
                    String.Format("SELECT * FROM {0} WHERE MachineID=@p0 ORDER BY GetTime DESC, id DESC LIMIT @p1", tagDataTable),
                    machineId, maxCount);
            if (result == null || result.Count() == 0) {
                return null;
            }

            return result.ToList();
        }

        public List<TagsRecord> GetTagsDataList(byte[] hostId, int tagsId, int ifIndex, int maxCount)
        {
            var machineId = GetMachineId(hostId);

            return GetTagsDataList(machineId, tagsId, ifIndex, maxCount);
        }

        /// <summary>
        /// Filters rows by the interface's unique id. SQLite's HEX gives upper-case digits with no
        /// separators, so the string built from UniqueId must have that form for rows to match.
        /// Each returned record is then stamped with ifIndex.
        /// </summary>
        public List<TagsRecord> GetTagsDataList(long machineId, int tagsId, int ifIndex, int maxCount)
        {
            // select tagsdata table name.
            String tagDataTable = String.Format("TagsID{0:x6}Table", tagsId);

            // get interface uniqueid
            var unique = this.UniqueIdTable.FirstOrDefault(u => u.MachineId == machineId && u.IfIndex == ifIndex);
            // The tag rows store the interface's unique id, so an interface index without a
            // UniqueIDTable row returns null before any tag table is read.
            if (unique == null) {
                return null;
            }

            // check table exists.
            var tables = GetTagsTableList();
            if (!tables.Contains(tagDataTable)) {
                return null;
            }

            // select
            var result = this.Database.SqlQuery<TagsRecord>(
                    String.Format("SELECT * FROM {0} WHERE MachineID=@p0 AND HEX(UniqueID)=@p1 ORDER BY GetTime DESC, id DESC LIMIT @p2", tagDataTable),
                    machineId, unique.UniqueId.ToString("X2",""), maxCount);
            if (result == null || result.Count() == 0) {
                return null;
            }

            var list = result.ToList();
            list.ForEach(delegate(TagsRecord record)
            {
                record.SetInterfaceIndex(ifIndex);
            });

            return list;
        }

        /// <summary>
        /// Returns one row per MachineID, because SELECT * with GROUP BY keeps one row per group
        /// and SQLite chooses which row supplies the other columns.
        /// </summary>
        public List<TagsRecord> GetAllTagsData(int tagsId)
        {
            // select tagsdata table name.
            String tagDataTable = String.Format("TagsID{0:x6}Table", tagsId);

            // check table exists.
            var tables = GetTagsTableList();
            if (!tables.Contains(tagDataTable)) {
                return null;
            }

            // select
            var result = this.Database.SqlQuery<TagsRecord>(
                    String.Format("SELECT * FROM {0} GROUP BY MachineID", tagDataTable));
            if (result == null || result.Count() == 0) {
                return null;
            }

            var list = result.ToList();
            list.ForEach(delegate(TagsRecord record)
            {
                var unique = this.UniqueIdTable.FirstOrDefault(u => u.MachineId == record.MachineId && u.UniqueId == record.UniqueId);
                // A record with no UniqueIDTable row keeps interface index 0.
                record.SetInterfaceIndex(unique?.IfIndex ?? 0);
            });

            return list;
        }

        public Dictionary<string, int> GetInterfaceIndexMap()
        {
            // Loads the whole UniqueIDTable; two rows with the same unique id string make
            // ToDictionary throw ArgumentException.
            return this.UniqueIdTable.ToDictionary(unique => unique.UniqueId.ToString("X2", ""), unique => unique.IfIndex);
        }

        public TagsRecord GetInterfaceIndexInfo(byte[] hostId)
        {
            // Asks for one row, so the result is the machine's newest interface index record, or
            // null.
            var list = GetTagsDataList(hostId, System.Info.InterfaceIndexInfo.TagsId, 1);
            if (list == null) {
                return null;
            }

            return list.First();
        }
        
        public List<string> GetTagsTableList()
        {
            // LIKE in SQLite ignores ASCII case, and sqlite_master also lists indexes and views,
            // so any object whose name starts with TagsID is returned.
            return this.Database.SqlQuery<string>(
                    "SELECT name FROM sqlite_master WHERE name LIKE 'TagsID%'").ToList();
        }
    }
}
