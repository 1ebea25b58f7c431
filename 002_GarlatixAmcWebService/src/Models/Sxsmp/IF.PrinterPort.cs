using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// Srpint over Port
        /// </summary>
        public static class PrinterPort
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2142721;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>サポートの有無</summary>
                    IfEnable,

                    /// <summary>PrinterName</summary>
                    PrinterName,

                    /// <summary>RAW ポート番号</summary>
                    RawPortNumber,

                    /// <summary>キュー名</summary>
                    QueueName,
                }
            }
        }
    }
}
