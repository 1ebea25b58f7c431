/*
 * Holds one device menu entry: display names read from a DeviceInfo, an error flag and the
 * device's link list. Equality and hashing use only the colon-free MAC address, so hash-based
 * collections treat entries for the same device as one.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using System;
using System.Collections.Generic;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    public class DeviceMenuItemViewModel
    {
        public string HostName { get; private set; }
        public string DeviceName { get; private set; }
        public string Location { get; private set; }
        public string MacAddress { get; private set; }

        public bool HasError { get; set; }
        public List<string> LinkList { get; private set; }


        public DeviceMenuItemViewModel(DeviceInfo device, bool hasError)
        {
            // GetProperty may give null; the ?. then leaves HostName (and DeviceName below) null
            // instead of throwing.
            this.HostName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString();
            this.DeviceName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();
            this.Location = (String.IsNullOrEmpty(device.Location)) ? Resources.StringResources.UnregisteredLocation : device.Location;
            // The address comes from HostId and has its colons stripped, e.g. "00:11:22:AA:BB:CC"
            // becomes "001122AABBCC".
            this.MacAddress = device.HostId.ToEthernetString().Replace(":", "");
            this.HasError = hasError;
            this.LinkList = ErrorMenuItemViewModel.GetLinkList(device);
        }


        /// <summary>
        /// Only MacAddress is compared; names, location, HasError and links are ignored. The exact
        /// GetType test means an instance of a derived type never equals a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DeviceMenuItemViewModel other = (DeviceMenuItemViewModel)obj;

            return other.MacAddress == this.MacAddress;
        }

        public override int GetHashCode()
        {
            return this.MacAddress.GetHashCode();
        }
    }
}
