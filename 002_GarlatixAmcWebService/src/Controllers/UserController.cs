/*
 * MVC controller for signing users in and out, and for listing and registering users as an
 * administrator. Sign-in goes through the Identity sign-in manager from one of three places: the
 * login form, a user id and password in the request (AutoLogin), or a login token that
 * Utilities.AnalyzeToken splits into those two (TokenLogin). AutoLogin requires a valid license
 * first. The managers come from the constructor when injected, or else from the request's OWIN
 * context. Role ids map to role names, and the two known roles are shown with Japanese labels.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Garlatix.AmcWebService.Models;
using System.Collections.Generic;
using Garlatix.AmcWebService.License;

namespace Garlatix.AmcWebService.Controllers {
    /// <summary>
    /// The class-level Authorize requires a signed-in user for every action that lacks
    /// AllowAnonymous. Index and both Register actions also require the Administrator role.
    /// </summary>
    [Authorize]
    public class UserController : Controller {
        #region propaty
        public ApplicationSignInManager SignInManager {
            get {
                return _signInManager ?? HttpContext.GetOwinContext().Get<ApplicationSignInManager>();
            }
            set {
                _signInManager = value;
            }
        }
        private ApplicationSignInManager _signInManager;
        public ApplicationUserManager UserManager {
            get {
                return _userManager ?? HttpContext.GetOwinContext().Get<ApplicationUserManager>();
            }
            set {
                _userManager = value;
            }
        }
        private ApplicationUserManager _userManager;
        public ApplicationRoleManager RoleManager {
            get {
                return _roleManager ?? HttpContext.GetOwinContext().Get<ApplicationRoleManager>();
            }
            set {
                _roleManager = value;
            }
        }
        private ApplicationRoleManager _roleManager;
        #endregion

        public UserController() {
        }

        /// <summary>
        /// Lets callers supply all three managers; a manager left null falls back to the OWIN
        /// context through its property.
        /// </summary>
        public UserController(ApplicationUserManager userManager, ApplicationRoleManager roleManager, ApplicationSignInManager signInManager) {
            _userManager = userManager;
            _roleManager = roleManager;
            _signInManager = signInManager;
        }

        #region ヘルパー
        /// <summary>
        /// Maps the two known role names to Japanese labels. Any other name comes back unchanged,
        /// so "Guest" stays "Guest".
        /// </summary>
        private string GetRoleString(string roleName) {
            var resourceMap = new Dictionary<string, string> {
                { "Administrator", "管理者" },
                { "User", "ユーザ" }
            };
            if (!resourceMap.ContainsKey(roleName)) {
                return roleName;
            }

            return resourceMap[roleName];
        }
        #endregion

        //
        // GET: /User/
        [Authorize(Roles = "Administrator")]
        public ActionResult Index() {

            // Roles and users are each loaded in full with ToList, and the role lookup then runs
            // in memory against this dictionary keyed by role id.
            var roleMap = RoleManager.Roles.ToList().ToDictionary(item => item.Id, item => item.Name);
            // A user whose role is missing or unknown is listed with no role name.
            var userList = UserManager.Users.ToList().Select(user => { return new UserInfoViewModel() { UserName = user.UserName, UserId = user.Id, RoleName = roleMap.TryGetValue(user.RoleId ?? "", out var roleName) ? GetRoleString(roleName) : "" }; });
            var model = new UserIndexViewModel() { UserList = userList.ToList() };
            return View(model);
        }

        //
        // GET: /Account/Login
        [AllowAnonymous]
        public ActionResult Login(string returnUrl) {
            ViewBag.ReturnUrl = returnUrl; //httpで渡された返り先のURLをviewに
            // Prefills the form from TempData entries when they are present; otherwise both fields
            // are null.
            var model = new UserLoginViewModel() {
                UserId = TempData?["UserId"] as string,
                Password = TempData?["Password"] as string
            };
            return View(model);
        }

        /// <summary>
        /// Unlike the form login, this signs in with a persistent cookie. A missing license and a
        /// failed sign-in both end in redirects rather than a view.
        /// </summary>
        [AllowAnonymous]
        public async Task<ActionResult> AutoLogin(string userId, string password, string returnUrl) {
            //ライセンスチェック
            // Validation of the license.
            bool valid = LicenseManager.ValidateLicense();
            //ライセンスが無い場合
            if (!valid) {
                return RedirectToAction("Index", "NoLicense");
            }

            //サインイン
            var result = await SignInManager.PasswordSignInAsync(userId, password, true, shouldLockout: false);
            switch (result) {
                case SignInStatus.Success:
                    if (Url.IsLocalUrl(returnUrl)) {  //返り先URLがこのサイトのページならそのページに
                        return Redirect(returnUrl);
                    }
                    else {  //わからなければデフォルトページ(デバイス一覧)に
                        return RedirectToAction("Index", "Device");
                    }
                default:    //ログインエラーの処理
                    break;
            }

            // Every status other than Success, including LockedOut and RequiresVerification, ends
            // on the same LoginError page.
            return RedirectToAction("Index", "LoginError");
        }

        [AllowAnonymous]
        public async Task<ActionResult> TokenLogin(string loginToken, string returnUrl) {
            string userId, tokenPass;
            // The token is split into a user id and password that go through AutoLogin unchanged,
            // so the license check and redirects are the same as for AutoLogin.
            Utilities.AnalyzeToken(loginToken, out userId, out tokenPass);
            //トークンからの情報取得
            var result = await AutoLogin(userId, tokenPass, returnUrl);
            return result;
        }

        //
        // POST: /Account/Login
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Login(UserLoginViewModel model, string returnUrl) {
            // Invalid form input redisplays the form without attempting sign-in.
            if (!ModelState.IsValid) {
                return View(model);
            }

            //サインイン
            var result = await SignInManager.PasswordSignInAsync(model.UserId, model.Password, model.RememberMe, shouldLockout: false);
            // RememberMe from the form decides whether the cookie persists, and failed attempts
            // are not counted toward lockout.
            switch (result) {
                case SignInStatus.Success:
                    // Only a page of this site is followed; any other return URL goes to the main page.
                    if (Url.IsLocalUrl(returnUrl)) {
                        return Redirect(returnUrl);
                    }
                    else {
                        return RedirectToAction("Index", "Main");
                    }
                // Each non-success status adds an error with an empty key, so it shows in the
                // form's validation summary, and the form is shown again with the entered values.
                case SignInStatus.LockedOut:
                    ModelState.AddModelError("", "ロック中");
                    break;
                case SignInStatus.RequiresVerification:
                    ModelState.AddModelError("", "認証要求");
                    break;
                case SignInStatus.Failure:
                    ModelState.AddModelError("", "ログイン失敗。");
                    break;
                default:
                    ModelState.AddModelError("", "無効なログイン試行です。");
                    break;
            }
            return View(model);
        }

        //
        // POST: /Account/LogOff
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff() {
            var ctx = HttpContext.GetOwinContext();
            var authManager = ctx.Authentication;
            // Only the application cookie is removed, and the user is then sent to the main page.
            authManager.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            return RedirectToAction("Index", "Main");
        }

        #region ユーザ登録
        //
        // GET: /User/Register
        // Only an administrator adds users, with the role of the administrator's choice.
        [Authorize(Roles = "Administrator")]
        public ActionResult Register() {

            //ユーザー権限を作成してListにする
            var roleList = RoleManager.Roles.ToList().Select(role => {
                // Each role becomes a drop-down item, with its label as the text and its id as the
                // value posted back as RoleId.
                return new SelectListItem {
                    Text = GetRoleString(role.Name),
                    Value = role.Id
                };
            });
            var model = new UserRegisterViewModel() {
                RoleList = roleList.ToList()
            };
            return View(model);
        }

        //
        // POST: /User/Register
        [HttpPost]
        [Authorize(Roles = "Administrator")]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> Register(UserRegisterViewModel model) {
            // ユーザ登録画面で入力した内容が正しかったら
            if (ModelState.IsValid) {
                try {
                    // The new user's id is taken from the form instead of being generated, and the
                    // chosen role id is stored directly on the user.
                    var user = new ApplicationUser() {
                        UserName = model.UserName,
                        Id = model.UserId,
                        Password = model.Password,
                        RoleId = model.RoleId
                    };
                    // UserManagerに新しいユーザの登録をしてもらう
                    var result = await UserManager.CreateAsync(user, model.Password);
                    if (result.Succeeded) {
                        // On success the user goes to the main page. On failure AddErrors puts
                        // each Identity error into ModelState and the form is shown again.
                        return RedirectToAction("Index", "Main");
                    }
                    //失敗したらエラー表示
                    AddErrors(result);
                }
                catch (Exception ex) {
                    //例外が発生した場合は登録できなかったのでエラーを表示してActionResultの後ろに処理を続ける
                    ModelState.AddModelError("", ex.Message);
                }
            }

            //ユーザー権限を作成してListにする
            var roleList = RoleManager.Roles.ToList().Select(role => new SelectListItem {
                Text = GetRoleString(role.Name),
                Value = role.Id
            });
            // The role list is rebuilt before every redisplay, after both invalid input and a
            // failed creation, so the drop-down is filled again.
            model.RoleList = roleList.ToList();

            // 新しく登録画面を出す
            return View(model);
        }
        #endregion

        /// <summary>
        /// Copies each Identity error string into ModelState with an empty key, so the errors
        /// appear in the validation summary rather than beside a field.
        /// </summary>
        private void AddErrors(IdentityResult result) {
            foreach (var error in result.Errors) {
                ModelState.AddModelError("", error);
            }
        }
        
    }
}
