/*
 * Entity classes for four tables of the SQLite database that SxsmpContext opens; explicit Column
 * names map each property to the database's own column spelling. Machine links an Ethernet address
 * to a machine id, MachineInfo and LocationInfo hold one row per machine, and UniqueIdInfo gives
 * the unique id for each interface index of a machine.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Sxsmp.DAO
{
    [Table("MachineTable")]
    public class Machine
    {
        [Column("id"), global::System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; } = 0;

        /// <summary>
        /// SxsmpContext.GetMachineId matches the caller's host id against this column to find a
        /// machine.
        /// </summary>
        [Column("EthernetAddress")]
        public byte[] EthernetAddress { get; set; } = null;
    }

    [Table("MachineInfoTable")]
    public class MachineInfo
    {
        [Column("MachineID"), global::System.ComponentModel.DataAnnotations.Key]
        public long MachineId { get; set; } = 0;

        [Column("MonitoringFlag")]
        public int IsMonitoring { get; set; } = 0;

        [Column("VendorID")]
        public int VendorId { get; set; } = 0;

        [Column("HostID")]
        public byte[] HostId { get; set; } = null;

        [Column("Hash")]
        public int Hash { get; set; } = 0;

        [Column("IPAddress")]
        public int IpAddress { get; set; } = 0;

        [Column("LastUpdateTime")]
        public DateTime LastUpdateTime { get; set; }
    }

    [Table("UniqueIDTable")]
    public class UniqueIdInfo
    {
        [Column("id"), global::System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; } = 0;

        [Column("MachineID")]
        public long MachineId { get; set; } = 0;

        [Column("IFIndex")]
        public int IfIndex { get; set; } = 0;

        /// <summary>
        /// Tag data rows are filtered by this value, so it links an interface index to its rows in
        /// the TagsID tables.
        /// </summary>
        [Column("UniqueID")]
        public byte[] UniqueId { get; set; } = null;
    }

    [Table("LocationInfoTable")]
    public class LocationInfo
    {
        [Column("MachineID"), global::System.ComponentModel.DataAnnotations.Key]
        public long MachineId { get; set; } = 0;

        [Column("Location")]
        public string Location { get; set; }

        [Column("ImagePath")]
        public string ImagePath { get; set; }
    }
}
