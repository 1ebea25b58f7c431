/*
 * Defines parsed tag payloads: a base that holds the tags identifier and the raw bytes, and
 * subclasses that expose decoded fields. Those fields cover interface counts, product and host
 * information, service function bits, and CPU utilization with a tick count. The decoded fields
 * are nullable, so a field the caller does not supply stays null rather than zero. Each class only
 * stores what its constructor receives and does no parsing of its own.
 */
using System;
using System.Linq;

namespace Garlatix.Landerex
{
	public abstract class SxsmpTagBase
	{
		private byte[] _data;
		public SxsmpTagsId TagsId { get; private set; }
		/// <summary>
		/// Returns the array that was passed in, not a copy.
		/// </summary>
		public byte[] Data { get { return _data; } }

		protected SxsmpTagBase(SxsmpTagsId tagsId,byte[] data)
		{
			this.TagsId = tagsId;
			_data = data;
		}
	}

	public class SxsmpTagSysInfoIf : SxsmpTagBase
	{
		public byte? WiredCount { get; private set; }
		public byte? HalCount { get; private set; }
		public byte? VapCount { get; private set; }
		public byte? BridgeCount { get; private set; }
		public byte? VlanCount { get; private set; }
		public byte? UsbCount { get; private set; }
		public byte? PushSwCount { get; private set; }
		public byte? DipSwCount { get; private set; }
		public byte? SerialCount { get; private set; }
		public byte? VspCount { get; private set; }
		public byte? PrinterCount { get; private set; }

		public SxsmpTagSysInfoIf(
			SxsmpTagsId tagsId,
			byte[] data,
			byte? wired, byte? hal, byte? vap, byte? bridge, byte? vlan, byte? usb, byte? push, byte? dip, byte? serial, byte? vsp, byte? printer)
			:base(tagsId, data)
		{
			WiredCount = wired;
			HalCount = hal;
			VapCount = vap;
			BridgeCount = bridge;
			VlanCount = vlan;
			UsbCount = usb;
			PushSwCount = push;
			DipSwCount = dip;
			SerialCount = serial;
			VspCount = vsp;
			PrinterCount = printer;
		}

		/// <summary>
		/// The shorter overloads pass null for the counts they omit, so the eight-count form leaves
		/// the push, dip, serial, VSP and printer counts null.
		/// </summary>
		public SxsmpTagSysInfoIf(
			SxsmpTagsId tagsId,
			byte[] data,
			byte? wired, byte? hal, byte? vap, byte? bridge, byte? vlan, byte? usb, byte? push, byte? dip, byte? serial, byte? vsp)
			: this(tagsId, data, wired, hal, vap, bridge, vlan, usb, push, dip, serial, vsp, null) { }

		public SxsmpTagSysInfoIf(
			SxsmpTagsId tagsId,
			byte[] data,
			byte? wired, byte? hal, byte? vap, byte? bridge, byte? vlan, byte? usb)
			: this(tagsId, data, wired, hal, vap, bridge, vlan, usb, null, null, null, null) { }
	}

	public class SxsmpTagSysInfoMac : SxsmpTagBase
	{
		public SxsmpDefines.ProductCategory ProductCategory { get; private set; }
		public string ProductName { get; private set; }
		public uint? Version { get; private set; }
		public string VersionString { get; private set; }
		public string CompanyName { get; private set; }
		public string HostName { get; private set; }
		public string CountryCode { get; private set; }
		public string StatusInfo { get; private set; }
		public SxsmpTagSysInfoMac(
			SxsmpTagsId tagsId,
			byte[] data,
			uint? category,
			string name,
			uint? version,
			string versionString,
			string company,
			string hostname,
			string countryCode,
			string statusInfo)
			:base(tagsId, data)
		{
			// Combined flag values and undefined values become Unknown, because ToEnumValue
			// accepts only single defined members.
			ProductCategory = category.ToEnumValue(SxsmpDefines.ProductCategory.Unknown);
			ProductName = name;
			Version = version;
			VersionString = versionString;
			CompanyName = company;
			HostName = hostname;
			CountryCode = countryCode;
			StatusInfo = statusInfo;
		}
	}

	public class SxsmpTagSysInfoService : SxsmpTagBase
	{
		public uint? Functions { get; private set; }
		public SxsmpTagSysInfoService(SxsmpTagsId tagsId, byte[] data, uint? function)
			:base(tagsId, data)
		{
			Functions = function;
		}

		public bool HasFunction(SxsmpDefines.SpecialFunction function)
		{
			if (!Functions.HasValue)
			{
				return false;
			}
			// Any shared bit counts, so with Functions set to 3 both Nas and Mesh return true.
			// Asking for Unknown (0) always returns false.
			if ((Functions.Value & (uint)function) > 0)
			{
				return true;
			}
			return false;
		}
	}

	public class SxsmpTagSysStBasic : SxsmpTagBase
	{
		private System.Collections.Generic.List<float> _cpuUtilList;
		/// <summary>
		/// A null list gives a count of 0 here, while CpuUtilList returns null in that case.
		/// </summary>
		public int CpuCount { get { return _cpuUtilList == null ? 0 : _cpuUtilList.Count(); } }
		/// <summary>
		/// Each read copies the list into a new array, so callers cannot change the stored values
		/// through it.
		/// </summary>
		public float[] CpuUtilList { get { return _cpuUtilList == null ? null : _cpuUtilList.ToArray(); } }
		public UInt32? TickCount { get; private set; }

		public SxsmpTagSysStBasic(SxsmpTagsId tagsId, byte[] data, System.Collections.Generic.List<float> cpuUtilList, UInt32? tick)
			:base(tagsId, data)
		{
			_cpuUtilList = cpuUtilList;
			TickCount = tick;
		}
	}

}
