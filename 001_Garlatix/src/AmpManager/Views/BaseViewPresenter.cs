/*
 * Abstract presenter that pairs a view with its edit state and keeps the owning window as the
 * parent for its message boxes. Subclasses supply a title, the view and a modified flag, and
 * implement Apply and Cancel. CanLeaveFromWindow uses these to ask before unsaved changes are
 * dropped.
 */
using System.Windows;
using Garlatix.AmpManager.Properties;

namespace Garlatix.AmpManager.Views
{
	public abstract class BaseViewPresenter
	{
		public abstract string ContentName { get; }
		public abstract BaseView ContentView { get; }
		public abstract bool Modified { get; }
		public BaseViewPresenter(Window owner)
		{
			this.Owner = owner;
		}
		public abstract bool Apply();
		public abstract void Cancel();

		protected Window Owner { get; set; }
		/// <summary>
		/// Unmodified content may leave at once. Otherwise, OK on the discard prompt runs Cancel
		/// and allows leaving, while Cancel on that prompt keeps the user here.
		/// </summary>
		public virtual bool CanLeaveFromWindow()
		{
			if (this.Modified == false)
			{
				return true;
			}
			if(ShowConfirmMessage(Resources.Confirm_Destroy, MessageBoxImage.Exclamation))
			{
				this.Cancel();
				return true;
			}

			return false;
		}
		#region [Dialog]
		protected void ShowErrorMessage(string message)
		{
			MessageBox.Show(this.Owner, message, Resources.Application_Name, MessageBoxButton.OK, MessageBoxImage.Hand);
		}
		protected void ShowWarnMessage(string message)
		{
			MessageBox.Show(this.Owner, message, Resources.Application_Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
		protected void ShowInfoMessage(string message)
		{
			MessageBox.Show(this.Owner, message, Resources.Application_Name, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}
		/// <summary>
		/// The Question icon gets Yes/No buttons and any other icon gets OK/Cancel; the result is
		/// true for Yes or OK.
		/// </summary>
		protected bool ShowConfirmMessage(string message, MessageBoxImage icon)
		{
			var button = (icon == MessageBoxImage.Question) ? MessageBoxButton.YesNo : MessageBoxButton.OKCancel;
			var result = MessageBox.Show(this.Owner, message, Resources.Application_Name, button, icon);
			return (result == MessageBoxResult.Yes || result == MessageBoxResult.OK);
		}
		#endregion
	}
}
