/*
 * Enumerates twelve notifiable event kinds valued 0 to 11 in declared order, so reordering members
 * renumbers them.
 */
namespace Garlatix.AmpManager.Views
{
    public enum NotifyEventType
    {
        DeviceNotFound,
        NoiseFloorOver,
        CrcErrorOccured,
        HighCpuUtilization,
        TooManyStations,
        ExcessiveCommunication,
        DetectDfsMove,
        DetectOpenAp,
        FirmwareChanged,
        SettingChanged,
        SettingDefaulted,
        DeviceFirstDetected,
    }
}
