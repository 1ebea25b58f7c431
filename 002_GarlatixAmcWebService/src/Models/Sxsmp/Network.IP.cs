using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Network
    {
        /// <summary>
        /// 基本情報
        /// </summary>
        public static class IP
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3154433;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>IPADDRESS(4byte)</summary>
                    IPAddress,

                    /// <summary>サブネットマスク(4byte)</summary>
                    Subnetmask,
                }
            }
        }
    }
}
