/*
 * Code-behind for the site settings view; the constructor loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// SiteConfigView.xaml の相互作用ロジック
    /// </summary>
    public partial class SiteConfigView : BaseView
    {
        public SiteConfigView()
        {
            InitializeComponent();
        }


    }
}
