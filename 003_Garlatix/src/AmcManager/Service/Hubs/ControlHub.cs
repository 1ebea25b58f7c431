/*
 * Receives update requests from the server's Control hub and sends completion calls back.
 * HubProxyExtensions derive the hub event name from the calling method's name, so OnDeviceUpdate
 * listens for "DeviceUpdate" and OnAllDeviceUpdate for "AllDeviceUpdate". SetupCallback runs on
 * every Connect, registers both handlers, and keeps the subscriptions so Dispose can remove them.
 * Incoming strings are turned into host-id bytes and an event id, then raised as
 * DeviceUpdateRequested or AllDeviceUpdateRequested.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;

namespace Garlatix.AmcManager.Service.Hubs
{
    public static class HubProxyExtensions
    {
        /// <summary>
        /// Strips the first two characters of the caller's name, so it has to be called from a
        /// method named On plus the event name. A caller name shorter than two characters throws.
        /// </summary>
        public static IDisposable On(this IHubProxy self, Action onData, [CallerMemberName] string eventName = null)
        {
            return self.On(eventName.Substring("On".Length), onData);
        }

        public static IDisposable On<T>(this IHubProxy self, Action<T> onData, [CallerMemberName] string eventName = null)
        {
            return self.On(eventName.Substring("On".Length), onData);
        }

        public static IDisposable On<T1, T2>(this IHubProxy self, Action<T1, T2> onData, [CallerMemberName] string eventName = null)
        {
            return self.On(eventName.Substring("On".Length), onData);
        }

        /// <summary>
        /// The hub method defaults to the caller's name.
        /// </summary>
        public static Task Invoke(this IHubProxy self, [CallerMemberName] string method = null, params object[] args)
        {
            return self.Invoke(method, args);
        }
    }

    public delegate void OnDeviceUpdateRequested(byte[] hostId, long eventId);
    public delegate void OnAllDeviceUpdateRequested();

    public class ControlHub : BaseHubClient, IDisposable
    {
        private IDisposable _onDeviceUpdate;
        private IDisposable _onAllDeviceUpdate;
        public event OnDeviceUpdateRequested DeviceUpdateRequested;
        public event OnAllDeviceUpdateRequested AllDeviceUpdateRequested;

        public ControlHub() : base("Control") { }

        private IDisposable OnDeviceUpdate()
        {
            // Arguments arrive as strings. A null host id stays null, and an event id that does
            // not parse becomes 0, so (null, "abc") is raised as (null, 0).
            Action<string, string> callback = (hostId, eventId) =>
            {
                byte[] hostIdBytes;
                hostIdBytes = hostId != null ? hostId.ToEthernetBytes() : null;
                long.TryParse(eventId, out var id);

                DeviceUpdateRequested?.Invoke(hostIdBytes, id);
            };
            return Proxy.On(callback);
        }

        public IDisposable OnAllDeviceUpdate()
        {
            Action callback = () =>
            {
                AllDeviceUpdateRequested?.Invoke();
            };
            return Proxy.On(callback);
        }

        public static ControlHub CreateHub(string url)
        {
            ControlHub hub = new ControlHub();
            hub.Connect(url);
            return hub;
        }

        public void Dispose()
        {
            _onDeviceUpdate?.Dispose();
            _onAllDeviceUpdate?.Dispose();
            Disconnect();
        }

        /// <summary>
        /// Because this runs on every Connect, after a reconnect the fields hold the subscriptions
        /// on the new proxy.
        /// </summary>
        protected override void SetupCallback(IHubProxy proxy)
        {
            _onDeviceUpdate = OnDeviceUpdate();
            _onAllDeviceUpdate = OnAllDeviceUpdate();
        }

        public void DeviceUpdateComplete(byte[] hostId)
        {
            // The host id is sent as ToEthernetString text, the same form that OnDeviceUpdate
            // turns back into bytes.
            Invoke("DeviceUpdateComplete", hostId.ToEthernetString());
        }

        public void CompleteAllDeviceUpdateRequest()
        {
            // No name is given, so the base Invoke sends the caller's name,
            // "CompleteAllDeviceUpdateRequest", with no arguments.
            Invoke();
        }

        public void ErrorOccured(byte[] hostId, long eventId)
        {
            Invoke("ErrorOccured", hostId.ToEthernetString(), eventId);
        }
    }
}
