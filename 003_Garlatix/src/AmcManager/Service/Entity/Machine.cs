/*
 * Entity Framework mappings for four tables of the device database that SxsmpContext opens; each
 * column name is given explicitly rather than taken from the property name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Garlatix.AmcManager.Service.Entity
{
    [Table("MachineTable")]
    public class Machine
    {
        [Column("id")]
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }


        /// <summary>
        /// GetMachineId finds a machine by comparing this blob with a host id, byte by byte in SQL.
        /// </summary>
        [Column("EthernetAddress")]
        public byte[] EthernetAddress { get; set; }
    }

    /// <summary>
    /// Keyed by MachineID, so EF treats it as at most one row per machine.
    /// </summary>
    [Table("MachineInfoTable")]
    public class MachineInfo
    {
        [Column("MachineID")]
        [System.ComponentModel.DataAnnotations.Key]
        public long MachineId { get; set; }

        [Column("MonitoringFlag")]
        public int IsMonitoring { get; set; }

        [Column("VendorID")]
        public int VendorId { get; set; }

        [Column("HostID")]
        public byte[] HostId { get; set; }

        [Column("Hash")]
        public int Hash { get; set; }

        [Column("IPAddress")]
        public int IpAddress { get; set; }

        [Column("LastUpdateTime")]
        public DateTime LastUpdateTime { get; set; }
    }

    /// <summary>
    /// Links a machine's interface index to the UniqueID blob that tag rows carry; SxsmpContext
    /// uses this to attach interface indexes to TagsRecord results.
    /// </summary>
    [Table("UniqueIDTable")]
    public class UniqueIdInfo
    {
        [Column("id")]
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }

        [Column("MachineID")]
        public long MachineId { get; set; }

        [Column("IFIndex")]
        public int IfIndex { get; set; }

        [Column("UniqueID")]
        public byte[] UniqueId { get; set; }
    }

    [Table("LocationInfoTable")]
    public class LocationInfo
    {
        [Column("MachineID")]
        [System.ComponentModel.DataAnnotations.Key]
        public long MachineId { get; set; }

        [Column("Location")]
        public string Location { get; set; }

        [Column("ImagePath")]
        public string ImagePath { get; set; }
    }
}
