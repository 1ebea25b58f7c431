/*
 * Drives the dialog used to create a user or edit one, working against a UserManager's in-memory
 * user list. CreateViewModel fills the dialog model from the user being edited, or leaves it blank
 * for a new user, and wires the OK command. OnOkClick validates input, then adds or updates the
 * user in the manager and closes the dialog. ResultUserInfo holds the saved data afterwards.
 */
using System;
using System.Windows;

namespace Garlatix.AmpManager
{
  using Properties;

  public class UserDialogPresenter: DialogPresenter<UserDialog, UserDialogModel>
  {
    private UserInfoViewModel _userInfo;
    private UserManager _manager;

    /// <summary>
    /// Null after a cancelled create; after OK it refers to the dialog model that was stored.
    /// </summary>
    public UserInfoViewModel ResultUserInfo { get { return _userInfo; } }

    public UserDialogPresenter(UserManager manager)
      : base()
    {
      _manager= manager;
      _userInfo= null;
    }

    public UserDialogPresenter(UserManager manager, UserInfoViewModel userInfo)
      : this(manager)
    {
      _userInfo= userInfo;
    }

    /// <summary>
    /// A validation error shows a message and returns without closing, so the user can correct the
    /// input.
    /// </summary>
    private void OnOkClick(object args)
    {
      try
      {
        ValidateUserId(ViewModel.UserId);
        ValidatePassword(ViewModel.Password);
      }
      catch (ArgumentException ex)
      { 
        MessageBox.Show(Dialog?.Owner, ex.Message, Resources.Application_Name, MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }
      
      // A new user whose ID is already in the manager is refused the same way. An edited user is
      // written only when one of its five fields differs, so an untouched edit does not mark the
      // manager as changed.
      if (_userInfo == null)
      {
        if (!_manager.AddUser(ViewModel))
        { 
          MessageBox.Show(Dialog?.Owner, Resources.User_Error_Id_Duplicated, Resources.Application_Name, MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }
        _userInfo= ViewModel;
      }
      else if (!_userInfo.Equals(ViewModel))
      {
        _manager.UpdateUser(ViewModel);
        _userInfo= ViewModel;
      }

      DialogResult= true;
      Dialog.Close();
    }
    /// <summary>
    /// OK stays disabled until role, ID, name and password are all filled in; the mail flag is
    /// optional.
    /// </summary>
    private bool CanOkClick(object args)
    { 
      return
        !string.IsNullOrEmpty(ViewModel.Role) &&
        !string.IsNullOrEmpty(ViewModel.UserId) &&
        !string.IsNullOrEmpty(ViewModel.UserName) &&
        !string.IsNullOrEmpty(ViewModel.Password);
    }
    /// <summary>
    /// Empty values pass here because CanOkClick already requires them; a non-empty ID must be an
    /// e-mail address.
    /// </summary>
    private void ValidateUserId(object value)
    {
      string text= value as string;
      if (!string.IsNullOrEmpty(text))
      { 
        if (!text.IsEMailAddress())
        { 
          throw new ArgumentException(Resources.User_Error_Address);
        }
      }
    }
    private void ValidatePassword(object value)
    {
      string text= value as string;
      if (!string.IsNullOrEmpty(text))
      { 
        // Passwords shorter than six characters are refused, e.g. "abc12" (5) fails and "abc123"
        // (6) passes.
        if (text.Length < 6)
        { 
          throw new ArgumentException(Resources.User_Error_Password);
        }
      }
    }

    /// <summary>
    /// DoCreate is true only when no user was given, and for a new user every text field starts
    /// null and UseMail false. GetRoles returns an already completed task, so reading Result does
    /// not block.
    /// </summary>
    public override UserDialogModel CreateViewModel()
    { 
      UserDialogModel ret= new UserDialogModel()
      { 
        DoCreate= (_userInfo == null)
      };
      ret.UserId= _userInfo?.UserId;
      ret.UserName= _userInfo?.UserName;
      ret.Role= _userInfo?.Role;
      ret.Password= _userInfo?.Password;
      ret.UseMail= _userInfo?.UseMail ?? false;
      ret.OkButton= new RelayCommand(OnOkClick, CanOkClick);
      ret.RoleList= _manager.GetRoles()?.Result;

      ret.SetValidator(nameof(UserDialogModel.UserId), ValidateUserId);
      ret.SetValidator(nameof(UserDialogModel.Password), ValidatePassword);
      return ret;
    }
  }
}
