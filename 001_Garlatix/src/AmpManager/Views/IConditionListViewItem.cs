namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// Event Notify Condition List View Item Definition.
    /// イベント通知条件リスト表示項目インタフェース定義
    /// </summary>
    public interface IConditionListViewItem
    {
        #region Publics

        /// <summary>
        /// Has threshold
        /// 閾値の有無
        /// </summary>
        bool HasThreshold { get; }

        #endregion
    }
}
