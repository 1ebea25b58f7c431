/*
 * Declares device event callback types; each receives the device's Ethernet address as bytes plus
 * the event's own arguments.
 */
namespace Garlatix.Landerex.Service
{
    public delegate void DeviceFoundEventHandler(byte[] ethAddr);
    public delegate void DeviceErrorEventHandler(byte[] ethAddr, int errorCode);
    public delegate void DeviceEventOccurredHandler(byte[] ethAddr, int eventType, bool isOccurred);
    public delegate void DeviceLocationUpdateEventHandler(byte[] ethAddr, bool isRegistered);
}
