namespace Garlatix
{
    /// <summary>
    /// Decides whether a dialog is hidden for reuse or closed and released.
    /// </summary>
    public enum DialogClosingMode
    {
        /// <summary>
        /// Hide
        /// 非表示にする
        /// </summary>
        Hide,

        /// <summary>
        /// Close
        /// 開放する
        /// </summary>
        Close,
    }
}
