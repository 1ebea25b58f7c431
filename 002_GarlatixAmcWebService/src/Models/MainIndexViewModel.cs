/*
 * Models the device overview page: a list of rows, each built from a DeviceInfo and a found flag.
 * Each row turns the device's addresses, names, update time and location into display strings, and
 * the Display attributes supply their column labels.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using Garlatix.AmcWebService.Models.Sxsmp;

namespace Garlatix.AmcWebService.Models
{
    public class MainIndexViewModel
    {
        public IList<DeviceItemViewModel> DeviceList { get; set; }
    }


    public class DeviceItemViewModel
    {
        public string HostId { get; private set; }

        [Display(Name = "Ethernet アドレス")]
        public string EthernetAddress { get; private set; }

        [Display(Name = "IP アドレス")]
        public string IpAddress { get; private set; }

        [Display(Name = "機器")]
        public string Name { get; private set; }

        [Display(Name = "更新時間")]
        public string DateTime { get; private set; }

        [Display(Name = "ステータス")]
        public bool IsFound { get; private set; }

        [Display(Name = "設置場所")]
        public string Location { get; private set; }



        public DeviceItemViewModel(DeviceInfo device, bool found)
        {
            this.EthernetAddress = device.EthernetAddress.ToEthernetString();
            this.HostId = device.HostId.ToString("X2", "");
            var hostName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString();
            var deviceName = device.GetProperty(Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();
            // Host and product names are shown together as "host (product)". A missing part
            // interpolates as empty, giving for example " (product)".
            this.Name = $"{hostName} ({deviceName})";
            this.IpAddress = device.IpAddress.ToIpAddressString();
            // The update time is converted to local time before formatting, e.g. "2024/01/05
            // 09:03:07".
            this.DateTime = device.UpdatedTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
            this.IsFound = found;
            // The literal fallback applies only to null; an empty location stays empty. The menu
            // view models instead use a resource string and also treat empty as missing.
            this.Location = device.Location ?? "未登録";
        }
    }
}
