using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garlatix.AmpManager
{
    public class UserDialogModel : UserInfoViewModel
    {
        /// <summary>
        /// Enables the user id box, so the id is editable only when true.
        /// </summary>
        public bool DoCreate { get; set; }

        private List<UserRoleViewModel> _roleList;

        public List<UserRoleViewModel> RoleList
        {
            get
            {
                return _roleList;
            }
            set
            {
                if( _roleList != value)
                {
                    _roleList = value;

                    // With no role picked yet, map the current role name to its id so the combo
                    // box shows it; the first role with that name wins.
                    if( _selectedRoleId == null && this.Role != null )
                    {
                        _selectedRoleId = _roleList?.FirstOrDefault(r => r.Name == this.Role)?.Id;

                        OnPropertyChanged(nameof(this.RoleId));
                    }

                    OnPropertyChanged(nameof(this.RoleList));
                }
            }
        }

        private string _selectedRoleId;

        public string RoleId
        {
            get
            {
                return _selectedRoleId ?? _roleList?.FirstOrDefault(r => r.Name == this.Role)?.Id;
            }
            set
            {
                if ( _selectedRoleId != value )
                {
                    _selectedRoleId = value;

                    // An id not in the list sets Role to null.
                    this.Role = _roleList?.FirstOrDefault(r => r.Id == value)?.Name;
                }
            }
        }

        public ICommand OkButton { get; set; }
    }
}
