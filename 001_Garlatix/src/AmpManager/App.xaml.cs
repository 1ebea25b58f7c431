/*
 * Starts the application as a single instance per session, forwards later launches to that
 * instance, and then opens the settings window. OnStartup creates two named mutexes. If the
 * session-local mutex is already held, it connects over .NET Remoting IPC to the running instance,
 * asks it to bring its window forward, and shuts down. Otherwise it requires a -S argument,
 * applies the language and debug switches, and merges OS-specific theme dictionaries. It then
 * publishes an IpcMessage on a per-user channel, writes per-user registry entries once per entry
 * version, and shows the main window. OnExit unregisters the channel and releases the mutexes.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

using Microsoft.Win32;
using Garlatix.AmpManager.Views;

namespace Garlatix.AmpManager
{
    public partial class App : Application
    {
        #region 定数定義

        /// <summary>
        /// Mutex names: the Global one is visible across sessions, while the Local one is visible
        /// only within the current session, which is what limits this to one instance per session.
        /// The Local name also prefixes the IPC channel name.
        /// </summary>
        private const string uniqueName = @"Global\GARLATIX_AMC_MANAGER_PLUS_UTILITY";
        private const string localName = @"Local\GARLATIX_AMC_MANAGER_PLUS_UTILITY";
        private const string debugPath = @"garlatix\AMC Manager\Plugins\AMC Manager Plus Utility";
        private const string debugFile = "AMCMPUtility.txt";
        /// <summary>
        /// Formats for registry value names; {0:00} pads the index to two digits, as in
        /// DeleteDirectory00 or DeleteFile01.
        /// </summary>
        public static string EntryFormatDirectory = "DeleteDirectory{0:00}";
        public static string EntryFormatFile = "DeleteFile{0:00}";

        #endregion
        #region プロパティ

        /// <summary>
        /// Per-user key under which RegistrySetting records the directory and file entries.
        /// </summary>
        public const string RegistryPath = @"Software\garlatix\AMC Manager\Plugin\{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}";
        public const string REGISTRY_PATH_SERVICE = @"SOFTWARE\garlatix\AMC Manager Service";
        public const string KEY_INSTALL_PATH = "InstallPath";
        public const string KEY_NOTIFY_NOTFOUND = "NotifyNotFound";
        public const string AppDataDirectory = @"garlatix\AMC Manager Plus Utility";
        /// <summary>
        /// RegistrySetting skips writing when the stored value is at least EntryVersion, so raising
        /// EntryVersion forces all entries to be written again.
        /// </summary>
        public const string EntryVersionKey = "EntryVersion";
        public const int EntryVersion = 1;
        /// <summary>
        /// Static so that OnExit can release what OnStartup created; held for the life of the
        /// process.
        /// </summary>
        private static Mutex _mutex;
        private static Mutex _localMutex;

        #endregion
        #region フィールド

        /// <summary>
        /// Server end of the remoting channel that later launches call into; null until OnStartup
        /// registers it, and OnExit unregisters it.
        /// </summary>
        private IpcServerChannel _serverChannel;

        #endregion
        #region Win32® API

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
        private static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        /// <summary>
        /// Show command that restores a minimized window to its previous size and position.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Brings the given window to the front, restoring it first if it is minimized.
        /// SetForegroundWindow is wrapped in AttachThreadInput so that the window's thread briefly
        /// shares input state with the thread of the current foreground window, which lets the
        /// activation take effect. The threads are detached again right after.
        /// </summary>
        public static void WakeupWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            var foregroundTID = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            var appTID = GetWindowThreadProcessId(hWnd, IntPtr.Zero);
            AttachThreadInput(appTID, foregroundTID, true);
            SetForegroundWindow(hWnd);
            AttachThreadInput(appTID, foregroundTID, false);

            return;
        }
        #endregion

        #region private method

        /// <summary>
        /// レジストリキーの設定を行う。
        /// </summary>
        private void RegistrySetting()
        {
            // The 64-bit registry view of HKEY_CURRENT_USER is used for both the version check and
            // the writes.
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                using (var readkey = baseKey.OpenSubKey(RegistryPath))
                {
                    if (readkey != null)
                    {
                        var version = readkey.GetValue(EntryVersionKey);
                        // Entries already written by this entry version or a later one are left as
                        // they are; a missing key or value falls through to writing.
                        if (version != null && (int)version >= EntryVersion)
                            return;
                    }
                }

                using (var key = baseKey.CreateSubKey(RegistryPath))
                {
                    // One directory entry per path prefix, shallowest first: with two segments
                    // this gives DeleteDirectory00 = %APPDATA%\garlatix and DeleteDirectory01 =
                    // %APPDATA%\garlatix\AMC Manager Plus Utility.
                    var path = AppDataDirectory.Split('\\');
                    int i;
                    for (i = 0; i < path.Length; i++)
                    {
                        string folderPath = string.Format(@"{0}\{1}", Environment.GetEnvironmentVariable("APPDATA"), string.Join(@"\", path, 0, i + 1));
                        key.SetValue(string.Format(EntryFormatDirectory, i), folderPath);
                    }

                    string directoryPath = string.Format(@"{0}\{1}\*.*", Environment.GetEnvironmentVariable("APPDATA"), AppDataDirectory);
                    key.SetValue(string.Format(EntryFormatFile, 0), directoryPath);

                    // Device entries are written only when the install path is found; otherwise
                    // only the AppData entries exist.
                    string amcPath = SiteConfigViewPresenter.FindAmcPath();
                    if (!string.IsNullOrEmpty(amcPath))
                    {
                        string devicePath = Path.Combine(amcPath, @"Image\Devices");
                        key.SetValue(string.Format(EntryFormatFile, 1), devicePath + @"\*.*");
                        // After the loop, i equals the number of path segments, so the device
                        // directory takes the next free index: DeleteDirectory02 for the
                        // two-segment AppDataDirectory.
                        key.SetValue(string.Format(EntryFormatDirectory, i), devicePath);
                    }

                    // Written last, so if any earlier write throws, no version is stored and the
                    // next start writes every entry again.
                    key.SetValue(EntryVersionKey, EntryVersion, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Returns true only when a -S argument is present. The first two characters select the
        /// switch, case-insensitively, and the rest is its value. Unknown switches, shorter ones too,
        /// are ignored, and a later -S replaces an earlier one.
        /// </summary>
        private bool AnalyzeArgs(string[] args)
        {
            string callFrom = null;

            if (args == null || args.Length == 0)
                return false;

            foreach (var arg in args)
            {
                // Arguments shorter than two characters are compared whole and so match no case.
                switch ((arg.Length < 2 ? arg : arg.Substring(0, 2)).ToUpper())
                {
                    case "-S":
                        callFrom = arg.Substring(2);
                        break;

                    case "-L":
                        // An unknown culture name makes the constructor throw; the exception is
                        // only traced, and the earlier culture stays in effect.
                        var language = arg.Substring(2);
                        try
                        {
                            var cul = new CultureInfo(language);
                            CultureInfo.DefaultThreadCurrentCulture = cul;
                            CultureInfo.DefaultThreadCurrentUICulture = cul;
                            // Sets the default Language of every FrameworkElement so that XAML
                            // formatting uses this culture; overriding the same metadata a second
                            // time throws and lands in the catch below.
                            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cul.IetfLanguageTag)));
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                        }
                        break;

                    case "-D":
                        var debugMode = DebugLog.DebugMode.None;
                        var debugOption = arg.Substring(2).ToUpper();
                        // Options are matched by substring, so "-DLOGOUT" turns on both file and
                        // debugger output, and "-D" alone starts logging with None.
                        if (debugOption.Contains("LOG"))
                        {
                            debugMode |= DebugLog.DebugMode.File;
                        }
                        if (debugOption.Contains("OUT"))
                        {
                            debugMode |= DebugLog.DebugMode.Debugger;
                        }
                        string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                        // For example "C:\garlatix\AMC Manager\Plugins\AMC Manager Plus Utility"
                        // when SystemDrive is "C:".
                        string debugDir = string.Format(@"{0}\{1}", systemDrive, debugPath);
                        DebugLog.Start(debugMode, debugDir, debugFile);
                        break;
                }
            }

            DebugLog.Output("args:{0}", string.Join(" ", args));

            // Any -S switch lets startup continue, even one with an empty value such as a bare
            // "-S".
            if (callFrom == null)
                return false;
            DebugLog.Output("Call from {0}", callFrom);

            return true;
        }

        /// <summary>
        /// Merges the Aero theme and the Windows-7-style resources on OS 6.0 and 6.1, and Aero2
        /// with the Windows-8-style resources otherwise. The Japanese set is used only for the
        /// exact UI culture name "ja-JP", so "ja" and "en-GB" both get the English set.
        /// </summary>
        private void SetResourceDictionary()
        {
            var osVersion = Environment.OSVersion.Version;
            // Versions below 6 are rejected by throwing before any dictionary is touched.
            if (osVersion.Major < 6)
                throw new Exception();

            var curlocale = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

            var windowTheme = new ResourceDictionary();
            var windowResource = new ResourceDictionary();

            if (osVersion.Major == 6 && osVersion.Minor <= 1)
            {
                windowTheme.Source = new Uri(@"/PresentationFramework.Aero, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, ProcessorArchitecture=MSIL;component/themes/Aero.NormalColor.xaml", UriKind.Relative);
                if (curlocale == "ja-JP")
                {
                    windowResource.Source = new Uri(@"/PlusUtility;component/Resources/ResourceDictionary/win7_ja_jp.xaml", UriKind.Relative);
                }
                else
                {
                    windowResource.Source = new Uri(@"/PlusUtility;component/Resources/ResourceDictionary/win7_en_us.xaml", UriKind.Relative);
                }
            }
            else
            {
                windowTheme.Source = new Uri(@"/PresentationFramework.Aero2, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35;component/themes/aero2.normalcolor.xaml", UriKind.Relative);
                if (curlocale == "ja-JP")
                {
                    windowResource.Source = new Uri(@"/PlusUtility;component/Resources/ResourceDictionary/win8_ja_jp.xaml", UriKind.Relative);
                }
                else
                {
                    windowResource.Source = new Uri(@"/PlusUtility;component/Resources/ResourceDictionary/win8_en_us.xaml", UriKind.Relative);
                }
            }

            // Both are inserted at index 0 with the theme last, giving the order theme, app
            // resources, then any dictionaries already present. Later merged dictionaries win
            // lookups, so the app resources override the theme, and the existing dictionaries
            // override both.
            Current.Resources.MergedDictionaries.Insert(0, windowResource);
            Current.Resources.MergedDictionaries.Insert(0, windowTheme);
        }
        #endregion

        #region OverRides
        protected override void OnStartup(StartupEventArgs e)
        {
            // Hooked before any other startup step so that later UI-thread exceptions go to
            // OnDispatcherUnhandledException.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            // The IPC channel name is per user, e.g.
            // "Local\GARLATIX_AMC_MANAGER_PLUS_UTILITY-{UserName}"; client and server must build
            // the same string.
            string channelName = string.Format("{0}-{1}", localName, Environment.UserName);

            // Grants Everyone full control, so processes under other accounts can open the same
            // named mutexes.
            var security = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var mutexsecurity = new MutexSecurity();
            mutexsecurity.AddAccessRule(security);
            bool creatednew;
            // Neither mutex is owned on creation; ownership of the Local one is taken only by the
            // WaitOne below.
            _mutex = new Mutex(false, uniqueName, out creatednew, mutexsecurity);
            _localMutex = new Mutex(false, localName, out creatednew, mutexsecurity);

            // A zero timeout tests without blocking. Failure means another instance in this
            // session holds the Local mutex, so this process acts only as a client.
            if (!_localMutex.WaitOne(0, false))
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                string url = string.Format("ipc://{0}/Message", channelName);

                // Connect only builds a proxy. The InvokeHandler call is what reaches the running
                // instance, which queues the wake-up on its UI thread and returns without waiting.
                var proxy = RemotingServices.Connect(typeof(IpcMessage), url) as IpcMessage;
                if (proxy != null)
                {
                    proxy.InvokeHandler();
                }
                _mutex.Close();
                _mutex = null;
                _localMutex.Close();
                _localMutex = null;

                Shutdown();
                return;
            }

            // A launch without -S exits here, before any channel, registry entry or window is
            // created.
            if (!AnalyzeArgs(e.Args))
            {
                Shutdown();
                return;
            }

            SetResourceDictionary();

            // The channel is registered before the window exists. The handler reads
            // MainWindowHandle only when a call arrives, so it targets whatever main window the
            // process has at that moment.
            _serverChannel = new IpcServerChannel(channelName);
            ChannelServices.RegisterChannel(_serverChannel, true);
            RemotingServices.Marshal(new IpcMessage(Dispatcher, delegate
            {
                WakeupWindow(Process.GetCurrentProcess().MainWindowHandle);
            }), "Message");

            // Registry entries are written before the window is shown, on each start whose stored
            // entry version is older.
            RegistrySetting();

            var presenter = new MainWindowPresenter();
            presenter.ShowWindow();
        }

        /// <summary>
        /// Each step is null-checked because a second instance has already closed and cleared its
        /// mutexes and never created a channel. Errors from releasing or closing a mutex are
        /// ignored, so the remaining cleanup still runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (_serverChannel != null)
            {
                ChannelServices.UnregisterChannel(_serverChannel);
                _serverChannel = null;
            }
            if (_mutex != null)
            {
                try
                {
                    _mutex.ReleaseMutex();
                    _mutex.Close();
                }
                catch
                {
                }
                _mutex = null;
            }
            if (_localMutex != null)
            {
                try
                {
                    _localMutex.ReleaseMutex();
                    _localMutex.Close();
                }
                catch
                {
                }
                _localMutex = null;
            }
        }

        /// <summary>
        /// Shows the message and stack trace to the user and writes them to the debug log. It then
        /// marks the exception handled so WPF does not rethrow it, and shuts down with exit code
        /// -1.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //エラー発生の通知
            var message = string.Format("An unhandled exception occurred: {0}\r\n{1}", e.Exception.Message, e.Exception.StackTrace);
            DebugLog.Output("An unhandled exception occurred:{0}", e.Exception.Message);
            DebugLog.Output("place:{0}", e.Exception.StackTrace);
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
            Shutdown(-1);
        }
        #endregion

        #region IpcMessage内部クラス定義
        /// <summary>
        /// Remoted object published as "Message" on the server channel. A client's InvokeHandler
        /// call runs in the server process and queues MessageHandler on the server's UI dispatcher,
        /// so the handler runs on the UI thread while the remote call returns at once.
        /// </summary>
        private class IpcMessage : MarshalByRefObject
        {
            public Dispatcher Dispatcher { get; private set; }
            public IpcMessageHandler MessageHandler { get; private set; }

            public IpcMessage(Dispatcher dispatcher, IpcMessageHandler handler)
            {
                this.Dispatcher = dispatcher;
                this.MessageHandler = handler;
            }
            public void InvokeHandler()
            {
                this.Dispatcher.BeginInvoke(MessageHandler, null);
            }
            /// <summary>
            /// Returning null gives the object an unlimited lease, so it stays reachable for later
            /// launches however long the instance runs.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        private delegate void IpcMessageHandler();

        #endregion
    }
}
