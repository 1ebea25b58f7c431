/*
 * Keeps an in-memory working copy of the user accounts, keyed by user ID, and writes it to the
 * user database only when Commit is called. The constructor opens the database, makes sure the
 * tables and the two built-in roles exist, and loads the users. AddUser, UpdateUser and RemoveUser
 * change only the in-memory map and set HasChanged. Commit reconciles the database with the map in
 * one save, and Discard reloads the map to drop unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garlatix.AmpManager
{
  using Garlatix.AmcWebService.Models.Users;
  using Microsoft.AspNet.Identity;

  public partial class UserManager: IDisposable
  { 
    /// <summary>
    /// Role names stored in the role table and matched by RoleNameConverter; the constructor seeds
    /// both.
    /// </summary>
    public const string Admin= "Administrator";
    public const string User= "User";

    /// <summary>
    /// Set by any map change and cleared after loading or after a successful Commit.
    /// </summary>
    private bool _changed;
    public bool HasChanged { get { return _changed; } }

    private UserContext _db;
    /// <summary>
    /// Working copy of all users keyed by UserId; Commit treats it as the state the database must
    /// end up in.
    /// </summary>
    private Dictionary<string, UserInfoViewModel> _userMap;
    // Passwords are stored as this hasher's salted hashes, which the web application's sign-in verifies.
    private readonly PasswordHasher _hasher= new PasswordHasher();
    
    public UserManager()
    {
      _db= UserContext.Create();
      _db.CreateTable();
      // Roles are added only when missing and saved once, so a database that already has both
      // roles is left untouched.
      bool haveChanged= false;
      if (!_db.UserRoleTable.Any(role => role.Name == Admin))
      {
        _db.UserRoleTable.Add(new UserRoleRecord()
        {
          Id= Guid.NewGuid().ToString(),
          Name= Admin
        });
        haveChanged= true;
      }
      if (!_db.UserRoleTable.Any(role => role.Name == User))
      {
        _db.UserRoleTable.Add(new UserRoleRecord()
        {
          Id= Guid.NewGuid().ToString(),
          Name= User
        });
        haveChanged= true;
      }
      if (haveChanged) _db.SaveChanges();

      _userMap= new Dictionary<string, UserInfoViewModel>();
      InitializeUserMap();
    }

    public void Dispose()
    {
      _db.Dispose();
      _db = null;
    }

    /// <summary>
    /// Returns false after logging if any step throws, leaving HasChanged set. Example: the map
    /// holds A and B and the database holds B and C; B is updated, A is added, and C, left in dbMap
    /// after the loop, is removed, all within the single SaveChanges.
    /// </summary>
    public bool Commit()
    {
      try
      {
        // A null list from GetAllUsers is treated as an empty database.
        var dbMap= GetAllUsers().Result?.ToDictionary(user => user.UserId) ?? new Dictionary<string, UserInfoViewModel>();
        if (_userMap.Count > 0)
        {
          foreach (var pair in _userMap)
          {
            if (dbMap.ContainsKey(pair.Key))
            {
              UpdateUserInfo(pair.Value);
              // Removing matched IDs leaves dbMap holding only users no longer in the map, which
              // are deleted below.
              dbMap.Remove(pair.Key);
            }
            else
            {
              AddUserInfo(pair.Value);
            }
          }
        }
        if (dbMap.Count > 0)
        {
          foreach (var user in dbMap.Values)
          {
            RemoveUserInfo(user);
          }
        }
        _db.SaveChanges();

        _changed= false;
        return true;
      }
      catch (Exception ex)
      {
        DebugLog.Output("Save UserInfo : {0}", ex.Message);
        return false;
      }
    }

    private void InitializeUserMap()
    {
      _userMap.Clear();
      // After this load the map and the database agree, so HasChanged is cleared.
      var userList= GetAllUsers().Result;
      if (userList != null && userList.Count > 0)
      { 
        userList.ForEach((user) =>{ _userMap.Add(user.UserId, user); });
      }
      _changed= false;
    }
    public void Discard()
    { 
      InitializeUserMap();
    }
    
    /// <summary>
    /// ユーザ情報一覧を取得する
    /// </summary>
    /// <returns>ユーザ情報の一覧</returns>
    public List<UserInfoViewModel> GetUsers()
    {
      // A new list, so callers cannot add or remove map entries, but its elements are the same
      // objects held in the map.
      var result= new List<UserInfoViewModel>();
      result.AddRange(_userMap.Values);
      return result;
    }

    /// <summary>
    /// ユーザ情報を取得する
    /// </summary>
    /// <param name="userId">情報を取得するユーザのID</param>
    /// <returns>ユーザ情報を取得する</returns>
    public UserInfoViewModel GetUser(string userId)
    { 
      // Unknown IDs return null rather than throwing.
      if (!_userMap.ContainsKey(userId)) return null;
      return _userMap[userId];
    }

    /// <summary>
    /// Runs the query synchronously and wraps the list in a completed task.
    /// </summary>
    public Task<List<UserRoleViewModel>> GetRoles()
    { 
      return Task.FromResult<List<UserRoleViewModel>>(
        _db.UserRoleTable.Select(r => new UserRoleViewModel() { Id= r.Id, Name= r.Name }).ToList()
      );
    }

    /// <summary>
    /// Stages a new user row with a hashed password and a matching config row; nothing is written
    /// until Commit saves. Returns false without staging anything when the ID already has a row or
    /// the role name has no role record.
    /// </summary>
    private Task<bool> AddUserInfo(UserInfoViewModel userInfo)
    { 
      var userInfoRecord= _db.UserInfoTable.FirstOrDefault(u => u.Id == userInfo.UserId);
      if (userInfoRecord != null) return Task.FromResult<bool>(false);

      var roleRecord= _db.UserRoleTable.FirstOrDefault(r => r.Name == userInfo.Role);
      if (roleRecord == null) return Task.FromResult<bool>(false);

      userInfoRecord= new UserInfoRecord()
      { 
        Id= userInfo.UserId,
        UserName= userInfo.UserName,
        Password= _hasher.HashPassword(userInfo.Password),
        RoleId= roleRecord.Id
      };
      _db.UserInfoTable.Add(userInfoRecord);

      var configRecord= new UserConfigRecord()
      { 
        Id= userInfo.UserId,
        UseMail= userInfo.UseMail
      };
      _db.UserConfigTable.Add(configRecord);
      return Task.FromResult<bool>(true);
    }
    /// <summary>
    /// Stages removal of the user row and, when present, its config row; returns false when the
    /// user has no row.
    /// </summary>
    private Task<bool> RemoveUserInfo(UserInfoViewModel userInfo)
    { 
      var userInfoRecord= _db.UserInfoTable.SingleOrDefault(u => u.Id == userInfo.UserId);
      if (userInfoRecord == null) return Task.FromResult<bool>(false);
      _db.UserInfoTable.Remove(userInfoRecord);

      var configRecord= _db.UserConfigTable.SingleOrDefault(c => c.Id == userInfo.UserId);
      if (configRecord != null)
      { 
        _db.UserConfigTable.Remove(configRecord);
      }

      return Task.FromResult<bool>(true);
    }

    /// <summary>
    /// ユーザ情報を追加する
    /// </summary>
    /// <param name="userInfo">追加したいユーザ情報</param>
    /// <returns>true: 成功 false: 失敗</returns>
    public bool AddUser(UserInfoViewModel userInfo)
    {
      // Keys are UserIds, so a second user with the same ID is refused.
      if (_userMap.ContainsKey(userInfo.UserId)) return false;
      _userMap.Add(userInfo.UserId, userInfo);
      _changed= true;
      return true;
    }

    /// <summary>
    /// ユーザー情報を削除する
    /// </summary>
    /// <param name="userInfo">削除するユーザ情報</param>
    public bool RemoveUser(UserInfoViewModel userInfo)
    { 
      if (_userMap.ContainsKey(userInfo.UserId))
      { 
        _userMap.Remove(userInfo.UserId);
        _changed= true;
        return true;
      }
      return false;
    }


    public bool UpdateUser(UserInfoViewModel userInfo)
    { 
      if (_userMap.ContainsKey(userInfo.UserId))
      { 
        // The stored object is overwritten in place instead of being replaced, so any list from
        // GetUsers keeps showing current data.
        _userMap[userInfo.UserId].Overwrite(userInfo);
        _changed= true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Updates name, role and, if it changed, the password on the existing row, and creates the
    /// config row if it is missing. Returns false without changes when the user row or the role
    /// record is absent.
    /// </summary>
    private Task<bool> UpdateUserInfo(UserInfoViewModel userInfo)
    {
      var userInfoRecord= _db.UserInfoTable.SingleOrDefault(u => u.Id == userInfo.UserId);
      if (userInfoRecord == null) return Task.FromResult<bool>(false);

      var roleRecord= _db.UserRoleTable.FirstOrDefault(r => r.Name == userInfo.Role);
      if (roleRecord == null) return Task.FromResult<bool>(false);
      
      // The users were read with their stored hashes, so only a password typed anew is hashed.
      if (userInfoRecord.Password != userInfo.Password) userInfoRecord.Password= _hasher.HashPassword(userInfo.Password);
      userInfoRecord.RoleId= roleRecord.Id;
      userInfoRecord.UserName= userInfo.UserName;
      
      var configRecord= _db.UserConfigTable.SingleOrDefault(c => c.Id == userInfo.UserId);
      if (configRecord == null)
      { 
        configRecord= new UserConfigRecord()
        { 
          Id= userInfoRecord.Id,
          UseMail= userInfo.UseMail
        };
        _db.UserConfigTable.Add(configRecord);
      }
      else
      { 
        configRecord.UseMail= userInfo.UseMail;
      }
      return Task.FromResult<bool>(true);
    }
  }
}
