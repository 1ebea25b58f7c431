using System.Windows;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// Base window of the utility's dialogs (AboutDialog, UserDialog, ProgressDialog).
    /// </summary>
    public class Dialog : Window
    {
    }
}
