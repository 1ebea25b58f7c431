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
      var status = device.GetProperty(Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VLAN.BasicInfo.BitIndex.IfEnable)?.GetValue();
      if( status != null && status is bool )
      {
        StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );   
      }

      var vlanId = device.GetProperty(Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VLAN.BasicInfo.BitIndex.VLANId)?.ToString();
      if( vlanId != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_VlanID, vlanId ) );
      }

      var vlanTypeValue = device.GetProperty(Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VLAN.BasicInfo.BitIndex.VLANType)?.GetValue();
      if( vlanTypeValue != null && vlanTypeValue is byte )
      {
        var vlanType = ( ( byte )vlanTypeValue ).ToEnum<Sxsmp.IF.VLAN.BasicInfo.VLANType>();
        string? text = null;
        // Only Managed and Native have labels. Any other type leaves text null and adds no row.
        switch ( vlanType )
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
        (Sxsmp.IF.VLAN.BasicInfo.TagsId, ifIndex),
      };
    }
  }
}
