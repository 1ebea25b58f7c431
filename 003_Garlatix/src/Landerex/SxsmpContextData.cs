/*
 * Describes the value constraints for a configuration identifier, with one subclass per
 * configuration type. Each subclass fixes its ConfigType through the protected base constructor
 * and adds the bounds that type needs. Those bounds are a numeric range, string length limits, an
 * enum bitmask, list entries or a maximum file size. The IPv4, IPv6 and Ethernet classes carry
 * only the identifier and the type.
 */
namespace Garlatix.Landerex
{
	public abstract class SxsmpContextData
	{
		public SxsmpConfId ConfId { get; private set; }
		public SxsmpDefines.ConfigType Type { get; private set; }

		protected SxsmpContextData(SxsmpConfId confId, SxsmpDefines.ConfigType type)
		{
			ConfId = confId;
			Type = type;
		}

		/// <summary>
		/// Because the only other constructor is protected, subclasses must supply an identifier
		/// and a type.
		/// </summary>
		private SxsmpContextData()
		{
		}
	}

	public class SxsmpNumberContextData : SxsmpContextData
	{
		public int MaxValue { get; private set; }
		public int MinValue { get; private set; }
		/// <summary>
		/// Parameters come max first and then min; nothing checks that max is not below min.
		/// </summary>
		public SxsmpNumberContextData(SxsmpConfId confId,  int max,  int min)
			:base(confId, SxsmpDefines.ConfigType.Number)
		{
			MaxValue = max;
			MinValue = min;
		}
	}

	public class SxsmpStringContextData : SxsmpContextData
	{
		public ushort MaxLength { get; private set; }
		public ushort MinLength { get; private set; }
		/// <summary>
		/// As with the number bounds, max comes before min and the two are not compared.
		/// </summary>
		public SxsmpStringContextData(SxsmpConfId confId, ushort max, ushort min)
			:base(confId, SxsmpDefines.ConfigType.String)
		{
			MaxLength = max;
			MinLength = min;
		}
	}
	/// <summary>
	/// Its Type is ConfigType.String because it goes through the string base constructor, so only
	/// the class itself distinguishes a password.
	/// </summary>
	public class SxsmpPasswordContextData : SxsmpStringContextData
	{
		public SxsmpPasswordContextData(SxsmpConfId confId, ushort max, ushort min)
			: base(confId, max, min) { }
	}

	public class SxsmpEnumContextData : SxsmpContextData
	{
		public ulong Bitmask { get; private set; }
		public SxsmpEnumContextData(SxsmpConfId confId, ulong bitMask)
			:base(confId, SxsmpDefines.ConfigType.Enum)
		{
			Bitmask = bitMask;
		}
	}

	public class SxsmpListContextData : SxsmpContextData
	{
		private System.Collections.Generic.List<string> _listData;
		public System.Collections.Generic.List<string> ListData
		{
			get { return _listData; }
		}
		public SxsmpListContextData(SxsmpConfId confId, string[] list)
			: base(confId, SxsmpDefines.ConfigType.List)
		{
			// A null list gives an empty ListData rather than null. ListData returns this same
			// list, so callers that change it change this object.
			_listData = new System.Collections.Generic.List<string>();
			if (list != null)
			{
				_listData.AddRange(list);
			}
		}
	}

	public class SxsmpFileContextData : SxsmpContextData
	{
		public ulong MaxSize { get; private set; }
		public SxsmpFileContextData(SxsmpConfId confId, ulong maxSize)
			: base(confId, SxsmpDefines.ConfigType.File)
		{
			MaxSize = maxSize;
		}
	}
	public class SxsmpIpv4ContextData : SxsmpContextData
	{
		public SxsmpIpv4ContextData(SxsmpConfId confId)
			: base(confId, SxsmpDefines.ConfigType.IPv4) { }
	}
	public class SxsmpIpv6ContextData : SxsmpContextData
	{
		public SxsmpIpv6ContextData(SxsmpConfId confId)
			: base(confId, SxsmpDefines.ConfigType.IPv6) { }
	}
	public class SxsmpEthContextData : SxsmpContextData
	{
		public SxsmpEthContextData(SxsmpConfId confId)
			: base(confId, SxsmpDefines.ConfigType.EtherAddress) { }
	}
}
