/*
 * Sends device image data as JSON to a web API at a configured address and port, either the local
 * loopback address or a given IP with http or https. PostDeviceImageAsync builds the URL,
 * serializes the data with JsonConverter and reports only whether the response succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Garlatix.AmcManager.Service
{
    public class WebApiService
    {
        private string _address;
        private int _port;

        public enum ApiType { PostDeviceImage }
        public enum ProtocolType { Get, Post, Put, Delete }

        // API とプロトコルの対応表
        private static Dictionary<ApiType, ProtocolType> _ApiProtocol = new Dictionary<ApiType, ProtocolType>
        {
            {ApiType.PostDeviceImage, ProtocolType.Post }
        };

        public WebApiService(int port)
        {
            _address = "http://127.0.0.1";
            _port = port;
        }

        public WebApiService(IPAddress ip, int port, bool useSsl)
        {
            // An IPv6 address is bracketed, so the port can follow it.
            _address = string.Format(ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "{0}://[{1}]" : "{0}://{1}", (useSsl) ? "https" : "http", ip.ToString());
            _port = port;
        }

        /// <summary>
        /// デバイス画像を送信する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> PostDeviceImageAsync(DeviceImagePostData data)
        {
            JsonConverter.SerializeKeyValues(data);

            // A new HttpClient is created and disposed for each call.
            using (var client = new HttpClient())
            {
                try
                {
                    var url = string.Format("{0}:{1}/Amc/Api/Device", _address, _port);
                    // If the data type lacks JsonObjectAttribute this is null, StringContent
                    // throws, and the catch returns false.
                    var serializedData = JsonConverter.SerializeJson(data);

                    var req = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StringContent(serializedData, Encoding.UTF8, "application/json")
                    };

                    DebugLog.Output("URL : {0}", url);

                    var res = await client.SendAsync(req);
                    DebugLog.Output("Result : {0}", res.ToString());

                    // A non-success status returns false without throwing.
                    return res.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    DebugLog.Output(ex.Message);
                    return false;
                }
            }
        }
    }
}
