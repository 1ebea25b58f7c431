using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Utility
    {
        /// <summary>
        /// SVL for Serial utilities
        /// </summary>
        public static class SVLForSerial
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13648385;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>DisplayName</summary>
                    DisplayName,

                    /// <summary>Version情報</summary>
                    DisplayVersion,

                    /// <summary>Publisher</summary>
                    Publisher,

                }
            }
        }
    }
}
