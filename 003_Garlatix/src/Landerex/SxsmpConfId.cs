/*
 * Wraps a six-byte configuration identifier in which byte 0 holds an option and bytes 3 to 5 hold
 * a 24-bit ID. It can be built from raw bytes, from group, item and index bytes, or from a number,
 * and it formats as six hex digits.
 */
using System;
using System.Net;

namespace Garlatix.Landerex
{
	public class SxsmpConfId
	{
		private byte[] _confId;

		public UInt32 ConfId
		{
			// Reads bytes 2 to 5 as a big-endian value. When byte 2 is zero, bytes 01 02 03 in
			// positions 3 to 5 give 0x010203.
			get { return (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_confId,2)) ; }
		}
		public byte Option
		{
			get { return _confId[0]; }
		}
		public byte[] RawData
		{
			get { return _confId; }
		}


		public SxsmpConfId(byte[] confId)
		{
			if (confId == null || confId.Length != 6)
			{
				throw new ArgumentException("confId が異常です。", nameof(confId));
			}
			_confId= confId;
		}

		public SxsmpConfId(byte option, byte group, byte item, byte idx)
		{
			_confId = new byte[6];
			_confId[0] = option;
			_confId[3] = group;
			_confId[4] = item;
			_confId[5] = idx;
		}

		public SxsmpConfId(uint confId, byte option = 0)
		{
			_confId = new byte[6];
			_confId[0] = option;
			for (int i = 0; i < 3; i++)
			{
				// Keeps only the low 24 bits, most significant byte first, so 0x123456 puts 0x12,
				// 0x34 and 0x56 into bytes 3, 4 and 5.
				_confId[5 - i] = (byte)((confId >> (i * 8)) & 0xff);
			}
		}

		/// <summary>
		/// Leaves no identifier bytes, so RawData returns null.
		/// </summary>
		public SxsmpConfId()
		{
		}

		public override string ToString()
		{
			return String.Format("0x{0:X2}{1:X2}{2:X2}", _confId[3], _confId[4], _confId[5]);
		}
	}
}
