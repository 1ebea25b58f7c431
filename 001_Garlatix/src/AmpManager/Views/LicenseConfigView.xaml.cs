/*
 * Code-behind for the license view; it only loads its XAML, and the presenter sets the data
 * context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Garlatix.AmpManager.Views
{
	/// <summary>
	/// LicenseConfigView.xaml の相互作用ロジック
	/// </summary>
	public partial class LicenseConfigView : BaseView
	{
		public LicenseConfigView()
		{
			InitializeComponent();
		}
	}
}
