using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Utility
    {
        /// <summary>
        /// SVL for Belvovia utilities
        /// </summary>
        public static class SVLForBelvovia
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13894145;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>DisplayName</summary>
                    DisplayName,

                    /// <summary>Version</summary>
                    DisplayVersion,

                    /// <summary>Publisher</summary>
                    Publisher,
                }
            }

            /// <summary>
            /// 実行状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13894658;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>SVL for Belvovia utility名</summary>
                    SVLName,
                }
            }
        }
    }
}
