/*
 * SignalR hub that relays three control messages: whichever client invokes a method, the
 * same-named call, with the host ID where given, is rebroadcast to every connected client.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Collections.Concurrent;
using System.Net.Http;

namespace Garlatix.AmcWebService
{
    [HubName("Control")]
    public class ControlHub : Hub
    {
        public void AllDeviceUpdate()
        {
            Clients.All.AllDeviceUpdate();
        }

        public void CompleteAllDeviceUpdateRequest()
        {
            Clients.All.CompleteAllDeviceUpdateRequest();
        }

        public void DeviceUpdateComplete(string hostId)
        {
            Clients.All.DeviceUpdateComplete(hostId);
        }
    }
}
