/*
 * Turns a device's stored properties into an ordered list of label and value rows for a system
 * view, a wired interface view and a wireless radio view that can include its child interfaces.
 * Each constructor reads values with DeviceInfo.GetProperty, keyed by tag group, interface index
 * and bit index. It formats each value with StringResources text and appends it to the inherited
 * StatusList, so the order of the calls is the display order. A property that is missing (null)
 * adds no row. Static GetDisplayTagsList methods return the (tag group, interface index) pairs
 * behind each view without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Garlatix.AmcWebService.Models.Sxsmp;
using Resources;
using HalInfo = Garlatix.AmcWebService.Models.Sxsmp.IF.HAL.BasicInfo;
using VapInfo = Garlatix.AmcWebService.Models.Sxsmp.IF.VAP.BasicInfo;
using WiredInfo = Garlatix.AmcWebService.Models.Sxsmp.IF.Wired.BasicInfo;
using MeshInfo = Garlatix.AmcWebService.Models.Sxsmp.Network.Mesh.BasicInfo;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// Rows for the device as a whole: a General block of identity fields, then a Status block that
    /// is dropped entirely when none of its four status sources yields a value.
    /// </summary>
    public class PropertyBasicViewModel : PropertyStatusCommonViewModel
    {
        /// <summary>
        /// Product name, host name and firmware version are optional, but Ethernet address, IP
        /// address and update time are always added, so device must carry those three.
        /// </summary>
        public PropertyBasicViewModel( DeviceInfo device )
        {
            // Each constructor builds a new list rather than appending to one it inherited, so a
            // view model holds only its own rows.
            StatusList = new List<StatusItemViewModel>();

            // Reused for each optional string property in turn. Each value is tested for null
            // right after it is read, so a stale value from an earlier read is never added.
            string value = null;

            // One-argument item, used as the opening row of the General block.
            StatusList.Add( new StatusItemViewModel( StringResources.Property_General ) );

            // The null-conditional makes a missing MachineInfo property give null, and the row is
            // then skipped instead of throwing.
            value = device.GetProperty( Sxsmp.System.Info.MachineInfo.TagsId, 0, ( int )Sxsmp.System.Info.MachineInfo.BitIndex.ProductName )?.ToString();
            if( value != null )
            {
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_ProductName , value ) );
            }
            StatusList.Add( 
                new StatusItemViewModel( StringResources.Property_EthernetAddress , device.EthernetAddress.ToEthernetString() ) );
            StatusList.Add( 
                new StatusItemViewModel( StringResources.Property_IPAddress , device.IpAddress.ToIpAddressString() ) );

            value = device.GetProperty( Sxsmp.System.Info.MachineInfo.TagsId, 0, ( int )Sxsmp.System.Info.MachineInfo.BitIndex.HostName )?.ToString();
            if( value != null )
            {
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_HostName , value ) );
            }

            value = device.GetProperty( Sxsmp.System.Info.MachineInfo.TagsId, 0, ( int )Sxsmp.System.Info.MachineInfo.BitIndex.FirmwareVersion )?.ToString();
            if( value != null )
            {
                var valueSplit = value.Split( new char[] { ',' } );
                // Takes the second comma-separated field when there is one and it is non-empty,
                // and otherwise the first. For example "1.2,3.4" shows "3.4", while "1.2," and
                // "1.2" both show "1.2".
                value = ( valueSplit.Length < 2 || string.IsNullOrEmpty( valueSplit[ 1 ] ) ) ? valueSplit[ 0 ] : valueSplit[ 1 ];
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_Version , value ) );
            }

            StatusList.Add( 
                new StatusItemViewModel( StringResources.Property_UpdateTime , device.UpdatedTime.ToLocalTime().ToString( StringResources.Property_TimeFormat ) ) );

            // Set by each of the four status sources that adds a row. It decides at the end
            // whether the Status opening row is kept.
            bool hasStatus = false;

            // Added before knowing whether any status rows follow. The check at the end removes it
            // if none do.
            StatusList.Add( 
                new StatusItemViewModel( StringResources.Property_Status ) );

            // CPU usage arrives as a byte array holding two bytes per CPU: the whole percent and
            // then the hundredths. The as-cast yields null for any other value type, which skips
            // the CPU rows.
            var cpuUsage = device.GetProperty( Sxsmp.System.Status.BasicStatus.TagsId, 0, ( int )Sxsmp.System.Status.BasicStatus.BitIndex.CpuUtil )?.GetValue() as byte[];
            if( cpuUsage != null )
            {
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_CpuNum , string.Format( "{0} {1}" , cpuUsage.Length / 2 , StringResources.Property_Num ) ) );

                // A single CPU gets one unnumbered row. For example [12, 5] shows "12.05 %".
                if( cpuUsage.Length == 2 )
                {
                    StatusList.Add( 
                        new StatusItemViewModel( StringResources.Property_CPU , string.Format( "{0}.{1:D02} %" , cpuUsage[ 0 ] , cpuUsage[ 1 ] ) ) );
                }
                else
                {
                    // Several CPUs get rows numbered from 0. For example [10, 50, 3, 7] gives CPU
                    // [0] "10.50 %" and CPU [1] "3.07 %".
                    for( int i = 0 ; i < ( cpuUsage.Length / 2 ) ; i++ )
                    {
                        StatusList.Add( 
                            new StatusItemViewModel( string.Format( "{0} [{1}]" , StringResources.Property_CPU , i ) , string.Format( "{0}.{1:D02} %" , cpuUsage[ i * 2 ] , cpuUsage[ i * 2 + 1 ] ) ) );
                    }
                }
                hasStatus = true;
            }

            var elapsedTimeValue = device.GetProperty( Sxsmp.System.Status.BasicStatus.TagsId, 0, ( int )Sxsmp.System.Status.BasicStatus.BitIndex.TickCount )?.GetValue();
            // Only a boxed uint is accepted. A tick count stored as any other numeric type is
            // skipped rather than converted.
            if( elapsedTimeValue != null && elapsedTimeValue is uint )
            {
                uint elapsedTime = ( uint )elapsedTimeValue;
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_EllapsedTime , string.Format( "{0:D02}:{1:D02}:{2:D02}" , elapsedTime / 3600 , ( elapsedTime / 60 ) % 60 , elapsedTime % 60 ) ) );
                hasStatus = true;
            }

            // The error counters are shown with a count suffix, and ToString is used as-is for
            // whatever numeric type is stored.
            value = device.GetProperty( Sxsmp.System.Status.ErrorStatus.TagsId, 0, ( int )Sxsmp.System.Status.ErrorStatus.BitIndex.KernelPanicCount )?.ToString();
            if( value != null )
            {
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_KernelPanic , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                hasStatus = true;
            }

            value = device.GetProperty( Sxsmp.System.Status.ErrorStatus.TagsId, 0, ( int )Sxsmp.System.Status.ErrorStatus.BitIndex.OutOfMemoryCount )?.ToString();
            if( value != null )
            {
                StatusList.Add( 
                    new StatusItemViewModel( StringResources.Property_NotEnoughMemory , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                hasStatus = true;
            }

            // When no status source added a row, the last item is still the Status opening row
            // added above, so removing the final element drops exactly that row.
            if( !hasStatus )
            {
                StatusList.RemoveAt( StatusList.Count - 1 );
            }
        }
        /// <summary>
        /// Pairs every tag group read by the constructor, plus ServiceInfo, with interface index 0.
        /// The system-wide groups in this list use index 0.
        /// </summary>
        public static List<(int tag, int ifIndex)> GetDisplayTagsList()
        {
            return new List<(int tag, int ifIndex)>()
            {
                ( Sxsmp.System.Info.MachineInfo.TagsId, 0 ), ( Sxsmp.System.Info.ServiceInfo.TagsId, 0 ), ( Sxsmp.System.Status.BasicStatus.TagsId, 0 ), ( Sxsmp.System.Status.ErrorStatus.TagsId, 0 )
            };
        }
    }

    /// <summary>
    /// Rows for one wired interface identified by ifIndex. A disabled interface shows only its
    /// General and function rows.
    /// </summary>
    public class PropertyWiredViewModel :PropertyStatusCommonViewModel
    {
        public PropertyWiredViewModel( DeviceInfo device, int ifIndex )
        {
            StatusList = new List<StatusItemViewModel>();

            StatusList.Add( new StatusItemViewModel( StringResources.Property_General ) );

            // IfEnable is honoured only when it is a boxed bool. If it is missing or of another
            // type, the interface is treated as enabled and every row is attempted.
            var enable = device.GetProperty( WiredInfo.TagsId, ifIndex, ( int )WiredInfo.BitIndex.IfEnable )?.GetValue();
            if( enable != null && enable is bool )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_Func , ( bool )enable ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                if( !( bool )enable )
                {
                    // The early return also skips SetupDisplayNetworkTagsList, so a disabled
                    // interface shows none of the entries that call would add.
                    return;
                }
            }

            // Unlike the system view, which formats a raw EthernetAddress, the wired MAC address
            // is shown as its stored ToString form.
            var value = device.GetProperty( WiredInfo.TagsId, ifIndex, ( int )WiredInfo.BitIndex.MacAddress )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_EthernetAddress , value ) );
            }

            var linkSpeedValue = device.GetProperty( WiredInfo.TagsId, ifIndex, ( int )WiredInfo.BitIndex.LinkSpeed )?.GetValue();
            WiredInfo.LinkSpeed linkSpeed;
            // Parsing the value's string form accepts either an enum member name or a numeric
            // string, so a raw numeric speed code maps onto the LinkSpeed enum.
            if( linkSpeedValue != null && Enum.TryParse( linkSpeedValue.ToString(), out linkSpeed ) )
            {
                string linkSpeedText = null;
                // Maps each of the six named LinkSpeed values to its localized text.
                switch( linkSpeed )
                {
                    case WiredInfo.LinkSpeed.LinkDown:
                        linkSpeedText = StringResources.Property_LinkSpeed_Down;
                        break;
                    case WiredInfo.LinkSpeed.Base10T_Half:
                        linkSpeedText = StringResources.Property_LinkSpeed_10H;
                        break;
                    case WiredInfo.LinkSpeed.Base10T_Full:
                        linkSpeedText = StringResources.Property_LinkSpeed_10F;
                        break;
                    case WiredInfo.LinkSpeed.Base100TX_Half:
                        linkSpeedText = StringResources.Property_LinkSpeed_100H;
                        break;
                    case WiredInfo.LinkSpeed.Base100TX_Full:
                        linkSpeedText = StringResources.Property_LinkSpeed_100F;
                        break;
                    case WiredInfo.LinkSpeed.Base1000T_Full:
                        linkSpeedText = StringResources.Property_LinkSpeed_1000F;
                        break;
                }
                StatusList.Add( new StatusItemViewModel( StringResources.Property_LinkSpeed , linkSpeedText ) );
            }

            // The link-down counter comes from the wired ErrorStatus group rather than BasicInfo,
            // using the same interface index.
            var linkDown = device.GetProperty( Sxsmp.IF.Wired.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.Wired.ErrorStatus.BitIndex.LinkDownCount )?.ToString();
            if( linkDown != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_LinkDown , string.Format( "{0} {1}" , linkDown , StringResources.Property_Count ) ) );
            }

            // Called last, so whatever rows the shared base method adds for this interface appear
            // after the wired rows.
            SetupDisplayNetworkTagsList( device, ifIndex );
        }

        /// <summary>
        /// Lists the wired groups together with the IP and traffic groups, all paired with the same
        /// ifIndex.
        /// </summary>
        public static List<(int tag, int ifIndex)> GetDisplayTagsList( int ifIndex )
        {
            return new List<(int tag, int ifIndex)>()
            {
                ( WiredInfo.TagsId, ifIndex ), ( Sxsmp.IF.Wired.BasicStatus.TagsId, ifIndex ), ( Sxsmp.IF.Wired.ErrorStatus.TagsId, ifIndex ), ( Sxsmp.Network.IP.BasicInfo.TagsId, ifIndex ), ( Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex ), ( Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex )
            };
        }
    }

    /// <summary>
    /// Rows for one wireless radio, followed by one block per child interface when child indexes
    /// are given.
    /// </summary>
    public class PropertyWirelessViewModel : PropertyStatusCommonViewModel
    {
        /// <summary>
        /// childIfIndex may be null, which shows the radio alone. Each entry is a separate
        /// interface index whose rows are read from the VAP and Mesh groups.
        /// </summary>
        public PropertyWirelessViewModel( DeviceInfo device, int ifIndex, List<int> childIfIndex )
        {
            StatusList = new List<StatusItemViewModel>();

            StatusList.Add( new StatusItemViewModel( StringResources.Property_General ) );

            // Same enable rule as the wired view. A disabled radio returns before its child
            // interfaces are listed, so their rows are hidden too.
            var enable = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.IfEnable )?.GetValue();
            if( enable != null && enable is bool )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_Func , ( bool )enable ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                if( !( bool )enable )
                {
                    return;
                }
            }

            var value = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.MacAddress )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_EthernetAddress , value ) );
            }

            var ieeeModeValue = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.IEEEMode )?.GetValue();
            HalInfo.WirelessMode wMode;
            // The mode is treated as a set of flags. Each supported standard present is appended
            // to the IEEE prefix text.
            if( ieeeModeValue != null && Enum.TryParse( ieeeModeValue.ToString(), out wMode ) )
            {
                string ieeeModetext = StringResources.Property_IEEE;
                bool addSlash = false;
                // Fixed order B, G, A, N, AC. The shared addSlash flag puts "/" between entries
                // only, so B, G and N set give the prefix followed by "B/G/N".
                changeIEEEMode( HalInfo.WirelessMode.IEEE80211_B, StringResources.Property_B, ref wMode, ref ieeeModetext, ref addSlash );
                changeIEEEMode( HalInfo.WirelessMode.IEEE80211_G, StringResources.Property_G, ref wMode, ref ieeeModetext, ref addSlash );
                changeIEEEMode( HalInfo.WirelessMode.IEEE80211_A, StringResources.Property_A, ref wMode, ref ieeeModetext, ref addSlash );
                changeIEEEMode( HalInfo.WirelessMode.IEEE80211_N, StringResources.Property_N, ref wMode, ref ieeeModetext, ref addSlash );
                changeIEEEMode( HalInfo.WirelessMode.IEEE80211_AC, StringResources.Property_AC, ref wMode, ref ieeeModetext, ref addSlash );

                StatusList.Add( new StatusItemViewModel( StringResources.Property_IEEEMode , ieeeModetext ) );
            }

            value = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.Channel )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_Channel , value ) );
            }

            // Both values are read before either row is added, because the extension channel
            // display depends on the channel width.
            var channelWidthValue = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.ChannelWidth )?.GetValue();
            var exChannelValue = device.GetProperty( HalInfo.TagsId, ifIndex, ( int )HalInfo.BitIndex.ExChannel )?.GetValue();

            if( exChannelValue != null )
            {
                value = exChannelValue.ToString();
                // Shows "-" when the extension channel is 0, the width is missing, or the raw
                // width is 1, 2 or 8. The unboxing casts require the stored values to be exactly
                // byte and ushort. Short-circuiting means the width is cast only when it exists
                // and the channel is non-zero.
                if( ( byte )exChannelValue == 0 || channelWidthValue == null || ( ushort )channelWidthValue == 1 || ( ushort )channelWidthValue == 2 || ( ushort )channelWidthValue == 8 )
                {
                    value = "-";
                }
                StatusList.Add( new StatusItemViewModel( StringResources.Property_ExChannel , value ) );
            }

            HalInfo.ChannelWidth channelWidth;
            if( channelWidthValue != null && Enum.TryParse( channelWidthValue.ToString(), out channelWidth ) )
            {
                // Uses the enum member's name as the display text. A numeric string that parsed
                // but matches no member prints as its number.
                value = channelWidth.ToString();
                StatusList.Add( new StatusItemViewModel( StringResources.Property_ChannelWidth , value ) );
            }

            // The signal readings (beacon RSSI, data RSSI and noise floor) get a dBm suffix. The
            // DFS radar count gets a count suffix.
            value = device.GetProperty( Sxsmp.IF.HAL.BasicStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.BasicStatus.BitIndex.BeaconRssi )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_RssiBeacon , string.Format( "{0} {1}" , value , StringResources.Property_dBm ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.BasicStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.BasicStatus.BitIndex.DataRssi )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_RssiData , string.Format( "{0} {1}" , value , StringResources.Property_dBm ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.BasicStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.BasicStatus.BitIndex.NoiseFloor )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_Noise , string.Format( "{0} {1}" , value , StringResources.Property_dBm ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.BasicStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.BasicStatus.BitIndex.DfsRadarCount )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_DfsMoveCount , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }

            // The HAL error counters follow, each shown with a count suffix and skipped when
            // absent.
            value = device.GetProperty( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.ErrorStatus.BitIndex.CrcErrorCount )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_CrcError , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.ErrorStatus.BitIndex.PhyErrorCount )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_PhyError , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.ErrorStatus.BitIndex.BeaconMiss )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_BeaconMiss , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.ErrorStatus.BitIndex.BeaconStack )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_BeaconStack , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }
            value = device.GetProperty( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex, ( int )Sxsmp.IF.HAL.ErrorStatus.BitIndex.ChipReset )?.ToString();
            if( value != null )
            {
                StatusList.Add( new StatusItemViewModel( StringResources.Property_ChipReset , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
            }

            // Child blocks are appended after all radio rows, in the order of the list given.
            if( childIfIndex != null )
            {
                SetupDisplayChildTagsList( device, childIfIndex );
            }
        }
        /// <summary>
        /// Adds one numbered block per child interface index, with general VAP and mesh details,
        /// security, connected stations, network rows and error counters, in that order.
        /// </summary>
        private void SetupDisplayChildTagsList( DeviceInfo device, List<int> ifIndexList )
        {
            for( int i = 0 ; i < ifIndexList.Count ; i++ )
            {
                int child_ifIndex = ifIndexList[ i ];
                string value = null;
                // Numbered by position in the list starting at 1, not by interface index, so the
                // indexes [7, 9] show as Interface 1 and Interface 2.
                StatusList.Add( new StatusItemViewModel( string.Format( "{0} {1}" , StringResources.Property_Interface , ( i + 1 ) ) ) );

                var enable = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.IfEnable )?.GetValue();
                if( enable != null && enable is bool )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_Func , ( bool )enable ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                    if( !( bool )enable )
                    {
                        // A disabled child keeps its opening row and function row, then moves on
                        // to the next child without reading any more of its properties.
                        continue;
                    }
                }

                // The Mesh ID comes from the Mesh group while the SSID and BSSID come from the VAP
                // group, all read at the same child index.
                value = device.GetProperty( MeshInfo.TagsId, child_ifIndex, ( int )MeshInfo.BitIndex.MeshId )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_MeshID , value ) );
                }
                value = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.Ssid )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_SSID , value ) );
                }
                value = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.MacAddress )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_BSSID , value ) );
                }
                var wirelessMode = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.WirelessMode )?.GetValue();
                if( wirelessMode != null && Enum.TryParse( wirelessMode.ToString(), out VapInfo.WirelessMode mode ) )
                {
                    // The known wireless modes map to localized names. Any other parsed value is
                    // shown as Unknown rather than skipped.
                    switch( mode )
                    {
                        case VapInfo.WirelessMode.AccessPoint:
                            value = StringResources.Property_AP;
                            break;
                        case VapInfo.WirelessMode.Station:
                            value = StringResources.Property_Station;
                            break;
                        case VapInfo.WirelessMode.Adhoc:
                            value = StringResources.Property_Adhoc;
                            break;
                        case VapInfo.WirelessMode.Monitor:
                            value = StringResources.Property_Monitor;
                            break;
                        case VapInfo.WirelessMode.Mesh:
                            value = StringResources.Property_MeshPoint;
                            break;
                        default:
                            value = StringResources.Property_Unknown;
                            break;
                    }
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_WirelessMode , value ) );
                }

                var meshAbility = device.GetProperty( MeshInfo.TagsId, child_ifIndex, ( int )MeshInfo.BitIndex.Ability )?.GetValue();
                // Ability must be a boxed byte. The two flag tests each require all bits of their
                // member to be set and show Enable or Disable.
                if( meshAbility != null && meshAbility is byte )
                {
                    MeshInfo.MeshAbility meshAbilityData = ( ( byte )meshAbility ).ToEnum<MeshInfo.MeshAbility>();
                    bool meshAP = ( meshAbilityData & MeshInfo.MeshAbility.AccessPoint ) == MeshInfo.MeshAbility.AccessPoint;
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_MeshAP , meshAP ? StringResources.Property_Enable : StringResources.Property_Disable ) );

                    bool meshAutoRefresh = ( meshAbilityData & MeshInfo.MeshAbility.AutoRefresh ) == MeshInfo.MeshAbility.AutoRefresh;
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_MeshAutoRefresh , meshAutoRefresh ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                }

                var linkSpeed = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.LinkSpeed )?.GetValue();
                if( linkSpeed != null )
                {
                    // Convert.ToUInt32 accepts any convertible numeric type, but throws if the
                    // value is negative, too large, or not convertible.
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_LinkSpeed , Utilities.FormatSize_bps( Convert.ToUInt32( linkSpeed ) ) ) );
                }
                var wds = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.WdsMode )?.GetValue();
                if( wds != null && wds is bool )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_WDS , ( bool )wds ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                }
                var stealth = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.HiddenSsid )?.GetValue();
                if( stealth != null && stealth is bool )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_Stealth , ( bool )stealth ? StringResources.Property_Enable : StringResources.Property_Disable ) );
                }
                var authMode = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.AuthType )?.GetValue();
                if( authMode != null && Enum.TryParse( authMode.ToString(), out VapInfo.AuthType authType ) )
                {
                    // Enum.GetValues returns every defined member in ascending value order, which
                    // fixes the order the matched names appear in.
                    var authFlag = Enum.GetValues( typeof( VapInfo.AuthType ) );
                    value = string.Empty;
                    foreach( VapInfo.AuthType flag in authFlag )
                    {
                        // A member matches only when all of its bits are present in the stored
                        // value. For example WPA_PSK and WPA2_PSK set give the WPA-PSK text, then
                        // "/", then the WPA2-PSK text.
                        if( ( authType & flag ) == flag )
                        {
                            string authText = string.Empty;
                            switch( flag )
                            {
                                case VapInfo.AuthType.Open:
                                    authText = StringResources.Property_Open;
                                    break;
                                case VapInfo.AuthType.Shared:
                                    authText = StringResources.Property_Shared;
                                    break;
                                case VapInfo.AuthType.IEEE8021X:
                                    authText = StringResources.Property_8021X;
                                    break;
                                case VapInfo.AuthType.WPA_PSK:
                                    authText = StringResources.Property_WPAPSK;
                                    break;
                                case VapInfo.AuthType.WPA2_PSK:
                                    authText = StringResources.Property_WPA2PSK;
                                    break;
                                case VapInfo.AuthType.WPA_EAP:
                                    authText = StringResources.Property_WPAEAP;
                                    break;
                                case VapInfo.AuthType.WPA2_EAP:
                                    authText = StringResources.Property_WPA2EAP;
                                    break;
                                case VapInfo.AuthType.FT_PSK:
                                    authText = StringResources.Property_FTPSK;
                                    break;
                                case VapInfo.AuthType.FT_EAP:
                                    authText = StringResources.Property_FTEAP;
                                    break;
                            }
                            if( value.Length > 0 )
                            {
                                value += "/" + authText;
                            }
                            else
                            {
                                value = authText;
                            }
                        }
                    }
                    // Unknown is shown when no defined member matched, so the row is never blank.
                    if( value.Length == 0 )
                    {
                        value = StringResources.Property_Unknown;
                    }
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_AuthType , value ) );
                }
                var encType = device.GetProperty( VapInfo.TagsId, child_ifIndex, ( int )VapInfo.BitIndex.EncryptType )?.GetValue();
                // Encryption types use the same matching and joining as authentication types, with
                // their own enum and texts.
                if( encType != null && Enum.TryParse( encType.ToString(), out VapInfo.EncryptType encryptType ) )
                {
                    var encFlags = Enum.GetValues( typeof( VapInfo.EncryptType ) );
                    value = string.Empty;
                    foreach( VapInfo.EncryptType flag in encFlags )
                    {
                        if( ( encryptType & flag ) == flag )
                        {
                            string encText = string.Empty;
                            switch( flag )
                            {
                                case VapInfo.EncryptType.None:
                                    encText = StringResources.Property_AuthNone;
                                    break;
                                case VapInfo.EncryptType.WEP64:
                                    encText = StringResources.Property_WEP64;
                                    break;
                                case VapInfo.EncryptType.WEP128:
                                    encText = StringResources.Property_WEP128;
                                    break;
                                case VapInfo.EncryptType.TKIP:
                                    encText = StringResources.Property_TKIP;
                                    break;
                                case VapInfo.EncryptType.AES:
                                    encText = StringResources.Property_AES;
                                    break;
                            }
                            if( value.Length > 0 )
                            {
                                value += "/" + encText;
                            }
                            else
                            {
                                value = encText;
                            }
                        }
                    }
                    if( value.Length == 0 )
                    {
                        value = StringResources.Property_Unknown;
                    }
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_EncType , value ) );
                }
                value = device.GetProperty( Sxsmp.IF.VAP.BasicStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.BasicStatus.BitIndex.BackscanCount )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_BackScan , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                }
                // StationCount is shown as a raw number without the count suffix, unlike the other
                // counters in this block.
                value = device.GetProperty( Sxsmp.IF.VAP.BasicStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.BasicStatus.BitIndex.StationCount )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_ChildNum , value ) );
                }
                ushort childNum;
                value = device.GetProperty( Sxsmp.IF.VAP.StationStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.StationStatus.BitIndex.ConnectedCount )?.ToString();
                // The connected count must parse as a ushort greater than zero before any station
                // rows are built. A missing, unparsable or zero count shows no station list.
                if( value != null && UInt16.TryParse( value, out childNum ) && childNum > 0 )
                {
                    var childStation = ( device.GetProperty( Sxsmp.IF.VAP.StationStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.StationStatus.BitIndex.ConnectedAddressList ) )?.ToArray();
                    var childRssi = ( device.GetProperty( Sxsmp.IF.VAP.StationStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.StationStatus.BitIndex.ConnectedRssiList ) )?.ToArray();
                    // Either list may be missing. When a list is present, it is indexed up to
                    // childNum, so it must hold at least that many entries.
                    if( childStation != null || childRssi != null )
                    {
                        for( int j = 0 ; j < childNum ; j++ )
                        {
                            var station = childStation != null ? childStation[ j ]?.ToString() : null;
                            var rssi = childRssi != null ? childRssi[ j ]?.ToString() : null;
                            // Both values present give "address / rssi dBm", only the address
                            // gives the address alone, and only the RSSI gives "rssi dBm".
                            value = ( station == null || rssi == null ) ? ( station != null ) ? station : string.Format( "{0} {1}" , rssi , StringResources.Property_dBm ) : string.Format( "{0} / {1} {2}" , station , rssi , StringResources.Property_dBm );
                            // Property_Station_Info is used as a format string, with the 1-based
                            // station number filling its placeholder.
                            StatusList.Add( new StatusItemViewModel( string.Format( StringResources.Property_Station_Info , j + 1 ) , value ) );
                        }
                    }
                }

                // Placed between the station list and the VAP error counters, so any network rows
                // for this child appear at that point in its block.
                SetupDisplayNetworkTagsList( device, child_ifIndex );

                value = device.GetProperty( Sxsmp.IF.VAP.ErrorStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.ErrorStatus.BitIndex.LinkDownCount )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_LinkDown , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                }
                value = device.GetProperty( Sxsmp.IF.VAP.ErrorStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.ErrorStatus.BitIndex.AuthFailCount )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_AuthError , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                }
                value = device.GetProperty( Sxsmp.IF.VAP.ErrorStatus.TagsId, child_ifIndex, ( int )Sxsmp.IF.VAP.ErrorStatus.BitIndex.AssociationFailCount )?.ToString();
                if( value != null )
                {
                    StatusList.Add( new StatusItemViewModel( StringResources.Property_AssocError , string.Format( "{0} {1}" , value , StringResources.Property_Count ) ) );
                }
            }
        }

        /// <summary>
        /// Lists only the radio's own HAL groups. The child interface groups come from
        /// GetDisplayChildTagsList for each child index.
        /// </summary>
        public static List<(int tag, int ifIndex)> GetDisplayTagsList( int ifIndex )
        {
            return new List<(int tag, int ifIndex)>()
            {
                ( HalInfo.TagsId, ifIndex ), ( Sxsmp.IF.HAL.BasicStatus.TagsId, ifIndex ), ( Sxsmp.IF.HAL.ErrorStatus.TagsId, ifIndex )
            };
        }

        /// <summary>
        /// Lists the Mesh, VAP, station, IP and traffic groups for one child index, matching the
        /// groups read in that child's block.
        /// </summary>
        public static List<(int tag, int ifIndex)> GetDisplayChildTagsList( int ifIndex )
        {
            return new List<(int tag, int ifIndex)>()
            {
                ( MeshInfo.TagsId, ifIndex ), ( VapInfo.TagsId, ifIndex ), ( Sxsmp.IF.VAP.BasicStatus.TagsId, ifIndex ), ( Sxsmp.IF.VAP.ErrorStatus.TagsId, ifIndex ), ( Sxsmp.IF.VAP.StationStatus.TagsId, ifIndex ), ( Sxsmp.Network.IP.BasicInfo.TagsId, ifIndex ), ( Sxsmp.Network.Traffic.BasicStatus.TagsId, ifIndex ), ( Sxsmp.Network.Traffic.ErrorStatus.TagsId, ifIndex )
            };
        }
        /// <summary>
        /// Appends character when wmode has every bit of flag. It only reads wmode and updates the
        /// caller's text and addSlash, so calls made in sequence build a single slash-separated
        /// list.
        /// </summary>
        private void changeIEEEMode( HalInfo.WirelessMode flag, string character, ref HalInfo.WirelessMode wmode, ref string ieeeModetext, ref bool addSlash )
        {
            if( wmode.HasFlag( flag ) )
            {
                if( addSlash )
                {
                    ieeeModetext += "/";
                }
                ieeeModetext += character;
                addSlash = true;
            }
        }
    }
}
