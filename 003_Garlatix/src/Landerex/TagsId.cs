/*
 * Names the 32-bit tag ids that select blocks of device data, grouped by area in nested classes.
 * Read in hex, an id such as 0x00201a01 has a four-digit prefix shared by its area (0020 here), a
 * digit shared by its class, a nibble that FilterMask tests, and a two-digit member number.
 * SxsmpContext formats an id as six hex digits into the name of the table that stores that tag's
 * rows, so 0x00201a01 is kept in TagsID201a01Table.
 */
using System;

namespace Garlatix.Landerex
{
    public static class TagsId
    {
        /// <summary>
        /// FilterMask keeps bits 9 to 11, and the result equals one of the Filter constants.
        /// Example: Wired.Context 0x00201a01 masked gives 0x00000a00, FilterCtx. Across the ids
        /// shown, constants named Ctx or Context give FilterCtx, Cfg or Config give FilterCfg, Info
        /// gives FilterInfo, Basic and Error give FilterSt, and Control gives FilterCtrl.
        /// </summary>
        public const UInt32 FilterMask = 0x00000E00u;
        public const UInt32 FilterCtrl = 0x00000000u;
        public const UInt32 FilterInfo = 0x00000200u;
        public const UInt32 FilterSt   = 0x00000400u;
        public const UInt32 FilterStEx = 0x00000600u;
        public const UInt32 FilterStSp = 0x00000800u;
        public const UInt32 FilterCtx  = 0x00000A00u;
        public const UInt32 FilterCfg  = 0x00000C00u;

        /// <summary>
        /// IF ids all start 0x0020, and the next digit is per class: Wired 1, HAL 2, VAP 3, Bridge
        /// 4, VLAN 5, USB 6, PushSW 7, DIPSW 8, Serial 9, VSP a, PrinterPort b.
        /// </summary>
        public static class IF
        {
            public static class Wired
            {
                /// <summary>
                /// Within a class, Basic is member 02 and Error member 03 under the same nibble 4,
                /// so the two ids differ only in their last digit.
                /// </summary>
                public const UInt32 Info       = 0x00201201u;
                public const UInt32 Basic      = 0x00201402u;
                public const UInt32 Error      = 0x00201403u;
                public const UInt32 Context    = 0x00201a01u;
                public const UInt32 Config     = 0x00201c01u;
                /// <summary>
                /// Ctx and Cfg ids come in pairs sharing the member number: SecurityCtx 0x00201a02
                /// and SecurityCfg 0x00201c02 differ only in the a or c nibble.
                /// </summary>
                public const UInt32 SecurityCtx= 0x00201a02u;
                public const UInt32 SecurityCfg= 0x00201c02u;
                public const UInt32 VlanCtx    = 0x00201a03u;
                public const UInt32 VlanCfg    = 0x00201c03u;
            }

            public static class VAP
            {
                /// <summary>
                /// VAP also carries Station, 0x00203404, the fourth member under nibble 4, so it
                /// masks to FilterSt like Basic and Error.
                /// </summary>
                public const UInt32 Info         = 0x00203201u;
                public const UInt32 Basic        = 0x00203402u;
                public const UInt32 Error        = 0x00203403u;
                public const UInt32 Station      = 0x00203404u;
                public const UInt32 Context      = 0x00203a01u;
                public const UInt32 Config       = 0x00203c01u;
                public const UInt32 SecurityCtx  = 0x00203a02u;
                public const UInt32 SecurityCfg  = 0x00203c02u;
                public const UInt32 EapCtx       = 0x00203a03u;
                public const UInt32 EapCfg       = 0x00203c03u;
                public const UInt32 RoamingCtx   = 0x00203a04u;
                public const UInt32 RoamingCfg   = 0x00203c04u;
                public const UInt32 VlanCtx      = 0x00203a07u;
                public const UInt32 VlanCfg      = 0x00203c07u;
            }

            public static class Bridge
            {
                public const UInt32 Info       = 0x00204201u;
                public const UInt32 Basic      = 0x00204402u;
                public const UInt32 Error      = 0x00204403u;
                public const UInt32 Context    = 0x00204a01u;
                public const UInt32 Config     = 0x00204c01u;
            }

