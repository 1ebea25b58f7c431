/*
 * Runs as a Windows service that links device events to SignalR hubs and answers UDP discovery.
 * OnStart subscribes to the MspServer and ServiceEventListener singletons, creates the status
 * service, and creates the Control, Error and Device hub clients against the port of the IIS site
 * that hosts /Amc. OnStop detaches all of this and releases the singletons. Listener callbacks
 * update the device status table and the event store, then push the resulting host ids or event
 * ids to the hubs. Update requests from the Control hub are tracked in _updatingList until the
 * device is found again or reports a connection error, and then completion is sent back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using Garlatix.AmcManager.Service.Entity;
using Garlatix.AmcManager.Service.Hubs;
using Garlatix.AmcManager.Service.Network;
using Garlatix.Landerex;
using Garlatix.Landerex.Service;
using static Garlatix.AmcManager.Service.Entity.EventDefines;
using static Garlatix.AmcManager.Service.Network.MspServer;
using DeviceInfo = Garlatix.Landerex.Service.ServicePipeController.DeviceInfo;
using System.IO;

namespace Garlatix.AmcManager.Service
{
    public class AmcManagerService : ServiceBase
    {
        /// <summary>
        /// Read from the 64-bit HKEY_LOCAL_MACHINE view by GetAmcManagerName and IsNotifyNotFound;
        /// both values are optional and have fallbacks.
        /// </summary>
        private const string RegistryPath = @"Software\garlatix\AMC Manager Service";
        private const string ManagerNameKey = "AMC Manager Name";
        private const string NotifyNotFoundKey = "NotifyNotFound";

        private MspServer _msp;
        private ServiceEventListener _listener;
        private DeviceStatusService _statusService;
        private ControlHub _controlHub;
        private ErrorHub _errorHub;
        private DeviceHub _deviceHub;
        /// <summary>
        /// Host ids, in ToEthernetString form, whose update was requested and not yet reported
        /// complete. The Control hub handlers fill it, and OnDeviceFound and OnDeviceError drain
        /// it. The same id can be added twice, and Remove takes out one entry at a time.
        /// </summary>
        private List<string> _updatingList;
        private IContainer components;

        public AmcManagerService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An exception here is logged and thrown on, so the service host reports that the service
        /// did not start instead of running with the fields after the failing step null.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                _msp = MspServer.Server; // this is a singleton class
                _msp.RequestReceived += OnMspRequestReceived;
                _listener = ServiceEventListener.Listener; // this is a singleton class
                _listener.DeviceFound += OnDeviceFound;
                _listener.DeviceError += OnDeviceError;
                _listener.DeviceLocationUpdated += OnDeviceLocationUpdated;
                _listener.DeviceEventOccurred += OnDeviceEventOccurred;
                _statusService = new DeviceStatusService();
                // All three hubs use the first binding port of the IIS site hosting /Amc; with no
                // such site the port is 0.
                var setting = GetIISSetting();
                // CreateHub does not fail start-up when the hub cannot be reached, because
                // BaseHubClient logs the failure and retries every five seconds.
                _controlHub = ControlHub.CreateHub(string.Format("http://localhost:{0}/Amc", setting.Item2));
                _errorHub = ErrorHub.CreateHub(string.Format("http://localhost:{0}/Amc", setting.Item2));
                _deviceHub = DeviceHub.CreateHub(string.Format("http://localhost:{0}/Amc", setting.Item2));
                // Only the Control hub delivers calls from the server side; the Error and Device
                // hubs are used only for sending.
                _controlHub.DeviceUpdateRequested += OnUpdateRequestReceived;
                _controlHub.AllDeviceUpdateRequested += OnAllUpdateRequestReceived;
                _updatingList = new List<string>();
            }
            catch(Exception ex)
            {
                DebugLog.Output($"OnStart {ex.Message}");
                DebugLog.Output(ex.StackTrace);
                throw;
            }
        }

        protected override void OnStop()
        {
            // Handlers are detached before each hub is disposed, so a late listener or hub event
            // cannot reach a disposed client. Hub fields are nulled so a repeated stop skips them.
            if(_msp != null)
            {
                _msp.RequestReceived -= OnMspRequestReceived;
            }

            if(_listener != null)
            {
                _listener.DeviceFound -= OnDeviceFound;
                _listener.DeviceError -= OnDeviceError;
                _listener.DeviceLocationUpdated -= OnDeviceLocationUpdated;
                _listener.DeviceEventOccurred -= OnDeviceEventOccurred;
            }
            if(_controlHub != null)
            {
                _controlHub.DeviceUpdateRequested -= OnUpdateRequestReceived;
                _controlHub.AllDeviceUpdateRequested -= OnAllUpdateRequestReceived;
                _controlHub.Dispose();
                _controlHub = null;
            }
            if(_errorHub != null)
            {
                _errorHub.Dispose();
                _errorHub = null;
            }
            if(_deviceHub != null)
            {
                _deviceHub.Dispose();
                _deviceHub = null;
            }
            // Null-conditional because OnStart may have thrown before the status service was
            // created.
            _statusService?.DropStatusTable();

            // release singleton objects
            MspServer.Dispose();
            ServiceEventListener.Dispose();
        }

        /// <summary>
        /// Scans every IIS site for an application whose path contains "/Amc" and reads all
        /// bindings of that site. The port comes from the first binding seen, whatever its
        /// protocol, and capability ORs UseHttp and UseHttps by protocol. Example: bindings https
        /// on 443, then http on 80, give (3, 443). With no match the result is (0, 0). If several
        /// sites match, the port still comes from the first binding seen, and capabilities are
        /// collected from all of them.
        /// </summary>
        private (uint capability, int httpPort) GetIISSetting()
        {
            int httpPort = 0;
            uint capability = 0;

            using(var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                foreach(var site in serverManager.Sites)
                {
                    foreach(var app in site.Applications)
                    {
                        // Contains, not equality, so paths such as "/AmcApi" or "/x/Amc" also
                        // match.
                        if(!app.Path.Contains("/Amc")) continue;
                        foreach(var binding in site.Bindings)
                        {
                            if(httpPort == 0)
                            {
                                httpPort = binding.EndPoint.Port;
                            }
                            if(binding.Protocol == "http")
                            {
                                capability |= (uint)MspServer.Capabilities.UseHttp;
                            }
                            if(binding.Protocol == "https")
                            {
                                capability |= (uint)MspServer.Capabilities.UseHttps;
                            }
                        }
                    }
                }
            }

            return (capability, httpPort);
        }

        /// <summary>
        /// Returns the registry name when it is a non-empty string, otherwise the machine name. If
        /// the key is missing, OpenSubKey returns null and GetValue then throws; the exception is
        /// logged and the machine name is used. A value of another type also falls back, through
        /// the as cast.
        /// </summary>
        private string GetAmcManagerName()
        {
            string amcManagerName = null;
            try
            {
                using(var root = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using(var key = root.OpenSubKey(RegistryPath))
                    {
                        amcManagerName = key.GetValue(ManagerNameKey) as string;
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.Output($"Read registry error : {e.Message}");
            }
            if(string.IsNullOrEmpty(amcManagerName))
            {
                amcManagerName = Environment.MachineName;
            }
            return amcManagerName;
        }

        /// <summary>
        /// Defaults to true. Only a DWORD value, which the registry API returns as int, can change
        /// it, and only 0 turns notifications off. A string value, a missing value or a read
        /// failure keeps 1. A negative int cast to uint stays non-zero, which means true.
        /// </summary>
        private bool IsNotifyNotFound()
        {
            uint notifyNotFound = 1;
            try
            {
                using(var root = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using(var key = root.OpenSubKey(RegistryPath))
                    {
                        if(key.GetValueNames()?.Contains(NotifyNotFoundKey) == true)
                        {
                            if(key.GetValue(NotifyNotFoundKey) is int value)
                            {
                                notifyNotFound = (uint)value;
                                DebugLog.Output("{0}:{1} Found {2}", RegistryPath, NotifyNotFoundKey, notifyNotFound);
                            }
                        }
                        else
                        {
                            DebugLog.Output("{0}:{1} NotFound", RegistryPath, NotifyNotFoundKey);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.Output($"Read registry error : {e.Message}");
            }
            return notifyNotFound != 0;
        }

        /// <summary>
        /// Runs on MspServer's receive task. Settings and name are read again for every Search, so
        /// IIS or registry changes apply without a restart. Other commands are ignored.
        /// </summary>
        private void OnMspRequestReceived(MspRequest request)
        {
            switch(request.Command)
            {
                case MspCommand.Search:
                {
                    var setting = GetIISSetting();
                    var amcManagerName = GetAmcManagerName();
                    _msp.SearchResponse(request, setting.capability, setting.httpPort, amcManagerName);
                    break;
                }
            }
        }

        /// <summary>
        /// Opens a new ServicePipeController for each call and asks it for hostId's device info.
        /// Returns false when no info comes back, when the vendor id is not 0x01, or when the
        /// product category is SVL; the device handlers stop on false.
        /// </summary>
        private bool ValidateMachineType(byte[] hostId)
        {
            var ctrlPipe = new ServicePipeController();
            if(!ctrlPipe.GetDeviceInfo(hostId, out var info) || info == null)
            {
                // No info
                return false;
            }
            if(info.Vid != 0x01  || info.InfoMac.ProductCategory == SxsmpDefines.ProductCategory.SVL)
            {
                // not Garlatix device
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order matters here. Status is recorded and CleanUp runs before any open
        /// DeviceNotFound event is resolved. Then a pending update for this device is completed.
        /// The Device hub is told last, and only when SetDeviceStatus reports sendEvent.
        /// </summary>
        private void OnDeviceFound(byte[] hostId)
        {
            bool sendEvent = false;
            if(!ValidateMachineType(hostId))
            {
                return;
            }
            _statusService.SetDeviceStatus(hostId, true, out sendEvent);

            // The interval is fetched from ServiceRegistry on every call, so a changed setting
            // takes effect on the next device event.
            _statusService.CleanUp(ServiceRegistry.GetInterval());

            var service = new EventService();
            // A DeviceNotFound event raised by OnDeviceError is closed here once the device is
            // seen again. The Error hub hears of it only when ResolveEvent returns a non-negative
            // id.
            var events = service.GetEvents(EventType.DeviceNotFound, hostId);
            if(events != null && events.Count > 0)
            {
                var eventId = service.ResolveEvent(EventType.DeviceNotFound, hostId);
                if(eventId >= 0)
                {
                    _errorHub.UpdateErrorStatus(eventId);
                }
            }

            // Finding a device ends its update: one entry is removed from _updatingList and
            // completion is sent on the Control hub.
            var mac = hostId.ToEthernetString();
            if(_updatingList.Contains(mac))
            {
                _controlHub.DeviceUpdateComplete(hostId);
                _updatingList.Remove(mac);
            }

            if(sendEvent)
            {
                _deviceHub.DeviceFound(hostId);
            }
        }

        /// <summary>
        /// async void, so the listener's call returns at the first await instead of waiting for the
        /// post. There are three outcomes. A registered device with an existing image file posts
        /// the file name and its Base64 contents. A registered device without a usable image posts
        /// nothing. An unregistered device posts an empty name and empty data. The Web API port is
        /// the IIS binding port.
        /// </summary>
        private async void OnDeviceLocationUpdated(byte[] hostId, bool isRegistered)
        {
            var dataService = new SxsmpDataService();
            var locationInfo = dataService.GetLocationInfo(hostId);
            DebugLog.Output("OnDeviceLocationUpdated {0} ImagePath {1}", hostId.ToEthernetString(), locationInfo?.ImagePath);

            var setting = GetIISSetting();
            int port = setting.httpPort;

            if(isRegistered)
            {
                if(!string.IsNullOrEmpty(locationInfo?.ImagePath) && File.Exists(locationInfo.ImagePath))
                {
                    var bytes = new byte[0];
                    string imageString = null;
                    using(var fs = new FileStream(locationInfo.ImagePath, FileMode.Open, FileAccess.Read))
                    {
                        // The whole file is read into memory before encoding; Base64 grows it by a
                        // third, so a 3000-byte image becomes a 4000-character string.
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, (int)fs.Length);
                        imageString = Convert.ToBase64String(bytes);
                    }
                    var fileName = Path.GetFileName(locationInfo.ImagePath);
                    await new WebApiService(port).PostDeviceImageAsync(new DeviceImagePostData { FileName = fileName, ImageData = imageString });
                }
            }
            else
            {
                await new WebApiService(port).PostDeviceImageAsync(new DeviceImagePostData { FileName = string.Empty, ImageData = string.Empty });
            }
        }

        /// <summary>
        /// Called from the Control hub with either a host id, or a null host id plus an event id
        /// whose host is then looked up. Example: (null, 12) asks EventService for the host of
        /// event 12. (null, -1), or an event with no host, ends without action.
        /// </summary>
        private void OnUpdateRequestReceived(byte[] hostId, long eventId)
        {
            if(hostId == null && eventId >= 0)
            {
                // fetch hostId from DB
                var eventService = new EventService();
                hostId = eventService.GetHostId(eventId);
            }

            if(hostId == null)
            {
                // hostId not found
                return;
            }

            // The id is added before the pipe request, so a device that reports in right after the
            // request is matched as updated.
            _updatingList.Add(hostId.ToEthernetString());
            var servicePipeController = new ServicePipeController();
            servicePipeController.UpdateDevice(hostId.ToEthernetString());
        }

        /// <summary>
        /// Every device in the status table is marked as updating and asked to update. Then
        /// "ff:ff:ff:ff:ff:ff" is sent once, even when the table is empty. The request's completion
        /// is sent right after the pipe calls are issued; each device still reports its own
        /// completion through OnDeviceFound or OnDeviceError.
        /// </summary>
        private void OnAllUpdateRequestReceived()
        {
            var deviceList = _statusService.GetDeviceList();
            var servicePipeController = new ServicePipeController();
            foreach(var record in deviceList)
            {
                var hostIdString = record.HostId.ToEthernetString();
                _updatingList.Add(hostIdString);
                servicePipeController.UpdateDevice(hostIdString);
            }
            servicePipeController.UpdateDevice("ff:ff:ff:ff:ff:ff");

            _controlHub.CompleteAllDeviceUpdateRequest();
        }

        /// <summary>
        /// Error codes other than 1 are ignored. A connection error marks the device not found and
        /// runs CleanUp. A DeviceNotFound event is registered only if the device still has a status
        /// row afterwards and IsNotifyNotFound allows it. A pending update for the device also ends
        /// here and is reported complete.
        /// </summary>
        private void OnDeviceError(byte[] hostId, int errorCode)
        {
            // 1:Connection Error
            if(errorCode == 1)
            {
                _statusService.SetDeviceStatus(hostId, false, out var sendEvent);
                _statusService.CleanUp(ServiceRegistry.GetInterval());

                // A null result means no row is left for the device, and then no event is raised.
                var result = _statusService.GetDeviceStatus(hostId);
                if(result != null && IsNotifyNotFound())
                {
                    var service = new EventService();
                    var eventId = service.RegistNewEvent(EventDefines.EventType.DeviceNotFound, hostId);
                    if(eventId >= 0)
                    {
                        _errorHub.AddErrorItem(eventId);
                    }
                }

                var mac = hostId.ToEthernetString();
                if(_updatingList.Contains(mac))
                {
                    _controlHub.DeviceUpdateComplete(hostId);
                    _updatingList.Remove(mac);
                }
            }
        }

        private void OnDeviceEventOccurred(byte[] hostId, int eventType, bool isOccurred)
        {
            // Enum.ToObject accepts any int, so a value with no EventType member is passed on
            // unchanged to EventService.
            var type = (EventType)Enum.ToObject(typeof(EventType), eventType);

            if(!ValidateMachineType(hostId))
            {
                return;
            }

            // Devices without a status row are ignored, except for DeviceFirstDetected, which is
            // let through without a row.
            var result = _statusService.GetDeviceStatus(hostId);
            if(result == null && type != EventType.DeviceFirstDetected)
            {
                return;
            }

            var service = new EventService();
            long eventId = -1;
            // When isOccurred is true, a new event is registered and AddErrorItem is sent; when
            // false, the open event of this type is resolved and UpdateErrorStatus is sent. A
            // negative id from EventService means nothing is sent.
            if(isOccurred)
            {
                // regist new error
                eventId = service.RegistNewEvent(type, hostId);
                if(eventId >= 0)
                {
                    // send event to application
                    _errorHub.AddErrorItem(eventId);
                }
            }
            else
            {
                // error resolved
                eventId = service.ResolveEvent(type, hostId);
                if(eventId >= 0)
                {
                    _errorHub.UpdateErrorStatus(eventId);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is the name ServiceBase.Run registers with the service control manager;
        /// CanShutdown asks the manager to notify this service at system shutdown.
        /// </summary>
        private void InitializeComponent()
        {
            CanShutdown = true;
            ServiceName = "AmcManagerService";
        }
    }
}
