using System.Collections.Generic;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// ユーザ一覧画面に表示するデータ
    /// </summary>
    public class UserInfoViewModel
    {
        /// <summary> ユーザ名 </summary>
        public string UserName { get; set; }

        /// <summary> ユーザID </summary>
        public string UserId { get; set; }

        /// <summary> ユーザのアクセス権 </summary>
        public string RoleName { get; set; }
    }

    /// <summary>
    /// ユーザ一覧画面に表示するデータのリスト
    /// </summary>
    public class UserIndexViewModel
    {
        /// <summary> ユーザデータのリスト </summary>
        public List<UserInfoViewModel> UserList { get; set; }
    }
}
