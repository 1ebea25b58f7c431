using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class Network
    {
        /// <summary>
        /// NAS Status
        /// </summary>
        public static class NAS
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3183105;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>NAS Status Enable/Disable</summary>
                    IfEnable,
                }
            }

            /// <summary>
            /// Basic Status
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 3183618;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>StorageCount</summary>
                    StorageCount,

                    /// <summary>StorageNameList</summary>
                    StorageNameList,

                    /// <summary>ConnectionStatusList</summary>
                    ConnectionStatusList,

                    /// <summary>PartitionCountList カンマ区切りの数字 例&quot;2,4&quot; は最初のストレージは 2Partition、次のストレージは4 Partition</summary>
                    PartitionCountList,

                    /// <summary>PartitionLabelList カンマ区切りの文字列 例&quot;Samsung,Transend&quot; は最初のPartition LabelがSamsung、次のPartitionのLabel Transend</summary>
                    PartitionLabelList,

                    /// <summary>PartitionTotalSizeList </summary>
                    PartitionTotalSizeList,

                    /// <summary>PartitionUsedSizeList </summary>
                    PartitionUsedSizeList,
                }

                /// <summary>ConnectionStatus</summary>
                [Flags]
                public enum ConnectionStatus:byte
                {
                    /// <summary>Mounted</summary>
                    Mounted = 1,

                    /// <summary>Unmounted</summary>
                    Unmounted = 2,

                    /// <summary>NotConnected</summary>
                    NotConnected = 4,
                }
            }
        }
    }
}
