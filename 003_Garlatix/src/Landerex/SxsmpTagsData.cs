/*
 * Holds a tags identifier, a capability word, a declared data size and the raw data bytes.
 * DataSize is stored as given and is never compared with the length of Data.
 */
using System;

namespace Garlatix.Landerex
{
	public class SxsmpTagsData
	{
		private byte[] _data;
		public SxsmpTagsId TagsId { get; private set; }
		public UInt32 Capability { get; private set; }
		public UInt32 DataSize { get; private set; }
		public byte[] Data { get { return _data; } }

		public SxsmpTagsData(SxsmpTagsId tagsId, UInt32 capability, UInt32 dataSize, byte[] data)
		{
			this.TagsId = tagsId;
			Capability = capability;
			DataSize = dataSize;
			_data = data;
		}
		private SxsmpTagsData() { }
	}
}
