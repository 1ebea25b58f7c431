using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Network
    {
        /// <summary>
        /// Mesh Network Status
        /// </summary>
        public static class Mesh
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3187201;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>MeshNetworkワーク</summary>
                    MeshId,

                    /// <summary>機能</summary>
                    Ability,
                }

                /// <summary>機能</summary>
                [Flags]
                public enum MeshAbility:byte
                {
                    /// <summary>AccessPoint</summary>
                    AccessPoint = 1,

                    /// <summary>AutoRefresh</summary>
                    AutoRefresh = 2,
                }
            }

            /// <summary>
            /// MeshNetwork接続状態
            /// </summary>
            public static class ConnectionStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3187714;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>リストの数</summary>
                    ConnectedCount,

                    /// <summary>MP MACAddress</summary>
                    MPAddressList,

                    /// <summary>RSSI Median</summary>
                    RssiList,

                    /// <summary>MetricsValue</summary>
                    MetricsList,

                    /// <summary>経路属性</summary>
                    ConnectionStatusList,

                    /// <summary>最終Tx レート</summary>
                    TxRateList,

                    /// <summary>Tx パケット数トータル</summary>
                    TxPacketList,

                    /// <summary>最終Rx レート</summary>
                    RxRateList,

                    /// <summary>Rx パケット数トータル</summary>
                    RxPacketList,
                }

                /// <summary>経路属性</summary>
                [Flags]
                public enum ConnectionAttribute:int
                {
                    /// <summary>Path Select Protocol Reserved</summary>
                    Filtered = 1,

                }
            }

            /// <summary>
            /// ルーティングテーブル情報
            /// </summary>
            public static class RouteStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3187715;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>リストの数</summary>
                    TargetCount,

                    /// <summary>宛先</summary>
                    TargetAddressList,

                    /// <summary>転送先</summary>
                    ViaAddressList,

                    /// <summary>MetricsValue</summary>
                    MetricsList,

                    /// <summary>転送Hop数</summary>
                    HopCountList,

                }
            }
        }
    }
}
