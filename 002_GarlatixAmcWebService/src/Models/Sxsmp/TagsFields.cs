/*
 * Gathers the SXSMP TagsId constants from the nested Sxsmp classes into one enum, so a raw tag
 * number can be cast to a name and back. Each member copies its class's constant at compile time.
 * Changing a class's TagsId therefore changes the enum too, and the two cannot drift apart.
 */
namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// Tags IDs by name: each member is the TagsId of the Sxsmp class registered beside it in TagsDataHelper.
    /// </summary>
    public static class TagsFields
    {
        /// <summary>
        /// Casting a received number gives its name, e.g. (TagsId)3150850 is
        /// NetworkTrafficBasicStatus. An unknown number casts without error but prints as digits.
        /// Values should stay distinct, or one number would carry two names.
        /// </summary>
        public enum TagsId
        {
            BridgeBasicInfo = IF.Bridge.BasicInfo.TagsId,
            VLANBasicInfo = IF.VLAN.BasicInfo.TagsId,
            USBBasicInfo = IF.USB.BasicInfo.TagsId,
            USBBasicStatus = IF.USB.BasicStatus.TagsId,
            PushSwitchBasicInfo = IF.PushSwitch.BasicInfo.TagsId,
            DIPSwitchBasicInfo = IF.DIPSwitch.BasicInfo.TagsId,
            DIPSwitchBasicStatus = IF.DIPSwitch.BasicStatus.TagsId,
            PrintPortBasicInfo = IF.PrinterPort.BasicInfo.TagsId,
            HALBasicInfo = IF.HAL.BasicInfo.TagsId,
            HALBasicStatus = IF.HAL.BasicStatus.TagsId,
            HALErrorStatus = IF.HAL.ErrorStatus.TagsId,
            SerialBasicInfo = IF.Serial.BasicInfo.TagsId,
            VSPBasicInfo = IF.VSP.BasicInfo.TagsId,
            VSPBasicStatus = IF.VSP.BasicStatus.TagsId,
            VAPBasicInfo = IF.VAP.BasicInfo.TagsId,
            VAPBasicStatus = IF.VAP.BasicStatus.TagsId,
            VAPErrorStatus = IF.VAP.ErrorStatus.TagsId,
            VAPStationStatus = IF.VAP.StationStatus.TagsId,
            WiredBasicInfo = IF.Wired.BasicInfo.TagsId,
            WiredBasicStatus = IF.Wired.BasicStatus.TagsId,
            WiredErrorStatus = IF.Wired.ErrorStatus.TagsId,
            NetworkTrafficBasicStatus = Network.Traffic.BasicStatus.TagsId,
            NetworkTrafficErrorStatus = Network.Traffic.ErrorStatus.TagsId,
            NetworkIpBasicInfo = Network.IP.BasicInfo.TagsId,
            NetworkNasBasicInfo = Network.NAS.BasicInfo.TagsId,
            NetworkNasBasicStatus = Network.NAS.BasicStatus.TagsId,
            NetworkMeshBasicInfo = Network.Mesh.BasicInfo.TagsId,
            NetworkMeshConnectionStatus = Network.Mesh.ConnectionStatus.TagsId,
            NetworkMeshRouteStatus = Network.Mesh.RouteStatus.TagsId,
            NXDFSBasicInfo = PSM.NXDFS.BasicInfo.TagsId,
            SystemBasicInfo = Utility.System.BasicInfo.TagsId,
            UserAccessBasicInfo = Utility.System.UserInfo.TagsId,
            DriverBasicInfo = Utility.Driver.BasicInfo.TagsId,
            DriverSXSPEConnectionStatus = Utility.Driver.SXSPEConnectionStatus.TagsId,
            SVLForSerialBasicInfo = Utility.SVLForSerial.BasicInfo.TagsId,
            SVLForBelvoviaBasicInfo = Utility.SVLForBelvovia.BasicInfo.TagsId,
            SVLForBelvoviaBasicStatus = Utility.SVLForBelvovia.BasicStatus.TagsId,
            /// <summary>
            /// Inside this namespace, System resolves to the Sxsmp.System class rather than the
            /// .NET System namespace. These lines therefore read Sxsmp.System.Info and
            /// Sxsmp.System.Status.
            /// </summary>
            InterfaceInfo = System.Info.InterfaceInfo.TagsId,
            MachineInfo = System.Info.MachineInfo.TagsId,
            SXSMPInfo = System.Info.SxsmpInfo.TagsId,
            InterfaceIndexInfo = System.Info.InterfaceIndexInfo.TagsId,
            ServiceInfo = System.Info.ServiceInfo.TagsId,
            /// <summary>
            /// BasicStatus and ErrorStatus here are System.Status's tags only. The IF and Network
            /// classes with the same inner names have their own prefixed members, e.g.
            /// NetworkTrafficErrorStatus is 3150851.
            /// </summary>
            BasicStatus = System.Status.BasicStatus.TagsId,
            ErrorStatus = System.Status.ErrorStatus.TagsId,
        }
    }
}
