/*
 * Code-behind that, whenever its DataContext becomes a UserConfigViewModel, hands that model the
 * grid's columns and routes the grid's Sorting event to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// UserConfigView.xaml の相互作用ロジック
    /// </summary>
    public partial class UserConfigView : BaseView
    {
        /// <summary>
        /// Constructor
        /// コンストラクタ
        /// </summary>
        public UserConfigView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                if(DataContext is UserConfigViewModel)
                {
                    var vm = DataContext as UserConfigViewModel;
                    // Assigning the columns makes the view model reapply its stored sort column
                    // and direction to them.
                    vm.UserListColumns = UserList.Columns;
                    UserList.Sorting += vm.UserListSorting;
                }
            };
        }
    }
}
