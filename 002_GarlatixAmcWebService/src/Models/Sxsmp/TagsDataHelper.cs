/*
 * Decodes the packed binary payload of a tags record into a list of keyed status values. A map
 * built once in the static constructor links each tags id to an analyzer delegate and to the enum
 * type that names its bit positions. AnalyzeTagsRecord walks the record's capability bits. For
 * each set bit, the matching analyzer reads one field at a shared offset, advances that offset and
 * returns an ITagsStatus, which is stored under a key made from the tags id, interface index and
 * bit index. Fields sit back to back, so each analyzer must consume exactly its field's bytes.
 * List fields take their length from count fields decoded earlier in the same record, found
 * through FindKeys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
  public static class TagsDataHelper
  {
    /// <summary>
    /// Assigned only by the static constructor and read by AnalyzeTagsRecord. The delegate decodes
    /// one field per call. The Type is the BitIndex enum whose defined values are the bit positions
    /// that delegate is allowed to see; a set bit outside that enum is never passed to the
    /// delegate.
    /// </summary>
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> _analyzerMap;

    #region Analyze for IF control tags
    /// <summary>
    /// Each entry pairs a tags id with its decoder and the BitIndex enum that AnalyzeTagsRecord
    /// checks before calling it. A tags id missing from every group table makes AnalyzeTagsRecord
    /// return null for that record.
    /// </summary>
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitIfAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      dict[(int)TagsFields.TagsId.BridgeBasicInfo] = (IfBridgeBasicInfo, typeof(IF.Bridge.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.VLANBasicInfo] = (IfVlanBasicInfo, typeof(IF.VLAN.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.USBBasicInfo] = (IfUsbBasicInfo, typeof(IF.USB.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.USBBasicStatus] = (IfUsbBasicStatus, typeof(IF.USB.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.PushSwitchBasicInfo] = (IfPushSwitchBasicInfo, typeof(IF.PushSwitch.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.DIPSwitchBasicInfo] = (IfDipSwitchBasicInfo, typeof(IF.DIPSwitch.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.DIPSwitchBasicStatus] = (IfDipSwitchBasicStatus, typeof(IF.DIPSwitch.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.PrintPortBasicInfo] = (IfPrinterPortBasicInfo, typeof(IF.PrinterPort.BasicInfo.BitIndex));

      return dict;
    }
    /// <summary>
    /// Like every analyzer here, a bit position without a case returns null and leaves offset
    /// untouched. AnalyzeTagsRecord then stores nothing for that bit, and its callback returns
    /// false.
    /// </summary>
    private static ITagsStatus IfBridgeBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.Bridge.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.Bridge.BasicInfo.BitIndex.IfEnable:
          // A bool field is one byte and is true only when that byte equals 1.
          result = CreateProperty<bool>(data, ref offset);
          break;
        case IF.Bridge.BasicInfo.BitIndex.MacAddress:
          // The one-element default is never used as a value. It only has to be non-null so
          // CreateProperty takes its byte[] branch, which copies 6 bytes and moves the offset by
          // 6.
          result = CreateProperty<byte[]>(data, ref offset, 6, true, new byte[1] { 0 });
          break;
      }

      return result;
    }

    private static ITagsStatus IfVlanBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.VLAN.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.VLAN.BasicInfo.BitIndex.IfEnable:
          result = CreateProperty<bool>(data, ref offset);
          break;
        case IF.VLAN.BasicInfo.BitIndex.VLANId:
          // The VLAN id is two bytes, most significant first: 0x00 0x64 gives 100.
          result = CreateProperty<ushort>(data, ref offset);
          break;
        case IF.VLAN.BasicInfo.BitIndex.VAPIndex:
          // Index and type are single bytes, so each of these cases advances the offset by 1.
          result = CreateProperty<byte>(data, ref offset);
          break;
        case IF.VLAN.BasicInfo.BitIndex.VLANType:
          result = CreateProperty<byte>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus IfUsbBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.USB.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.USB.BasicInfo.BitIndex.IfEnable:
          // A single one-byte flag is the only field this tags id decodes.
          result = CreateProperty<bool>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus IfUsbBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.USB.BasicStatus.BitIndex>(index);

      // List lengths come from the ConnectedCount property already decoded from this same record.
      // The properties list only holds this record's keys, so the first match is the right one. If
      // ConnectedCount is not set or not yet decoded, listCount is 0 and every list below decodes
      // as empty without consuming bytes.
      var connectedCountKey = FindKeys((int)TagsFields.TagsId.USBBasicStatus, (int)IF.USB.BasicStatus.BitIndex.ConnectedCount,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      // The ConnectedCount case below stores the count as a byte, and this (byte) cast relies on
      // that type.
      var listCount = connectedCountKey != null
        ? (byte)properties.Find(t => t.Item1 == connectedCountKey).Item2.GetValue()
        : (byte)0;

      switch (bitIndex)
      {
        case IF.USB.BasicStatus.BitIndex.ConnectedCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case IF.USB.BasicStatus.BitIndex.DeviceNameList:
          // The "" default only makes CreateProperty pick its string branch. With listCount 2, two
          // NUL-terminated strings are read one after the other.
          result = CreateListProperty<string>(data, ref offset, listCount, defaultValue: "");
          break;
        case IF.USB.BasicStatus.BitIndex.ManufactureNameList:
          result = CreateListProperty<string>(data, ref offset, listCount, defaultValue: "");
          break;
        case IF.USB.BasicStatus.BitIndex.USBSpeedList:
          // One speed byte per connected device; listCount 3 consumes 3 bytes.
          result = CreateListProperty<byte>(data, ref offset, listCount);
          break;
        case IF.USB.BasicStatus.BitIndex.ConnectedPCList:
          // Each entry is a 4-byte big-endian int. The loop then attaches the ToIpAddressString
          // text form to every element, while the stored value stays numeric.
          result = CreateListProperty<int>(data, ref offset, listCount);
          foreach (var item in result.ToArray())
          {
            (item as TagsStatus<int>)?.SetToStringFunc(ip => ip.ToIpAddressString());
          }
          break;
        case IF.USB.BasicStatus.BitIndex.DurationList:
          // Four bytes per device: listCount 2 consumes 8 bytes.
          result = CreateListProperty<UInt32>(data, ref offset, listCount);
          break;
      }

      return result;
    }

    private static ITagsStatus IfPushSwitchBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.PushSwitch.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.PushSwitch.BasicInfo.BitIndex.IfEnable:
          // One enable byte, true only when it equals 1.
          result = CreateProperty<bool>(data, ref offset);
          break;
      }

      return result;
    }
    private static ITagsStatus IfDipSwitchBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.DIPSwitch.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.DIPSwitch.BasicInfo.BitIndex.IfEnable:
          // Same one-byte enable flag as the other interface kinds.
          result = CreateProperty<bool>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus IfDipSwitchBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.DIPSwitch.BasicStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.DIPSwitch.BasicStatus.BitIndex.SwitchStatus:
          // The first byte holds the number of switches. It is only peeked here, not skipped,
          // because it is copied as part of the array below.
          int bitNum = data[offset];
          // Rounds the switch count up to whole bytes: 10 switches give 1 + 1 = 2, 8 give 1, 0
          // give 0.
          int byteNum = bitNum / 8 + ((bitNum % 8) > 0 ? 1 : 0);
          // byteNum + 1 also takes the count byte. With 10 switches, 3 bytes are copied, the
          // returned array starts with 10 and the offset moves by 3. The flag is false here, where
          // the MAC fields pass true.
          result = CreateProperty<byte[]>(data, ref offset, byteNum + 1, false, new byte[1] { 0 });
          break;
      }

      return result;
    }

    private static ITagsStatus IfPrinterPortBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.PrinterPort.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.PrinterPort.BasicInfo.BitIndex.IfEnable:
          result = CreateProperty<bool>(data, ref offset);
          break;
        case IF.PrinterPort.BasicInfo.BitIndex.PrinterName:
          // The printer name is NUL-terminated. A name whose terminator sits right at offset
          // yields a null value, and the offset moves past the terminator only.
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case IF.PrinterPort.BasicInfo.BitIndex.RawPortNumber:
          // The raw port number is two bytes, most significant first; 0x23 0x8C gives 9100.
          result = CreateProperty<ushort>(data, ref offset);
          break;
        case IF.PrinterPort.BasicInfo.BitIndex.QueueName:
          // Read the same way as PrinterName, directly after the port number when both bits are
          // set.
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for HAL control Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitHalAnalyzer()
    {
        var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

        // Maps the three HAL tags ids to their decoders; each is checked against its own BitIndex
        // enum.
        dict[(int)TagsFields.TagsId.HALBasicInfo] = (IfHalBasicInfo, typeof(IF.HAL.BasicInfo.BitIndex));
        dict[(int)TagsFields.TagsId.HALBasicStatus] = (IfHalBasicStatus, typeof(IF.HAL.BasicStatus.BitIndex));
        dict[(int)TagsFields.TagsId.HALErrorStatus] = (IfHalErrorStatus, typeof(IF.HAL.ErrorStatus.BitIndex));

        return dict;
    }

    /// <summary>
    /// Decodes inline with ToValue, SubArray and data[offset++] instead of CreateProperty. Each
    /// case must therefore add its own byte count to offset, because a missed increment would shift
    /// every later field of the record.
    /// </summary>
    private static ITagsStatus IfHalBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        IF.HAL.BasicInfo.BitIndex bitIndex = GarlatixLinq.ToEnum<IF.HAL.BasicInfo.BitIndex>(index);

        switch (bitIndex)
        {
            case IF.HAL.BasicInfo.BitIndex.IfEnable:
                bool val_bt = data.ToValue<bool>(offset);
                offset += sizeof(bool);
                result = new TagsStatus<bool>(val_bt);
                break;
            case IF.HAL.BasicInfo.BitIndex.MacAddress:
                // A MAC is copied as 6 raw bytes, and the offset moves by the copied length.
                byte[] val_ba = data.SubArray(offset, 6);
                offset += val_ba.Length;
                result = new TagsStatus<byte[]>(val_ba, true);
                break;
            case IF.HAL.BasicInfo.BitIndex.IEEEMode:
                // The IEEE mode is a two-byte big-endian value.
                UInt16 val_ushort = data.ToValue<UInt16>(offset);
                offset += sizeof(UInt16);
                result = new TagsStatus<UInt16>(val_ushort);
                break;
            case IF.HAL.BasicInfo.BitIndex.Channel:
                // data[offset++] reads the byte at the current offset and then moves past it.
                byte val_byte = data[offset++];
                result = new TagsStatus<byte>(val_byte);
                break;
            case IF.HAL.BasicInfo.BitIndex.ExChannel:
                byte val_exbyte = data[offset++];
                result = new TagsStatus<byte>(val_exbyte);
                break;
            case IF.HAL.BasicInfo.BitIndex.ChannelWidth:
                UInt16 val_width = data.ToValue<UInt16>(offset);
                offset += sizeof(UInt16);
                var widthStatus = new TagsStatus<UInt16>(val_width);
                // The stored value stays the raw number; only its text form is mapped to the
                // ChannelWidth enum. Enum.TryParse accepts a digit string even when no member has
                // that value, so an unnamed width shows as its number. The fallback text appears
                // only when parsing fails.
                widthStatus.SetToStringFunc((UInt16 v) =>
                {
                    IF.HAL.BasicInfo.ChannelWidth width;
                    if (Enum.TryParse<IF.HAL.BasicInfo.ChannelWidth>(v.ToString(), out width))
                    {
                        return width.ToString();
                    }
                    return "Unknwon";
                });
                result = widthStatus;
                break;
        }

        return result;
    }

    private static ITagsStatus IfHalBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        IF.HAL.BasicStatus.BitIndex bitIndex = GarlatixLinq.ToEnum<IF.HAL.BasicStatus.BitIndex>(index);

        switch (bitIndex)
        {
            case IF.HAL.BasicStatus.BitIndex.BeaconRssi:
            case IF.HAL.BasicStatus.BitIndex.DataRssi:
            case IF.HAL.BasicStatus.BitIndex.NoiseFloor:
                // The byte is reinterpreted as signed, so 0xC4 (196) becomes -60. Each of these
                // three fields is a single two's-complement byte.
                sbyte val_sbyte = (sbyte)data[offset++];
                result = new TagsStatus<sbyte>(val_sbyte);
                break;
            case IF.HAL.BasicStatus.BitIndex.DfsRadarCount:
            case IF.HAL.BasicStatus.BitIndex.DfsRadarDetect:
                // Both radar fields are two bytes, most significant first.
                UInt16 val_ushort = data.ToValue<UInt16>(offset);
                offset += sizeof(UInt16);
                result = new TagsStatus<UInt16>(val_ushort);
                break;
        }

        return result;
    }

    private static ITagsStatus IfHalErrorStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        IF.HAL.ErrorStatus.BitIndex bitIndex = GarlatixLinq.ToEnum<IF.HAL.ErrorStatus.BitIndex>(index);

        switch (bitIndex)
        {
            case IF.HAL.ErrorStatus.BitIndex.CrcErrorCount:
            case IF.HAL.ErrorStatus.BitIndex.PhyErrorCount:
                // The error counters for CRC and PHY are eight bytes each, most significant first.
                UInt64 val_ulong = data.ToValue<UInt64>(offset);
                offset += sizeof(UInt64);
                result = new TagsStatus<UInt64>(val_ulong);
                break;
            case IF.HAL.ErrorStatus.BitIndex.BeaconMiss:
            case IF.HAL.ErrorStatus.BitIndex.BeaconStack:
                // Beacon counters are four bytes, so 00 00 01 00 gives 256.
                UInt32 val_uint = data.ToValue<UInt32>(offset);
                offset += sizeof(UInt32);
                result = new TagsStatus<UInt32>(val_uint);
                break;
            case IF.HAL.ErrorStatus.BitIndex.ChipReset:
            case IF.HAL.ErrorStatus.BitIndex.WpsSetupError:
                // The reset and WPS error counts are two bytes each.
                UInt16 val_ushort = data.ToValue<UInt16>(offset);
                offset += sizeof(UInt16);
                result = new TagsStatus<UInt16>(val_ushort);
                break;
        }

        return result;
    }
    #endregion

    #region Analyze for Serial & VSP Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitSerialAnalyzer()
    {
        var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

        // Serial and virtual serial port records share this group; VSP status has its own BitIndex
        // enum.
        dict[(int)TagsFields.TagsId.SerialBasicInfo] = (IfSerialBasicInfo, typeof(IF.Serial.BasicInfo.BitIndex));
        dict[(int)TagsFields.TagsId.VSPBasicInfo] = (IfVspBasicInfo, typeof(IF.VSP.BasicInfo.BitIndex));
        dict[(int)TagsFields.TagsId.VSPBasicStatus] = (IfVspBasicStatus, typeof(IF.VSP.BasicStatus.BitIndex));

        return dict;
    }

    private static ITagsStatus IfSerialBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        var bitIndex = GarlatixLinq.ToEnum<IF.Serial.BasicInfo.BitIndex>(index);

        switch (bitIndex)
        {
            case IF.Serial.BasicInfo.BitIndex.IfEnable:
                result = CreateProperty<bool>(data, ref offset);
                break;
            case IF.Serial.BasicInfo.BitIndex.MasterPort:
                // The master port is a NUL-terminated name; the "" default only selects the string
                // branch in CreateProperty.
                result = CreateProperty<string>(data, ref offset, defaultValue: "");
                break;
        }

        return result;
    }

    private static ITagsStatus IfVspBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        var bitIndex = GarlatixLinq.ToEnum<IF.VSP.BasicInfo.BitIndex>(index);

        switch (bitIndex)
        {
            case IF.VSP.BasicInfo.BitIndex.IfEnable:
                result = CreateProperty<bool>(data, ref offset);
                break;
            case IF.VSP.BasicInfo.BitIndex.SerialIfIndex:
                // The index of the serial interface this virtual port uses is one byte.
                result = CreateProperty<byte>(data, ref offset);
                break;
            case IF.VSP.BasicInfo.BitIndex.PortName:
                result = CreateProperty<string>(data, ref offset, defaultValue: "");
                break;
            case IF.VSP.BasicInfo.BitIndex.BaudRate:
                // The baud rate is four bytes big-endian: 00 01 C2 00 gives 115200.
                result = CreateProperty<UInt32>(data, ref offset);
                break;
            case IF.VSP.BasicInfo.BitIndex.Charabit:
            // These four line settings are one byte each and share the same read.
            case IF.VSP.BasicInfo.BitIndex.Parity:
            case IF.VSP.BasicInfo.BitIndex.Stopbit:
            case IF.VSP.BasicInfo.BitIndex.FlowControl:
                result = CreateProperty<byte>(data, ref offset);
                break;
        }

        return result;
    }

    private static ITagsStatus IfVspBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
        ITagsStatus result = null;
        var bitIndex = GarlatixLinq.ToEnum<IF.VSP.BasicStatus.BitIndex>(index);

        switch (bitIndex)
        {
            // Each of these status flags is one byte, so the five fields together take at most 5
            // bytes in bit order.
            case IF.VSP.BasicStatus.BitIndex.NetworkTxFlowControl:
            case IF.VSP.BasicStatus.BitIndex.NetworkRxFlowControl:
            case IF.VSP.BasicStatus.BitIndex.SerialTxFlowControl:
            case IF.VSP.BasicStatus.BitIndex.SerialRxFlowControl:
            case IF.VSP.BasicStatus.BitIndex.COMPortStatus:
                result = CreateProperty<byte>(data, ref offset);
                break;
        }

        return result;
    }
    #endregion

    #region Analyze for VAP control tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitVapAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // Maps four VAP tags ids; station status carries the address and RSSI lists.
      dict[(int)TagsFields.TagsId.VAPBasicInfo] = (IfVapBasicInfo, typeof(IF.VAP.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.VAPBasicStatus] = (IfVapBasicStatus, typeof(IF.VAP.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.VAPErrorStatus] = (IfVapErrorStatus, typeof(IF.VAP.ErrorStatus.BitIndex));
      dict[(int)TagsFields.TagsId.VAPStationStatus] = (IfVapStationStatus, typeof(IF.VAP.StationStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus IfVapBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.VAP.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.VAP.BasicInfo.BitIndex.IfEnable:
        case IF.VAP.BasicInfo.BitIndex.HiddenSsid:
        case IF.VAP.BasicInfo.BitIndex.WdsMode:
          // A byte of exactly 1 is true, and any other value, including 2, is false.
          bool boolean = data.ToValue<bool>(offset);
          offset += sizeof(bool);
          result = new TagsStatus<bool>(boolean);
          break;
        case IF.VAP.BasicInfo.BitIndex.MacAddress:
          // Six raw bytes, passed to TagsStatus with true as its second argument, as the other MAC
          // fields do.
          byte[] mac = data.SubArray(offset, 6);
          offset += mac.Length;
          result = new TagsStatus<byte[]>(mac, true);
          break;
        case IF.VAP.BasicInfo.BitIndex.LinkSpeed:
          // VAP link speed is four bytes, unlike the two-byte wired link speed.
          UInt32 linkSpeed = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32);
          result = new TagsStatus<UInt32>(linkSpeed);
          break;
        case IF.VAP.BasicInfo.BitIndex.WirelessMode:
          byte mode = data.ToValue<byte>(offset);
          offset += sizeof(byte);
          var modeStatus = new TagsStatus<byte>(mode);
          // Only the text form maps to the WirelessMode enum; the stored value stays the raw byte.
          // Numbers the enum does not name still parse as numbers in Enum.TryParse and show as
          // digits.
          modeStatus.SetToStringFunc((byte m) =>
            {
              IF.VAP.BasicInfo.WirelessMode wlm;
              if (Enum.TryParse<IF.VAP.BasicInfo.WirelessMode>(m.ToString(), out wlm))
              {
                return wlm.ToString();
              }
              return "Unknwon";
            });
          result = modeStatus;
          break;
        case IF.VAP.BasicInfo.BitIndex.Ssid:
          string ssidStr;
          int cnt;
          // cnt is the byte length before the NUL, and adding 1 also skips the terminator. An SSID
          // "lab" at offset 10 gives cnt 3, and the next field starts at 14.
          ssidStr = data.ToSubString(offset, out cnt);
          offset += cnt + 1; // next address
          result = new TagsStatus<string>(ssidStr);
          break;
        case IF.VAP.BasicInfo.BitIndex.AuthType:
          // Two-byte auth type. Its text form follows the AuthType enum in the same way as
          // WirelessMode.
          UInt16 authType = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16);
          var authStatus = new TagsStatus<UInt16>(authType);
          authStatus.SetToStringFunc((ushort val) =>
          {
            IF.VAP.BasicInfo.AuthType authval;
            if (Enum.TryParse<IF.VAP.BasicInfo.AuthType>(val.ToString(), out authval))
            {
              return authval.ToString();
            }
            return "Unknwon";
          });
          result = authStatus;
          break;
        case IF.VAP.BasicInfo.BitIndex.EncryptType:
          // Two-byte encryption type, shown through the EncryptType enum.
          UInt16 encType = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16);
          var encStatus = new TagsStatus<UInt16>(encType);
          encStatus.SetToStringFunc((ushort e) =>
          {
            IF.VAP.BasicInfo.EncryptType enc;
            if (Enum.TryParse<IF.VAP.BasicInfo.EncryptType>(e.ToString(), out enc))
            {
              return enc.ToString();
            }
            return "Unknwon";
          });
          result = encStatus;
          break;
        case IF.VAP.BasicInfo.BitIndex.HalIndex:
          // The HAL index is a single byte that refers to the radio this VAP runs on, as the field
          // name suggests.
          byte index8 = data[offset++];
          result = new TagsStatus<byte>(index8);
          break;
      }

      return result;
    }

    private static ITagsStatus IfVapBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.VAP.BasicStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.VAP.BasicStatus.BitIndex.StationCount:
          // The station count is two bytes here, while other groups use a one-byte count.
          UInt16 bin16 = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16); // next property position
          result = new TagsStatus<UInt16>(bin16);
          break;
        case IF.VAP.BasicStatus.BitIndex.BackscanCount:
          // The backscan count is four bytes, most significant first.
          UInt32 bin32 = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32); // next property position
          result = new TagsStatus<UInt32>(bin32);
          break;
      }

      return result;
    }

    private static ITagsStatus IfVapErrorStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.VAP.ErrorStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.VAP.ErrorStatus.BitIndex.LinkDownCount:
          // The link-down count is two bytes, while the three failure counters below are four
          // bytes each.
          UInt16 bin16 = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16); // next property position
          result = new TagsStatus<UInt16>(bin16);
          break;
        case IF.VAP.ErrorStatus.BitIndex.AuthFailCount:
        case IF.VAP.ErrorStatus.BitIndex.AssociationFailCount:
        case IF.VAP.ErrorStatus.BitIndex.ConnectFailCount:
          UInt32 binErr32 = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32); // next property position
          result = new TagsStatus<UInt32>(binErr32);
          break;
      }

      return result;
    }

    private static ITagsStatus IfVapStationStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.VAP.StationStatus.BitIndex>(index);
      UInt16 length;

      switch (bitIndex)
      {
        case IF.VAP.StationStatus.BitIndex.ConnectedCount:
          // This count is a UInt16, and the lists below depend on it sitting at the very start of
          // the data.
          length = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16); // next property position
          result = new TagsStatus<UInt16>(length);
          break;
        case IF.VAP.StationStatus.BitIndex.ConnectedAddressList:
          // The list does not read the decoded ConnectedCount property. It re-reads a UInt16 at
          // data position 0, which holds that count only when ConnectedCount is the first field of
          // the record. With offset still 0, nothing was decoded before this list, so it yields
          // null and reads nothing.
          if (offset != 0)
          {
            length = data.ToValue<UInt16>(0);

            var propertyList = new List<ITagsStatus>();
            for (UInt16 i = 0; i < length; i++)
            {
              // Each address is 6 bytes, so a count of 3 consumes 18 bytes.
              byte[] addr = data.SubArray(offset, 6);
              offset += addr.Length;
              propertyList.Add(new TagsStatus<byte[]>(addr, true));
            }

            result = new TagsStatus<IEnumerable<ITagsStatus>>(propertyList);
          }
          break;
        case IF.VAP.StationStatus.BitIndex.ConnectedRssiList:
          if (offset != 0)
          {
            // The same count at position 0 sizes the RSSI list, so both lists have one entry per
            // connected station.
            length = data.ToValue<UInt16>(0);

            var propertyList = new List<ITagsStatus>();
            for (UInt16 i = 0; i < length; i++)
            {
              // One signed byte per station.
              sbyte rssi = data.ToValue<sbyte>(offset);
              offset += sizeof(sbyte);
              propertyList.Add(new TagsStatus<sbyte>(rssi));
            }

            result = new TagsStatus<IEnumerable<ITagsStatus>>(propertyList);
          }
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for Wired Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitWiredAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // Maps the wired basic info, basic status and error status tags ids.
      dict[(int)TagsFields.TagsId.WiredBasicInfo] = (IfWiredBasicInfo, typeof(IF.Wired.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.WiredBasicStatus] = (IfWiredBasicStatus, typeof(IF.Wired.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.WiredErrorStatus] = (IfWiredErrorStatus, typeof(IF.Wired.ErrorStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus IfWiredBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.Wired.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.Wired.BasicInfo.BitIndex.IfEnable:
          bool val_bt = data.ToValue<bool>(offset);
          offset += sizeof(bool);
          result = new TagsStatus<bool>(val_bt);
          break;
        case IF.Wired.BasicInfo.BitIndex.MacAddress:
          byte[] val_ba = data.SubArray(offset, 6);
          offset += val_ba.Length;
          result = new TagsStatus<byte[]>(val_ba, true);
          break;
        case IF.Wired.BasicInfo.BitIndex.LinkSpeed:
          // Wired link speed is two bytes, while VAP link speed is four. Each analyzer must match
          // its own record's layout.
          UInt16 val_ushort = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16);
          result = new TagsStatus<UInt16>(val_ushort);
          break;
      }

      return result;
    }

    private static ITagsStatus IfWiredBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.Wired.BasicStatus.BitIndex>(index);

      return result;
    }

    private static ITagsStatus IfWiredErrorStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<IF.Wired.ErrorStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case IF.Wired.ErrorStatus.BitIndex.LinkDownCount:
          // The link-down count is the only wired error field, two bytes long.
          UInt16 val_ushort = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16);
          result = new TagsStatus<UInt16>(val_ushort);
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for Network Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitNetworkAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // Maps the traffic, IP and NAS tags ids of the network group.
      dict[(int)TagsFields.TagsId.NetworkTrafficBasicStatus] = (NetworkTrafficBasicStatus, typeof(Network.Traffic.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.NetworkTrafficErrorStatus] = (NetworkTrafficErrorStatus, typeof(Network.Traffic.ErrorStatus.BitIndex));

      dict[(int)TagsFields.TagsId.NetworkIpBasicInfo] = (NetworkIpBasicInfo, typeof(Network.IP.BasicInfo.BitIndex));

      dict[(int)TagsFields.TagsId.NetworkNasBasicInfo] = (NetworkNasBasicInfo, typeof(Network.NAS.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.NetworkNasBasicStatus] = (NetworkNasBasicStatus, typeof(Network.NAS.BasicStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus NetworkTrafficBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.Traffic.BasicStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case Network.Traffic.BasicStatus.BitIndex.RxPacketCount:
        case Network.Traffic.BasicStatus.BitIndex.RxByteCount:
        case Network.Traffic.BasicStatus.BitIndex.TxPacketCount:
        case Network.Traffic.BasicStatus.BitIndex.TxByteCount:
          // The four traffic counters are eight bytes each, so all four set consume 32 bytes.
          result = CreateProperty<UInt64>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus NetworkTrafficErrorStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.Traffic.ErrorStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case Network.Traffic.ErrorStatus.BitIndex.RxErrorPacketCount:
        case Network.Traffic.ErrorStatus.BitIndex.RxErrorByteCount:
        case Network.Traffic.ErrorStatus.BitIndex.TxErrorPacketCount:
        case Network.Traffic.ErrorStatus.BitIndex.TxErrorByteCount:
          // The error counters use the same eight-byte layout as the basic traffic counters.
          result = CreateProperty<UInt64>(data, ref offset);
          break;
      }
      return result;
    }

    private static ITagsStatus NetworkIpBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.IP.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Network.IP.BasicInfo.BitIndex.IPAddress:
        case Network.IP.BasicInfo.BitIndex.Subnetmask:
          // Address and mask are four bytes read big-endian into an int. The ToIpAddressString
          // text form is then attached to that property.
          result = CreateProperty<int>(data, ref offset);
          (result as TagsStatus<int>)?.SetToStringFunc(ip => ip.ToIpAddressString());
          break;
      }

      return result;
    }

    private static ITagsStatus NetworkNasBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.NAS.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Network.NAS.BasicInfo.BitIndex.IfEnable:
          // One enable byte, true only for the value 1.
          bool val_boolean = data.ToValue<bool>(offset);
          offset += sizeof(bool);
          result = new TagsStatus<bool>(val_boolean);
          break;
      }

      return result;
    }

    private static ITagsStatus NetworkNasBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.NAS.BasicStatus.BitIndex>(index);

      // The list fields take their length from StorageCount, which, when set, is decoded before
      // them and moves the offset off 0. A list bit met while the offset is still 0 has no count
      // to go by, so it returns null without reading.
      if (bitIndex != Network.NAS.BasicStatus.BitIndex.StorageCount && offset == 0)
      {
        return result;
      }

      // storageCount is the first StorageCount property of this record, or 0 if none was decoded.
      var storageCountKey = FindKeys((int)TagsFields.TagsId.NetworkNasBasicStatus, (int)Network.NAS.BasicStatus.BitIndex.StorageCount,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      var storageCount = storageCountKey != null
        ? (byte)properties.Find(t => t.Item1 == storageCountKey).Item2.GetValue()
        : (byte)0;

      // partitionCount is the sum of the per-storage PartitionCountList entries. Storages with 3
      // and 1 partitions give 4 labels and 4 sizes to read. Without that list it is 0, and the
      // partition lists come out empty.
      var partitionCountKey = FindKeys((int)TagsFields.TagsId.NetworkNasBasicStatus, (int)Network.NAS.BasicStatus.BitIndex.PartitionCountList,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      var partitionCount = partitionCountKey != null
        ? properties.Find(t => t.Item1 == partitionCountKey).Item2.ToArray().Select(st => (byte)st.GetValue()).Sum(p => p)
        : 0;

      switch (bitIndex)
      {
        case Network.NAS.BasicStatus.BitIndex.StorageCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case Network.NAS.BasicStatus.BitIndex.StorageNameList:
          // One NUL-terminated name per storage.
          result = CreateListProperty<string>(data, ref offset, storageCount, defaultValue: "");
          break;
        case Network.NAS.BasicStatus.BitIndex.ConnectionStatusList:
        case Network.NAS.BasicStatus.BitIndex.PartitionCountList:
          // ConnectionStatusList and PartitionCountList hold one byte per storage.
          result = CreateListProperty<byte>(data, ref offset, storageCount);
          break;
        case Network.NAS.BasicStatus.BitIndex.PartitionLabelList:
          result = CreateListProperty<string>(data, ref offset, partitionCount, defaultValue: "");
          break;
        case Network.NAS.BasicStatus.BitIndex.PartitionTotalSizeList:
        case Network.NAS.BasicStatus.BitIndex.PartitionUsedSizeList:
          // Eight bytes per partition, so 4 partitions consume 32 bytes per list.
          result = CreateListProperty<UInt64>(data, ref offset, partitionCount);
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for Network Mesh Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitNetworkMeshAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // Maps the mesh basic info, connection and route tags ids.
      dict[(int)TagsFields.TagsId.NetworkMeshBasicInfo] = (NetworkMeshBasicInfo, typeof(Network.Mesh.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.NetworkMeshConnectionStatus] = (NetworkMeshConnectionStatus, typeof(Network.Mesh.ConnectionStatus.BitIndex));
      dict[(int)TagsFields.TagsId.NetworkMeshRouteStatus] = (NetworkMeshRouteStatus, typeof(Network.Mesh.RouteStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus NetworkMeshBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.Mesh.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Network.Mesh.BasicInfo.BitIndex.MeshId:
          // The mesh id is a NUL-terminated string; an empty one becomes null and skips one byte.
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Network.Mesh.BasicInfo.BitIndex.Ability:
          result = CreateProperty<byte>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus NetworkMeshConnectionStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.Mesh.ConnectionStatus.BitIndex>(index);

      // ConnectedCount decoded earlier in this record sizes every list below; it is 0 when absent,
      // which leaves the lists empty.
      var connectedCountKey = FindKeys((int)TagsFields.TagsId.NetworkMeshConnectionStatus, (int)Network.Mesh.ConnectionStatus.BitIndex.ConnectedCount,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      var listCount = connectedCountKey != null
        ? (byte)properties.Find(t => t.Item1 == connectedCountKey).Item2.GetValue()
        : (byte)0;

      switch (bitIndex)
      {
        case Network.Mesh.ConnectionStatus.BitIndex.ConnectedCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.MPAddressList:
          // Each MP address is a 6-byte array, and the six-zero default only selects the byte[]
          // branch. listCount 2 reads 12 bytes.
          result = CreateListProperty<byte[]>(data, ref offset, listCount, 6, true, new byte[6]);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.RssiList:
          // One signed byte per connection.
          result = CreateListProperty<sbyte>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.MetricsList:
          // Four bytes per connection: listCount 3 consumes 12 bytes.
          result = CreateListProperty<UInt32>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.ConnectionStatusList:
          result = CreateListProperty<byte>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.TxRateList:
          // Rates are two bytes each and packet counts eight bytes each, with the Tx and Rx lists
          // using matching widths.
          result = CreateListProperty<UInt16>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.TxPacketList:
          result = CreateListProperty<UInt64>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.RxRateList:
          result = CreateListProperty<UInt16>(data, ref offset, listCount);
          break;
        case Network.Mesh.ConnectionStatus.BitIndex.RxPacketList:
          result = CreateListProperty<UInt64>(data, ref offset, listCount);
          break;
      }

      return result;
    }

    private static ITagsStatus NetworkMeshRouteStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Network.Mesh.RouteStatus.BitIndex>(index);

      // TargetCount sizes every list in this record, read the same way as ConnectedCount above.
      var targetCountKey = FindKeys((int)TagsFields.TagsId.NetworkMeshRouteStatus, (int)Network.Mesh.RouteStatus.BitIndex.TargetCount,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      var listCount = targetCountKey != null
        ? (byte)properties.Find(t => t.Item1 == targetCountKey).Item2.GetValue()
        : (byte)0;

      switch (bitIndex)
      {
        case Network.Mesh.RouteStatus.BitIndex.TargetCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case Network.Mesh.RouteStatus.BitIndex.TargetAddressList:
        case Network.Mesh.RouteStatus.BitIndex.ViaAddressList:
          // Target and via addresses are both 6 bytes per entry, so listCount 2 consumes 12 bytes
          // for each list.
          result = CreateListProperty<byte[]>(data, ref offset, listCount, 6, true, new byte[6]);
          break;
        case Network.Mesh.RouteStatus.BitIndex.MetricsList:
          result = CreateListProperty<UInt32>(data, ref offset, listCount);
          break;
        case Network.Mesh.RouteStatus.BitIndex.HopCountList:
          // One hop count byte per target.
          result = CreateListProperty<byte>(data, ref offset, listCount);
          break;
      }

      return result;
    }
    #endregion

    #region Measurement
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitPsmAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // The measurement group has a single tags id and decoder.
      dict[(int)TagsFields.TagsId.NXDFSBasicInfo] = (PsmNxDfsBasicInfo, typeof(PSM.NXDFS.BasicInfo.BitIndex));

      return dict;
    }

    private static ITagsStatus PsmNxDfsBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<PSM.NXDFS.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case PSM.NXDFS.BasicInfo.BitIndex.ConnectionStatus:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case PSM.NXDFS.BasicInfo.BitIndex.MACAddress:
          // A six-byte MAC; the zero-filled default only selects the byte[] branch.
          result = CreateProperty<byte[]>(data, ref offset, 6, true, new byte[6] { 0, 0, 0, 0, 0, 0 });
          break;
        case PSM.NXDFS.BasicInfo.BitIndex.IPAddress:
          // A four-byte big-endian address, shown through ToIpAddressString.
          result = CreateProperty<int>(data, ref offset);
          (result as TagsStatus<int>)?.SetToStringFunc(ip => ip.ToIpAddressString());
          break;
        case PSM.NXDFS.BasicInfo.BitIndex.Version:
          // The version is a fixed four-entry list of UInt16, 8 bytes in all, and does not depend
          // on any count field.
          result = CreateListProperty<UInt16>(data, ref offset, 4);
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for Utility Tags
    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitUtilityAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // Maps the system, user, driver and SVL utility tags ids.
      dict[(int)TagsFields.TagsId.SystemBasicInfo] = (UtilitySystemBasicInfo, typeof(Utility.System.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.UserAccessBasicInfo] = (UtilitySystemUserInfo, typeof(Utility.System.UserInfo.BitIndex));
      dict[(int)TagsFields.TagsId.DriverBasicInfo] = (UtilityDriverBasicInfo, typeof(Utility.Driver.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.DriverSXSPEConnectionStatus] = (UtilityDriverSxspeConnectionStatus, typeof(Utility.Driver.SXSPEConnectionStatus.BitIndex));
      dict[(int)TagsFields.TagsId.SVLForSerialBasicInfo] = (UtilitySvlSdsBasicInfo, typeof(Utility.SVLForSerial.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.SVLForBelvoviaBasicInfo] = (UtilitySvlBelvoviaBasicInfo, typeof(Utility.SVLForBelvovia.BasicInfo.BitIndex));
      dict[(int)TagsFields.TagsId.SVLForBelvoviaBasicStatus] = (UtilitySvlBelvoviaBasicStatus, typeof(Utility.SVLForBelvovia.BasicStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus UtilitySystemBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.System.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.System.BasicInfo.BitIndex.UtilityInfo:
          // Both info words are eight bytes, with the one-byte user count between them in bit
          // order.
          result = CreateProperty<UInt64>(data, ref offset);
          break;
        case Utility.System.BasicInfo.BitIndex.UserIndexCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case Utility.System.BasicInfo.BitIndex.OEMUtilityInfo:
          result = CreateProperty<UInt64>(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus UtilitySystemUserInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.System.UserInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.System.UserInfo.BitIndex.UserName:
          // One NUL-terminated user name per record.
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
      }

      return result;
    }

    private static ITagsStatus UtilityDriverBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.Driver.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.Driver.BasicInfo.BitIndex.SXUPTPName:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Utility.Driver.BasicInfo.BitIndex.SXUPTPVersion:
          // Driver versions use the layout decoded by DriverVersionParser: 4 code bytes, then a
          // NUL-terminated text part.
          result = DriverVersionParser(data, ref offset);
          break;
        case Utility.Driver.BasicInfo.BitIndex.SXSPEName:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Utility.Driver.BasicInfo.BitIndex.SXSPEVersion:
          result = DriverVersionParser(data, ref offset);
          break;
        case Utility.Driver.BasicInfo.BitIndex.DisplayLinkName:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Utility.Driver.BasicInfo.BitIndex.DisplayLinkVersion:
          result = DriverVersionParser(data, ref offset);
          break;
      }

      return result;
    }

    private static ITagsStatus UtilityDriverSxspeConnectionStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.Driver.SXSPEConnectionStatus.BitIndex>(index);

      // The SXSPE connection lists take their length from this record's ConnectedCount, or 0 if
      // none was decoded.
      var connectedCountKey = FindKeys((int)TagsFields.TagsId.DriverSXSPEConnectionStatus, (int)Utility.Driver.SXSPEConnectionStatus.BitIndex.ConnectedCount,
        properties.Select(t => t.Item1).ToList()).FirstOrDefault();
      var listCount = connectedCountKey != null
        ? (byte)properties.Find(t => t.Item1 == connectedCountKey).Item2.GetValue()
        : (byte)0;

      switch (bitIndex)
      {
        case Utility.Driver.SXSPEConnectionStatus.BitIndex.ConnectedCount:
          result = CreateProperty<byte>(data, ref offset);
          break;
        case Utility.Driver.SXSPEConnectionStatus.BitIndex.EthernetAddressList:
          // Six bytes per Ethernet address, with the zero default used only to select the byte[]
          // branch.
          result = CreateListProperty<byte[]>(data, ref offset, listCount, 6, true, new byte[6]);
          break;
        case Utility.Driver.SXSPEConnectionStatus.BitIndex.IPAddressList:
          // One 4-byte int per connection, each given the ToIpAddressString text form.
          result = CreateListProperty<int>(data, ref offset, listCount);
          foreach (var item in result.ToArray())
          {
            (item as TagsStatus<int>)?.SetToStringFunc(ip => ip.ToIpAddressString());
          }
          break;
        case Utility.Driver.SXSPEConnectionStatus.BitIndex.COMPortList:
          // One COM port byte per connection.
          result = CreateListProperty<byte>(data, ref offset, listCount);
          break;
        case Utility.Driver.SXSPEConnectionStatus.BitIndex.DeviceNameList:
          result = CreateListProperty<string>(data, ref offset, listCount, defaultValue: "");
          break;
      }

      return result;
    }

    private static ITagsStatus UtilitySvlSdsBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.SVLForSerial.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.SVLForSerial.BasicInfo.BitIndex.DisplayName:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Utility.SVLForSerial.BasicInfo.BitIndex.DisplayVersion:
          // Same version layout as the driver fields: four numbers plus a text part.
          result = DriverVersionParser(data, ref offset);
          break;
        case Utility.SVLForSerial.BasicInfo.BitIndex.Publisher:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
      }

      return result;
    }

    private static ITagsStatus UtilitySvlBelvoviaBasicInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.SVLForBelvovia.BasicInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.SVLForBelvovia.BasicInfo.BitIndex.DisplayName:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
        case Utility.SVLForBelvovia.BasicInfo.BitIndex.DisplayVersion:
          // Uses the DriverVersionParser layout as well.
          result = DriverVersionParser(data, ref offset);
          break;
        case Utility.SVLForBelvovia.BasicInfo.BitIndex.Publisher:
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
      }

      return result;
    }

    private static ITagsStatus UtilitySvlBelvoviaBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<Utility.SVLForBelvovia.BasicStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case Utility.SVLForBelvovia.BasicStatus.BitIndex.SVLName:
          // A single NUL-terminated name.
          result = CreateProperty<string>(data, ref offset, defaultValue: "");
          break;
      }

      return result;
    }
    #endregion

    #region Analyze for System Info, Status Tags
    /// <summary>
    /// Builds the whole map once, before the class is first used. Add here is an extension taking a
    /// whole dictionary, since Dictionary has no such overload. The field is assigned only after
    /// every group has been added.
    /// </summary>
    static TagsDataHelper()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      dict.Add(InitSystemAnalyzer());
      dict.Add(InitIfAnalyzer());
      dict.Add(InitWiredAnalyzer());
      dict.Add(InitHalAnalyzer());
      dict.Add(InitVapAnalyzer());
      dict.Add(InitSerialAnalyzer());
      dict.Add(InitNetworkAnalyzer());
      dict.Add(InitNetworkMeshAnalyzer());
      dict.Add(InitPsmAnalyzer());
      dict.Add(InitUtilityAnalyzer());

      _analyzerMap = dict;
    }

    /// <summary>
    /// Returns null when the tags id has no analyzer. Otherwise it returns the decoded properties
    /// in the order their bits were visited.
    /// </summary>
    public static IEnumerable<(string key, ITagsStatus value)> AnalyzeTagsRecord(DAO.TagsRecord tags)
    {
      if (_analyzerMap.TryGetValue(tags.TagsId, out (AnalyzeTagsRecordDataDelegate action, Type bitIndex) analyzer))
      {
        // This list is both the result and the context handed to each analyzer, so later list
        // fields can look up counts decoded earlier.
        var properties = new List<(string key, ITagsStatus value)>();

        // A single offset is shared by every bit callback. Fields are packed in bit order with no
        // per-field length, and each analyzer moves the offset past what it read.
        int offset = 0;
        tags.Capabilities.ForEachBit((index, onBit) =>
          {
            // A bit position the enum does not define returns false without reading, because its
            // width in the payload is unknown.
            if(!Enum.IsDefined(analyzer.bitIndex, index))
            {
              return false;
            }

            // Clear bits have no bytes in the payload, so they return true without moving the
            // offset.
            if (!onBit)
            {
                return true;
            }
            try
            {
                var tagsStatus = analyzer.action(index, tags.Data, ref offset, properties);
                if (tagsStatus != null)
                {
                    // Key example: TagsId 0x10, interface index 2 and bit 5 give 000010_02_05.
                    string key = CreatePropertyKey(tags.TagsId, tags.GetInterfaceIndex(), index);
                    properties.Add((key, tagsStatus));
                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions are written to the console and turn into a false return; one example
                // is SubArray running past the end of Data. Properties decoded before that point
                // are still returned.
                Console.WriteLine(e.Message);
                return false;
            }
            // Reached when the analyzer returned null for a set bit.
            return false;
           });

        return properties;
      }

      return null;
    }

    private static Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)> InitSystemAnalyzer()
    {
      var dict = new Dictionary<int, (AnalyzeTagsRecordDataDelegate action, Type bitIndex)>();

      // The system info and status tags ids; InterfaceInfo uses one decoder for all of its bits.
      dict[(int)TagsFields.TagsId.InterfaceInfo] = (SystemInfoInterfaceInfo, typeof(System.Info.InterfaceInfo.BitIndex));
      dict[(int)TagsFields.TagsId.MachineInfo] = (SystemInfoMachineInfo, typeof(System.Info.MachineInfo.BitIndex));
      dict[(int)TagsFields.TagsId.SXSMPInfo] = (SystemInfoSxsmpInfo, typeof(System.Info.SxsmpInfo.BitIndex));
      dict[(int)TagsFields.TagsId.InterfaceIndexInfo] = (SystemInfoInterfaceIndexInfo, typeof(System.Info.InterfaceIndexInfo.BitIndex));
      dict[(int)TagsFields.TagsId.ServiceInfo] = (SystemInfoServiceInfo, typeof(System.Info.ServiceInfo.BitIndex));

      dict[(int)TagsFields.TagsId.BasicStatus] = (SystemStatusBasicStatus, typeof(System.Status.BasicStatus.BitIndex));
      dict[(int)TagsFields.TagsId.ErrorStatus] = (SystemStatusErrorStatus, typeof(System.Status.ErrorStatus.BitIndex));

      return dict;
    }

    private static ITagsStatus SystemInfoInterfaceInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      // Reads one byte for any bit index without switching on it, so each set bit of this record
      // yields one byte property.
      return new TagsStatus<byte>(data[offset++]);
    }

    private static ITagsStatus SystemInfoMachineInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<System.Info.MachineInfo.BitIndex>(index);

      // count is shared by every string case below and receives the length from ToSubString.
      int count = 0;
      switch (bitIndex)
      {
        case System.Info.MachineInfo.BitIndex.ProductCategory:
          // The category is four bytes. Its text form follows the ProductCategory enum, as with
          // the other enum-backed values.
          UInt32 val = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32);
          var categoryStatus = new TagsStatus<UInt32>(val);
          categoryStatus.SetToStringFunc((UInt32 v) =>
          {
            System.Info.MachineInfo.ProductCategory pd;
            if (Enum.TryParse<System.Info.MachineInfo.ProductCategory>(v.ToString(), out pd))
            {
              return pd.ToString();
            }
            return "Unknwon";
          });
          result = categoryStatus;
          break;
        case System.Info.MachineInfo.BitIndex.ProductName:
          // A NUL-terminated product name; adding count + 1 moves the offset past the terminator.
          string strVal = data.ToSubString(offset, out count);
          offset += count + 1; // next address
          result = new TagsStatus<string>(strVal);
          break;
        case System.Info.MachineInfo.BitIndex.FirmwareVersion:
          // The firmware version is 4 code bytes followed by a NUL-terminated text part.
          byte[] versionCode = data.SubArray(offset, 4);
          offset += 4;
          string versionString = data.ToSubString(offset, out count);
          offset += count + 1; // next address

          string resultVal = null;
          if(versionCode[3] == 0xff)
          {
            resultVal = $"{versionCode[0]}.{versionCode[1]}.{versionCode[2]},{versionString}";
          }
          else
          {
            resultVal = $"{versionCode[0]}.{versionCode[1]}.{versionCode[2]}.{versionCode[3]},{versionString}";
          }

          result = new TagsStatus<string>(resultVal);
          break;
        case System.Info.MachineInfo.BitIndex.CompanyName:
          // strVal and count are reused from the ProductName case, because switch cases share one
          // scope.
          strVal = data.ToSubString(offset, out count);
          offset += count + 1; // next address
          result = new TagsStatus<string>(strVal);
          break;
        case System.Info.MachineInfo.BitIndex.HostName:
          strVal = data.ToSubString(offset, out count);
          offset += count + 1; // next address
          result = new TagsStatus<string>(strVal);
          break;
        case System.Info.MachineInfo.BitIndex.CountryCode:
          strVal = data.ToSubString(offset, out count);
          offset += count + 1; // next address
          result = new TagsStatus<string>(strVal);
          break;
        case System.Info.MachineInfo.BitIndex.StatusInfo:
          strVal = data.ToSubString(offset, out count);
          offset += count + 1; // next address
          result = new TagsStatus<string>(strVal);
          break;
      }

      return result;
    }

    private static ITagsStatus SystemInfoSxsmpInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<System.Info.SxsmpInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case System.Info.SxsmpInfo.BitIndex.SxsmpVersion:
          byte[] versionCode = data.SubArray(offset, 4);
          offset += 4;
          string versionString = data.ToSubString(offset, out int count);
          offset += count + 1; // next address

          // Unlike FirmwareVersion, all four numbers are always printed, even when the last one is
          // 0xFF.
          string resultVal = $"{versionCode[0]}.{versionCode[1]}.{versionCode[2]}.{versionCode[3]},{versionString}";
          result = new TagsStatus<string>(resultVal);
          break;
      }

      return result;
    }

    private static ITagsStatus SystemInfoInterfaceIndexInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      var bitIndex = GarlatixLinq.ToEnum<System.Info.InterfaceIndexInfo.BitIndex>(index);

      // Every case starts with a one-byte count, which is consumed before the switch. An undefined
      // index returns null from the default branch after that byte has already been taken.
      int count = data[offset++];

      byte[] bytes = null;
      switch (bitIndex)
      {
        case System.Info.InterfaceIndexInfo.BitIndex.WiredIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.WirelessModuleIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.BridgeIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.VirtualLanIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.UsbPortIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.PushSwitchIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.DipSwitchIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.SerialPortIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.PrinterPortIfInfo:
          // One byte per interface: count 3 copies 3 bytes and moves the offset by 3.
          bytes = data.SubArray(offset, count);
          offset += count;
          break;
        case System.Info.InterfaceIndexInfo.BitIndex.WirelessVapIfInfo:
        case System.Info.InterfaceIndexInfo.BitIndex.VirtualSerialPortIfInfo:
          // Two bytes per interface: count 3 copies 6 bytes.
          bytes = data.SubArray(offset, count * 2);
          offset += count * 2;
          break;
        default: return null;
      }

      return new TagsStatus<byte[]>(bytes);
    }

    private static ITagsStatus SystemInfoServiceInfo(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<System.Info.ServiceInfo.BitIndex>(index);

      switch (bitIndex)
      {
        case System.Info.ServiceInfo.BitIndex.SpecialFunction:
          // Four bytes. The text form comes from the SpecialFunction enum, and unnamed numbers
          // show as digits.
          UInt32 val = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32);
          var functionStatus = new TagsStatus<UInt32>(val);
          functionStatus.SetToStringFunc((UInt32 v) =>
          {
            System.Info.ServiceInfo.SpecialFunction sf;
            if (Enum.TryParse<System.Info.ServiceInfo.SpecialFunction>(v.ToString(), out sf))
            {
              return sf.ToString();
            }
            return "Unknwon";
          });
          result = functionStatus;
          break;
      }

      return result;
    }

    private static ITagsStatus SystemStatusBasicStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<System.Status.BasicStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case System.Status.BasicStatus.BitIndex.CpuUtil:
          byte cpuCount = data[offset++];

          // With zero CPUs only the count byte is consumed and the property is an empty list, so
          // the fields after it are still read.
          // Two bytes per CPU: 4 CPUs read 8 bytes.
          int countInByte = cpuCount * 2;

          var bytesTemp = data.SubArray(offset, countInByte);
          offset += countInByte;
          result = new TagsStatus<byte[]>(bytesTemp);
          break;
        case System.Status.BasicStatus.BitIndex.TickCount:
          // The tick count is four bytes, most significant first.
          UInt32 val = data.ToValue<UInt32>(offset);
          offset += sizeof(UInt32);
          result = new TagsStatus<UInt32>(val);
          break;
      }

      return result;
    }

    private static ITagsStatus SystemStatusErrorStatus(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties)
    {
      ITagsStatus result = null;
      var bitIndex = GarlatixLinq.ToEnum<System.Status.ErrorStatus.BitIndex>(index);

      switch (bitIndex)
      {
        case System.Status.ErrorStatus.BitIndex.KernelPanicCount:
        case System.Status.ErrorStatus.BitIndex.OutOfMemoryCount:
          // Both counters are two bytes, while ModuleError below is a single byte.
          UInt16 val = data.ToValue<UInt16>(offset);
          offset += sizeof(UInt16);
          result = new TagsStatus<UInt16>(val);
          break;
        case System.Status.ErrorStatus.BitIndex.ModuleError:
          byte u8 = data[offset++];
          result = new TagsStatus<byte>(u8);
          break;
      }

      return result;
    }
    #endregion

    #region Helper methods
    private static ITagsStatus DriverVersionParser(byte[] buffer, ref int startIndex)
    {
      byte[] versionCode = buffer.SubArray(startIndex, 4);
      startIndex += 4;
      string versionString = buffer.ToSubString(startIndex, out int count);
      startIndex += count + 1; // next address

      string version = $"{versionCode[0]}.{versionCode[1]}.{versionCode[2]}.{versionCode[3]},{versionString}";

      return new TagsStatus<string>(version);
    }
    #endregion

    #region Package functions
    /// <summary>
    /// The shape shared by all analyzers. index is the bit position, offset is advanced in place,
    /// and properties holds what has been decoded from the record so far. A null return adds no
    /// property.
    /// </summary>
    private delegate ITagsStatus AnalyzeTagsRecordDataDelegate(int index, byte[] data, ref int offset, List<(string, ITagsStatus)> properties);
    private delegate IEnumerable<(string, ITagsStatus)> AnalyzeTagsRecordDelegate(DAO.TagsRecord tagsRecord);

    /// <summary>
    /// Finds the first NUL at or after startIndex and decodes the bytes before it as UTF-8; count
    /// is that byte length without the terminator. A NUL right at startIndex gives count 0 and a
    /// null string. With no NUL at all, FindIndex returns -1, so count is negative and null is
    /// returned as well.
    /// </summary>
    private static string ToSubString(this byte[] array, int startIndex, out int count)
    {
      // ToList copies the array on each call so that List.FindIndex can search from startIndex;
      // the byte is compared with the char '\0' as a number.
      count = array.ToList().FindIndex(startIndex, (value) => value == '\0') - startIndex;
      if (count <= 0)
      {
        return null;
      }
      return Encoding.UTF8.GetString(array, startIndex, count);
    }

    /// <summary>
    /// Copies length bytes into a new array. Array.Copy throws when fewer than length bytes remain
    /// after startIndex, and AnalyzeTagsRecord catches that.
    /// </summary>
    private static byte[] SubArray(this byte[] array, int startIndex, int length)
    {
      var resultBytes = new byte[length];
      Array.Copy(array, startIndex, resultBytes, 0, length);
      return resultBytes;
    }

    /// <summary>
    /// Reads big-endian, with the first byte most significant. So 0x01 0x02 as UInt16 gives 258,
    /// and 00 00 01 00 as UInt32 gives 256.
    /// </summary>
    private static T ToValue<T>(this byte[] array, int startIndex) where T : struct
    {
      T result = default(T);

      int length = 0;
      // Switching on default(T) chooses the width from T, because the zero value of a struct still
      // matches its own type pattern.
      switch (result)
      {
        // bool is true only for a byte of exactly 1; the dynamic cast lets the bool be returned as
        // T.
        case bool _: return (T)(array[startIndex] == 1 ? (dynamic)true : false);
        case byte _:
        case sbyte _: length += 1; break;
        case Int16 _:
        case UInt16 _: length += 2; break;
        case Int32 _:
        case UInt32 _: length += 4; break;
        case Int64 _:
        case UInt64 _: length += 8; break;
      }

      // Bytes are summed into an unsigned 64-bit value and then converted to T at run time through
      // dynamic. A T with no case above gets length 0 and reads no bytes.
      UInt64 tempvalue = 0;
      for (int i = 0; i < length; i++)
      {
        tempvalue += (UInt64)array[startIndex + i] << (8 * ((length - 1) - i));
      }

      return (T)(dynamic)tempvalue;
    }

    /// <summary>
    /// Reads one value of type T at startIndex and moves startIndex past it. The branch depends on
    /// the value of defaultValue, not on T. Value types always match through their zero default,
    /// but string and byte[] default to null, which matches no type pattern. Callers must therefore
    /// pass a non-null default such as "" or a byte array; otherwise the result is null and nothing
    /// is read. The default's contents are never used.
    /// </summary>
    private static ITagsStatus CreateProperty<T>(this byte[] array, ref int startIndex, int length = 0,
      bool isEthernet = false, T defaultValue = default)
    {
      ITagsStatus result = null;

      switch (defaultValue)
      {
        // startIndex++ passes the old position to ToValue and then advances one byte.
        case bool _: result = new TagsStatus<bool>(array.ToValue<bool>(startIndex++)); break;
        // A byte is taken directly from the array, without going through ToValue.
        case byte _: result = new TagsStatus<byte>(array[startIndex++]); break;
        case sbyte _: result = new TagsStatus<sbyte>(array.ToValue<sbyte>(startIndex++)); break;
        case Int16 _: result = new TagsStatus<Int16>(array.ToValue<Int16>(startIndex)); startIndex += 2; break;
        case UInt16 _: result = new TagsStatus<UInt16>(array.ToValue<UInt16>(startIndex)); startIndex += 2; break;
        case Int32 _: result = new TagsStatus<Int32>(array.ToValue<Int32>(startIndex)); startIndex += 4; break;
        case UInt32 _: result = new TagsStatus<UInt32>(array.ToValue<UInt32>(startIndex)); startIndex += 4; break;
        case Int64 _: result = new TagsStatus<Int64>(array.ToValue<Int64>(startIndex)); startIndex += 8; break;
        case UInt64 _: result = new TagsStatus<UInt64>(array.ToValue<UInt64>(startIndex)); startIndex += 8; break;
        case string _:
          // count excludes the terminator, so the offset advances by count + 1.
          string str = array.ToSubString(startIndex, out int count);
          result = new TagsStatus<string>(str);
          startIndex += count + 1;
          break;
        case byte[] _:
          // Only this branch uses length, and the caller must set it; with the default 0, nothing
          // is copied and the offset does not move.
          byte[] bs = array.SubArray(startIndex, length);
          result = new TagsStatus<byte[]>(bs, isEthernet);
          startIndex += length;
          break;
      }

      return result;
    }

    /// <summary>
    /// Reads count values of T one after another through CreateProperty and wraps them as one list
    /// property. A count of 0 or less gives an empty list and leaves startIndex unchanged. Three
    /// UInt32 values consume 12 bytes.
    /// </summary>
    private static ITagsStatus CreateListProperty<T>(this byte[] array, ref int startIndex, int count, int length = 0,
      bool isEthernet = false, T defaultValue = default)
    {
      var propertyList = new List<ITagsStatus>();
      for (int i = 0; i < count; i++)
      {
        propertyList.Add(array.CreateProperty<T>(ref startIndex, length, isEthernet, defaultValue));
      }

      return new TagsStatus<IEnumerable<ITagsStatus>>(propertyList);
    }
    #endregion

    /// <summary>
    /// Formats the tags id as six uppercase hex digits, the interface index as two hex digits and
    /// the bit index as at least two decimal digits. For example, (0x1A2B, 3, 5) gives
    /// 001A2B_03_05. FindKeys and ParseKey depend on this exact layout.
    /// </summary>
    public static string CreatePropertyKey(int tagsId, int ifIndex, int bitIndex) =>
        $"{tagsId:X6}_{ifIndex:X2}_{bitIndex:D2}";

    /// <summary>
    /// Assume 0-based bit index(fixed 2-hex + '_' + fixed 2-digit)
    /// </summary>
    public static IList<string> FindKeys(int tagsId, int bitIndex, IList<string> keys)
    {
      // The tags id and bit index are formatted exactly as in CreatePropertyKey, and the middle
      // part accepts any two hex digits, so matches are found for every interface index. Only
      // uppercase hex matches in the tags id part, which X6 always produces.
      Regex regex = new Regex($@"^{tagsId:X6}_[0-9a-fA-F]{{2}}_{bitIndex:D2}$");

      // A null keys list gives null rather than an empty list, and FirstOrDefault on that null
      // would throw in the callers.
      return
        keys?.
        Where(key => regex.IsMatch(key))?.
        ToList();
    }

    /// <summary>
    /// Reverses CreatePropertyKey: 001A2B_03_05 parses to (6699, 3, 5), with the last part read as
    /// decimal. A string without exactly two underscores gives null. A part that is not a number
    /// makes int.Parse throw a FormatException.
    /// </summary>
    public static (int tagsId, int ifIndex, int bitIndex)? ParseKey(string key)
    {
      var splits = key.Split('_');

      if (splits != null && splits.Length == 3)
      {
        return (int.Parse(splits[0], NumberStyles.HexNumber),
              int.Parse(splits[1], NumberStyles.HexNumber),
              int.Parse(splits[2]));
      }

      return null;
    }
  }
}
