/*
 * Builds the status rows shown for one printer port and names the single tag they are read from.
 * Each value comes from the device's properties, and a value that is missing drops only its own
 * row.
 */
using System.Collections.Generic;
using static Resources.StringResources;

namespace Garlatix.AmcWebService.Models
{
  /// <summary>
  /// Status rows for an LPR printer interface. Every field is a sub-index of the printer port's BasicInfo tag of
  /// ifIndex.
  /// </summary>
  public class PropertyPrinterViewModel : PropertyStatusCommonViewModel
  {
    /// <summary>
    /// The rows come in a fixed order under one General header: enable flag, printer name, raw port
    /// number, then queue name.
    /// </summary>
    public PropertyPrinterViewModel( Sxsmp.DeviceInfo device, int ifIndex )
    {
      StatusList = new List<StatusItemViewModel>();
      StatusList.Add( new StatusItemViewModel( Property_General ) );

      // The enable row is added only when the value is a bool, so a value of any other type is
      // skipped.
      var status = device.GetProperty(Sxsmp.IF.PrinterPort.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.PrinterPort.BasicInfo.BitIndex.IfEnable )?.GetValue();
      if( status != null && status is bool )
      {
        StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );
      }

      // The name, port number and queue name are shown as their ToString text with no decoding;
      // only their presence is checked.
      var name = device.GetProperty(Sxsmp.IF.PrinterPort.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.PrinterPort.BasicInfo.BitIndex.PrinterName )?.ToString();
      if( name != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_PrinterName, name ) );
      }

      var portNumber = device.GetProperty(Sxsmp.IF.PrinterPort.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.PrinterPort.BasicInfo.BitIndex.RawPortNumber )?.ToString();
      if( portNumber != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_PortNum, portNumber ) );
      }

      var queueName = device.GetProperty(Sxsmp.IF.PrinterPort.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.PrinterPort.BasicInfo.BitIndex.QueueName )?.ToString();
      if( queueName != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_QueueName, queueName ) );
      }
    }

    /// <summary>
    /// Returns (tag id, interface index) pairs; the constructor reads nothing outside this one tag.
    /// </summary>
    public static List<(int, int)> GetDisplayTagsList(int ifIndex)
    {
      return new List<(int, int)>()
      {
        (Sxsmp.IF.PrinterPort.BasicInfo.TagsId, ifIndex),
      };
    }
  }
}
