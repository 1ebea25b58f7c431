/*
 * Entity for a row of DeviceControlTable, which DeviceManageContext creates; EventId is nullable
 * to match its column, and DoneControl is stored in a FLAG column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Device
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
