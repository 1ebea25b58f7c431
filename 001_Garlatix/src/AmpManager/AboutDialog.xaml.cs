using System.Reflection;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// AboutDialog.xaml 
    /// </summary>
    public partial class AboutDialog : Dialog
    {
        private Window _owner;

        public AboutDialog(Window owner)
        {
            DataContext = new AssemblyInfo(Assembly.GetExecutingAssembly());
            _owner = owner;
            InitializeComponent();
        }

        private void OKButtonClicked(object sender, RoutedEventArgs e)
        {
            // Hidden, not closed, so the same instance can be shown again.
            Hide();
        }
    }
}
