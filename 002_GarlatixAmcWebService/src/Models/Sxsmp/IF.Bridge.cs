using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// Bridge I/F
        /// </summary>
        public static class Bridge
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2114049;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>機能の有効/無効</summary>
                    IfEnable,

                    /// <summary>I/Fのmac Address AMCに送る場合は、6Byteごとに前を抜いて</summary>
                    MacAddress,
                }
            }
        }
    }
}
