using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Utility
    {
        /// <summary>
        /// Driver Utilities
        /// </summary>
        public static class Driver
        {
            /// <summary>
            /// それぞれのドライババージョン情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13640193;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>SX/UPTP</summary>
                    SXUPTPName,

                    /// <summary>SX/UPTP version</summary>
                    SXUPTPVersion,

                    /// <summary>SX/SPE</summary>
                    SXSPEName,

                    /// <summary>SX/SPE version</summary>
                    SXSPEVersion,

                    /// <summary>DisplayLink</summary>
                    DisplayLinkName,

                    /// <summary>DisplayLink version</summary>
                    DisplayLinkVersion
                }
            }

            /// <summary>
            /// SX/SPEに対する接続情報
            /// </summary>
            public static class SXSPEConnectionStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 13640707;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>リストの数</summary>
                    ConnectedCount,

                    /// <summary>接続相手のネットワークI/FのMACアドレス</summary>
                    EthernetAddressList,

                    /// <summary>接続相手のネットワークI/FのIP Address</summary>
                    IPAddressList,

                    /// <summary>接続相手の仮象COMポート名</summary>
                    COMPortList,

                    /// <summary>デバイスの名前</summary>
                    DeviceNameList,
                }
            }
        }
    }
}
