/*
 * Sends found-device notices to the server's Device hub and registers no handlers. DeviceFound
 * passes the raw byte array, which the SignalR JSON serializer writes as a Base64 string, unlike
 * the text host ids ControlHub uses.
 */
using Microsoft.AspNet.SignalR.Client;
using System;

namespace Garlatix.AmcManager.Service.Hubs
{
    public class DeviceHub : BaseHubClient, IDisposable
    {
        public DeviceHub() : base("Device") { }

        public static DeviceHub CreateHub(string url)
        {
            DeviceHub hub = new DeviceHub();
            hub.Connect(url);
            return hub;
        }

        public void Dispose()
        {
            Disconnect();
        }

        protected override void SetupCallback(IHubProxy proxy)
        {
        }

        public void DeviceFound(byte[] hostId)
        {
            Invoke("DeviceFound", hostId);
        }
    }
}
