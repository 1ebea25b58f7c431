using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// Hardware Abstract Layer
        /// </summary>
        public static class HAL
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2105857;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>機能の有効/無効</summary>
                    IfEnable,

                    /// <summary>I/Fのmac Address AMCに送る場合は、6Byteごとに前を抜いて</summary>
                    MacAddress,

                    /// <summary>Individual: IEEE802.11 a,b,g,n,ac Coexistence: a,b,g,nの混在で出て来ます AP,STAの場合はモード</summary>
                    IEEEMode,

                    /// <summary>チャンネル</summary>
                    Channel,

                    /// <summary>拡張チャンネル</summary>
                    ExChannel,

                    /// <summary>チャンネル帯域幅</summary>
                    ChannelWidth,
                }

                /// <summary>IEEEMode</summary>
                [Flags]
                public enum WirelessMode:ushort
                {
                    /// <summary>802.11B(1)</summary>
                    IEEE80211_B = 1,

                    /// <summary>802.11G(2)</summary>
                    IEEE80211_G = 2,

                    /// <summary>802.11A(4)</summary>
                    IEEE80211_A = 4,

                    /// <summary>802.11N(8)</summary>
                    IEEE80211_N = 8,

                    /// <summary>802.11AC(16)</summary>
                    IEEE80211_AC = 16,

                }

                /// <summary>Bwmode</summary>
                [Flags]
                public enum ChannelWidth:ushort
                {
                    /// <summary>20MHzのみ、OFDM、CCK(1)</summary>
                    Legacy = 1,

                    /// <summary>20MHz固定幅(2)</summary>
                    HT20 = 2,

                    /// <summary>40MHz固定幅(4)</summary>
                    HT40 = 4,

                    /// <summary>VHT固定幅(8)</summary>
                    VHT20 = 8,

                    /// <summary>VHT固定幅(16)</summary>
                    VHT40 = 16,

                    /// <summary>VHT固定幅(32)</summary>
                    VHT80 = 32,

                    /// <summary>VHT固定幅(64)</summary>
                    VHT160 = 64,
                }
            }

            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2106370;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>受信ビーコンRSSI</summary>
                    BeaconRssi,

                    /// <summary>最後に受信したデータフレームRSSI</summary>
                    DataRssi,

                    /// <summary>NoiseFloor</summary>
                    NoiseFloor,

                    /// <summary>DFSレーダ検知回数</summary>
                    DfsRadarCount,

                    /// <summary>DFSレーダ検知Unixtime</summary>
                    DfsRadarDetect,


                }
            }

            /// <summary>
            /// エラー情報
            /// </summary>
            public static class ErrorStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2106371;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>CRCエラー回数</summary>
                    CrcErrorCount,

                    /// <summary>PHYエラー回数</summary>
                    PhyErrorCount,

                    /// <summary>受信ビーコンの消滅</summary>
                    BeaconMiss,

                    /// <summary>ビーコンのスタック</summary>
                    BeaconStack,

                    /// <summary>チップリセット回数</summary>
                    ChipReset,

                    /// <summary>WPSSetup エラー回数</summary>
                    WpsSetupError,


                }
            }
        }
    }
}
