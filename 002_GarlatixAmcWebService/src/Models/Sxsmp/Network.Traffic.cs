using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Network
    {
        /// <summary>
        /// トラフィック
        /// </summary>
        public static class Traffic
        {
            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3150850;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>受信パケット受信数(括弧内ユニット)</summary>
                    RxPacketCount,

                    /// <summary>受信バイト受信数(括弧内ユニット)</summary>
                    RxByteCount,

                    /// <summary>送信パケット受信数(括弧内ユニット)</summary>
                    TxPacketCount,

                    /// <summary>送信バイト受信数(括弧内ユニット)</summary>
                    TxByteCount,


                }
            }

            /// <summary>
            /// エラー情報
            /// </summary>
            public static class ErrorStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3150851;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>受信エラーパケット受信数(括弧内ユニット)</summary>
                    RxErrorPacketCount,

                    /// <summary>受信エラーバイト受信数(括弧内ユニット)</summary>
                    RxErrorByteCount,

                    /// <summary>送信エラーパケット受信数(括弧内ユニット)</summary>
                    TxErrorPacketCount,

                    /// <summary>送信エラーバイト受信数(括弧内ユニット)</summary>
                    TxErrorByteCount,


                }
            }
        }
    }
}
