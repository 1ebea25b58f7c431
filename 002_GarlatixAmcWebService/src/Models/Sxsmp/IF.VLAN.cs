/*
 * Holds the SXSMP tag ID and field index order for a VLAN interface's basic information, and the
 * flag values a VLANType field can carry. BitIndex members count up from 0, so VLANType is 3.
 */
using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// VLAN I/F
        /// </summary>
        public static class VLAN
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2118145;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>機能の有効/無効</summary>
                    IfEnable,

                    /// <summary>VLANId</summary>
                    VLANId,

                    /// <summary>VAPIndex</summary>
                    VAPIndex,

                    /// <summary>VLAN認証タイプ</summary>
                    VLANType,
                }

                /// <summary>VLANタイプ</summary>
                [Flags]
                public enum VLANType:int
                {
                    /// <summary>
                    /// Bit value 1, a power of two, so it can be OR-ed with Native.
                    /// </summary>
                    Managed = 1,

                    /// <summary>
                    /// Bit value 2; Managed | Native gives 3.
                    /// </summary>
                    Native = 2,
                }
            }
        }
    }
}
