/*
 * Code-behind for the main settings window; it only loads the XAML, and MainWindowPresenter drives
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Ctor, Loaded, Closed

        public MainWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
