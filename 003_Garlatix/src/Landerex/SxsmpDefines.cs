/*
 * Gathers the protocol constants: command codes, option flags, interface index values, field size
 * limits, configuration types and set modes. It also holds error and event codes, wireless
 * capability flags and test result codes, plus an enum-conversion helper and a struct pairing a
 * time with its unit. Every enum declares an explicit underlying type (byte, ushort or uint).
 * ToEnumValue and Enum.IsDefined rely on that type when they check raw values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Garlatix.Landerex
{
	public static class SxsmpDefines
	{
		//コマンド
		public enum Command : byte
		{
			None = 0,
			Announce,
			Query,
			Get,
			Set,
			Control,
			Auth,

			/// <summary>
			/// The implicit numbering makes each response its request plus 0x10, so Get is 3 and
			/// GetResponse is 0x13. OR-ing a request with ResponseMask therefore gives its
			/// response.
			/// </summary>
			ResponseMask = 0x10,
			AnnounceResponse,
			QueryResponse,
			GetResponse,
			SetResponse,
			ControlResponse,
			AuthResponse,
		}

		//コマンドオプション
		[Flags]
		public enum CommandOption : ushort
		{
			None = 0,
			Encrypted = 0x0008,
			EncryptRes = 0x0010,
			BCastRes = 0x0020,
			RandomDelay = 0x0040,
			TripleRes = 0x0080,
			EncWithHost = 0x0100,
		}

		//サブフィールドの代表値
		public const byte IfIndexSystem = 0x00;
		public const byte IfIndexWildcard = 0xFF;

		//SXTAG_SYSINFO_IF
		public const int TagsDataNameMax = 65;
		public const int TagsDataSsidMax = 33;
		public const int TagsDataMeshIdMax = 33;
		public const int TagsDataCodeMax = 3;
		public const int TagsDataInfoSize = 129;
		public const int TagsDataCpuMax = 32;

		//SXTAG_SYSINFO_IPSERVICE
		[Flags]
		public enum SpecialFunction: uint
		{
			Unknown = 0,
			Nas = 1,
			Mesh = 2,
		}
		[Flags]
		public enum ProductCategory : uint
		{
			Unknown = 0,
			PrintServer = 1,
			DeviceServer = 2,
			NetDA = 4,
			AccessPoint = 8,
			Bridge = 0x10,
			MDS = 0x20,
			Sds = 0x40,
			Survey = 0x80,
			/// <summary>
			/// SxsmpTagSysInfoMac converts categories with ToEnumValue, so a device reporting two
			/// categories at once, such as 0x3, becomes Unknown.
			/// </summary>
			SVL = 0x40000000,
			Other = 0x80000000,
		}


		public enum ConfigType : ushort
		{
			/// <summary>
			/// Values are numbered from 0, so Number is 1 and Matrix is 10.
			/// </summary>
			Invalid = 0,
			Number,
			String,
			Password,
			IPv4,
			EtherAddress,
			IPv6,
			Enum,
			List,
			File,
			Matrix,
		}

		public enum SetMode : byte
		{
			Change = 0,
			Running = 1,
			RamOnly = 2,
		}

		public enum ConfigErrorCode : ushort
		{
			/// <summary>
			/// The codes are grouped by their high byte: 0x01xx, 0x02xx, 0x03xx and 0x04xx.
			/// </summary>
			Success = 0x0000,
			UnknownConfId = 0x0101,
			CannotImmediate = 0x0102,
			Unsupported = 0x0103,
			InvalidValue = 0x0201,
			ValueShortage = 0x0202,
			ValueExceeded = 0x0203,
			InvalidCombi = 0x0204,
			InvalidUser = 0x0301,
			InvalidPassword = 0x0302,
			InternalError = 0x0401,
		}

		public enum TagsErrorCode : ushort
		{
			Success = 0x0000,
			InvalidId = 0x0101,
			Unsupported = 0x0102,
			InvalidConfig = 0x0201,
			InvalidFileType = 0x0301,
			InvalidCheckSum = 0x0302,
			InvalidFileSize = 0x0303,
			InvalidFile = 0x0304,
			InvalidProduct = 0x0305,
			DisabledInterface = 0x0401,
			UnsupportSetting = 0x0402,
			UnsupportTarget = 0x0501,
			InvalidControlData = 0x0502
		}

		public enum ResponseErrorCode : UInt32
		{
			/// <summary>
			/// The underlying type is uint, so Enum.IsDefined on this enum needs a uint value, not
			/// an int.
			/// </summary>
			Success = 0x00000000,
			UnsupportedCommand = 0x00000101,
			UnsupportedParam = 0x00000102,
			InvalidParam = 0x00000103,
			InvalidCheckSum = 0x00000104,
			DeviceBusy = 0x00000201,
			DecodeFailed = 0x00000202,
			PermissionDenied = 0x00000203,
			OtherLogined = 0x00000204,
			InternalError = 0x00000205,
			EmptyData = 0x00000301,
			CommandFailed = 0x00000302,
		}

		public enum EventCode : ushort
		{
			None = 0x0000,
			Progress = 0x0001,
			TcpConnected = 0x0002,
			TcpDisconnected = 0x0003,
			TcpTimeout = 0x0004,
		}

		public enum OptionInfo : byte
		{
			Default = 0x00,
			HostEnc = 0x20,
		}

		[Flags]
		public enum WirelessModeType : byte
		{
			Unknown = 0,
			AccessPoint = 1,
			Station = 2,
			Adhoc = 4,
			Monitor = 8,
			Mesh = 0x10,
		}

		[Flags]
		public enum IEEE80211ModeType : ushort
		{
			Unknown = 0x000,
			IEEE80211b = 0x0001,
			IEEE80211g = 0x0002,
			IEEE80211a = 0x0004,
			IEEE80211n = 0x0008,
			IEEE80211ac = 0x0010,
		}

		[Flags]
		public enum ChannelWidthType : ushort
		{
			Unknown = 0x000,
			Legacy = 1,
			HT20 = 2,
			HT40 = 4,
			VHT20 = 8,
			VHT40 = 0x10,
			VHT80 = 0x20,
			VHT160 = 0x40,
		}

		[Flags]
		public enum TimeUnit : ushort
		{
			/// <summary>
			/// Seconds is zero, so it is the default value and HasFlag(Seconds) is true for any
			/// value; test for Minute by checking bit 0x8000.
			/// </summary>
			Seconds = 0,
			Minute = 0x8000,
		}

		[Flags]
		public enum EncryptType : ushort
		{
			Unknown = 0,
			None = 1,
			WEP64 = 2,
			WEP128 = 0x4,
			TKIP = 8,
			AES = 0x10,
		}

		[Flags]
		public enum AuthType : ushort
		{
			Unknown = 0,
			Open = 1,
			Shared = 2,
			IEEE802X = 4,
			WPA_PSK = 8,
			WPA2_PSK = 0x10,
			WPA_EAP = 0x20,
			WPA2_EAP = 0x40,
			FT_PSK = 0x80,
			FT_EAP = 0x100,
		}

		public enum QueryTarget : byte
		{
			StatusTagsList = 0,
			ManagerList = 1,
			ConfigTagsList = 2,
			CommandList = 3,
		}

		public enum MrtTestResultCode : ushort
		{
			/// <summary>
			/// InProgress is 1 and Success is 0, and every failure code has the top bit 0x8000 set,
			/// running from 0x8001 to 0x8012.
			/// </summary>
			InProgress = 0x1,
			Success = 0x0,
			InvParam = 0x8001,
			NoMem = 0x8002,
			Busy = 0x8003,
			ComExist = 0x8004,
			NoDev = 0x8005,
			Network = 0x8006,
			Timeout = 0x8007,
			ComNotOpen = 0x8008,
			SigLine = 0x8009,
			SerialWrite = 0x800A,
			SerialRead = 0x800B,
			DataCompare = 0x800C,
			Cancel = 0x800D,
			NoSuchTarget = 0x800E,
			Abort = 0x800F,
			UdpCmd = 0x8010,
			UnExecuted = 0x8011,
			CommandError = 0x8012,

		}

		/// <summary>
		/// Returns defaultValue when value is null or is not a defined member, and combined flag
		/// values also fall back because they are not members. Enum.IsDefined throws if S is not
		/// T's underlying type, for example uint? against a byte-based enum. Parse reads the
		/// decimal text, so 2 becomes the member whose value is 2.
		/// </summary>
		public static T ToEnumValue<T, S>(this S? value, T defaultValue)
			where S : struct
		{
			if (value.HasValue && Enum.IsDefined(typeof(T), value.Value))
			{
				return (T)Enum.Parse(typeof(T), value.Value.ToString());
			}
			return defaultValue;
		}

		public struct TimeSet
		{
			/// <summary>
			/// A plain mutable struct that pairs a 16-bit count with its TimeUnit.
			/// </summary>
			public UInt16 time;
			public TimeUnit unit;
			public TimeSet(UInt16 time, TimeUnit unit)
			{
				this.time = time;
				this.unit = unit;
			}
		}
	}
}
