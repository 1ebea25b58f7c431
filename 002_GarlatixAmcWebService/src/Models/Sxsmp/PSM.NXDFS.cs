using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class PSM
    {
        /// <summary>
        /// NetworX DFS Service
        /// </summary>
        public static class NXDFS
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 4215297;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>Serverとの接続状態</summary>
                    ConnectionStatus,

                    /// <summary>ServerのMAC Address</summary>
                    MACAddress,

                    /// <summary>ServerのIP Addrress</summary>
                    IPAddress,

                    /// <summary>Server Version</summary>
                    Version,


                }

                /// <summary>Status情報</summary>
                [Flags]
                public enum ConnectionStatus:int
                {
                    /// <summary>NetworkXに正常に通信できている</summary>
                    Normal = 1,

                    /// <summary>NetworkXと何かしらのエラーがあり通信できていない</summary>
                    Fatal = 2,

                    /// <summary>NetworkXとの通信を許可していない</summary>
                    Disable = 4,
                }
            }
        }
    }
}
