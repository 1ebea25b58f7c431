/*
 * Entity for a DeviceStatusTable row. Id is database-generated to match the AUTOINCREMENT column,
 * and the UNIQUE constraint allows at most one row per HostId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Device
{
    [Table("DeviceStatusTable")]
    public class DeviceStatusRecord
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public byte[] HostId { get; set; }

        public bool FoundFlag { get; set; }

        public DateTime UpdateTime { get; set; }

        public bool ReadFlag { get; set; }
    }
}
