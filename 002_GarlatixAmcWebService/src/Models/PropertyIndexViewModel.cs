/*
 * Holds the data for the status-link page: each PropertyLinkViewModel pairs a link label with an
 * action name and an optional page number, and PropertyIndexViewModel groups those links with a
 * host ID and an image path.
 */
using System.Collections.Generic;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// StatusLink一覧に表示する値を保持するクラス
    /// </summary>
    public class PropertyLinkViewModel
    {
        /// <summary>
        /// StatusLinkの文字列を保持する
        /// </summary>
        public string LinkText { get; set; }

        /// <summary>
        /// ビューの名前を保持する
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Null when the constructor's page argument is left out. GetLinkList leaves off the page
        /// suffix only when this is 0.
        /// </summary>
        public int? PageNum { get; set; }


        public PropertyLinkViewModel(string linkText, string actionName, int? page = null)
        {
            this.LinkText = linkText;
            this.ActionName = actionName;
            this.PageNum = page;
        }
    }


    public class PropertyIndexViewModel
    {
        public string HostId { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add links without assigning one first.
        /// </summary>
        public List<PropertyLinkViewModel> LinkList { get; set; } = new List<PropertyLinkViewModel>();
        public string ImagePath { get; set; }
    }
}
