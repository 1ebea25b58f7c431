namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// デバイス発見イベントのデリゲート
    /// </summary>
    /// <param name="ethAddr">デバイスのMAC</param>
    public delegate void DeviceFoundEventHandler(byte[] ethAddr);
}