            public static class PushSW
            {
                public const UInt32 Context    = 0x00207a01u;
                public const UInt32 Config     = 0x00207c01u;
            }

            /// <summary>
            /// DIPSW.Basic is member 01, while Basic is 02 in Wired, VAP, Bridge, USB, VLAN, HAL
            /// and VSP, so member numbers are per class and cannot be derived from the name.
            /// </summary>
            public static class DIPSW
            {
                public const UInt32 Basic      = 0x00208401u;
            }

            public static class USB
            {
                public const UInt32 Info       = 0x00206201u;
                public const UInt32 Basic      = 0x00206402u;
                public const UInt32 Context    = 0x00206a01u;
                public const UInt32 Config     = 0x00206c01u;
            }

            public static class VLAN
            {
                public const UInt32 Info       = 0x00205201u;
                public const UInt32 Basic      = 0x00205402u;
                public const UInt32 Error      = 0x00205403u;
                public const UInt32 Context    = 0x00205a01u;
                public const UInt32 Config     = 0x00205c01u;
            }

            public static class HAL
            {
                /// <summary>
                /// Control has nibble 0 and masks to FilterCtrl; among the IF ids it is the only
                /// one that does.
                /// </summary>
                public const UInt32 Control    = 0x00202001u;
                public const UInt32 Info       = 0x00202201u;
                public const UInt32 Basic      = 0x00202402u;
                public const UInt32 Error      = 0x00202403u;
                public const UInt32 Context    = 0x00202a01u;
                public const UInt32 Config     = 0x00202c01u;
                /// <summary>
                /// Each HAL feature takes one member number shared by its Ctx and Cfg ids, running
                /// from 02 for Qos to 07 for Wds.
                /// </summary>
                public const UInt32 QosCtx     = 0x00202a02u;
                public const UInt32 QosCfg     = 0x00202c02u;
                public const UInt32 RateCtx    = 0x00202a03u;
                public const UInt32 RateCfg    = 0x00202c03u;
                public const UInt32 AdhocCtx   = 0x00202a04u;
                public const UInt32 AdhocCfg   = 0x00202c04u;
                public const UInt32 WdCtx      = 0x00202a05u;
                public const UInt32 WdCfg      = 0x00202c05u;
                public const UInt32 WpsCtx     = 0x00202a06u;
                public const UInt32 WpsCfg     = 0x00202c06u;
                public const UInt32 WdsCtx     = 0x00202a07u;
                public const UInt32 WdsCfg     = 0x00202c07u;
            }

            public static class Serial
            {
                public const UInt32 Info       = 0x00209201u;
                public const UInt32 Context    = 0x00209a01u;
                public const UInt32 Config     = 0x00209c01u;
                public const UInt32 TimingCtx  = 0x00209a02u;
                public const UInt32 TimingCfg  = 0x00209c02u;
                public const UInt32 ChangeCtx  = 0x00209a03u;
                public const UInt32 ChangeCfg  = 0x00209c03u;
            }

            public static class VSP
            {
                public const UInt32 Info       = 0x0020a201u;
                public const UInt32 Basic      = 0x0020a402u;
                public const UInt32 Context    = 0x0020aa01u;
                public const UInt32 Config     = 0x0020ac01u; 
            }

            public static class PrinterPort
            {
                /// <summary>
                /// PrinterPort has only an Info id, member 01 under nibble 2.
                /// </summary>
                public const UInt32 Info       = 0x0020b201u;
            }
        }

        /// <summary>
        /// System ids start 0x0010, and the next digit is per class: Info 1, Status 2, Config 3,
        /// Control 4.
        /// </summary>
        public static class System
        {
            public static class Info
            {
                /// <summary>
                /// These ids share nibble 2 and differ only in their member number, 01 to 05.
                /// </summary>
                public const UInt32 Interface     = 0x00101201u;
                public const UInt32 MachineInfo   = 0x00101202u;
                public const UInt32 SmpInfo       = 0x00101203u;
                public const UInt32 IfIndexList   = 0x00101204u;
                public const UInt32 ServiceInfo   = 0x00101205u;
            }

