/*
 * Extends the tags payload with an optional parsed tag. The tag-taking constructor uses the tag's
 * own raw bytes as the payload, while the byte-array constructor leaves TagData null.
 */
namespace Garlatix.Landerex
{
	public class SxsmpGetData : SxsmpTagsData
	{
		public SxsmpTagBase TagData { get; private set; }

		public SxsmpGetData(SxsmpTagsId tagsId, uint capability, uint dataSize, SxsmpTagBase data)
			:base(tagsId, capability, dataSize, data.Data)
		{
			TagData = data;
		}
		public SxsmpGetData(SxsmpTagsId tagsId, uint capability, uint dataSize, byte[] data)
			:base(tagsId, capability, dataSize, data)
		{
			TagData = null;
		}
	}
}
