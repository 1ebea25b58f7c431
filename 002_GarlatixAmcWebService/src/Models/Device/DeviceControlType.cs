namespace Garlatix.AmcWebService.Models.Device {
    /// <summary>
    /// コントロール内容
    /// </summary>
    public enum DeviceControlType: int {
        /// <summary>
        /// アップデート
        /// </summary>
        Update = 1,
    }
}
