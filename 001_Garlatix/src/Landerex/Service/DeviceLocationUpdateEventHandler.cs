namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// デバイス設置場所変更イベントのデリゲート
    /// </summary>
    /// <param name="ethAddr">デバイスMAC</param>
    /// <param name="isRegistered">true：登録、false：解除</param>
    public delegate void DeviceLocationUpdateEventHandler(byte[] ethAddr, bool isRegistered);
}
