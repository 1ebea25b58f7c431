using System;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public static partial class System
    {
        /// <summary>
        /// SumStarSXSMP情報
        /// </summary>
        public static class Info
        {
            /// <summary>
            /// SXSMP情報
            /// </summary>
            public static class SxsmpInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1053187;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>SXSMP Version Status</summary>
                    SxsmpVersion,
                }
            }

            /// <summary>
            /// 機体情報
            /// </summary>
            public static class MachineInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1053186;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>カテゴリ</summary>
                    ProductCategory,

                    /// <summary>製品名</summary>
                    ProductName,

                    /// <summary>ファームウェア</summary>
                    FirmwareVersion,

                    /// <summary>会社名</summary>
                    CompanyName,

                    /// <summary>HostName</summary>
                    HostName,

                    /// <summary>海外仕様表記対応</summary>
                    CountryCode,

                    /// <summary>機体のステータス情報の取得URL</summary>
                    StatusInfo,

                }

                /// <summary>カテゴリ</summary>
                [Flags]
                public enum ProductCategory:uint
                {
                    /// <summary>プリントサーバ(1)</summary>
                    PrintServer = 1,

                    /// <summary>デバイスサーバ(2)</summary>
                    DeviceServer = 2,

                    /// <summary>NetDA(4)</summary>
                    NetDA = 4,

                    /// <summary>アクセスポイント(8)</summary>
                    AccessPoint = 8,

                    /// <summary>ブリッジ(16)</summary>
                    Bridge = 16,

                    /// <summary>MDS(32)</summary>
                    MDS = 32,

                    /// <summary>デバイスサーバ(SX-TPIC 後継)(64)</summary>
                    SerialDeviceServer = 64,

                    /// <summary>無線調査(128)</summary>
                    Survey = 128,

                    /// <summary>ユーティリティ(BIT30)</summary>
                    Utilites = 1 << 30,

                    /// <summary>その他(MSB)</summary>
                    Other = 1u << 31,
                }
            }

            /// <summary>
            /// SXSMPデバイス情報
            /// </summary>
            public static class ServiceInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1053189;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>特殊機能</summary>
                    SpecialFunction,
                }

                /// <summary>特殊機能</summary>
                [Flags]
                public enum SpecialFunction:uint
                {
                    /// <summary>NAS</summary>
                    NAS = 1,

                    /// <summary>MeshNetwork</summary>
                    MeshNetwork = 2,

                }
            }

            /// <summary>
            /// I/F情報
            /// </summary>
            public static class InterfaceInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1053185;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>有線インターフェース</summary>
                    WiredCount,

                    /// <summary>無線モジュール数</summary>
                    WirelessModuleCount,

                    /// <summary>VAP数</summary>
                    WirelessVapCount,

                    /// <summary>Bridgeインターフェース</summary>
                    BridgeCount,

                    /// <summary>VirtualLanインターフェース</summary>
                    VirtualLanCount,

                    /// <summary>USBポート数</summary>
                    UsbPortCount,

                    /// <summary>機体ボタン数</summary>
                    PushSwitchCount,

                    /// <summary>DIPスイッチポート数</summary>
                    DipSwitchCount,

                    /// <summary>シリアルポート数</summary>
                    SerialPortCount,

                    /// <summary>仮想シリアルポート数</summary>
                    VirtualSerialPortCount,

                    /// <summary>パラレルポート数</summary>
                    PrinterPortCount
                }
            }

            /// <summary>
            /// 各I/FのIndex情報
            /// </summary>
            public static class InterfaceIndexInfo
            {
                /// <summary>SXSMP Tags ID</summary>
                public const int TagsId = 1053188;

                /// <summary>SXSMP Tags Index</summary>
                public enum BitIndex
                {
                    /// <summary>有線インターフェースIndex情報</summary>
                    WiredIfInfo,

                    /// <summary>無線モジュールIndex情報</summary>
                    WirelessModuleIfInfo,

                    /// <summary>VAP Index情報</summary>
                    WirelessVapIfInfo,

                    /// <summary>Bridgeインターフェース</summary>
                    BridgeIfInfo,

                    /// <summary>VirtualLanインターフェース</summary>
                    VirtualLanIfInfo,

                    /// <summary>USBIndex情報</summary>
                    UsbPortIfInfo,

                    /// <summary>機体ボタンIndex情報</summary>
                    PushSwitchIfInfo,

                    /// <summary>DIPスイッチIndex情報</summary>
                    DipSwitchIfInfo,

                    /// <summary>シリアルポートIndex情報</summary>
                    SerialPortIfInfo,

                    /// <summary>仮想シリアルポートIndex情報</summary>
                    VirtualSerialPortIfInfo,

                    /// <summary>パラレルポートIndex情報</summary>
                    PrinterPortIfInfo,
                }
            }
        }
    }
}
