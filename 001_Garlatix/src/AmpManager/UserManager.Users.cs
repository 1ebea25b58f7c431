using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garlatix.AmpManager
{
  public partial class UserManager
  {
    /// <summary>
    /// Every user stored in userinfo.db: Role is the name of the user's role, UseMail the user's
    /// flag in UserConfigTable (false when the user has no row there).
    /// </summary>
    private Task<List<UserInfoViewModel>> GetAllUsers()
    {
      var roles= _db.UserRoleTable.ToDictionary(r => r.Id, r => r.Name);
      var configs= _db.UserConfigTable.ToDictionary(c => c.Id, c => c.UseMail);
      var users= _db.UserInfoTable.ToList().Select(u => new UserInfoViewModel()
      {
        UserId= u.Id,
        UserName= u.UserName,
        Password= u.Password,
        Role= (u.RoleId != null && roles.ContainsKey(u.RoleId)) ? roles[u.RoleId] : null,
        UseMail= configs.ContainsKey(u.Id) && configs[u.Id]
      }).ToList();
      return Task.FromResult(users);
    }
  }
}
