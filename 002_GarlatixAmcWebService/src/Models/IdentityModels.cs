/*
 * Adapts ASP.NET Identity to the user database behind UserStore. It defines the user and role
 * types, a hasher that accepts both Identity hashes and passwords stored as plain text, and user
 * and role managers. Each manager's Create builds a fresh UserStore over UserContext.Create() on
 * every call. The sign-in manager's Create takes the user manager already registered in the OWIN
 * context, so that manager must be registered first. Users and Roles block on the store's tasks.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;

using Garlatix.AmcWebService.Models.Users;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// A row of UserInfoTable: Id is the sign-in id, UserName the display name.
    /// </summary>
    public class ApplicationUser : IUser<string>
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Holds either Identity's salted hash or the plain password, depending on how the row was
        /// written. UserInfoPasswordHasher tells the two apart.
        /// </summary>
        public string Password { get; set; }

        public string RoleId { get; set; }
    }

    /// <summary>
    /// A row of UserRoleTable.
    /// </summary>
    public class ApplicationRole : IRole<string>
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// userinfo.db keeps each password as Identity's salted hash (the utility writes it so too). A row
    /// stored before that holds the password as typed; it still signs in with that password.
    /// </summary>
    public class UserInfoPasswordHasher : PasswordHasher
    {
        public override PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            // A stored value that decodes as a hash goes through Identity's standard check.
            // Anything else is compared as plain text.
            if (IsHash(hashedPassword))
            {
                return base.VerifyHashedPassword(hashedPassword, providedPassword);
            }
            // A plain-text match returns SuccessRehashNeeded, which tells the caller the stored
            // value should be replaced by a hash. Any mismatch returns Failed.
            return hashedPassword == providedPassword ? PasswordVerificationResult.SuccessRehashNeeded : PasswordVerificationResult.Failed;
        }

        /// <summary>The hash's form: Base64 of a 0 byte, a 16-byte salt and a 32-byte key.</summary>
        private static bool IsHash(string stored)
        {
            try
            {
                // Null becomes an empty string, which decodes to zero bytes and so is not a hash.
                // Text that is not valid Base64 throws FormatException and is treated as plain.
                var bytes = System.Convert.FromBase64String(stored ?? "");
                // 1 leading zero byte + 16 salt + 32 key = 49 bytes. Any other length, or a
                // nonzero first byte, counts as plain text.
                return bytes.Length == 49 && bytes[0] == 0;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }
    }

    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        private readonly UserStore _store;

        public ApplicationUserManager(UserStore store)
            : base(store)
        {
            _store = store;
            // Swapping the hasher sends every password check, sign-in included, through the
            // plain-text fallback.
            PasswordHasher = new UserInfoPasswordHasher();
            // Lets user names contain characters other than letters and digits.
            UserValidator = new UserValidator<ApplicationUser>(this) { AllowOnlyAlphanumericUserNames = false };
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            return new ApplicationUserManager(new UserStore(UserContext.Create()));
        }

        /// <summary>
        /// .Result blocks the calling thread on the store every time Users is read. Nothing is
        /// cached between reads.
        /// </summary>
        public override IQueryable<ApplicationUser> Users => _store.GetUsers().Result;

        public Task<ApplicationUser> FindUserByToken(string token)
        {
            // Delegates the token lookup to the store, which decides what counts as a match.
            return _store.PullByTokenAsync(token);
        }

        // The store keeps no lockout or two-factor data.
        public override Task<bool> IsLockedOutAsync(string userId)
        {
            // Lockout always reports unlocked and the reset always succeeds, so failed sign-ins
            // never lock an account.
            return Task.FromResult(false);
        }

        public override Task<IdentityResult> ResetAccessFailedCountAsync(string userId)
        {
            return Task.FromResult(IdentityResult.Success);
        }

        public override Task<bool> GetTwoFactorEnabledAsync(string userId)
        {
            // Two-factor is always off, so password sign-in never asks for a second step.
            return Task.FromResult(false);
        }
    }

    public class ApplicationRoleManager : RoleManager<ApplicationRole>
    {
        private readonly UserStore _store;

        public ApplicationRoleManager(UserStore store)
            : base(store)
        {
            _store = store;
        }

        public static ApplicationRoleManager Create(IdentityFactoryOptions<ApplicationRoleManager> options, IOwinContext context)
        {
            return new ApplicationRoleManager(new UserStore(UserContext.Create()));
        }

        /// <summary>
        /// Like Users, this blocks on the store each time it is read.
        /// </summary>
        public override IQueryable<ApplicationRole> Roles => _store.GetRoles().Result;
    }

    public class ApplicationSignInManager : SignInManager<ApplicationUser, string>
    {
        public ApplicationSignInManager(ApplicationUserManager userManager, IAuthenticationManager authenticationManager)
            : base(userManager, authenticationManager)
        {
        }

        public static ApplicationSignInManager Create(IdentityFactoryOptions<ApplicationSignInManager> options, IOwinContext context)
        {
            // Uses the ApplicationUserManager already stored in the OWIN context rather than
            // building a new one.
            return new ApplicationSignInManager(context.GetUserManager<ApplicationUserManager>(), context.Authentication);
        }
    }
}
