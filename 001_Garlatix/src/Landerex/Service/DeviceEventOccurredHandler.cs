namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// デバイスイベント発生イベントのデリゲート
    /// </summary>
    /// <param name="ethAddr">デバイスのMAC</param>
    /// <param name="eventType">イベント種別</param>
    /// <param name="isOccurred">true：発生、false：解消</param>
    public delegate void DeviceEventOccurredHandler(byte[] ethAddr, int eventType, bool isOccurred);
}
