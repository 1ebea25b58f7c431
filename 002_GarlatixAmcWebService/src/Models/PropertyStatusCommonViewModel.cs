/*
 * StatusItemViewModel is one row of a property table: either a label with its value, or a header
 * that has only a label. PropertyStatusCommonViewModel is the base for property pages, and
 * subclasses supply the title and the StatusList. Its SetupDisplayNetworkTagsList reads up to ten
 * values for one network interface from a DeviceInfo and appends a localized row for each value
 * that is present. Byte counters are formatted as sizes, and packet counters get a unit word.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using Garlatix.AmcWebService.Models.Sxsmp;

namespace Garlatix.AmcWebService.Models
{
    public class StatusItemViewModel
    {
        [Display(Name = "項目")]
        public string Item { get; set; }

        [Display(Name = "内容")]
        public string Value { get; set; }

        public bool IsHeader { get; set; }

        public StatusItemViewModel(string item, string value)
        {
            this.Item = item;
            this.Value = value;
            this.IsHeader = false;
        }

        /// <summary>
        /// The header constructor leaves Value null and marks the row as a header.
        /// </summary>
        public StatusItemViewModel(string item)
        {
            this.Item = item;
            this.IsHeader = true;
        }
    }


    /// <summary>
    /// StatusList is not created here. A subclass must assign it before calling
    /// SetupDisplayNetworkTagsList, or the first Add throws NullReferenceException.
    /// </summary>
    public abstract class PropertyStatusCommonViewModel
    {
        // タイトルは子クラスでコンストラクタで指定
        public string Title { get; set; }
        public List<StatusItemViewModel> StatusList { get; protected set; }


        /// <summary>
        /// Rows are appended in a fixed order: IP, subnet mask, sent packets and bytes, received
        /// packets and bytes, failed sent packets and bytes, failed received packets and bytes. The
        /// list is not cleared first, so calling this for two interfaces concatenates both sets.
        /// </summary>
        protected void SetupDisplayNetworkTagsList(DeviceInfo device, int ifIndex)
        {
            // ネットワークインターフェースの値
            string value = null;

            // ＩＰアドレス
            value = device.GetProperty(Sxsmp.Network.IP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.Network.IP.BasicInfo.BitIndex.IPAddress)?.ToString();  // ipInterface.IpAddress[0]
            // A property the device does not report comes back null and produces no row, so a row
            // can be missing without shifting the order of the rest.
            if (value != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_IPAddress, value));
            }

            // サブネットマスク
            value = device.GetProperty(Sxsmp.Network.IP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.Network.IP.BasicInfo.BitIndex.Subnetmask)?.ToString();  // ipInterface.SubnetMask[0]
            if (value != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_SubnetMask, value));
            }

            // ■送信パケット
            value = device.GetProperty(Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.BasicStatus.BitIndex.TxPacketCount)?.ToString();  // counter.SentPackets
            if (value != null)
            {
                // Packet counts show the value, a space and the Property_Num unit, e.g. "1234 "
                // followed by the unit text.
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_SndPacketNum, $"{value} {Resources.StringResources.Property_Num}"));
            }
            // 送信量
            object octets = device.GetProperty(Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.BasicStatus.BitIndex.TxByteCount)?.GetValue();  // counter.SentOctets
            // Byte counters use the raw value from GetValue rather than its text, so it can be
            // converted to UInt64 for FormatSize_Bytes. Convert.ToUInt64 throws if that value is
            // negative or not numeric.
            if (octets != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_SndPacketBytes, Utilities.FormatSize_Bytes(Convert.ToUInt64(octets))));
            }

            // ■受信パケット
            value = device.GetProperty(Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.BasicStatus.BitIndex.RxPacketCount)?.ToString();  // counter.ReceivedPackets
            if (value != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_RcvPacketNum, $"{value} {Resources.StringResources.Property_Num}"));
            }
            // 受信量
            octets = device.GetProperty(Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.BasicStatus.BitIndex.RxByteCount)?.GetValue();  // counter.ReceivedOctets
            if (octets != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_RcvPacketBytes, Utilities.FormatSize_Bytes(Convert.ToUInt64(octets))));
            }

            // ■送信できなかったパケット
            value = device.GetProperty(Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.ErrorStatus.BitIndex.TxErrorPacketCount)?.ToString();  // counter.FailedSentPackets
            if (value != null)
            {
                // Failed-packet counts use the Property_Count unit rather than Property_Num,
                // unlike the traffic counts above.
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_LostSndPacketNum, $"{value} {Resources.StringResources.Property_Count}"));
            }
            // 送信量
            octets = device.GetProperty(Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.ErrorStatus.BitIndex.TxErrorByteCount)?.GetValue();  // counter.FailedSentOctets
            if (octets != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_LostSndPacketBytes, Utilities.FormatSize_Bytes(Convert.ToUInt64(octets))));
            }

            // ■受信できなかったパケット
            value = device.GetProperty(Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.ErrorStatus.BitIndex.RxErrorPacketCount)?.ToString();  // counter.FailedReceivedPackets
            if (value != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_LostRcvPacketNum, $"{value} {Resources.StringResources.Property_Count}"));
            }
            // 受信量
            octets = device.GetProperty(Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex, (int)Sxsmp.Network.Traffic.ErrorStatus.BitIndex.RxErrorByteCount)?.GetValue();  // counter.FailedReceivedOctets
            if (octets != null)
            {
                this.StatusList.Add(new StatusItemViewModel(Resources.StringResources.Property_LostRcvPacketBytes, Utilities.FormatSize_Bytes(Convert.ToUInt64(octets))));
            }
        }
    }
}
