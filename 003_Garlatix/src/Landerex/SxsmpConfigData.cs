/*
 * Pairs a configuration identifier with a value and serializes them as the identifier bytes, a
 * two-byte big-endian length, and then the value bytes. The constructor chosen for the value's
 * type decides whether those bytes are put into network order during serialization. 16-bit and
 * 32-bit integers are reordered, while byte arrays, UTF-8 strings and single bytes are copied as
 * stored.
 */
using System;
using System.Net;

namespace Garlatix.Landerex
{
	public class SxsmpConfigData
	{
		private byte[] _data;
		private bool _needConvertByteOrder;

		public SxsmpConfId ConfId { get; private set; }
		public UInt16 DataLength
		{
			// A null array counts as length zero, so GetBinaryBytes then writes only the
			// identifier and a zero length.
			get { return (UInt16)(_data != null ? _data.Length : 0); }
		}
		public byte[] Data
		{
			get { return _data; }
		}

		private SxsmpConfigData(SxsmpConfId confId, bool needConvertByteOrder)
		{
			ConfId = confId;
			_needConvertByteOrder = needConvertByteOrder;
		}

		public SxsmpConfigData(SxsmpConfId confId, byte[] data)
			: this(confId, false)
		{
			_data = data;
		}
		public SxsmpConfigData(SxsmpConfId confId, string data)
			: this(confId, false)
		{
			_data = System.Text.Encoding.UTF8.GetBytes(data);
		}
		public SxsmpConfigData(SxsmpConfId confId, Int32 data)
			: this(confId, true)
		{
			_data = BitConverter.GetBytes(data);
		}
		public SxsmpConfigData(SxsmpConfId confId, Int16 data)
			: this(confId, true)
		{
			_data = BitConverter.GetBytes(data);
		}
		public SxsmpConfigData(SxsmpConfId confId, byte data)
			: this(confId, false)
		{
			_data = new byte[1] { data };
		}
		public byte[] GetBinaryBytes()
		{
			// For a six-byte identifier and an Int32 value, the buffer is 6 + 2 + 4 = 12 bytes.
			var ret = new byte[ConfId.RawData.Length + 2 + DataLength];
			var start = 0; ;
			//confId
			Array.Copy(ConfId.RawData, ret, ConfId.RawData.Length);
			start += ConfId.RawData.Length;

			//Length
			Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)DataLength)), 0, ret, start, 2);
			start += 2;

			//Data
			if (DataLength > 0)
			{
				if (_needConvertByteOrder)
				{
					// Only 2-byte and 4-byte values are reordered, which are the sizes the Int16
					// and Int32 constructors produce. For example, Int32 1 is stored as 01 00 00
					// 00 on a little-endian host and written as 00 00 00 01.
					if (_data.Length == 2)
					{
						Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(BitConverter.ToInt16(_data, 0))), 0, ret, start, 2);
					}
					else if (_data.Length == 4)
					{
						Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(BitConverter.ToInt32(_data, 0))), 0, ret, start, 4);
					}
				}
				else
				{
					Array.Copy(_data, 0, ret, start, DataLength);
				}
			}
			return ret;
		}
	}
}
