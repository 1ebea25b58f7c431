using System.Windows;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// Shows a dialog modally over its view model. DialogResult is what the presenter sets before
    /// it closes the dialog, so null means the dialog was closed without confirming.
    /// </summary>
    public abstract class DialogPresenter<TDialog, TViewModel>
        where TDialog : Dialog, new()
        where TViewModel : ViewModel
    {
        public TViewModel ViewModel { get; private set; }

        public TDialog Dialog { get; private set; }

        public bool? DialogResult { get; protected set; }

        public abstract TViewModel CreateViewModel();

        public bool? ShowDialog(Window owner)
        {
            ViewModel = CreateViewModel();
            Dialog = new TDialog()
            {
                Owner = owner,
                DataContext = ViewModel
            };
            Dialog.ShowDialog();
            return DialogResult;
        }
    }
}
