/*
 * Code-behind for the notification settings view; it only loads its XAML.
 */
namespace Garlatix.AmpManager.Views
{
    public partial class NotifyConfigView : BaseView
    {
        public NotifyConfigView()
        {
            InitializeComponent();
        }
    }
}
