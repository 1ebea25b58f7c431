/*
 * Builds and runs the main settings window. ShowWindow creates the window before the view model,
 * because each page presenter is constructed with the window, then binds and shows it.
 * CreateWindow restores the saved size and position and wires the window events. SourceInitialized
 * installs a message hook, and Loaded adds an About item to the system menu and restores the
 * maximized state. Closing saves the geometry through ProgramSetting, and Closed disposes pages
 * that implement IDisposable. The OK, Cancel and Apply commands act on the currently selected
 * page.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Garlatix.AmpManager.Views;

namespace Garlatix.AmpManager
{
    /// <summary>
    /// MainWindowを操作するプレゼンター
    /// </summary>
    public class MainWindowPresenter
    {
        #region フィールド
        private MainWindow _window;
        private MainWindowModel _viewModel;
        private AboutDialog _aboutDialog;
        #endregion

        #region プロパティ
        private AboutDialog About
        {
            get
            {
                // One dialog is kept and shown again (OK hides it); closed by its title bar, it is made anew.
                if (_aboutDialog == null)
                {
                    _aboutDialog = new AboutDialog(this._window) { Owner = this._window };
                    // Clearing the field on Closed makes the next About access build a fresh
                    // dialog, because a closed WPF window cannot be shown again.
                    _aboutDialog.Closed += (s, e) => _aboutDialog = null;
                }
                return _aboutDialog;
            }
        }
        #endregion

        #region WindowEventHooker
        private HwndSource hwndSource;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int MF_SEPARATOR = 0x0800;

        /// <summary>
        /// Command ID of the added system-menu item; HWndSourceHook matches WM_SYSCOMMAND against
        /// it.
        /// </summary>
        private const int ABOUT_MENU = 1000;

        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);
        [DllImport("user32.dll", EntryPoint = "AppendMenu")]
        private static extern int AppendMenu(IntPtr hMenu, int uFlags, int IDNewItem, string lpNewItem);

        #endregion

        #region メソッド
        private MainWindow CreateWindow()
        {
            var window = new MainWindow();
            window.Closing += (s, e) => { SaveWindowSetting(); };
            window.Closed += (s, e) =>
                {
                    foreach (var item in this._viewModel.ContentList)
                    {
                        if (item is IDisposable)
                        {
                            ((IDisposable)item).Dispose();
                        }
                    }
                };
            window.Loaded += this.OnWindowLoaded;
            window.SourceInitialized += this.OnSourceInitialized;

            //windowサイズ、ポジション復元
            if (ProgramSetting.MainWindowWidth == 0.0 && ProgramSetting.MainWindowHeight == 0.0)
            {
                // Both saved dimensions being 0 means no geometry has been saved yet, so the
                // window opens at its minimum size with its default startup location.
                window.Height = window.MinHeight;
                window.Width = window.MinWidth;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = ProgramSetting.MainWindowLeft;
                window.Top = ProgramSetting.MainWindowTop;
                window.Width = ProgramSetting.MainWindowWidth;
                window.Height = ProgramSetting.MainWindowHeight;
            }
            var screens = System.Windows.Forms.Screen.AllScreens;
            // The saved top-left corner must lie strictly inside some screen's working area, or
            // the window is centered. For example, Left = -1200 with one screen spanning X 0 to
            // 1920 matches no screen. On first run Left and Top are unset (NaN), every comparison
            // is false, and the window is centered too.
            if (screens != null && !screens.Any(screen =>
                {
                    var rect = screen.WorkingArea;
                    return (rect.X < window.Left) && (rect.Width + rect.X > window.Left) && (rect.Y < window.Top) && (rect.Height + rect.Y > window.Top);
                }))
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return window;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            //Aboutを表示
            IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(sender as Window).Handle, 0);
            // Adds a separator, then the About entry with ID ABOUT_MENU; bRevert 0 gets the
            // window's own copy of the system menu for editing.
            AppendMenu(hMenu, MF_SEPARATOR, 0, null);
            AppendMenu(hMenu, 0x0000, ABOUT_MENU, Properties.Resources.Menu_About);

            // Applied on Loaded, after CreateWindow has already set the normal bounds.
            SetMaximization();
        }

        protected void OnSourceInitialized(object sender, EventArgs e)
        {
            this.hwndSource = (System.Windows.PresentationSource.FromVisual(sender as Window) as HwndSource);
            if (this.hwndSource != null)
            {
                this.hwndSource.AddHook(this.HWndSourceHook);
            }
        }

        private IntPtr HWndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the About command is acted on. handled stays false and zero is returned, so
            // every message, this one included, still gets default processing.
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == ABOUT_MENU)
            {
                About.Show();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// ウィンドウ表示時に最大化状態を復帰する。
        /// </summary>
        private void SetMaximization()
        {
            this._window.WindowState = ProgramSetting.IsMainWindowMaximize ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// ウィンドウが閉じるときのウィンドウ状態を保存しておく。
        /// </summary>
        private void SaveWindowSetting()
        {
            ProgramSetting.MainWindowLeft = this._window.Left;
            ProgramSetting.MainWindowTop = this._window.Top;
            ProgramSetting.MainWindowWidth = this._window.Width;
            ProgramSetting.MainWindowHeight = this._window.Height;
            ProgramSetting.IsMainWindowMaximize = this._window.WindowState == System.Windows.WindowState.Maximized;

            ProgramSetting.Save();
        }

        private void OnOkButtonClick(object param)
        {
            // Closes only when Apply returns true; with no selected page the expression is false
            // and the window stays open.
            if (this._viewModel.SelectedContent?.Apply() ?? false)
            {
                this._window.Close();
            }
        }

        private bool CanClickOkButton(object param)
        {
            return true;
        }

        private void OnCancelButtonClick(object param)
        {
            // Closes the window even when no page is selected.
            this._viewModel.SelectedContent?.Cancel();
            this._window.Close();
        }

        private bool CanClickCancelButton(object param)
        {
            return true;
        }

        private void OnApplyButtonClick(object param)
        {
            this._viewModel.SelectedContent?.Apply();
        }

        private bool CanClickApplyButton(object param)
        {
            // Apply is enabled only while the selected page reports Modified, and it is disabled
            // when nothing is selected.
            return this._viewModel.SelectedContent?.Modified ?? false;
        }

        private MainWindowModel CreateViewModel()
        {
            var viewModel = new MainWindowModel
            {
                OkCommand = new RelayCommand(this.OnOkButtonClick, this.CanClickOkButton),
                CancelCommand = new RelayCommand(this.OnCancelButtonClick, this.CanClickCancelButton),
                ApplyCommand = new RelayCommand(this.OnApplyButtonClick, this.CanClickApplyButton)
            };

            // The order added here is the list order; index 0, the user page, is the default
            // selection.
            viewModel.ContentList.Add(new UserConfigViewPresenter(_window));
            viewModel.ContentList.Add(new MailConfigViewPresenter(_window));
            viewModel.ContentList.Add(new NotifyConfigViewPresenter(_window));
            viewModel.ContentList.Add(new SiteConfigViewPresenter(_window));
            viewModel.ContentList.Add(new LicenseConfigViewPresenter(_window));

            // With an invalid license the license page is selected first; it is always in the
            // list, since it is added just above.
            if (LicenseConfigViewPresenter.ValidateLicense())
            {
                //初期値をライセンス以外としておく
                viewModel.SelectedContent = viewModel.ContentList[0];
            }
            else
            {
                viewModel.SelectedContent = viewModel.ContentList.First(p => p is LicenseConfigViewPresenter);
            }

            return viewModel;
        }

        public void ShowWindow()
        {
            // _window must be assigned before CreateViewModel, whose page presenters receive it.
            this._window = this.CreateWindow();

            this._viewModel = this.CreateViewModel();

            this._window.DataContext = this._viewModel;

            this._window.Show();
        }
        #endregion
    }
}
