using System.Windows;
using System.Windows.Automation;
using Garlatix.Dialog;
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
		/// not bound.
		/// </summary>
		public MailConfigView()
		{
			InitializeComponent();
		}
	}
}
