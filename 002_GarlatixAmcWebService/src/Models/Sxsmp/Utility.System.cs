using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Utility
    {
        /// <summary>
        /// System
        /// </summary>
        public static class System
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13636097;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>製品コンポーネント&quot;SX-UPTP Driver&quot;&quot;SX-Virtual Link&quot;&quot;SX-Virtual Link for SDS&quot;&quot;SX-Virtual Link Display&quot;&quot;SX-Virtual Link Display for Edu&quot;</summary>
                    UtilityInfo,

                    /// <summary>ホストPCのログインユーザー数</summary>
                    UserIndexCount,

                    /// <summary>製品コンポーネント&quot;SX-Virtual Link for Belvovia.f&quot;</summary>
                    OEMUtilityInfo,
                }

                /// <summary>UtilityTags</summary>
                [Flags]
                public enum UtilityInfo:int
                {
                    /// <summary>SX-UPTP Driver(1)</summary>
                    SXUPTPDriver = 1,

                    /// <summary>SX-Virtual Link(2)</summary>
                    SXVirtualLink = 2,

                    /// <summary>SX-Virtual Link for SDS(4)</summary>
                    SXVirtualLinkForSDS = 4,

                    /// <summary>SX-Virtual Link Display(8)</summary>
                    SXVirtualLinkDisplay = 8,

                    /// <summary>SX-Virtual Link Display for Edu(16)</summary>
                    SXVirtualLinkDisplayForEdu = 16,

                }

                /// <summary>OEMByteTags</summary>
                [Flags]
                public enum OemUtilityInfo:int
                {
                    /// <summary>SX-Virtual Link for Belvovia(1)</summary>
                    SXVirtualLinkForBelvovia = 1,
                }
            }

            /// <summary>
            /// ユーザー情報
            /// </summary>
            public static class UserInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13636098;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>固有名詞</summary>
                    UserName,
                }
            }
        }
    }
}
