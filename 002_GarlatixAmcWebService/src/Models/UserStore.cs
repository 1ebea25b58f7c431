/*
 * Backs ASP.NET Identity's user, password and role stores with the tables of one UserContext,
 * mapping UserInfoRecord and UserRoleRecord rows to and from new ApplicationUser and
 * ApplicationRole objects. Every write is saved at once through SaveChanges, and every result
 * comes back as an already-completed Task, so nothing runs asynchronously. A user carries a single
 * RoleId, so a user belongs to at most one role. The store owns the context: Dispose disposes it
 * and clears the field. Extra queries list users and roles, list users flagged for mail, and
 * resolve a user from a token row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;

using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Users;

namespace Garlatix.AmcWebService.Models
{
    public class UserStore: IUserStore<ApplicationUser>
        , IUserPasswordStore<ApplicationUser, string>
        , IUserRoleStore<ApplicationUser, string>
        , IRoleStore<ApplicationRole>
    {
        /// <summary>
        /// Shared by every method and set to null by Dispose; most accesses go through ?. for that
        /// reason.
        /// </summary>
        private UserContext _db;

        /// <summary>
        /// Takes ownership of the context and calls CreateTable on it each time a store is
        /// constructed, before any query runs.
        /// </summary>
        public UserStore(UserContext db)
        {
            _db = db;
            db.CreateTable();
        }

        public void Dispose()
        {
            if (_db != null)
            {
                _db.Dispose();
                _db = null;
            }
        }

        /// <summary>
        /// Because a user holds one RoleId, adding a role replaces any earlier one: a user in "X"
        /// who is added to "Y" ends up only in "Y". An unknown role name throws
        /// InvalidOperationException, and Single requires exactly one user record with the user's
        /// Id.
        /// </summary>
        public Task AddToRoleAsync(ApplicationUser user, string roleName)
        {
            UserRoleRecord role;

            role = _db?.UserRoleTable.FirstOrDefault(x => x.Name == roleName);
            if (role == null)
            {
                throw new InvalidOperationException();
            }

            var userInfo = _db?.UserInfoTable.Single(x => x.Id == user.Id);
            if (userInfo == null)
            {
                throw new InvalidOperationException();
            }

            userInfo.RoleId = role.Id;
            _db.SaveChanges();
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Password is copied from the object as is, so a hash placed earlier by
        /// SetPasswordHashAsync is what gets stored.
        /// </summary>
        public Task CreateAsync(ApplicationUser user)
        {
            var userInfo = new UserInfoRecord()
            {
                Id = user.Id,
                UserName = user.UserName,
                Password = user.Password,
                RoleId = user.RoleId
            };

            _db?.UserInfoTable?.Add(userInfo);
            _db?.SaveChanges();
            return Task.FromResult<object>(null);
        }

        public Task CreateAsync(ApplicationRole role)
        {
            var roleInfo = new UserRoleRecord()
            {
                Id = role.Id,
                Name = role.Name
            };

            _db?.UserRoleTable?.Add(roleInfo);
            _db?.SaveChanges();
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Single is used for the lookup, so zero or several rows with the user's Id throw before
        /// anything is removed. Otherwise the row is deleted and saved.
        /// </summary>
        public Task DeleteAsync(ApplicationUser user)
        {
            UserInfoRecord userInfo;

            userInfo = _db?.UserInfoTable?.Single(x => x.Id == user.Id);
            if (userInfo == null)
            {
                throw new InvalidOperationException();
            }

            _db?.UserInfoTable?.Remove(userInfo);
            _db?.SaveChanges();
            return Task.FromResult<object>(null);
        }

        public Task DeleteAsync(ApplicationRole role)
        {
            UserRoleRecord roleInfo;

            roleInfo = _db?.UserRoleTable?.Single(x => x.Id == role.Id);
            if (roleInfo == null)
            {
                throw new InvalidOperationException();
            }

            _db?.UserRoleTable?.Remove(roleInfo);
            _db?.SaveChanges();
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Returns a fresh ApplicationUser built from the record. The completed Task holds null
        /// when no row matches or when the store has been disposed.
        /// </summary>
        public Task<ApplicationUser> FindByIdAsync(string userId)
        {
            ApplicationUser user = null;

            var entity = _db?.UserInfoTable?.FirstOrDefault(x => x.Id == userId);
            if (entity != null)
            {
                user = new ApplicationUser()
                {
                    Id = entity.Id,
                    UserName = entity.UserName,
                    Password = entity.Password,
                    RoleId = entity.RoleId
                };
            }

            return Task.FromResult(user);
        }

        /// <summary>
        /// Builds the same kind of copy as FindByIdAsync from the first matching record, or null
        /// when none matches.
        /// </summary>
        public Task<ApplicationUser> FindByNameAsync(string userName)
        {
            ApplicationUser user = null;

            var entity = _db?.UserInfoTable?.FirstOrDefault(x => x.Id == userName);
            if (entity != null)
            {
                user = new ApplicationUser()
                {
                    Id = entity.Id,
                    UserName = entity.UserName,
                    Password = entity.Password,
                    RoleId = entity.RoleId
                };
            }

            return Task.FromResult(user);
        }

        /// <summary>
        /// Reads the stored value from the database, not user.Password, so a hash set by
        /// SetPasswordHashAsync is not seen here until CreateAsync or UpdateAsync saves it.
        /// </summary>
        public Task<string> GetPasswordHashAsync(ApplicationUser user)
        {
            var userInfo = _db?.UserInfoTable?.FirstOrDefault(x => x.Id == user.Id);
            return Task.FromResult(userInfo?.Password);
        }

        /// <summary>
        /// The list has zero or one entry. It is empty when the user record or its role row is
        /// missing; otherwise it holds the name of the role whose Id equals the user's RoleId.
        /// </summary>
        public Task<IList<string>> GetRolesAsync(ApplicationUser user)
        {
            IList<string> roles = new List<string>();
            UserRoleRecord role;

            var userInfo = _db?.UserInfoTable?.FirstOrDefault(x => x.Id == user.Id);
            if (userInfo != null)
            {
                role = _db?.UserRoleTable?.FirstOrDefault(x => x.Id == userInfo.RoleId);
                if (role != null)
                {
                    roles.Add(role.Name);
                }
            }

            return Task.FromResult(roles);
        }

        /// <summary>
        /// Answers from the in-memory object alone, with no database lookup.
        /// </summary>
        public Task<bool> HasPasswordAsync(ApplicationUser user)
        {
            return Task.FromResult(user.Password != null);
        }

        /// <summary>
        /// True only when both rows exist and the user's RoleId equals the role's Id. A user whose
        /// RoleId is null is never in any role.
        /// </summary>
        public Task<bool> IsInRoleAsync(ApplicationUser user, string roleName)
        {
            UserInfoRecord userInfo;
            UserRoleRecord role;
            
            userInfo = _db?.UserInfoTable?.FirstOrDefault(x => x.Id == user.Id);
            role = _db?.UserRoleTable?.FirstOrDefault(x => x.Name == roleName);
            
            return Task.FromResult(userInfo != null && role != null && userInfo.RoleId == role.Id);
        }

        /// <summary>
        /// RoleId is cleared only if the user currently holds the named role. Removing a different
        /// or unknown role leaves the record unchanged and saves nothing.
        /// </summary>
        public Task RemoveFromRoleAsync(ApplicationUser user, string roleName)
        {
            UserRoleRecord role;
            UserInfoRecord userInfo;

            role = _db?.UserRoleTable?.FirstOrDefault(x => x.Name == roleName);
            userInfo = _db?.UserInfoTable?.Single(x => x.Id == user.Id);
            
            if (role != null && userInfo != null && role.Id == userInfo.RoleId)
            {
                userInfo.RoleId = null;
                _db.SaveChanges();
            }

            return Task.FromResult<object>(null);
        }

        public Task SetPasswordHashAsync(ApplicationUser user, string passwordHash)
        {
            // CreateAsync and UpdateAsync store it.
            user.Password = passwordHash;
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Overwrites the name, password and RoleId from the object, so a caller that changes one
        /// field must still pass the other two as they should be stored.
        /// </summary>
        public Task UpdateAsync(ApplicationUser user)
        {
            var userInfo = _db?.UserInfoTable?.Single(x => x.Id == user.Id);
            if (userInfo != null)
            {
                userInfo.UserName = user.UserName;
                userInfo.Password = user.Password;
                userInfo.RoleId = user.RoleId;

                _db.SaveChanges();
            }

            return Task.FromResult<object>(null);
        }

        public Task UpdateAsync(ApplicationRole role)
        {
            var roleInfo = _db?.UserRoleTable?.Single(x => x.Id == role.Id);
            if (roleInfo != null)
            {
                roleInfo.Name = role.Name;
                _db.SaveChanges();
            }

            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Implemented explicitly because the user store already has a FindByIdAsync(string) with
        /// another return type; callers reach it through an IRoleStore reference.
        /// </summary>
        Task<ApplicationRole> IRoleStore<ApplicationRole, string>.FindByIdAsync(string roleId)
        {
            ApplicationRole role = null;

            var entity = _db?.UserRoleTable?.FirstOrDefault(x => x.Id == roleId);
            if (entity != null)
            {
                role = new ApplicationRole()
                {
                    Id = entity.Id,
                    Name = entity.Name,
                };
            }

            return Task.FromResult(role);
        }

        Task<ApplicationRole> IRoleStore<ApplicationRole, string>.FindByNameAsync(string roleName)
        {
            ApplicationRole role = null;

            var entity = _db?.UserRoleTable?.FirstOrDefault(x => x.Name == roleName);
            if (entity != null)
            {
                role = new ApplicationRole()
                {
                    Id = entity.Id,
                    Name = entity.Name,
                };
            }

            return Task.FromResult(role);
        }

        /// <summary>
        /// Returns a deferred IQueryable whose projection runs only when it is enumerated, so the
        /// store must not be disposed first. It uses _db directly, so calling it after Dispose
        /// throws NullReferenceException.
        /// </summary>
        public Task<IQueryable<ApplicationUser>> GetUsers()
        {
            var query = _db.UserInfoTable.Select(user => new ApplicationUser()
            {
                Id = user.Id,
                Password = user.Password,
                UserName = user.UserName,
                RoleId = user.RoleId
            });

            return Task.FromResult(query);
        }

        public Task<IQueryable<ApplicationRole>> GetRoles()
        {
            var query = _db.UserRoleTable.Select(role => new ApplicationRole()
            {
                Id = role.Id,
                Name = role.Name
            });

            return Task.FromResult(query);
        }

        /// <summary>
        /// When no config row has UseMail set, the result is a null query, not an empty one, so
        /// callers must check for null before enumerating.
        /// </summary>
        public Task<IQueryable<ApplicationUser>> GetMailUsers()
        {
            var configs = _db.UserConfigTable?.Where(config => config.UseMail == true);
            if (configs == null || configs.Count() == 0)
            {
                return Task.FromResult<IQueryable<ApplicationUser>>(null);
            }

            // Pairs each user with the config row that shares its Id: a user "u1" is listed only
            // if config "u1" has UseMail true.
            var query = _db.UserInfoTable.Join(_db.UserConfigTable.Where(config => config.UseMail == true), user => user.Id, config => config.Id, (user, config) => new ApplicationUser()
            {
                Id = user.Id,
                UserName = user.UserName,
                Password = user.Password,
                RoleId = user.RoleId
            });

            return Task.FromResult(query);
        }

        /// <summary>
        /// SingleOrDefault gives null for an unknown token and throws if several token rows match.
        /// The token row's Id is then passed to FindByIdAsync as the user Id.
        /// </summary>
        public Task<ApplicationUser> PullByTokenAsync(string token)
        {
            var userToken = _db.UserTokenTable.SingleOrDefault(user => user.Token == token);
            if (userToken == null)
            {
                return Task.FromResult<ApplicationUser>(null);
            }

            var userId = userToken.Id;

            return FindByIdAsync(userId);
        }
    }
}
