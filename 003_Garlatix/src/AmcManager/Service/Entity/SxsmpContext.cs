/*
 * Reads device data from a SQLite database of machines and per-tag tables. Each tag's rows live in
 * a table whose name is built from the tag id, so those queries use raw SQL after the name is
 * checked against sqlite_master, while machine and interface rows go through the DbSets. A host id
 * is first turned into a machine id; tag rows are then loaded and each TagsRecord gets an
 * interface index from UniqueIDTable, read back through GetInterfaceIndex. Most methods return
 * null rather than an empty list when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.Infrastructure;
using System.IO;

namespace Garlatix.AmcManager.Service.Entity
{
    public class SxsmpContext : DbContext
    {
        public DbSet<Machine> MachineTable { get; set; }
        public DbSet<MachineInfo> MachineInfoTable { get; set; }
        public DbSet<UniqueIdInfo> UniqueIdTable { get; set; }
        public DbSet<LocationInfo> LocationInfoTable { get; set; }
     
        private SxsmpContext() { }

        public SxsmpContext(DbConnection connection) :
            base(connection, true)
        {
        }

        public static SxsmpContext Create()
        {
            // get path of SxsmpDevdb
            string devDatabasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            devDatabasePath = Path.Combine(devDatabasePath, "garlatix", "Sxsmp Service", "Smpdevdb.db");

            var factory = DbProviderFactories.GetFactory("System.Data.SQLite");
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", devDatabasePath);

            return new SxsmpContext(conn);
        }

        /// <summary>
        /// Returns 0 when no machine has this Ethernet address; the byte array is sent as a SQL
        /// parameter, so content is compared, not the array reference.
        /// </summary>
        public long GetMachineId(byte[] hostId)
        {
            var machine = MachineTable.Where(m => m.EthernetAddress == hostId);
            if (machine == null || machine.Count() == 0) return 0;
            return machine.First().Id;
        }

        public List<TagsRecord> GetTagsDataList(byte[] hostId, int tagsId, int maxCount)
        {          
            var machineId = GetMachineId(hostId);
            return GetTagsDataList(machineId, tagsId, maxCount);
        }

        public List<TagsRecord> GetTagsDataList(long machineId, int tagsId, int maxCount)
        {  
            // The tag id is written as at least six lowercase hex digits, so 0x00201201 gives
            // TagsID201201Table.
            string tableName = string.Format("TagsID{0:x6}Table", tagsId);
            // A table name cannot be a SQL parameter, so it is formatted into the query only after
            // it matches a name in sqlite_master; an unknown tag id returns null.
            if (!GetTagsTableList().Contains(tableName))
            {
                return null;
            }

            // Newest rows first, at most maxCount of them.
            var record = Database.SqlQuery<TagsRecord>(string.Format("SELECT * FROM {0} WHERE MachineID=@p0 ORDER BY GetTime DESC LIMIT @p1", tableName), machineId, maxCount);
            if (record == null || record.Count() == 0)
            {
                return null;
            }

            return record.ToList();
        }

        public List<TagsRecord> GetTagsDataList(byte[] hostId, int tagsId, int ifIndex, int maxCount)
        {
            var machineId = GetMachineId(hostId);
            return GetTagsDataList(machineId, tagsId, ifIndex, maxCount);
        }

        public List<TagsRecord> GetTagsDataList(long machineId, int tagsId, int ifIndex, int maxCount)
        {
            string tableName = string.Format("TagsID{0:x6}Table", tagsId);
            // A machine with no UniqueIDTable row for this interface index returns null before the
            // table is even checked.
            var unique = UniqueIdTable.FirstOrDefault(u => u.MachineId == machineId && u.IfIndex == ifIndex);
            if (unique == null)
            {
                return null;
            }

            if (!GetTagsTableList().Contains(tableName))
            {
                return null;
            }

            // SQLite's HEX yields uppercase digits, so rows match only if ToString("X2", "")
            // renders the stored UniqueID as the same text.
            var record = Database.SqlQuery<TagsRecord>(string.Format("SELECT * FROM {0} WHERE MachineID=@p0 AND HEX(UniqueID)=@p1 ORDER BY GetTime DESC LIMIT @p2", tableName),
                machineId, unique.UniqueId.ToString("X2", ""), maxCount);

            if (record == null || record.Count() == 0)
            {
                return null;
            }

            var list = record.ToList();
            // Every row here was selected for ifIndex, so each gets that index.
            list.ForEach(table =>
            {
                table.SetInterfaceIndex(ifIndex);
            });

            return list;
        }

        public List<TagsRecord> GetAllTagsData(int tagsId)
        {
            string tableName = string.Format("TagsID{0:x6}Table", tagsId);
            if (!GetTagsTableList().Contains(tableName))
            {
                return null;
            }

            // One row per machine; SQLite takes the other columns of each group from one of its
            // rows, so which UniqueID and GetTime come back is not fixed.
            var records = Database.SqlQuery<TagsRecord>(string.Format("SELECT * FROM {0} GROUP BY MachineID", tableName));
            if (records == null || records.Count() == 0)
            {
                return null;
            }

            var list = records.ToList();
            list.ForEach(record =>
            {
                var unique = UniqueIdTable.FirstOrDefault(u => u.MachineId == record.MachineId && u.UniqueId == record.UniqueId);
                // A record with no UniqueIDTable row keeps interface index 0.
                record.SetInterfaceIndex(unique?.IfIndex ?? 0);
            });

            return list;
        }

        public Dictionary<string, int> GetInterfaceIndexMap()
        {
            // ToDictionary throws if two UniqueIDTable rows render to the same hex key.
            return UniqueIdTable.ToDictionary(unique => unique.UniqueId.ToString("X2", ""), unique => unique.IfIndex);
        }

        public List<TagsRecord> GetLatestTagsDataList(byte[] hostId)
        {
            return GetLatestTagsDataList(GetMachineId(hostId));
        }

        public List<string> GetTagsTableList()
        {
            // SQLite's LIKE ignores ASCII case, but callers test this list with List.Contains,
            // which needs the exact name.
            return Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE name LIKE 'TagsID%'").ToList();
        }

        public List<TagsRecord> GetLatestTagsDataList(long machineId)
        {
            var tableList = GetTagsTableList();
            List<TagsRecord> list = new List<TagsRecord>();
            // The lambda always returns true, so All visits every tag table and serves as a loop.
            tableList.All(table =>
                {
                    // With MAX as the aggregate, SQLite takes the bare columns from the row
                    // holding the latest GetTime, giving the newest row per UniqueID for this
                    // machine.
                    var records = Database.SqlQuery<TagsRecord>(string.Format("SELECT * FROM {0} WHERE MachineID = @p0 GROUP BY UniqueID HAVING GetTime = MAX(GetTime)", table), machineId);
                    if (records != null && records.Count() > 0)
                    {
                        list.AddRange(records.ToList());
                    }

                    return true;
                });

            var ifIndexList = GetInterfaceIndexMap();
            list.ForEach(table =>
            {
                // The indexer throws KeyNotFoundException when a record's UniqueID has no
                // UniqueIDTable row; GetAllTagsData falls back to 0 instead.
                table.SetInterfaceIndex(ifIndexList[table.UniqueId.ToString("X2", "")]);
            }
            );

            return list;
        }
    }

    public class TagsRecord
    {
        [Column("id")]
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }

        [Column("MachineID")]
        public long MachineId { get; set; }

        [Column("TagsID")]
        public int TagsId { get; set; }
        
        [Column("UniqueID")]
        public byte[] UniqueId { get; set; }

        [Column("Capabilities")]
        public int Capabilities { get; set; }

        [Column("DataSize")]
        public int DataSize { get; set; }

        [Column("Data")]
        public byte[] Data { get; set; }

        [Column("GetTime")]
        public DateTime GetTime { get; set; }

        /// <summary>
        /// Filled only by the query methods after loading, never from a column; a record not passed
        /// through them reports 0.
        /// </summary>
        [NotMapped]
        private int _ifIndex = 0;
        public void SetInterfaceIndex(int index)
        {
            _ifIndex = index;
        }

        public int GetInterfaceIndex()
        {
            return _ifIndex;
        }
    }

}
