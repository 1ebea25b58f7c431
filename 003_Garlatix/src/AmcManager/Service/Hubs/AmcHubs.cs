using Microsoft.AspNet.SignalR;
using Garlatix.AmcManager.Service.Entity;
using Garlatix.AmcManager.Service.Service.Request;
using Garlatix.AmcManager.Service.ThirdPartyBridge.ServiceControl.Entity;
using Garlatix.Landerex.Service;

namespace Garlatix.AmcManager.Service.Hubs
{
    /// <summary>
    /// Devices are identified by their raw host id bytes; the second delegate targets all devices
    /// and takes no arguments.
    /// </summary>
    public delegate void OnDeviceUpdateRequested(byte[] hostId, long eventId);
    public delegate void OnAllDeviceUpdateRequested();
}
