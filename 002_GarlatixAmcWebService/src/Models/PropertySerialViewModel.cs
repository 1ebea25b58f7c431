/*
 * Builds the status rows for a serial interface and, when given, for each of its child ports. The
 * constructor adds a General section from the Serial BasicInfo tag. Given child indices, it passes
 * them to SetupDisplayChildTagsList, which reads each child's VSP BasicInfo settings and VSP
 * BasicStatus bits. That method turns byte codes into display text through enum switches and
 * appends the rows in list order. A row appears only when its value exists, has the expected type
 * and maps to a listed case. The two static methods name the tags these reads depend on, split
 * into a parent list and a per-child list.
 */
using System.Collections.Generic;
using static Resources.StringResources;

namespace Garlatix.AmcWebService.Models
{
  public class PropertySerialViewModel : PropertyStatusCommonViewModel
  {
    /// <summary>
    /// childIfIndex may be null or empty, and both leave just the General section. The row order is
    /// fixed: header, enable flag, master port, then one block per child.
    /// </summary>
    public PropertySerialViewModel( Sxsmp.DeviceInfo device, int ifIndex, List<int>? childIfIndex )
    {
      StatusList = new List<StatusItemViewModel>();
      StatusList.Add( new StatusItemViewModel( Property_General ) );

      var status = device.GetProperty(Sxsmp.IF.Serial.BasicInfo.TagsId, ifIndex,(int)Sxsmp.IF.Serial.BasicInfo.BitIndex.IfEnable )?.GetValue();
      if( status != null && status is bool )
      {
        StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );
      }

      var name = device.GetProperty(Sxsmp.IF.Serial.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.Serial.BasicInfo.BitIndex.MasterPort )?.ToString();
      if( name != null )
      {
        StatusList.Add( new StatusItemViewModel( Property_MasterPort, name ) );
      }

      if( childIfIndex != null )
      {
        SetupDisplayChildTagsList( device, childIfIndex );
      }
    }

    /// <summary>
    /// For each child index, in list order, appends a numbered section with its settings and status
    /// bits, then calls SetupDisplayNetworkTagsList for that child.
    /// </summary>
    private void SetupDisplayChildTagsList(Sxsmp.DeviceInfo device, List<int> ifIndexList)
    {
      // i only numbers the headers. For example, children [5, 9] give header 1 for interface 5 and
      // header 2 for interface 9.
      for( int i = 0; i < ifIndexList.Count; i++)
      {
        var ifIndex = ifIndexList[i];

        StatusList.Add( new StatusItemViewModel( $"{Property_SerialPort} {i + 1}" ) );

        // Each child is read from the VSP tags with its own ifIndex, not from the Serial tag used
        // for the parent.
        var status = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.IfEnable)?.GetValue();
        if( status != null && status is bool )
        {
          StatusList.Add( new StatusItemViewModel( Property_Func, ( bool )status ? Property_Enable : Property_Disable ) );
        }

        // Port name and baud rate are shown as their ToString text with no decoding; only their
        // presence is checked.
        var name = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.PortName )?.ToString();
        if( name != null )
        {
          StatusList.Add( new StatusItemViewModel( Property_SerialPortName, name ) );
        }

