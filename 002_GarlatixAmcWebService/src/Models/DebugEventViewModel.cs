/*
 * Backs a debug form that picks an event type and a target device from two dropdown lists. Both
 * picks are required, and the {0} in each error message becomes that field's Display name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Models
{
    public class DebugEventViewModel
    {
        public IEnumerable<SelectListItem> EventList { get; set; }

        [Display(Name = "イベント種別")]
        [Required(ErrorMessage = "{0} を選択してください。")]
        public string EventName { get; set; }

        public IEnumerable<SelectListItem> DeviceList { get; set; }

        [Display(Name = "対象機器")]
        [Required(ErrorMessage = "{0} を選択してください。")]
        public string DeviceAddress { get; set; }
    }
}
