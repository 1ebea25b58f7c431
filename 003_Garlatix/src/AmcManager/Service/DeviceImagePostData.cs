/*
 * Holds an image file name and its data under the keys JsonConverter writes.
 */
namespace Garlatix.AmcManager.Service
{
    [JsonObject]
    public class DeviceImagePostData
    {
        [JsonProperty("FileName")]
        public string FileName { get; set; }

        [JsonProperty("ImageData")]
        public string ImageData { get; set; }
    }
}
