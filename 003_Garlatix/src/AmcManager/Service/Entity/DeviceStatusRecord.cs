/*
 * Entity Framework mapping of one DeviceStatusTable row; there is one row per device because
 * HostId is unique, and the database assigns Id on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Garlatix.AmcManager.Service.Entity
{
    [Table("DeviceStatusTable")]
    public class DeviceStatusRecord
    {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public byte[] HostId { get; set; }
        public bool FoundFlag { get; set; }
        public DateTime UpdateTime { get; set; }
        public bool ReadFlag { get; set; }
    }
}
