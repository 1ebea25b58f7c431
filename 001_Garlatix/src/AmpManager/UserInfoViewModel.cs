/*
 * Holds one user's editable fields for data binding and maps stored role names to display text.
 * Each property setter acts only on a real change, runs Validate on the new value before storing
 * it, and raises change notification. Equals compares all five fields, which the dialog uses to
 * decide whether an edit needs saving. RoleNameConverter is shared by the user and role view
 * models to turn the role constants from UserManager into localized names.
 */
using System;
using System.Text;
using System.Globalization;

namespace Garlatix.AmpManager
{
  using System.Windows.Data;

  using Garlatix.AmpManager.Properties;

  public class UserInfoViewModel: ViewModel
  { 
    public string UserId
    {
      get { return _userId; }
      // Validate runs before the field is assigned, so if it throws, the old value stays in place
      // and no notification is raised.
      set 
      {
        if (_userId != value)
        {
          Validate(value, nameof(UserId));
          _userId= value;
          OnPropertyChanged(nameof(UserId));
        }
      }
    }
    public string UserName
    {
      get { return _userName; }
      set
      { 
        if (_userName != value)
        {
          Validate(value, nameof(UserName));
          _userName= value;
          OnPropertyChanged(nameof(UserName));
        } 
      }
    }
    public string Role
    {
      get { return _role; }
      set 
      { 
        if (_role != value)
        {
          Validate(value, nameof(Role));
          _role= value;
          OnPropertyChanged(nameof(Role));
          // RoleName is derived from the role, so bindings to it need their own notification.
          OnPropertyChanged(nameof(RoleName));
        }
      }
    }
    public string RoleName
    {
      // Null when the role is empty or is not one of the two known role names.
      get { return _converter.Convert(_role, null, null, null) as string; }
    }
    public string Password
    {
      get { return _password; }
      set 
      {
        if (_password != value)
        {
          Validate(value, nameof(Password));
          _password= value;
          OnPropertyChanged(nameof(Password));
        }
      }
    }

    /// <summary>
    /// Not validated, unlike the text fields.
    /// </summary>
    public bool UseMail
    {
      get { return _useMail; }
      set
      {
        if (_useMail != value)
        {
          _useMail= value;
          OnPropertyChanged(nameof(UseMail));
        }
      }
    }

    /// <summary>
    /// Holds no state, so one instance is shared by all user view models.
    /// </summary>
    private static RoleNameConverter _converter;

    private string _userId;
    private string _userName;
    private string _role;
    private string _password;
    private bool _useMail;

    static UserInfoViewModel()
    { 
      _converter= new RoleNameConverter();
    }

    /// <summary>
    /// Two users are equal only when ID, name, role, password and mail flag all match; null or any
    /// other type gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
      UserInfoViewModel target= obj as UserInfoViewModel;
      if (target == null) return false;

      return target.UserId == UserId && 
             target.UserName == UserName &&
             target.Role == Role &&
             target.Password == Password && 
             target.UseMail == UseMail;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Copies through the setters, so every changed field is validated and notified, and anything
    /// bound to this instance sees the new values.
    /// </summary>
    public void Overwrite(UserInfoViewModel viewModel)
    {
      UserId= viewModel.UserId;
      UserName= viewModel.UserName;
      Password= viewModel.Password;
      Role= viewModel.Role;
      UseMail= viewModel.UseMail;
    }
  }

  public class UserRoleViewModel
  {
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Localized name of the role, or null when Name is not a known role.
    /// </summary>
    public string DisplayName { get { return _converter.Convert(Name, null, null, null) as string; } }
    private static RoleNameConverter _converter;

    static UserRoleViewModel() 
    {
      _converter= new RoleNameConverter();
    }
  }

  public class RoleNameConverter: IValueConverter
  {
    /// <summary>
    /// Only the Administrator and User constants map to resource text; anything else, including
    /// null or empty, gives null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string text= value as string;
      if (string.IsNullOrEmpty(text)) return null;

      switch (text)
      { 
        case UserManager.Admin:
          return Resources.Role_Admin;
        case UserManager.User:
          return Resources.Role_User;
        default:
          return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
