using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// ユーザ登録画面に表示するデータ
    /// </summary>
    public class UserRegisterViewModel
    {
        /// <summary> ユーザ名 </summary>
        [Required]
        [Display(Name = "表示名")]
        public string UserName { get; set; }

        /// <summary> ユーザID </summary>
        [Required]
        [Display(Name = "ユーザ ID(メールアドレス)")]
        [DataType(DataType.EmailAddress)]
        public string UserId { get; set; }

        /// <summary> パスワード </summary>
        [Required]
        [StringLength(100, ErrorMessage = "{0} の長さは {2} 文字以上である必要があります。", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "パスワード")]
        public string Password { get; set; }

        /// <summary> パスワード(確認) </summary>
        [DataType(DataType.Password)]
        [Display(Name = "パスワードの確認入力")]
        [System.ComponentModel.DataAnnotations.Compare("Password", ErrorMessage = "パスワードと確認のパスワードが一致しません。")]
        public string ConfirmPassword { get; set; }

        /// <summary> アクセス権ID </summary>
        [Display(Name = "権限")]
        [Required(ErrorMessage = "{0} を選択してください。")]
        public string RoleId { get; set; }

        /// <summary> アクセス権リスト </summary>
        public IEnumerable<SelectListItem> RoleList { get; set; }
    }
}
