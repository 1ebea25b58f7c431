using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// ログイン画面に表示するデータ
    /// </summary>
    public class UserLoginViewModel
    {
        /// <summary> ユーザID(α版まではEメールアドレス) </summary>
        [Required]
        [Display(Name = "ユーザ ID")]
        [DataType(DataType.EmailAddress)]
        public string UserId { get; set; }

        /// <summary> パスワード </summary>
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "パスワード")]
        public string Password { get; set; }

        /// <summary> 常にログインする </summary>
        [Display(Name = "このアカウントを記憶する")]
        public bool RememberMe { get; set; }
    }
}
