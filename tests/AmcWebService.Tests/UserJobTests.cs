using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.Identity;
using Microsoft.Owin;
using Xunit;
using Garlatix.AmcWebService;
using Garlatix.AmcWebService.ApiControllers;
using Garlatix.AmcWebService.Controllers;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Users;
using static AmcWebService.Tests.TestDatabase;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The sign-in, licence and user jobs through UserController, with the application's managers over
    /// a userinfo.db of the test's own: an administrator whose password is hashed as the utility stores it,
    /// and a user stored before that, with the password as typed.
    /// </summary>
    public class UserJobTests : IDisposable
    {
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "userinfo-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly IOwinContext _owin = new OwinContext();
        private readonly UserController _controller;
        private static readonly string AdminHash = new PasswordHasher().HashPassword("secret1");

        public UserJobTests()
        {
            using (var db = OpenUsers(_dbFile))
            {
                db.CreateTable();
                db.UserRoleTable.Add(new UserRoleRecord() { Id = "role-admin", Name = "Administrator" });
                db.UserRoleTable.Add(new UserRoleRecord() { Id = "role-user", Name = "User" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "admin@example.com", UserName = "管理者", Password = AdminHash, RoleId = "role-admin" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "user@example.com", UserName = "User", Password = "secret2", RoleId = "role-user" });
                db.SaveChanges();
            }

            var userManager = new ApplicationUserManager(new UserStore(OpenUsers(_dbFile)));
            _controller = new UserController(userManager, new ApplicationRoleManager(new UserStore(OpenUsers(_dbFile))), new ApplicationSignInManager(userManager, _owin.Authentication));
            _controller.ControllerContext = new ControllerContext(new OwinHttpContext(_owin), new RouteData(), _controller);
            _controller.Url = new UrlHelper(_controller.ControllerContext.RequestContext);
        }

        public void Dispose()
        {
            _controller.Dispose();
            File.Delete(_dbFile);
        }

        /// <summary>Carries the OWIN environment as the ASP.NET host hands it to the controllers.</summary>
        private class OwinHttpContext : HttpContextBase
        {
            private readonly IDictionary _items = new Hashtable();

            public OwinHttpContext(IOwinContext owin)
            {
                _items["owin.Environment"] = owin.Environment;
            }

            public override IDictionary Items => _items;
            public override HttpRequestBase Request { get; } = new HttpRequestWrapper(new HttpRequest("", "http://127.0.0.1/Amc/User/Login", ""));
        }

        private static void AssertRedirect(ActionResult result, string controller, string action)
        {
            var redirect = Assert.IsType<RedirectToRouteResult>(result);
            Assert.Equal(controller, redirect.RouteValues["controller"]);
            Assert.Equal(action, redirect.RouteValues["action"]);
        }

        [Fact]
        public async Task SignInGivesTheUsersRolesAndLogOffRevokesTheCookie()
        {
            var result = await _controller.Login(new UserLoginViewModel() { UserId = "admin@example.com", Password = "secret1" }, null);

            AssertRedirect(result, "Main", "Index");
            var identity = _owin.Authentication.AuthenticationResponseGrant.Identity;
            Assert.Equal(DefaultAuthenticationTypes.ApplicationCookie, identity.AuthenticationType);
            Assert.Equal("admin@example.com", identity.GetUserId());
            Assert.Contains(identity.FindAll(identity.RoleClaimType), claim => claim.Value == "Administrator");

            AssertRedirect(_controller.LogOff(), "Main", "Index");
            Assert.Contains(DefaultAuthenticationTypes.ApplicationCookie, _owin.Authentication.AuthenticationResponseRevoke.AuthenticationTypes);
        }

        [Theory]
        [InlineData("/Amc/User/Index", "/Amc/User/Index")]
        [InlineData("http://example.org/Amc/User/Index", null)]
        [InlineData("//example.org/", null)]
        public async Task SignInFollowsOnlyAReturnUrlOfThisSite(string returnUrl, string followed)
        {
            var result = await _controller.Login(new UserLoginViewModel() { UserId = "user@example.com", Password = "secret2" }, returnUrl);

            if (followed != null)
                Assert.Equal(followed, Assert.IsType<RedirectResult>(result).Url);
            else
                AssertRedirect(result, "Main", "Index");
        }

        [Fact]
        public async Task WrongPasswordShowsTheFormAgainWithAnErrorAndSignsNobodyIn()
        {
            var result = await _controller.Login(new UserLoginViewModel() { UserId = "admin@example.com", Password = "secret2" }, "/Amc/User/Index");

            Assert.IsType<ViewResult>(result);
            Assert.False(_controller.ModelState.IsValid);
            Assert.Null(_owin.Authentication.AuthenticationResponseGrant);
        }

        [Fact]
        public async Task AutoAndTokenLoginGoToNoLicenseWhileTheLicenceIsRefused()
        {
            AssertRedirect(await _controller.AutoLogin("admin@example.com", "secret1", null), "NoLicense", "Index");
            AssertRedirect(await _controller.TokenLogin(Utilities.GetTokenString("admin@example.com", "secret1"), null), "NoLicense", "Index");
            Assert.Null(_owin.Authentication.AuthenticationResponseGrant);
        }

        [Fact]
        public async Task RegisteredUserIsListedWithItsRoleName()
        {
            var result = await _controller.Register(new UserRegisterViewModel() { UserName = "新しい人", UserId = "new@example.com", Password = "secret3", ConfirmPassword = "secret3", RoleId = "role-user" });
            AssertRedirect(result, "Main", "Index");

            var model = Assert.IsType<UserIndexViewModel>(Assert.IsType<ViewResult>(_controller.Index()).Model);
            var user = Assert.Single(model.UserList, u => u.UserId == "new@example.com");
            Assert.Equal("新しい人", user.UserName);
            Assert.Equal("ユーザ", user.RoleName);
            Assert.Equal("管理者", model.UserList.Single(u => u.UserId == "admin@example.com").RoleName);

            // stored as a hash, with which the new user signs in
            using (var db = OpenUsers(_dbFile))
            {
                Assert.NotEqual("secret3", db.UserInfoTable.Single(u => u.Id == "new@example.com").Password);
            }
            AssertRedirect(await _controller.Login(new UserLoginViewModel() { UserId = "new@example.com", Password = "secret3" }, null), "Main", "Index");
        }

        [Fact]
        public void OnlyAnAdministratorRegistersUsers()
        {
            Assert.All(typeof(UserController).GetMethods().Where(m => m.Name == nameof(UserController.Register)), m =>
            {
                Assert.Null(m.GetCustomAttribute<AllowAnonymousAttribute>());
                Assert.Equal("Administrator", m.GetCustomAttribute<AuthorizeAttribute>()?.Roles);
            });
        }

        [Fact]
        public async Task DuplicateUserIdIsRefusedAndLeavesTheUserAsItWas()
        {
            var result = await _controller.Register(new UserRegisterViewModel() { UserName = "Other", UserId = "user@example.com", Password = "other99", ConfirmPassword = "other99", RoleId = "role-admin" });

            Assert.IsType<ViewResult>(result);
            using (var db = OpenUsers(_dbFile))
            {
                var user = db.UserInfoTable.Single(u => u.Id == "user@example.com");
                Assert.Equal(("User", "secret2", "role-user"), (user.UserName, user.Password, user.RoleId));
            }
        }

        [Fact]
        public async Task UnknownLoginTokenGivesNoUserInsteadOfThrowing()
        {
            var token = Convert.ToBase64String(BitConverter.GetBytes(DateTime.UtcNow.AddMinutes(-1).ToBinary()).Concat(new byte[16]).ToArray());
            var auth = new AuthController() { UserManager = _controller.UserManager, SignInManager = _controller.SignInManager };

            var info = await auth.Get(token);

            Assert.True(info.IsUseableToken);
            Assert.Null(info.UserId);
            Assert.False(info.CanLogin);
        }

        [Fact]
        public async Task AuthApiSignsInByPasswordAndByTheUsersStoredTokenWhileItIsFresh()
        {
            string Token(int hours) => Convert.ToBase64String(BitConverter.GetBytes(DateTime.UtcNow.AddHours(hours).ToBinary()).Concat(Guid.NewGuid().ToByteArray()).ToArray());
            string token = Token(-1), stale = Token(-25);
            using (var db = OpenUsers(_dbFile))
            {
                db.UserTokenTable.Add(new UserTokenRecord() { Id = "user@example.com", Token = token });
                db.UserTokenTable.Add(new UserTokenRecord() { Id = "admin@example.com", Token = stale });
                db.SaveChanges();
            }
            var auth = new AuthController() { UserManager = _controller.UserManager, SignInManager = _controller.SignInManager };

            Assert.True(await auth.Post("admin@example.com", "secret1"));
            Assert.False(await auth.Get("admin@example.com", "secret2"));
            Assert.False(await auth.Get("admin@example.com", AdminHash));
            Assert.True(await auth.Get("user@example.com", "secret2"));
            // the token's user is signed in; the password is not handed out
            var info = await auth.Get(token);
            Assert.Equal((true, true, "user@example.com", null), (info.IsUseableToken, info.CanLogin, info.UserId, info.Password));
            info = await auth.Get(stale);
            Assert.Equal((false, null), (info.IsUseableToken, info.UserId));
        }
    }
}
