/*
 * Entity Framework mapping of one DeviceControlTable row; EventId is nullable to match the
 * nullable EventId column, and Id maps the SQLite INTEGER PRIMARY KEY.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Garlatix.AmcManager.Service.Entity
{
    [Table("DeviceControlTable")]
    public class DeviceControlRecord
    {
        [Key]
        public long Id { get; set; }
        public long? EventId { get; set; }
        public byte[] HostId { get; set; }
        public int ControlType { get; set; }
        public byte[] ControlData { get; set; }
        public bool DoneControl { get; set; }
    }
}