            public static class Status
            {
                public const UInt32 Basic     = 0x00102401u;
                /// <summary>
                /// Error here is member 02 directly after Basic 01, whereas the IF classes number
                /// Basic 02 and Error 03.
                /// </summary>
                public const UInt32 Error     = 0x00102402u;
            }

            public static class Control
            {
                /// <summary>
                /// Both ids have nibble 0 and mask to FilterCtrl.
                /// </summary>
                public const UInt32 System     = 0x00104001u;
                public const UInt32 Firmware   = 0x00104002u;
            }

            public static class Config
            {
                /// <summary>
                /// This class holds both Ctx and Cfg ids; the a or c nibble, not the class name, is
                /// what FilterMask tells apart.
                /// </summary>
                public const UInt32 BaseCtx     = 0x00103a01u;
                public const UInt32 BaseCfg     = 0x00103c01u;
                public const UInt32 LogCtx      = 0x00103a02u;
                public const UInt32 LogCfg      = 0x00103c02u;
            }
        }

        /// <summary>
        /// PSM ids start 0x0040 followed by the class digit (StationBridge 1, NetDA 2, SDS 3, UDS
        /// 4); ETC ids instead start 0x004f and carry e in that place.
        /// </summary>
        public static class PSM
        {
            public static class StationBridge
            {
                /// <summary>
                /// Control 0x00401001 has nibble 0 and masks to FilterCtrl, like the Control ids in
                /// HAL and System.
                /// </summary>
                public const UInt32 Control    = 0x00401001u;
                public const UInt32 Context    = 0x00401a01u;
                public const UInt32 Config     = 0x00401c01u;
                public const UInt32 NetworkCtx = 0x00401a02u;
                public const UInt32 NetworkCfg = 0x00401c02u;
            }

            public static class NetDA
            {
                public const UInt32 Context    = 0x00402a01u;
                public const UInt32 Config     = 0x00402c01u;
                public const UInt32 HiddenCtx  = 0x00402a02u;
                public const UInt32 HiddenCfg  = 0x00402c02u;
            }

            public static class UDS
            {
                public const UInt32 Context    = 0x00404a01u;
                public const UInt32 Config     = 0x00404c01u;
                public const UInt32 SecurityCtx= 0x00404a02u;
                public const UInt32 SecurityCfg= 0x00404c02u;
            }

            public static class SDS
            {
                public const UInt32 Context    = 0x00403a01u;
                public const UInt32 Config     = 0x00403c01u;
                public const UInt32 ServiceCtx = 0x00403a02u;
                public const UInt32 ServiceCfg = 0x00403c02u;
                public const UInt32 OtherCtx   = 0x00403a03u;
                public const UInt32 OtherCfg   = 0x00403c03u;
            }

            public static class ETC
            {
                /// <summary>
                /// With 0x004fea01 masked by FilterMask the e is dropped and 0x00000a00, FilterCtx,
                /// remains, the same as for the other Ctx ids.
                /// </summary>
                public const UInt32 LoggingCtx  = 0x004fea01u;
                public const UInt32 LoggingCfg  = 0x004fec01u;
                public const UInt32 SecurityCtx = 0x004fea02u;
                public const UInt32 SecurityCfg = 0x004fec02u;
                public const UInt32 WebCtx      = 0x004fea03u;
                public const UInt32 WebCfg      = 0x004fec03u;
            }
        }

        /// <summary>
        /// Net tags start with 0x0030; the next digit is per class: Traffic 1, IP 2, Service 5, MAC
        /// 6, VLAN 7, SNMP 8, NAS 9, Mesh a.
        /// </summary>
        public static class Net
        {
            public static class Traffic
            {
                /// <summary>
                /// 0X and 0x are the same C# hex prefix, so these values compare equal to
                /// lowercase-prefixed ones.
                /// </summary>
                public const UInt32 Basic       = 0X00301402u;
                public const UInt32 Error       = 0X00301403u;
            }

