using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// USB device
        /// </summary>
        public static class USB
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2122241;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>サポートの有無</summary>
                    IfEnable,
                }
            }

            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2122754;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>接続台数</summary>
                    ConnectedCount,

                    /// <summary>デバイス名リスト</summary>
                    DeviceNameList,

                    /// <summary>ベンダー名リスト</summary>
                    ManufactureNameList,

                    /// <summary>接続速度リスト</summary>
                    USBSpeedList,

                    /// <summary>接続IP</summary>
                    ConnectedPCList,

                    /// <summary>接続時間</summary>
                    DurationList,
                }

                /// <summary>接続速度</summary>
                [Flags]
                public enum USBSpeed:int
                {
                    /// <summary>ロー(1.5M)(1)</summary>
                    LowSpeed = 1,

                    /// <summary>フル(12M)(2)</summary>
                    FullSpeed = 2,

                    /// <summary>ハイ(480M)(4)</summary>
                    HighSpeed = 4,

                    /// <summary>スーパー(8)</summary>
                    SuperSpeed = 8,
                }
            }
        }
    }
}
