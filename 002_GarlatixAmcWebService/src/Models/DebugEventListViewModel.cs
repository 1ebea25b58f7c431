/*
 * Holds the formatted event rows shown on the debug event list.
 */
using System.Collections.Generic;

namespace Garlatix.AmcWebService.Models
{
    public class DebugEventListViewModel
    {
        public IList<DebugEventItemViewModel> EventList { get; set; }
    }
}
