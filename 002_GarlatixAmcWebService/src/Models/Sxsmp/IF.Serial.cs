using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// RS-232C
        /// </summary>
        public static class Serial
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2134529;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>サポートの有無</summary>
                    IfEnable,

                    /// <summary>対向MasterのインターフェースIndex 本Index値で本Path内の各テーブルを紐付けます</summary>
                    MasterPort,
                }
            }
        }
    }
}
