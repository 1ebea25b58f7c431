using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// SX-VSP over COM ポート(Serial Device)
        /// </summary>
        public static class VSP
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2138625;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>サポートの有無</summary>
                    IfEnable,

                    /// <summary>SerialポートIFIndex</summary>
                    SerialIfIndex,

                    /// <summary>Port名</summary>
                    PortName,

                    /// <summary>通信速度</summary>
                    BaudRate,

                    /// <summary>キャラクタービット</summary>
                    Charabit,

                    /// <summary>パリティ</summary>
                    Parity,

                    /// <summary>ストップビット</summary>
                    Stopbit,

                    /// <summary>フロー制御</summary>
                    FlowControl,
                }

                /// <summary>キャラクタービット</summary>
                [Flags]
                public enum Charabit:int
                {
                    /// <summary>Chara8</summary>
                    Chara8 = 1,

                    /// <summary>Chara7</summary>
                    Chara7 = 2,

                    /// <summary>Chara6</summary>
                    Chara6 = 4,

                    /// <summary>Chara5</summary>
                    Chara5 = 8,


                }

                /// <summary>フロー制御</summary>
                [Flags]
                public enum FlowControl:int
                {
                    /// <summary> なし </summary>
                    None = 1,

                    /// <summary>XON/XOFF</summary>
                    XONXOFF = 2,

                    /// <summary>RTS/CTS</summary>
                    RTSCTS = 4,

                    /// <summary>DTR/DSR</summary>
                    DTRDSR = 8,


                }

                /// <summary>パリティ</summary>
                [Flags]
                public enum ParityType:int
                {
                    /// <summary>none</summary>
                    None=1,


                    /// <summary>odd</summary>
                    Odd=2,

                    /// <summary>even</summary>
                    Even=4,

                    /// <summary>mark</summary>
                    Mark=8,

                    /// <summary>space</summary>
                    Space=16,
                }

                /// <summary>ストップビット</summary>
                [Flags]
                public enum Stopbit:int
                {
                    /// <summary>stopBitOne</summary>
                    StopbitOne = 1,

                    /// <summary>stopBitTwo</summary>
                    StopbitTwo = 2,

                    /// <summary>stopBitOneHalf</summary>
                    StopbitOneHalf = 4,


                }
            }

            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2139138;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>ネットワーク送信フロー制御 フロー制御した時間</summary>
                    NetworkTxFlowControl,

                    /// <summary>ネットワーク受信フロー制御 フロー制御した時間</summary>
                    NetworkRxFlowControl,

                    /// <summary>シリアル送信フロー制御 フロー制御した時間</summary>
                    SerialTxFlowControl,

                    /// <summary>シリアル受信フロー制御 フロー制御した時間</summary>
                    SerialRxFlowControl,

                    /// <summary>COMPort Open状態</summary>
                    COMPortStatus,


                }

                /// <summary>フロー制御</summary>
                public enum FlowStatus:int
                {
                    /// <summary>解除</summary>
                    Resume,

                    /// <summary>制限中</summary>
                    Suspend,


                }

                /// <summary>COM Port 状態</summary>
                public enum ComPortStatus:int
                {
                    /// <summary>Open</summary>
                    Open,

                    /// <summary>Close</summary>
                    Close,


                }
            }
        }
    }
}
