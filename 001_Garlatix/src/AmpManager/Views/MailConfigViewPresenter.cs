/*
 * Presents the outgoing-mail settings page. It builds a MailConfigViewModel from the 64-bit
 * LocalMachine registry and binds it to a MailConfigView, then writes it back on Apply or reloads
 * it on Cancel. Property changes on the view model feed the Modified flag. Field validators reject
 * bad values as they are typed, and Validate checks the whole form before saving or testing. A
 * test send copies the current unsaved values into a temporary CurrentUser key, runs the external
 * mailer against that key, deletes the key and reports the mailer's exit code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Garlatix.AmpManager.Models;

namespace Garlatix.AmpManager.Views
{
    using Properties;

    public class MailConfigViewPresenter : Views.BaseViewPresenter
    {
        #region Constant variable.

        /// <summary>
        /// Mailer program started for the test send, looked up in the entry assembly's directory.
        /// </summary>
        private const string MAILER_APP = "AmcMailer.exe";

        /// <summary>
        /// Message file passed to the mailer, also resolved next to the entry assembly.
        /// </summary>
        private const string TEST_FILE = "Testmail.txt";

        /// <summary>
        /// Inclusive timeout bounds used by the field validator, Validate and the up/down buttons;
        /// the default timeout is SERVER_TIMEOUT_MIN * 6, i.e. 60.
        /// </summary>
        private const int SERVER_TIMEOUT_MAX = 600;

        private const int SERVER_TIMEOUT_MIN = 10;

        #endregion

        #region Registry path for emailer settings.

        // "Software\garlatix\AMC Manager Service\Mail"
        private const string REGISTRY_PATH_MAIL = @"SOFTWARE\garlatix\AMC Manager Service\Mail";

        /// <summary>
        /// Per-user base key; the test send writes its temporary settings under the TestMail subkey
        /// of this key.
        /// </summary>
        private const string REGISTRY_PATH_PLUGIN = @"Software\garlatix\AMC Manager\Plugin\{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}";

        private const string REGISTRY_PATH_TEST = @"TestMail";

        #endregion

        #region Registry key name for emailer settings.

        /// <summary>
        /// Written only into the temporary test key, so the test mail is addressed to the sender's
        /// own address.
        /// </summary>
        private const string KEY_TARGET_ADDRESS = @"MailToAddress";

        private const string KEY_USER_ADDRESS = @"MailFromAddress";

        private const string KEY_USER_NAME = @"MailFromName";

        private const string KEY_LOGON_ACCOUNT = @"SmtpAccount";

        /// <summary>
        /// Holds the password in the helper-encrypted form; LoadSetting decrypts it when reading.
        /// </summary>
        private const string KEY_LOGON_PASSWORD = @"SmtpPhrase";

        private const string KEY_SERVER_ADDRESS = @"SmtpServer";

        /// <summary>
        /// Port and encryption type are stored as two-byte binary values and the timeout as a
        /// DWORD.
        /// </summary>
        private const string KEY_SERVER_PORT = @"SmtpPort";

        private const string KEY_SERVER_ENC = @"SmtpEncrypt";

        private const string KEY_SERVER_TIMEOUT = @"SmtpTimeout";

        #endregion

        #region Private member variable.

        private MailConfigView _view;

        private MailConfigViewModel _viewModel;

        /// <summary>
        /// Set by any view model property change and cleared by Apply and Cancel; exposed through
        /// Modified.
        /// </summary>
        private bool _modified;

        #endregion

        #region Properties for BaseViewPresenter.

        public override string ContentName
        {
            get { return Resources.Mail_Title; }
        }

        public override BaseView ContentView
        {
            get { return _view; }
        }

        public override bool Modified
        {
            get { return _modified; }
        }

        #endregion

        #region Constructor.

        /// <summary>
        /// CreateViewModel loads the stored settings before it attaches the change handler, so the
        /// page opens unmodified; the flag is also reset here explicitly.
        /// </summary>
        public MailConfigViewPresenter(Window owner)
            : base(owner)
        {
            _viewModel = CreateViewModel();
            _view = new MailConfigView() {
                DataContext = _viewModel
            };

            _modified = false;
        }

        #endregion

        #region About registry update and load.

        /// <summary>
        /// Reads InstallPath from the service's LocalMachine key in the 64-bit view, and returns
        /// null when the key is absent or the value is not a string.
        /// </summary>
        private string GetServicePath()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey keyServ = hklm.OpenSubKey(@"SOFTWARE\garlatix\AMC Manager Service")) {
                    return (keyServ != null) ? (keyServ.GetValue("InstallPath") as string) : null;
                }
            }
        }

        #endregion

        #region About test mail send.

        /// <summary>
        /// Runs on a thread-pool thread and completes with the mailer's exit code. The view model
        /// is saved to the CurrentUser test key first, so the mailer works with the values on
        /// screen rather than the applied ones.
        /// </summary>
        private async Task<int> SendTestMailAsync()
        {
            return await Task.Run(() =>
            {
                var entryAssemblyPath = Assembly.GetEntryAssembly().Location;
                var exeTool = Path.Combine(Path.GetDirectoryName(entryAssemblyPath), MAILER_APP);
                var filePath = Path.Combine(Path.GetDirectoryName(entryAssemblyPath), TEST_FILE);
                // Path.Combine joins the two registry segments with a backslash, naming the
                // TestMail subkey of the plugin key.
                var regPath = Path.Combine(REGISTRY_PATH_PLUGIN, REGISTRY_PATH_TEST);
                
                SaveSetting(_viewModel, regPath, RegistryHive.CurrentUser);

                // The mailer gets the registry key with -u, the message file with -f and the
                // resource encoding name with -e, each quoted so that paths containing spaces stay
                // one argument.
                using (var proc = Process.Start(exeTool, "-u \"" + regPath + "\" "
                                                + "-f \"" + filePath + "\" "
                                                + "-e \"" + Resources.Mail_Encode + "\""
                 ))
                {
                    // This blocks the worker thread, not the UI. The temporary key must exist
                    // while the mailer runs, so it is deleted only after the wait.
                    proc.WaitForExit();

                    DeleteSetting(regPath, RegistryHive.CurrentUser);

                    return proc.ExitCode;
                }
            });
        }

        /// <summary>
        /// Shows a modal progress dialog while the send runs; ShowDialog blocks here until the
        /// continuation closes it.
        /// </summary>
        private void OnTestMailClick(object arg)
        {
            var progress = new ProgressDialog() {
                Title = Resources.Mail_Test_Title,
                DataContext = Resources.Mail_Test_Progress,
                Owner = Owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The continuation runs off the UI thread, so closing the dialog and showing the
            // result go through the dispatcher. A send that faulted, such as a mailer that cannot
            // be started, shows the failure message.
            SendTestMailAsync().ContinueWith(task => {
                _view.Dispatcher.Invoke(() =>
                {
                    progress.Close();
                    
                    // Exit code 0 counts as success. IsFaulted is checked first because reading
                    // Result on a faulted task throws.
                    if (!task.IsFaulted && task.Result == 0) {
                        ShowInfoMessage(Resources.Mail_Test_Success);
                    } else {
                        ShowErrorMessage(Resources.Mail_Test_Fail);
                    }
                });
            });

            progress.ShowDialog();
        }

        /// <summary>
        /// The test button is enabled only while the whole form passes Validate; the error message
        /// is discarded.
        /// </summary>
        private bool CanTestMailClick(object arg)
        {
            string errorMessage;
            return Validate(_viewModel, out errorMessage);
        }

        #endregion

        #region About numeric up/down button toggle.

        /// <summary>
        /// Each click changes the timeout by one; CanNumericButtonClick stops a click that would
        /// leave the bounds.
        /// </summary>
        private void OnNumericButtonClick(object arg)
        {
            if (arg is NumericUpDownType)
            {
                switch ((NumericUpDownType)arg)
                {
                case NumericUpDownType.Down:
                    _viewModel.TimeoutValue -= 1;
                    break;

                case NumericUpDownType.Up:
                    _viewModel.TimeoutValue += 1;
                    break;
                }
            }
        }

        /// <summary>
        /// Down is enabled only above 10 and Up only below 600, so the value can reach but not pass
        /// either bound.
        /// </summary>
        private bool CanNumericButtonClick(object arg)
        {
            if (!(arg is NumericUpDownType))
                return false;

            switch ((NumericUpDownType)arg)
            {
            case NumericUpDownType.Down:
                return _viewModel.TimeoutValue > SERVER_TIMEOUT_MIN;

            case NumericUpDownType.Up:
                return _viewModel.TimeoutValue < SERVER_TIMEOUT_MAX;

            default:
                return false;
            }
        }

        #endregion

        #region About string validation to registry save.

        /// <summary>
        /// An empty address passes this field check, so the field can start blank, but Validate
        /// still rejects it for Apply and the test button. A failure is signalled by throwing
        /// ArgumentException with the resource message.
        /// </summary>
        private void ValidateUserAddress(object value)
        {
            string strValue = value as string;
            if (!string.IsNullOrEmpty(strValue) && !strValue.IsEMailAddress()) {
                throw new ArgumentException(Resources.Mail_Error_User_Address);
            }
        }

        /// <summary>
        /// Accepts only an int from 1 to 65535; any other type, such as a string, fails.
        /// </summary>
        private void ValidateServerPort(object value)
        {
            if (value is int && ((int)value > 0 && (int)value < 65536))
                return;

            throw new ArgumentException(Resources.Mail_Error_Server_PortNumber);
        }

        /// <summary>
        /// Accepts only an int within the timeout bounds: 9 and 601 fail, while 10 and 600 pass.
        /// </summary>
        private void ValidateServerTimeout(object value)
        {
            if (value is int && ((int)value >= SERVER_TIMEOUT_MIN && (int)value <= SERVER_TIMEOUT_MAX))
                return;

            throw new ArgumentException(Resources.Mail_Error_Server_Timeout);
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, returning its message.
        /// For example, with an empty user name and port 0 only the user-name message is reported.
        /// Unlike the field validator, this rejects an empty sender address.
        /// </summary>
        private bool Validate(MailConfigViewModel viewModel, out string errorMessage)
        {
            errorMessage = null;

            if (string.IsNullOrEmpty(viewModel.UserAddress) || !viewModel.UserAddress.IsEMailAddress()) {
                errorMessage = Resources.Mail_Error_User_Address;
                return  false;
            }

            if (string.IsNullOrEmpty(viewModel.UserName)) {
                errorMessage = Resources.Mail_Error_User_Name;
                return false;
            }

            if (string.IsNullOrEmpty(viewModel.LogonAccount)) {
                errorMessage = Resources.Mail_Error_Logon_Account;
                return false;
            }

            if (string.IsNullOrEmpty(viewModel.LogonPassword)) {
                errorMessage = Resources.Mail_Error_Logon_Password;
                return false;
            }

            if (string.IsNullOrEmpty(viewModel.ServerAddress)) {
                errorMessage = Resources.Mail_Error_Server_Address;
                return false;
            }

            if (viewModel.PortNumberValue <= 0  ||  viewModel.PortNumberValue > 65535) {
                errorMessage = Resources.Mail_Error_Server_PortNumber;
                return false;
            }

            if (viewModel.TimeoutValue < SERVER_TIMEOUT_MIN || viewModel.TimeoutValue > SERVER_TIMEOUT_MAX) {
                errorMessage = Resources.Mail_Error_Server_Timeout;
                return false;
            }

            // All validation success...
            return true;
        }

        /// <summary>
        /// Writes every setting under registryPath in the given hive and creates the key if needed.
        /// The defaults point at the service's LocalMachine key, which is the one Apply uses.
        /// </summary>
        private void SaveSetting(MailConfigViewModel viewModel,
                        string registryPath = REGISTRY_PATH_MAIL,
                        RegistryHive hive = RegistryHive.LocalMachine)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (RegistryKey keyMail = baseKey.CreateSubKey(registryPath))
                {
                    // Nothing is written if the key cannot be created or opened.
                    if (null == keyMail)
                        return;

                    keyMail.SetValue(KEY_USER_ADDRESS, viewModel.UserAddress, RegistryValueKind.String);
                    keyMail.SetValue(KEY_USER_NAME, viewModel.UserName, RegistryValueKind.String);
                    keyMail.SetValue(KEY_LOGON_ACCOUNT, viewModel.LogonAccount, RegistryValueKind.String);
                    keyMail.SetValue(KEY_LOGON_PASSWORD, StringObfuscationHelper.Encrypt(viewModel.LogonPassword), RegistryValueKind.String);
                    keyMail.SetValue(KEY_SERVER_ADDRESS, viewModel.ServerAddress, RegistryValueKind.String);

                    // port number
                    byte[] bPort = BitConverter.GetBytes((ushort)viewModel.PortNumberValue);
                    // The ushort cast keeps the low 16 bits. Validate limits ports to 65535, so
                    // nothing is lost. With Windows byte order, port 25 is stored as the bytes
                    // 0x19, 0x00.
                    keyMail.SetValue(KEY_SERVER_PORT, bPort, RegistryValueKind.Binary);

                    // encrypt type
                    byte[] bEnc = BitConverter.GetBytes((ushort)viewModel.SelectedType.Value);
                    // The enum value is stored the same way; LoadSetting takes it back only if it
                    // is a defined EncryptType.
                    keyMail.SetValue(KEY_SERVER_ENC, bEnc, RegistryValueKind.Binary);

                    // timeout
                    keyMail.SetValue(KEY_SERVER_TIMEOUT, viewModel.TimeoutValue, RegistryValueKind.DWord);

                    // mail to address for administrator key
                    if (registryPath != REGISTRY_PATH_MAIL) {
                        keyMail.SetValue(KEY_TARGET_ADDRESS, viewModel.UserAddress, RegistryValueKind.String);
                    }

                    keyMail.Close();
                }
            }
        }

        /// <summary>
        /// Removes the temporary key; passing false means a missing key raises no error.
        /// </summary>
        private void DeleteSetting(string registryPath, RegistryHive hive)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                baseKey.DeleteSubKey(registryPath, false);
            }
        }

        #endregion

        #region About setting initialize and load.

        /// <summary>
        /// Used when nothing is stored: empty text fields, port 25, no encryption and a timeout of
        /// 60.
        /// </summary>
        private void InitializeSetting(MailConfigViewModel viewModel)
        {
            viewModel.UserAddress = string.Empty;
            viewModel.UserName = string.Empty;
            viewModel.LogonAccount = string.Empty;
            viewModel.LogonPassword = string.Empty;

            viewModel.ServerAddress = string.Empty;

            // default settings.
            viewModel.PortNumberValue = 25;
            viewModel.SelectedType = EncryptType.None;
            viewModel.TimeoutValue = SERVER_TIMEOUT_MIN * 6;
        }

        /// <summary>
        /// Reads the LocalMachine mail key into the view model. It runs at creation and again from
        /// Cancel to discard edits.
        /// </summary>
        private void LoadSetting(MailConfigViewModel viewModel)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey keyMail = hklm.OpenSubKey(REGISTRY_PATH_MAIL))
                {
                    string[] names;
                    // A key without the sender address value counts as never configured, so
                    // defaults are applied instead of a partial read.
                    if (null == keyMail ||
                        ((names = keyMail.GetValueNames()) != null && !names.Contains(KEY_USER_ADDRESS)))
                    {
                        InitializeSetting(viewModel);
                        return;
                    }

                    // Missing string values come back as null; only the password is turned into an
                    // empty string.
                    viewModel.UserAddress = keyMail.GetValue(KEY_USER_ADDRESS) as string;
                    viewModel.UserName = keyMail.GetValue(KEY_USER_NAME) as string;
                    viewModel.LogonAccount = keyMail.GetValue(KEY_LOGON_ACCOUNT) as string;

                    var regValue = keyMail.GetValue(KEY_LOGON_PASSWORD) as string;
                    viewModel.LogonPassword = ((regValue != null) ? StringObfuscationHelper.Decrypt(regValue) : null) ?? string.Empty;

                    viewModel.ServerAddress = keyMail.GetValue(KEY_SERVER_ADDRESS) as string;

                    byte[] bPort = keyMail.GetValue(KEY_SERVER_PORT) as byte[];
                    // Port and encryption are applied only when at least two bytes are present;
                    // otherwise the view model keeps the value it already holds.
                    if (bPort != null && bPort.Length >= 2) {
                        viewModel.PortNumberValue = BitConverter.ToUInt16(bPort, 0);
                    }

                    byte[] bEnc = keyMail.GetValue(KEY_SERVER_ENC) as byte[];
                    if (bEnc != null && bEnc.Length >= 2) {
                        int iValue = BitConverter.ToUInt16(bEnc, 0);
                        // Numbers outside EncryptType are ignored, leaving SelectedType unchanged.
                        if (Enum.IsDefined(typeof(EncryptType), iValue)) {
                            viewModel.SelectedType = (EncryptType)Enum.ToObject(typeof(EncryptType), iValue);
                        }
                    }

                    var timeout = keyMail.GetValue(KEY_SERVER_TIMEOUT);
                    if (timeout != null) {
                        // The DWORD written by SaveSetting reads back as an int.
                        viewModel.TimeoutValue = (int)timeout;
                    }
                }
            }
        }

        #endregion

        #region Initialize view model.

        /// <summary>
        /// Builds the encryption choices from every EncryptType value, wires both commands to this
        /// presenter's handlers and registers the field validators by name.
        /// </summary>
        private MailConfigViewModel CreateViewModel()
        {
            var typeSource = ((EncryptType[])Enum.GetValues(typeof(EncryptType)))
                .Select(type => new EncryptTypeModel(type)).ToList();

            var viewModel = new MailConfigViewModel()
            {
                EncryptList = typeSource,
                NumericUpDown = new RelayCommand(OnNumericButtonClick, CanNumericButtonClick),
                TestMailCommand = new RelayCommand(OnTestMailClick, CanTestMailClick)
            };

            viewModel.SetValidator(@"UserAddress", ValidateUserAddress);
            viewModel.SetValidator(@"PortNumber", ValidateServerPort);
            viewModel.SetValidator(@"Timeout", ValidateServerTimeout);

            // Loading happens before the PropertyChanged handler is attached, so the stored values
            // do not mark the page as modified.
            LoadSetting(viewModel);

            viewModel.PropertyChanged += (s, e) => { _modified = true; };

            return viewModel;
        }

        #endregion

        #region Method for Apply and Cancel action.
        
        /// <summary>
        /// On failure it shows the first validation message and leaves the registry untouched.
        /// Otherwise it saves to LocalMachine and clears the modified flag.
        /// </summary>
        public override bool Apply()
        {
            string errorMessage;
            if (!Validate(_viewModel, out errorMessage)) {
                ShowWarnMessage(errorMessage);
                return false;
            }

            SaveSetting(_viewModel, REGISTRY_PATH_MAIL, RegistryHive.LocalMachine);
            _modified = false;
            return true;
        }

        /// <summary>
        /// Reloading raises PropertyChanged, which sets _modified through the handler, so the flag
        /// must be cleared after LoadSetting, not before.
        /// </summary>
        public override void Cancel()
        {
            LoadSetting(_viewModel);
            _modified = false;
        }

        #endregion
    }
}
