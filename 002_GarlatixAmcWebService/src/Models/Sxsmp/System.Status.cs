using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class System
    {
        /// <summary>
        /// Runtime Status
        /// </summary>
        public static class Status
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1057793;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>Cpu usage</summary>
                    CpuUtil,

                    /// <summary>Tick counter</summary>
                    TickCount,


                }
            }

            /// <summary>
            /// エラー情報
            /// </summary>
            public static class ErrorStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1057794;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>Kernel panic count</summary>
                    KernelPanicCount,

                    /// <summary>Out of memory count</summary>
                    OutOfMemoryCount,

                    /// <summary>Module error</summary>
                    ModuleError,

                }
            }
        }
    }
}
