/*
 * Packs a tag number and an interface index into one 32-bit word, with the index in the low byte
 * and the tag in the upper 24 bits.
 */
using System;

namespace Garlatix.Landerex
{
	public class SxsmpTagsId
	{
		private UInt32 _tagsData;

		public UInt32 TagsData
		{
			get { return _tagsData; }
		}
		public byte TagsIfIndex
		{
			get { return (byte)(_tagsData & 0xff); }
		}
		public UInt32 TagsId
		{
			get { return _tagsData >> 8; }
		}

		public SxsmpTagsId(UInt32 tagsData)
		{
			_tagsData = tagsData;
		}

		public SxsmpTagsId(UInt32 tagsId, byte ifIndex)
		{
			// Tag bits above the low 24 are shifted out, so (0x000102, 3) gives 0x00010203.
			_tagsData = (tagsId << 8) | ifIndex;
		}

		private SxsmpTagsId()
		{
		}
	}
}
