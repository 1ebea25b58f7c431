using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// 有線IF
        /// </summary>
        public static class Wired
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2101761;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>機能の有効/無効</summary>
                    IfEnable,

                    /// <summary>I/Fのmac Address AMCに送る場合は、6Byteごとに前を抜いて</summary>
                    MacAddress,

                    /// <summary>リンクスピード</summary>
                    LinkSpeed,
                }

                /// <summary>リンクスピード</summary>
                [Flags]
                public enum LinkSpeed:ushort
                {
                    /// <summary>LinkDown</summary>
                    LinkDown = 0,

                    /// <summary>10Base-T 半二重(1)</summary>
                    Base10T_Half = 1,

                    /// <summary>10Base-T 全二重(2)</summary>
                    Base10T_Full = 2,

                    /// <summary>100Base-Tx 半二重(4)</summary>
                    Base100TX_Half = 4,

                    /// <summary>100Base-Tx 全二重(8)</summary>
                    Base100TX_Full = 8,

                    /// <summary>1000Base-Tx 全二重(16)</summary>
                    Base1000T_Full = 16,
                }
            }

            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2102274;

                /// <summary>SXSMP Tags Index (the decoder reads no field)</summary>
                public enum BitIndex
                {
                }
            }

            /// <summary>
            /// エラー情報
            /// </summary>
            public static class ErrorStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2102275;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>LinkDown回数</summary>
                    LinkDownCount,
                }
            }
        }
    }
}
