/*
 * Accumulates a growing byte sequence for building binary messages. Each SetValue call appends one
 * value's bytes and returns the builder, so calls can be chained, and Bytes copies the result out.
 * Multi-byte integers go through BitConverter in host order and are reversed when the builder was
 * created with networkOrder set. Booleans, bytes and sbytes append one byte, byte arrays are
 * appended as they stand, and strings are written as UTF-8 followed by a zero byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garlatix
{
	public class ByteArrayBuilder
	{
		private List<byte> _data;
		private bool _networkOrder;

		public byte[] Bytes 
		{
			// Every read builds a new array, so changing the returned bytes does not touch the
			// builder.
			get { return _data.ToArray(); }
		}

		public int Length
		{
			get { return _data.Count; }
		}

		public ByteArrayBuilder()
			:this(false)
		{
		}

		public ByteArrayBuilder(bool networkOrder)
		{
			_data = new List<byte>();
			_networkOrder = networkOrder;
		}

		public ByteArrayBuilder SetValue<T>(T value)
		{
			// Only the multi-byte integer cases set convertedData; a value whose type matches no
			// case, such as float or char, appends nothing.
			var convertedData = (byte[])null;
			switch(value)
			{
			case null:
				break;
			case bool i:
				_data.Add(Convert.ToByte(i));
				break;
			case byte t:
				_data.Add(t);
				break;
			case sbyte v:
				// The bit pattern: -1 appends 0xFF.
				_data.Add(unchecked((byte)v));
				break;
			case short s:
				convertedData = BitConverter.GetBytes(s);
				break;
			case ushort s:
				convertedData = BitConverter.GetBytes(s);
				break;
			case int i:
				convertedData = BitConverter.GetBytes(i);
				break;
			case uint u:
				convertedData = BitConverter.GetBytes(u);
				break;
			case long l:
				convertedData = BitConverter.GetBytes(l);
				break;
			case ulong l:
				convertedData = BitConverter.GetBytes(l);
				break;
			case byte[] array when array != null:
				_data.AddRange(array);
				break;
			case string s when s != null:
				_data.AddRange(Encoding.UTF8.GetBytes(s));
				// The zero terminator follows the text, so "ab" appends 0x61 0x62 0x00.
				_data.Add(0);
				break;
			}

			if (convertedData != null)
			{
				if (_networkOrder)
				{
					// On a little-endian host this reversal gives big-endian order, so SetValue(1)
					// appends 00 00 00 01 instead of 01 00 00 00.
					convertedData = convertedData.Reverse().ToArray();
				}
				_data.AddRange(convertedData);
			}
			return this;
		}
	}
}