            public static class Service
            {
                public const UInt32 Context     = 0X00305a01u;
                public const UInt32 Config      = 0X00305c01u;
                public const UInt32 SecurityCtx = 0X00305a02u;
                public const UInt32 SecurityCfg = 0X00305c02u;
                public const UInt32 ServerCtx   = 0X00305a03u;
                public const UInt32 ServerCfg   = 0X00305c03u;
                public const UInt32 ConnectCtx  = 0X00305a04u;
                public const UInt32 ConnectCfg  = 0X00305c04u;
            }

            public static class IP
            {
                public const UInt32 Info        = 0X00302201u;
                public const UInt32 Basic       = 0X00302402u;
                public const UInt32 Context     = 0X00302a01u;
                public const UInt32 Config      = 0X00302c01u;
                public const UInt32 SecurityCtx = 0X00302a02u;
                public const UInt32 SecurityCfg = 0X00302c02u;
            }

            public static class MAC
            {
                public const UInt32 SecurityCtx = 0X00306a01u;
                public const UInt32 SecurityCfg = 0X00306c01u;
            }

            public static class VLAN
            {
                public const UInt32 Context     = 0X00307a01u;
                public const UInt32 Config      = 0X00307c01u;
            }

            public static class NAS
            {
                public const UInt32 Info        = 0X00309201u;
                public const UInt32 Basic       = 0X00309402u;
                public const UInt32 Context     = 0X00309a01u;
                public const UInt32 Config      = 0X00309c01u;
            }

            public static class SNMP
            {
                /// <summary>
                /// SNMP versions 1 to 3 take member numbers 01 to 03, each as a Ctx and Cfg pair.
                /// </summary>
                public const UInt32 V1Ctx       = 0X00308a01u;
                public const UInt32 V1Cfg       = 0X00308c01u;
                public const UInt32 V2Ctx       = 0X00308a02u;
                public const UInt32 V2Cfg       = 0X00308c02u;
                public const UInt32 V3Ctx       = 0X00308a03u;
                public const UInt32 V3Cfg       = 0X00308c03u;
            }

            public static class Mesh
            {
                public const UInt32 Info        = 0X0030a201u;
                /// <summary>
                /// Connection and Route sit under nibble 4, so they mask to FilterSt like the Basic
                /// ids.
                /// </summary>
                public const UInt32 Connection  = 0X0030a402u;
                public const UInt32 Route       = 0X0030a403u;
                public const UInt32 Context     = 0X0030aa01u;
                public const UInt32 Config      = 0X0030ac01u;
                public const UInt32 HiddenCtx   = 0X0030aa02u;
                public const UInt32 HiddenCfg   = 0X0030ac02u;
            }
        }

        /// <summary>
        /// OEM tags start with 0x00e0; Belvovia takes digit 2 after it.
        /// </summary>
        public static class OEM
        {
            public static class Belvovia
            {
                // Operation Tags
                public const UInt32 TestCtrl       = 0x00e02003u;
                /// <summary>
                /// ConnectStatus 0x00e02401 masks to FilterSt; formatted for SxsmpContext it is
                /// stored in TagsIDe02401Table.
                /// </summary>
                public const UInt32 ConnectStatus  = 0x00e02401u;

                // Configuration Tags
                public const UInt32 SystemCtx      = 0x00e02a01u;
                /// <summary>
                /// The four configuration pairs take member numbers 01 to 04, with the a nibble for
                /// Ctx and c for Cfg.
                /// </summary>
                public const UInt32 SystemCfg      = 0x00e02c01u;
                public const UInt32 WirelessCtx    = 0x00e02a02u;
                public const UInt32 WirelessCfg    = 0x00e02c02u;
                public const UInt32 SerialCtx      = 0x00e02a03u;
                public const UInt32 SerialCfg      = 0x00e02c03u;
                public const UInt32 UtilityCtx     = 0x00e02a04u;
                public const UInt32 UtilityCfg     = 0x00e02c04u;
            }
        }
    }
};