        var baudRate= device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.BaudRate )?.ToString();
        if( baudRate != null )
        {
          StatusList.Add( new StatusItemViewModel( Property_BaudRate, baudRate ) );
        }

        // The character-length, parity, stop-bit and flow-control fields share one pattern. Each
        // accepts only a byte, converts it with ToEnum and maps the listed members to text. A row
        // is added only if a text was chosen, so an unlisted code adds nothing.
        var char_bit = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.Charabit)?.GetValue();
        if(char_bit != null && char_bit is byte)
        {
          var charBitType = ( ( byte )char_bit ).ToEnum<Sxsmp.IF.VSP.BasicInfo.Charabit>();
          string text = null;
          switch ( charBitType )
          {
            case Sxsmp.IF.VSP.BasicInfo.Charabit.Chara8:
              text = Property_8bit;
              break;
            case Sxsmp.IF.VSP.BasicInfo.Charabit.Chara7:
              text = Property_7bit;
              break;
            case Sxsmp.IF.VSP.BasicInfo.Charabit.Chara6:
              text = Property_6bit;
              break;
            case Sxsmp.IF.VSP.BasicInfo.Charabit.Chara5:
              text = Property_5bit;
              break;
          }

          if( text != null )
          {
            StatusList.Add( new StatusItemViewModel( Property_CharBit, text ) );
          }
        }


        var parity = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.Parity)?.GetValue();
        if(parity != null && parity is byte)
        {
          var parityType = ( ( byte )parity ).ToEnum<Sxsmp.IF.VSP.BasicInfo.ParityType>();
          string text = null;
          switch ( parityType )
          {
            case Sxsmp.IF.VSP.BasicInfo.ParityType.None:
              text = Property_None;
              break;
            case Sxsmp.IF.VSP.BasicInfo.ParityType.Odd:
              text = Property_ODD;
              break;
            case Sxsmp.IF.VSP.BasicInfo.ParityType.Even:
              text = Property_EVEN;
              break;
            case Sxsmp.IF.VSP.BasicInfo.ParityType.Mark:
              text = Property_MARK;
              break;
            case Sxsmp.IF.VSP.BasicInfo.ParityType.Space:
              text = Property_SPACE;
              break;
          }

          if( text != null )
          {
            StatusList.Add( new StatusItemViewModel( Property_Parity, text ) );
          }
        }

        var stopBit = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.Stopbit)?.GetValue();
        if(stopBit != null && stopBit is byte)
        {
          var stopBitType = ( ( byte )stopBit ).ToEnum<Sxsmp.IF.VSP.BasicInfo.Stopbit>();
          string text = null;
          switch ( stopBitType )
          {
            case Sxsmp.IF.VSP.BasicInfo.Stopbit.StopbitOne:
              text = Property_1bit;
              break;
            case Sxsmp.IF.VSP.BasicInfo.Stopbit.StopbitTwo:
              text = Property_2bit;
              break;
            case Sxsmp.IF.VSP.BasicInfo.Stopbit.StopbitOneHalf:
              text = Property_1_5bit;
              break;
          }

          if( text != null )
          {
            StatusList.Add( new StatusItemViewModel( Property_StopBit, text ) );
          }
        }

        var flowControl = device.GetProperty(Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex, (int)Sxsmp.IF.VSP.BasicInfo.BitIndex.FlowControl)?.GetValue();
        if(flowControl != null && flowControl is byte)
        {
          var flowControlType = ( ( byte )flowControl ).ToEnum<Sxsmp.IF.VSP.BasicInfo.FlowControl>();
          string text = null;
          switch ( flowControlType )
          {
            // These four texts are string literals, unlike the other values here, which come from
            // StringResources.
            case Sxsmp.IF.VSP.BasicInfo.FlowControl.None:
              text = "NONE";
              break;
            case Sxsmp.IF.VSP.BasicInfo.FlowControl.XONXOFF:
              text = "XON/XOFF";
              break;
            case Sxsmp.IF.VSP.BasicInfo.FlowControl.RTSCTS:
              text = "RTS/CTS";
              break;
            case Sxsmp.IF.VSP.BasicInfo.FlowControl.DTRDSR:
              text = "DTR/DSR";
              break;
          }

          if( text != null )
          {
            StatusList.Add( new StatusItemViewModel( Property_Flow, text ) );
          }          
        }

        // Status
        var bitNum = System.Enum.GetValues( typeof( Sxsmp.IF.VSP.BasicStatus.BitIndex ) ).Length;
        // Probes sub-indices 0 through bitNum - 1, one for each member of the BitIndex enum. A
        // sub-index for which GetProperty returns null is skipped.
        for( int bitIndex = 0; bitIndex < bitNum; bitIndex++ )
        {
          var block = device.GetProperty(Sxsmp.IF.VSP.BasicStatus.TagsId, ifIndex, bitIndex);
          if( block != null )
          {
            string? label = null;
            string? value = null;
            // The raw value is cast to byte and held as an int for the ToEnum calls below.
            int val = (byte)block.GetValue();

            var index = bitIndex.ToEnum<Sxsmp.IF.VSP.BasicStatus.BitIndex>();
            object? state;
            // The first switch picks the label and decodes val into the enum type that fits the
            // bit. The four flow-control bits use FlowStatus, the COM port bit uses ComPortStatus,
            // and any other bit gets a null state.
            switch ( index )
            {
              case Sxsmp.IF.VSP.BasicStatus.BitIndex.NetworkTxFlowControl:
                label = Resources.StringResources.Property_FlowNetTx;
                state = val.ToEnum<Sxsmp.IF.VSP.BasicStatus.FlowStatus>();
                break;
              case Sxsmp.IF.VSP.BasicStatus.BitIndex.NetworkRxFlowControl:
                label = Resources.StringResources.Property_FlowNetRx;
                state = val.ToEnum<Sxsmp.IF.VSP.BasicStatus.FlowStatus>();
                break;
              case Sxsmp.IF.VSP.BasicStatus.BitIndex.SerialTxFlowControl:
                label = Resources.StringResources.Property_FlowSerialTx;
                state = val.ToEnum<Sxsmp.IF.VSP.BasicStatus.FlowStatus>();
                break;
              case Sxsmp.IF.VSP.BasicStatus.BitIndex.SerialRxFlowControl:
                label = Resources.StringResources.Property_FlowSerialRx;
                state = val.ToEnum<Sxsmp.IF.VSP.BasicStatus.FlowStatus>();
                break;
              case Sxsmp.IF.VSP.BasicStatus.BitIndex.COMPortStatus:
                label = Resources.StringResources.Property_ComPort;
                state = val.ToEnum<Sxsmp.IF.VSP.BasicStatus.ComPortStatus>();
                break;
              default:
                state = null;
                break;
            }

            // The second switch dispatches on the runtime type of state. The same byte is
            // therefore read as Resume/Suspend or as Open/Close depending on which bit it came
            // from, and a null state matches no case.
            switch ( state )
            {
              case Sxsmp.IF.VSP.BasicStatus.FlowStatus flowStatus:
                switch ( flowStatus )
                {
                  case Sxsmp.IF.VSP.BasicStatus.FlowStatus.Resume:
                    value = Resources.StringResources.Property_Resume;
                    break;
                  case Sxsmp.IF.VSP.BasicStatus.FlowStatus.Suspend:
                    value = Resources.StringResources.Property_Suspend;
                    break;
                }
                break;
              case Sxsmp.IF.VSP.BasicStatus.ComPortStatus comPortStatus:
                switch ( comPortStatus )
                {
                  case Sxsmp.IF.VSP.BasicStatus.ComPortStatus.Open:
                    value = Property_Open;
                    break;
                  case Sxsmp.IF.VSP.BasicStatus.ComPortStatus.Close:
                    value = Property_Close;
                    break;
                }
                break;
            }

            // Both parts are required. An unlisted bit has no label, and a code outside the listed
            // members leaves value null, so neither adds a row.
            if( label != null && value != null )
            {
              StatusList.Add( new StatusItemViewModel( label, value ) );
            }
          }
        }

        // Runs with the same child index after this child's settings and status rows, and before
        // the next child's header.
        SetupDisplayNetworkTagsList( device, ifIndex );
      }
    }

    /// <summary>
    /// Lists only the parent's Serial BasicInfo tag. The VSP tags a child needs come from
    /// GetDisplayChildTagsList, which takes one child index at a time.
    /// </summary>
    public static List<(int, int)> GetDisplayTagsList( int ifIndex )
    {
      return new List<(int, int)>()
      {
        (Sxsmp.IF.Serial.BasicInfo.TagsId, ifIndex),
      };
    }

    /// <summary>
    /// Tags for one child port: its settings and status bits.
    /// </summary>
    public static List<(int, int)> GetDisplayChildTagsList( int ifIndex )
    {
      return new List<(int, int)>()
      {
        (Sxsmp.IF.VSP.BasicInfo.TagsId, ifIndex),
        (Sxsmp.IF.VSP.BasicStatus.TagsId, ifIndex),
      };
    }
  }
}
