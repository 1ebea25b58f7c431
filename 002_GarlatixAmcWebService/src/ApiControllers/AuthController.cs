/*
 * Web API endpoints that check a user id and password, or turn a Base64 login token into a
 * signed-in user. A token is first checked for length and freshness by ValidateToken, and only
 * then looked up in the user store. The sign-in, user and role managers come from the setters when
 * assigned, or else from the current request's OWIN context. Every credential check signs in with
 * a non-persistent cookie and without lockout counting.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Garlatix.AmcWebService.Models;

namespace Garlatix.AmcWebService.ApiControllers {
    public class AuthController: ApiBaseController {
        #region propaty
        /// <summary>
        /// Returns the manager assigned through the setter when there is one, otherwise the one
        /// registered in the current request's OWIN context. UserManager and RoleManager follow the
        /// same pattern.
        /// </summary>
        public ApplicationSignInManager SignInManager {
            get {
                return _signInManager ?? HttpContext.Current.GetOwinContext().Get<ApplicationSignInManager>();
            }
            set {
                _signInManager = value;
            }
        }
        private ApplicationSignInManager _signInManager;
        private ApplicationRoleManager _roleManager;
        public ApplicationUserManager UserManager {
            get {
                return _userManager ?? HttpContext.Current.GetOwinContext().Get<ApplicationUserManager>();
            }
            set {
                _userManager = value;
            }
        }
        private ApplicationUserManager _userManager;
        public ApplicationRoleManager RoleManager {
            get {
                return _roleManager ?? HttpContext.Current.GetOwinContext().Get<ApplicationRoleManager>();
            }
            set {
                _roleManager = value;
            }
        }
        #endregion

        /// <summary>
        /// 認証情報
        /// </summary>
        public class AuthInfo {
            /// <summary>
            /// 使用可能なトークンかどうか
            /// </summary>
            public bool IsUseableToken { get; set; }
            /// <summary>
            /// ログイン可能かどうか
            /// </summary>
            public bool CanLogin { get; set; }
            public string UserId { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// トークンの利用可能状態をチェック
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool ValidateToken(string token) {
            if(string.IsNullOrEmpty(token)) return false;
            try {
                //tokenをBase64の文字列から戻して、時間を取得する
                var tokenData = Convert.FromBase64String(token);
                // The token needs at least three 8-byte values (24 bytes), although only the first
                // is read. A shorter token is rejected before BitConverter could throw.
                if(tokenData.Length < sizeof(long) * 3) return false;
                var unitTick = BitConverter.ToInt64(tokenData, 0);
                // The first 8 bytes are read as a DateTime in binary form. The token counts as
                // fresh only if that time falls within the last 24 hours and not in the future, so
                // a time 25 hours old or one minute ahead is rejected.
                var unitTime = DateTime.FromBinary(unitTick);
                //各パラメーターが期限切れならfalse
                if(unitTime < DateTime.UtcNow.AddHours(-24) || unitTime > DateTime.UtcNow) return false;
            }
            catch {
                // Text that is not valid Base64, or a binary value that DateTime.FromBinary
                // rejects, ends here as an unusable token instead of an exception reaching the
                // caller.
                return false;
            }
            return true;
        }

        /// <summary>
        /// User:ユーザIDとパスワードの組み合わせが有効かどうか
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> Get(string userId, string password) {
            // Any status other than Success, including LockedOut or RequiresVerification, yields
            // false.
            var result = await SignInManager.PasswordSignInAsync(userId, password, false, shouldLockout: false);
            return result == SignInStatus.Success;
        }

        /// <summary>
        /// PCG:トークン(BASE64)からユーザー情報を取得する
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<AuthInfo> Get(string id) {
            // The user store is queried only for a well-formed, fresh token. On every early return
            // CanLogin stays false and UserId stays null.
            var info = new AuthInfo { IsUseableToken = ValidateToken(id) };
            if(!info.IsUseableToken) return info;
            //トークンからユーザーを取得
            var user = await UserManager.FindUserByToken(id);
            //取得できなかったら無記入で返す
            if(user == null) return info;
            // The password is kept as a hash and is not handed out: the token's user is signed in.
            info.UserId = user.Id;

            // The user is signed in with a non-persistent cookie and no remembered browser; only
            // after that is CanLogin reported.
            await SignInManager.SignInAsync(user, false, false);
            info.CanLogin = true;
            return info;
        }

        /// <summary>
        /// ユーザIDとパスワードの組み合わせが有効かどうか
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> Post(string userId, string password) {
            // Performs the same check as the two-argument Get, for POST requests.
            var result = await SignInManager.PasswordSignInAsync(userId, password, false, shouldLockout: false);
            return result == SignInStatus.Success;
        }
    }
}
