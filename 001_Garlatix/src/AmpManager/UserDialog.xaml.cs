using System.Windows.Controls;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// UserDialog.xaml 
    /// </summary>
    public partial class UserDialog : Dialog
    {
        /// <summary>
        /// The XAML binds UserDialogModel members, so DataContext must be set before showing.
        /// </summary>
        public UserDialog() : base() 
        {
            InitializeComponent();
        }
    }
}
