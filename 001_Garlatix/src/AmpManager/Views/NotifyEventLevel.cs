namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// Even Noti Event Level
    /// 重要度
    /// </summary>
    public enum NotifyEventLevel
    {
        /// <summary>
        /// The implicit values run 0, 1 and 2 in declaration order.
        /// </summary>
        Alart,

        Warn,

        Info
    }
}
