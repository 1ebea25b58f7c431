namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// デバイスエラー発生イベントのデリゲート
    /// </summary>
    /// <param name="ethAddr">デバイスのMAC</param>
    /// <param name="errorCode">エラーコード</param>
    public delegate void DeviceErrorEventHandler(byte[] ethAddr, int errorCode);
}
