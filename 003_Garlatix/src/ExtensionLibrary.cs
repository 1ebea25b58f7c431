/*
 * Collects extension helpers for byte-level protocol work. They slice sequences, read integers out
 * of byte arrays in host or network order, and format bytes as hex text. They also convert
 * Ethernet addresses between text and bytes, turn an IPv4 address into a number, and check a value
 * against the members an enum defines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Garlatix
{
	public static class ExtensionLibrary
	{
		/// <summary>
		/// Takes length first and then startIndex; a range that runs past the end yields a shorter
		/// array instead of throwing.
		/// </summary>
		public static T[] SubArray<T>(this IEnumerable<T> array, int length, int startIndex = 0)
		{
			return array.Skip(startIndex).Take(length).ToArray();
		}
		public static Int64 ToInt64(this byte[] array, int startIndex, bool networkOrder = false)
		{
			// With networkOrder the bytes are reversed before BitConverter reads them, so on a
			// little-endian host 00 00 00 00 00 00 01 00 reads as 256. If fewer than eight bytes
			// remain, BitConverter throws.
			var data = array.Skip(startIndex).Take(8);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToInt64(data.ToArray(), 0);
		}
		/// <summary>
		/// The 32-bit, 16-bit and unsigned readers below follow the same pattern with 4 or 2 bytes.
		/// </summary>
		public static Int32 ToInt32(this byte[] array, int startIndex, bool networkOrder = false)
		{
			var data = array.Skip(startIndex).Take(4);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToInt32(data.ToArray(), 0);
		}
		public static Int16 ToInt16(this byte[] array, int startIndex, bool networkOrder = false)
		{
			var data = array.Skip(startIndex).Take(2);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToInt16(data.ToArray(), 0);
		}
		public static UInt64 ToUInt64(this byte[] array, int startIndex, bool networkOrder = false)
		{
			var data = array.Skip(startIndex).Take(8);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToUInt64(data.ToArray(), 0);
		}
		public static UInt32 ToUInt32(this byte[] array, int startIndex, bool networkOrder = false)
		{
			var data = array.Skip(startIndex).Take(4);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToUInt32(data.ToArray(), 0);
		}
		public static UInt16 ToUInt16(this byte[] array, int startIndex, bool networkOrder = false)
		{
			var data = array.Skip(startIndex).Take(2);
			if (networkOrder)
			{
				data = data.Reverse();
			}
			return BitConverter.ToUInt16(data.ToArray(), 0);
		}
		public static string ToString(this byte[] array, string format, string separator)
		{
			// Formats each byte and joins them, so ToString("X2", ":") on {0x0A, 0xFF} gives
			// "0A:FF".
			return String.Join(separator, array.Select(b => b.ToString(format)));
		}
		public static string ToEthernetString(this byte[] array)
		{
			return array.ToString("X2", ":");
		}
		public static bool TryParseToEnum<TValue, TEnum>(this TValue value, out TEnum enumValue)
			where TValue : struct
			where TEnum : struct
		{
			enumValue = default(TEnum);
			// Enum.IsDefined throws unless TValue is the enum's underlying type, so an int checked
			// against a byte-based enum raises an exception rather than returning false. Combined
			// flag values are not defined members, so they return false.
			if (!Enum.IsDefined(typeof(TEnum), value))
			{
				return false;
			}
			enumValue = (TEnum)Enum.ToObject(typeof(TEnum), value);
			return true;
		}
		public static UInt32 GetAddress(this IPAddress address)
		{
			return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
		}
		public static byte[] ToEthernetBytes(this string ether)
		{
			// Expects exactly six colon-separated hex fields such as 00:1A:2B:3C:4D:5E. A wrong
			// field count or a field that does not parse returns null, and a one-digit field such
			// as "A" parses as 10.
			var values = ether.Split(':');
			if (values is null || values.Length != 6)
			{
				return null;
			}

			var ret = new byte[6];
			for(int i = 0; i < 6; i++)
			{
				if (!Byte.TryParse(values[i], System.Globalization.NumberStyles.HexNumber, null, out var eachValue))
				{
					return null;
				}
				ret[i] = eachValue;
			}

			return ret;
		}
	}
}
