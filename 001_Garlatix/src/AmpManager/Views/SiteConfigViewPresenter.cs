using Microsoft.Web.Administration;
using Garlatix.AmpManager.Properties;
using System;
using System.Linq;
using System.Windows;

namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// SiteConfigViewPresenter class definition
    /// Site Configration画面のPresenter
    /// </summary>
    public class SiteConfigViewPresenter : BaseViewPresenter
    {
        /// <summary>
        /// AMCのサイト名
        /// </summary>
        private const string SITE_ADDRESS = "/Amc";
        /// <summary>
        /// AMCのファイアウォール名
        /// </summary>
        private const string SITE_FIREWALL_NAME = "Amc Web App";

        /// <summary>
        /// Site Config View
        /// View
        /// </summary>
        private SiteConfigView _view;

        /// <summary>
        /// Site Config ViewModel
        /// ViewModel
        /// </summary>
        private SiteConfigViewModel _viewModel;

        /// <summary>
        /// The value has changed
        /// 変更フラグ
        /// </summary>
        private bool _modified;

        /// <summary>
        /// AMC Site
        /// AMCのサイト
        /// </summary>
        private Site _amcSite;

        /// <summary>
        /// Titlen Content
        /// コンテンツ名
        /// </summary>
        public override string ContentName
        {
            get { return Resources.Site_Title; }
        }

        /// <summary>
        /// Title Content View
        /// コンテンツビュー
        /// </summary>
        public override BaseView ContentView
        {
            get { return _view; }
        }

        /// <summary>
        /// Get the value has changed
        /// </summary>
        public override bool Modified
        {
            get
            {
                return _modified;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">Parent Window <see cref="Window"/></param>
        public SiteConfigViewPresenter(Window owner)
            : base(owner)
        {
            //Create View
            _view = new SiteConfigView();

            //Create ViewModel and Set
            _viewModel = CreateViewModel();

            _view.DataContext = _viewModel;

            //Get AMC Site
            _amcSite = FindAmcSite();
            //Get Port Number
            _viewModel.PortNumber = GetPortNumber();

            // init
            _modified = false;
        }

        /// <summary>
        /// Get Port Number
        /// ポート番号の取得
        /// </summary>
        /// <returns>Port Number</returns>
        private int GetPortNumber()
        {
            // 0 is returned when no AMC site was found or none of its bindings has a port.
            if (_amcSite == null) { return 0; }

            // Only the first binding with a nonzero port is reported, even when the site has
            // several bindings.
            foreach (var app in _amcSite.Applications)
            {
                if (app.Path.Contains(SITE_ADDRESS))
                {
                    foreach (var binding in _amcSite.Bindings)
                    {
                        if (binding.EndPoint.Port != 0) { return binding.EndPoint.Port; }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Find install path of AMC web application
        /// AMCのインストールフォルダを見つける
        /// </summary>
        /// <returns>location of install AMC web application</returns>
        public static string FindAmcPath()
        {
            // Scans every site and returns the first virtual directory of an "/Amc" application
            // whose physical path contains "\Amc", or null when there is none.
            using (var sm = new ServerManager())
            {
                foreach (var site in sm.Sites)
                {
                    foreach (var app in site.Applications)
                    {
                        if (app.Path.Contains(SITE_ADDRESS))
                        {
                            foreach (var dir in app.VirtualDirectories)
                            {
                                Console.WriteLine("{0} in {1}", dir.PhysicalPath, app.Path);
                                // Replace turns the URL form "/Amc" into the folder form "\Amc" so
                                // it can match a physical path; Contains is case-sensitive.
                                if (dir.PhysicalPath.Contains(SITE_ADDRESS.Replace('/', '\\'))) { return dir.PhysicalPath; }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find Site that AMC use
        /// AMCが割り当てられているサイトの検索
        /// </summary>
        /// <returns>site</returns>
        private Site FindAmcSite()
        {
            // The returned Site belongs to a ServerManager that is disposed on return, so later
            // writes and state reads look the site up again by Id in a new ServerManager.
            using (var sm = new ServerManager())
            {
                foreach (var site in sm.Sites)
                {
                    foreach (var app in site.Applications)
                    {
                        if (app.Path.Contains(SITE_ADDRESS))
                        {
                            return site;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Set the Port Number
        /// ポート番号の設定
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <returns>Result of set port</returns>
        private bool SetPortNumber(int port)
        {
            using (var sm = new ServerManager())
            {
                if (_amcSite == null) { return false; }

                // First throws InvalidOperationException when no site has this Id; Apply catches
                // it and shows the save failure message.
                var target = sm.Sites.First(s => s.Id == _amcSite.Id);
                if (target == null) { return false; }

                foreach (var app in target.Applications)
                {
                    if (app.Path.Contains(SITE_ADDRESS))
                    {
                        foreach (var binding in target.Bindings)
                        {
                            // Bindings without a port are left unchanged.
                            if (binding.EndPoint.Port == 0) { continue; }

                            // BindingInformation has the form "ip:port:host", with the port in the
                            // middle part; for example "*:80:" becomes "*:8080:" for port 8080.
                            // Any other part count returns before CommitChanges, so nothing is
                            // saved.
                            var bindingInfo = binding.BindingInformation.Split(':');
                            if (bindingInfo.Length != 3) { return false; }

                            bindingInfo[1] = string.Format("{0}", port);
                            binding.BindingInformation = string.Join(":", bindingInfo);
                        }                        
                    }
                }

                // The bindings are committed before the firewall rule is touched, so an exception
                // from the firewall step leaves the new port in the IIS configuration.
                sm.CommitChanges();

                // Creates the firewall policy object from its ProgID and casts it to the interop
                // interface declared in this program.
                var firewallPolicy = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                    Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                // Item throws FileNotFoundException when no rule has this name; then no rule is changed.
                NetFwTypeLib.INetFwRule rule = null;
                try
                {
                    rule = firewallPolicy.Rules.Item(SITE_FIREWALL_NAME);
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                if(rule != null)
                {
                    Console.WriteLine("Role : {0} Protocol {1} Ports {2}", rule.Name, rule.Protocol, rule.LocalPorts);

                    // Replaces the rule's whole local port list with this single port; its other
                    // settings stay as they were.
                    rule.LocalPorts = port.ToString();
                }

                // Keeps the site object from this manager so later lookups by Id use it.
                _amcSite = target;
            }

            return true;
        }

        /// <summary>
        /// Get the Site Status.
        /// </summary>
        /// <returns>ObjectState</returns>
        private ObjectState GetSiteStatus()
        {
            // Unknown disables all three site commands, because their CanExecute checks test for
            // Started or Stopped only.
            if (_amcSite == null) { return ObjectState.Unknown; }

            using (var sm = new ServerManager())
            {
                var target = sm.Sites.First(s => s.Id == _amcSite.Id);
                if (target == null) { return ObjectState.Unknown; }

                return target.State;
            }
        }

        /// <summary>
        /// Restart site
        /// サイトの再起動
        /// </summary>
        private void OnRestartSite()
        {
            if (_amcSite == null) { return; }

            using (var sm = new ServerManager())
            {
                var target = sm.Sites.First(s => s.Id == _amcSite.Id);
                // The same site object is stopped and then started, so the new bindings are picked
                // up.
                target?.Stop();
                if (target == null) { return; }

                target.Start();
            }
        }

        /// <summary>
        /// Start site
        /// サイトの開始
        /// </summary>
        private void OnStartSite()
        {
            if (_amcSite == null) { return; }

            using (var sm = new ServerManager())
            {
                var target = sm.Sites.First(s => s.Id == _amcSite.Id);
                if (target == null) { return; }

                target.Start();
            }
        }

        /// <summary>
        /// Stop site
        /// サイトの停止
        /// </summary>
        private void OnStopSite()
        {
            if (_amcSite == null) { return; }

            using (var sm = new ServerManager())
            {
                var target = sm.Sites.First(s => s.Id == _amcSite.Id);
                if (target == null) { return; }

                target.Stop();
            }
        }

        /// <summary>
        /// Validater of port number
        /// ポート番号のバリデータ
        /// </summary>
        /// <param name="value">Port number</param>
        private void ValidatePortNumber(object value)
        {
            // Only a boxed int from 1 to 65535 passes; anything else throws ArgumentException with
            // the port error text.
            if (value is int)
            {
                int port = (int)value;
                if (0 < port && port < 65536) { return; }
            }

            throw new ArgumentException(Resources.Site_Error_PortNumber);
        }

        /// <summary>
        /// ViewModelの生成
        /// </summary>
        /// <returns>ViewModel</returns>
        private SiteConfigViewModel CreateViewModel()
        {
            // Each CanExecute asks IIS for the current state through a new ServerManager. In
            // states other than Started or Stopped, all three commands are disabled.
            var vm = new SiteConfigViewModel
            {
                RestartCommand = new RelayCommand(o => OnRestartSite(),
                    o => (GetSiteStatus() == ObjectState.Started)),
                StartCommand = new RelayCommand(o => OnStartSite(),
                    o => (GetSiteStatus() == ObjectState.Stopped)),
                StopCommand = new RelayCommand(o => OnStopSite(),
                    o => (GetSiteStatus() == ObjectState.Started)),
            };

            vm.SetValidator(nameof(vm.PortNumber), this.ValidatePortNumber);

            // If the setter raises PropertyChanged, the assignments in the constructor and in
            // Cancel also set the flag, so both clear it afterwards.
            vm.PropertyChanged += (s, e) =>
            {
                if(e.PropertyName == nameof(vm.PortNumber))
                {
                    _modified = true;
                }
            };

            return vm;
        }

        /// <summary>
        /// View Modelのポート番号をConfigに反映
        /// </summary>
        /// <returns>結果</returns>
        public override bool Apply()
        {
            bool result = false;
            try
            {
                // An out-of-range value throws here, and the first catch turns it into the port
                // error message.
                ValidatePortNumber(_viewModel.PortNumber);

                // Save the Changes of the Port Number
                result = SetPortNumber(_viewModel.PortNumber);

                if (!result)
                {
                    ShowErrorMessage(Resources.Site_SaveFail);
                }
                else if(GetSiteStatus() == ObjectState.Started)
                {
                    // Only a running site is restarted to use the new port; a stopped site stays
                    // stopped.
                    OnRestartSite();
                }
            }
            catch (ArgumentException e)
            {
                DebugLog.Output("Save Port Number : {0}", e.Message);
                ShowErrorMessage(Resources.Site_Error_PortNumber);

                result = false;
            }
            catch (Exception e)
            {
                DebugLog.Output("Save Port Number : {0}", e.Message);
                ShowErrorMessage(Resources.Site_SaveFail);

                result = false;
            }

            // The flag is cleared only on success, so a failed save still counts as a pending
            // change.
            if (result)
            {
                _modified = false;
            }
            return result;
        }

        /// <summary>
        /// Abort the Change
        /// </summary>
        public override void Cancel()
        {
            // Discard the edit state
            _viewModel.PortNumber = GetPortNumber();

            _modified = false;
        }
    }
}
