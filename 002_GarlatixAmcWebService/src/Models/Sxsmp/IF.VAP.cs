using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class IF
    {
        /// <summary>
        /// 仮想Wireless I/F
        /// </summary>
        public static class VAP
        {
            /// <summary>
            /// 基本情報
            /// </summary>
            public static class BasicInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2109953;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>機能の有効/無効</summary>
                    IfEnable,

                    /// <summary>I/Fのmac Address AMCに送る場合は、6Byteごとに前を抜いて</summary>
                    MacAddress,

                    /// <summary>Mbps単位</summary>
                    LinkSpeed,

                    /// <summary>AP, STA, WDS, Monitor, Mesh</summary>
                    WirelessMode,

                    /// <summary>WDSモード</summary>
                    WdsMode,

                    /// <summary>SSID(32byte)</summary>
                    Ssid,

                    /// <summary>SSIDの隠蔽</summary>
                    HiddenSsid,

                    /// <summary>WEP,WPB-PSK,WPA2-PSK,WPA/WPA2,WPA-EAP,WPA2-EAPは802.1X認証を要求 WPA2-PSK, TKIP, WPA2-PSK, AES, WPA-EAP, TKIP, WPA-EAP, AES, WPA2-EAP, TKIP, WPA2-EAP, AESはPairwiseCipher, GroupCipher両方可能な値がくる</summary>
                    AuthType,

                    /// <summary>None, Wep64, Wep128, TKIP, AES</summary>
                    EncryptType,

                    /// <summary>対応HALIndex</summary>
                    HalIndex,
                }

                /// <summary>認証方式</summary>
                [Flags]
                public enum AuthType:ushort
                {
                    /// <summary>Open</summary>
                    Open = 1,

                    /// <summary>Shared Key</summary>
                    Shared = 2,

                    /// <summary>IEEE802.1X</summary>
                    IEEE8021X = 4,

                    /// <summary>WPA 事前共有鍵</summary>
                    WPA_PSK = 8,

                    /// <summary>WPA2 事前共有鍵</summary>
                    WPA2_PSK = 16,

                    /// <summary>WPA EAP</summary>
                    WPA_EAP = 32,

                    /// <summary>WPA2 EAP</summary>
                    WPA2_EAP = 64,

                    /// <summary>WFDR2対応(128)</summary>
                    FT_PSK = 128,

                    /// <summary>WFDR2対応(256)</summary>
                    FT_EAP = 256,
                }

                /// <summary>Security</summary>
                [Flags]
                public enum EncryptType:ushort
                {
                    /// <summary>None</summary>
                    None = 1,

                    /// <summary>Wep64</summary>
                    WEP64 = 2,

                    /// <summary>Wep128</summary>
                    WEP128 = 4,

                    /// <summary>TKIP</summary>
                    TKIP = 8,

                    /// <summary>CCMP</summary>
                    AES = 16,
                }

                /// <summary>Wireless Mode</summary>
                [Flags]
                public enum WirelessMode:byte
                {
                    /// <summary>アクセスポイント</summary>
                    AccessPoint = 1,

                    /// <summary>ステーション(通信対象を探しに行く)</summary>
                    Station = 2,

                    /// <summary>アドホック機能</summary>
                    Adhoc = 4,

                    /// <summary>モニター機能(パケット解析機能用)</summary>
                    Monitor = 8,

                    /// <summary>メッシュネットワーク機能</summary>
                    Mesh = 16,
                }
            }

            /// <summary>
            /// 稼動状態
            /// </summary>
            public static class BasicStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2110466;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>子機の台数</summary>
                    StationCount,

                    /// <summary>バックスキャン回数</summary>
                    BackscanCount,


                }
            }

            /// <summary>
            /// エラー情報
            /// </summary>
            public static class ErrorStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2110467;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>LinkDown回数</summary>
                    LinkDownCount,

                    /// <summary>認証失敗回数</summary>
                    AuthFailCount,

                    /// <summary>アソシエーション失敗回数</summary>
                    AssociationFailCount,

                    /// <summary>接続処理を失敗した回数</summary>
                    ConnectFailCount,


                }
            }

            /// <summary>
            /// ステーション情報
            /// </summary>
            public static class StationStatus
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 2110468;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>接続台数</summary>
                    ConnectedCount,

                    /// <summary>接続先MACアドレスリスト</summary>
                    ConnectedAddressList,

                    /// <summary>子機のRSSIのリスト</summary>
                    ConnectedRssiList,


                }
            }
        }
    }
}
