/*
 * Entity for a NotificationTable row that links an event to a user; Status holds an
 * EventDefines.NotificationStatus value as an integer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Event
{
    [Table("NotificationTable")]
    public class NotificationRecord
    {
        [Key]
        public long Id { get; set; }

        public long EventId { get; set; }

        public string UserId { get; set; }

        public int Status { get; set; }
    }
}
