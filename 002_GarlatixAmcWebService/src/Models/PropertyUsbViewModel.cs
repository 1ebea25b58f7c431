/*
 * Builds the status rows for a USB interface: a General section with the enable flag, then one
 * numbered section per connected device. The device count and five parallel per-device lists all
 * come from the USB BasicStatus tag. Those lists hold name, vendor, speed, connected PC and
 * duration, and entry i of each list fills the section for device i + 1. A row is added only when
 * its value exists and, where it is decoded, has the expected type.
 */
using System;
using System.Collections.Generic;
using static Resources.StringResources;

namespace Garlatix.AmcWebService.Models
{
  public class PropertyUsbViewModel : PropertyStatusCommonViewModel
  {
    public PropertyUsbViewModel( Sxsmp.DeviceInfo device, int ifIndex )
    {
      StatusList = new List<StatusItemViewModel>();
      StatusList.Add( new StatusItemViewModel( Property_General ) );

      // The enable flag is read from BasicInfo, while everything after it comes from BasicStatus.
      var status = device.GetProperty( Sxsmp.IF.USB.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicInfo.BitIndex.IfEnable )?.GetValue();
      if( status != null && status is bool )
      {
        StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );
      }

      // Stays 0 when the BasicStatus tag is absent or not a byte, so no device sections are added.
      var deviceCount = 0;
      var countValue = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.ConnectedCount)?.GetValue();
      if( countValue != null && countValue is byte )
      {
        deviceCount = ( byte )countValue;
      }

      // Each list is fetched once, before the loop. When its property is absent the list is null,
      // so the ?[i] lookups give null and that row is left out for every device.
      var names = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.DeviceNameList )?.ToArray();
      var vendors = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.ManufactureNameList )?.ToArray();
      var speeds = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.USBSpeedList )?.ToArray();
      var connectedPCs = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.ConnectedPCList )?.ToArray();
      var times = device.GetProperty( Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex, (int)Sxsmp.IF.USB.BasicStatus.BitIndex.DurationList )?.ToArray();

      // deviceCount is the device count reported at sub-index 0 of BasicStatus.
      for( int i = 0; i < deviceCount; i++ )
      {
        // Headers are 1-based, so the first device is shown as [1].
        StatusList.Add( new StatusItemViewModel( $"{Property_DeviceInfo} [{i + 1}]" ) );

        var name = names?[i].ToString();
        if( name != null )
        {  
          StatusList.Add( new StatusItemViewModel( Property_DeviceName, name ) );
        }

        var vendor = vendors?[i].ToString();
        if( vendor != null )
        {
          StatusList.Add( new StatusItemViewModel( Property_Vendor, vendor ) );
        }

        // A speed row needs a byte that maps to one of the four listed speeds; any other code adds
        // no row.
        var speed = speeds?[i].GetValue();
        if( speed != null && speed is byte )
        {
          var usbSpeed = ( ( byte )speed ).ToEnum<Sxsmp.IF.USB.BasicStatus.USBSpeed>();
          string? text = null;
          switch ( usbSpeed )
          {
            case Sxsmp.IF.USB.BasicStatus.USBSpeed.LowSpeed:
              text = Property_LowSpeed;
              break;
            case Sxsmp.IF.USB.BasicStatus.USBSpeed.FullSpeed:
              text = Property_FullSpeed;
              break;
            case Sxsmp.IF.USB.BasicStatus.USBSpeed.HighSpeed:
              text = Property_HiSpeed;
              break;
            case Sxsmp.IF.USB.BasicStatus.USBSpeed.SuperSpeed:
              text = Property_SuperSpeed;
              break;
          }

          if( text != null )
          {
            StatusList.Add( new StatusItemViewModel( Property_Speed, text ) );
          }
        }

        var connectedPC = connectedPCs?[i].ToString();
        if( connectedPC != null )
        {
          StatusList.Add( new StatusItemViewModel( Property_ConnectedPC, connectedPC ) );
        }

        var time = times?[i].GetValue();
        if( time != null && time is uint )
        { 
          // The duration is a count of seconds, shown as total hours, minutes and seconds with
          // days folded into hours. For example, 90061 s is 1 day, 1 h, 1 min and 1 s, and it
          // displays as 25:01:01.
          var ts = TimeSpan.FromSeconds( ( uint )time );
          StatusList.Add( new StatusItemViewModel( Property_ConnectTime, $"{ts.Days * 24 + ts.Hours}:{ts.Minutes:D2}:{ts.Seconds:D2}" ) );
        }
      }
    }

    /// <summary>
    /// Both tags the constructor reads must be fetched: BasicInfo for the flag and BasicStatus for
    /// the device table.
    /// </summary>
    public static List<(int, int)> GetDisplayTagsList(int ifIndex)
    {
      return new List<(int, int)>()
      {
        (Sxsmp.IF.USB.BasicInfo.TagsId, ifIndex),
        (Sxsmp.IF.USB.BasicStatus.TagsId, ifIndex)
      };
    }
  }
}
