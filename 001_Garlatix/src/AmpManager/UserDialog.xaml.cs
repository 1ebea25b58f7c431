using System;
using System.Windows;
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

        /// <summary>
        /// Hands the typed password to the model; one its validator refuses leaves no password, so
        /// OK stays disabled until the password is valid.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var model = DataContext as UserInfoViewModel;
            if (model == null) return;
            try
            {
                model.Password = PasswordBox.Password;
            }
            catch (ArgumentException)
            {
                model.Password = null;
            }
        }
    }
}
