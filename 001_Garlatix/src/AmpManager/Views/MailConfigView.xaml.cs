using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Garlatix.AmpManager.Views
{
	/// <summary>
	/// MailConfigView.xaml の相互作用ロジック
	/// </summary>
	public partial class MailConfigView : BaseView
	{
		/// <summary>
		/// Bindings in the XAML expect a MailConfigViewModel as data context; the password box is
		/// joined in code.
		/// </summary>
		public MailConfigView()
		{
			InitializeComponent();

			// The password box has no bindable property: it shows the model's LogonPassword and
			// hands what is typed back to it.
			DataContextChanged += (s, e) =>
			{
				var vm = DataContext as MailConfigViewModel;
				if (vm == null) return;
				PasswordBox.Password = vm.LogonPassword;
				vm.PropertyChanged += (o, a) =>
				{
					if (a.PropertyName == nameof(MailConfigViewModel.LogonPassword) && PasswordBox.Password != vm.LogonPassword)
					{
						PasswordBox.Password = vm.LogonPassword;
					}
				};
			};
			PasswordBox.PasswordChanged += (s, e) =>
			{
				var vm = DataContext as MailConfigViewModel;
				if (vm != null) vm.LogonPassword = PasswordBox.Password;
			};
		}
	}
}
