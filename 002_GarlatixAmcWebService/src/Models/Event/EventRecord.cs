/*
 * Entity for an EventTable row. Level, EventType and Status hold EventDefines enum values as
 * integers, and the Date column defaults to SQLite's current UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Event
{
    [Table("EventTable")]
    public class EventRecord
    {
        [Key]
        public long Id { get; set; }

        public int Level { get; set; }

        public int EventType { get; set; }

        public byte[] HostId { get; set; }

        public int Status { get; set; }

        public string ResponderId { get; set; }

        public DateTime Date { get; set; }
    }
}
