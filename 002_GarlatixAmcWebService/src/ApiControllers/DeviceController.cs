/*
 * Web API endpoints for the device image cache directory whose path DeviceImageService supplies. A
 * GET reports the path and whether it exists. A POST creates the directory when it is missing,
 * then either clears the cache or stores one Base64 image. Results are plain status strings rather
 * than HTTP error codes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Web.Http;
using Garlatix.AmcWebService.Models;

namespace Garlatix.AmcWebService.ApiControllers {
    public class DeviceController: ApiBaseController {
        /// <summary>
        /// キャッシュのディレクトリが存在するかどうか
        /// </summary>
        /// <returns></returns>
        public (string path, bool isExist) Get() {
            var path = DeviceImageService.GetDirectoryPath();
            return (path: path, isExist: Directory.Exists(path));
        }

        public class DeviceImagePostData {
            public string FileName { get; set; }
            public string ImageData { get; set; }
        }
        /// <summary>
        /// 入力イメージを保存
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Post(DeviceImagePostData data) {
            // A body that could not be bound to DeviceImagePostData arrives as null and gets this
            // message back.
            if(data == null) return "Cannot Get Json Data";
            //パスを取得
            var savePath = DeviceImageService.GetDirectoryPath();
            //ディレクトリがあるか調べて、なければ作る
            try {
                if(!Directory.Exists(savePath)) {
                    Directory.CreateDirectory(savePath);
                }
            }
            catch(Exception ex) {
                // A failure to create the directory returns the exception text as the response
                // string.
                return ex.ToString();
            }
            //FileNameがNullまたはEmpty文字列だったらキャッシュを消去
            if(string.IsNullOrEmpty(data.FileName)) {
                DeviceImageService.CleanImages();
                return "Delete Complete";
            }
            if(DeviceImageService.SaveImageFromBase64(data.FileName, data.ImageData)) {
                // CleanImages also runs after every successful save. When the save fails nothing
                // is cleaned and "FAIL" is returned.
                DeviceImageService.CleanImages();
                return "SUCCESS";
            }
            return "FAIL";
        }
    }
}
