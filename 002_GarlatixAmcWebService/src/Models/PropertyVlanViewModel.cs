using System.Collections.Generic;
using static Resources.StringResources;

namespace Garlatix.AmcWebService.Models
{
  /// <summary>
  /// Status rows for one VLAN interface. Every row is read from the VLAN BasicInfo tag of ifIndex, and the
  /// sub-index chooses the field.
  /// </summary>
  public class PropertyVlanViewModel : PropertyStatusCommonViewModel
  {
    public PropertyVlanViewModel( Sxsmp.DeviceInfo device, int ifIndex )
    {
      StatusList = new List<StatusItemViewModel>();
      StatusList.Add( new StatusItemViewModel( Property_General ) );

      // Sub-index 0 holds the on/off flag. A missing or non-bool value adds no row.
      var status = device.GetProperty(( int )Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, 0)?.GetValue();
      if( status != null && status is bool )
      {
        StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );   
      }

      var name = device.GetProperty((int)Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, 1)?.ToString();
      if( name != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_VlanID, name ) );
      }

      var statusNum = device.GetProperty((int)Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, 3)?.GetValue();
      if( statusNum != null && statusNum is byte )
      {
        var frequency = ( ( byte )statusNum ).ToEnum<Sxsmp.IF.VLAN.BasicInfo.VLANType>();
        string? text = null;
        // Only Managed and Native have labels. Any other type leaves text null and adds no row.
        switch ( frequency )
        {
          case Sxsmp.IF.VLAN.BasicInfo.VLANType.Managed:
            text = Property_Admin;
            break;
          case Sxsmp.IF.VLAN.BasicInfo.VLANType.Native:
            text = Property_Native;
            break;
        }

        if( text != null )
        {
          StatusList.Add( new StatusItemViewModel( Property_VlanType, text ) );
        }
      }
    }

    /// <summary>
    /// The single BasicInfo tag is enough, because the constructor reads every field from it.
    /// </summary>
    public static List<(int, int)> GetDisplayTagsList(int ifIndex)
    {
      return new List<(int, int)>()
      {
        ((int)Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex),
      };
    }
  }
}
