/*
 * Stores device images in the ~/Image/Devices folder on the server. GetImagePath copies an image
 * from a given file path the first time it is asked for and returns its virtual path.
 * SaveImageFromBase64 writes an image sent as Base64 text. Both strip braces from the file name
 * and turn the pixels upright from the Exif orientation before saving. CleanImages deletes files
 * in the folder whose names match no image path returned by SmpDataService, so the brace-free file
 * name is the key that ties stored files to those paths.
 */
namespace Garlatix.AmcWebService.Models
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Web.Hosting;

    /// <summary>
    /// 機器の画像を取り扱うサービス
    /// </summary>
    public static class DeviceImageService
    {
        /// <summary>
        /// 機器画像を配置するディレクトリパス
        /// </summary>
        public const string DeviceImageDirectory = "~/Image/Devices";
        /// <summary>
        /// Exif イメージの向きID
        /// </summary>
        private const int EXIF_ROTATION_ID = 0x112;

        /// <summary>
        /// Exif 状態のイメージの向き
        /// </summary>
        private enum ExifOrientation
        {
            /// <summary>
            /// The values are the numbers held in the Exif orientation tag; ApplyExifRotation casts
            /// the tag's number straight to this enum.
            /// </summary>
            Undefined = 0x0,
            Normal = 0x1,
            FlippedVertical = 0x2,
            Rotate180 = 0x3,
            FlippedHorizontal = 0x4,
            FlippedRotate90 = 0x5,
            Rotate90 = 0x6,
            FlippedRotate270 = 0x7,
            Rotate270 = 0x8,
        }

        /// <summary>
        /// 機器画像の格納先のパス(ファイルシステム上のパス)
        /// (HostingEnvironment.MapPath にて取得)
        /// </summary>
        public static string GetDirectoryPath()
        {
            // GetImagePath, SaveImageFromBase64 and CleanImages all work in this mapped folder.
            return HostingEnvironment.MapPath(DeviceImageDirectory);
        }

        /// <summary>
        /// { } が含まれるとファイルが識別できなくなるので取り除く
        /// </summary>
        /// <param name="path">ファイル名</param>
        /// <returns>"{" / "}" を除くファイル名</returns>
        private static string RemoveBraces(this string path)
        {
            // 識別文字列には波括弧をつかっている。
            // Web やファイル名には含まれてはいけない文字列であるため取り去る
            if (path.Contains("{"))
            {
                // Replace drops every brace, so "{a}{b}.png" becomes "ab.png". A null path throws
                // from Contains.
                path = path.Replace("{", string.Empty);
            }

            if (path.Contains("}"))
            {
                path = path.Replace("}", string.Empty);
            }

            return path;
        }

        /// <summary>
        /// Bitmap の回転値を調整する
        /// </summary>
        /// <param name="bitmap">Exifの回転情報を復元した機器画像のイメージ</param>
        private static void ApplyExifRotation(this Bitmap bitmap)
        {
            // イメージ内に Exif 向き ID が含まれる場合のみ処理を行う。
            if (bitmap.PropertyIdList.Contains(EXIF_ROTATION_ID))
            {
                // Orientations with no case below, such as Normal or Undefined, keep this value.
                // The image is then left as it is, but the tag is still rewritten to Normal.
                RotateFlipType rotation = RotateFlipType.RotateNoneFlipNone;
                PropertyItem item = bitmap.PropertyItems.FirstOrDefault(prop => prop.Id == EXIF_ROTATION_ID);
                // Value のみ消しているバイト配列なので、先頭から取れるのは ID ではない
                // 必ず向きIDのはずなので直接取る
                ushort rotateId = BitConverter.ToUInt16(item.Value, 0);
                // Enum.ToObject accepts numbers outside the enum, such as 9, and these fall to the
                // default case.
                ExifOrientation type = (ExifOrientation)Enum.ToObject(typeof(ExifOrientation), rotateId);
                DebugLog.Output("rotateId {0} type {1}", rotateId, type);
                switch (type)
                {
                    case ExifOrientation.FlippedVertical:
                        rotation = RotateFlipType.RotateNoneFlipX;
                        break;
                    case ExifOrientation.Rotate180:
                        rotation = RotateFlipType.Rotate180FlipNone;
                        break;
                    case ExifOrientation.FlippedHorizontal:
                        rotation = RotateFlipType.Rotate180FlipX;
                        break;
                    case ExifOrientation.FlippedRotate90:
                        rotation = RotateFlipType.Rotate90FlipX;
                        break;
                    case ExifOrientation.Rotate90:
                        rotation = RotateFlipType.Rotate90FlipNone;
                        break;
                    case ExifOrientation.FlippedRotate270:
                        rotation = RotateFlipType.Rotate270FlipX;
                        break;
                    case ExifOrientation.Rotate270:
                        rotation = RotateFlipType.Rotate270FlipNone;
                        break;
                    default:
                        break;
                }

                // RotateFlip changes this bitmap's pixels in place.
                bitmap.RotateFlip(rotation);
                // Once the pixels are upright, setting the tag to Normal keeps a viewer from
                // turning the image a second time. The two bytes are written in the machine's byte
                // order, the same order used to read them above.
                item.Value = BitConverter.GetBytes((ushort)ExifOrientation.Normal);
                bitmap.SetPropertyItem(item);
            }
            else
            {
                // Images without the tag are left untouched; only their format is logged.
                DebugLog.Output("bitmap format {0}", bitmap.RawFormat.ToString());
            }
        }

        /// <summary>
        /// 機器画像の取得したい場合に呼び出す。
        /// 取得できなかったらダウンロードを行う
        /// </summary>
        /// <param name="imagePath">機器画像の格納されているURL</param>
        /// <returns>機器画像の格納されているローカルパス</returns>
        public static string GetImagePath(string imagePath)
        {
            DebugLog.Output("GetImagePath of {0}", imagePath);
            // A null or empty imagePath is returned unchanged at the end, and no file work is
            // done.
            if (!string.IsNullOrEmpty(imagePath))
            {
                // Only the last path segment is kept, so "C:\src\{ab}.jpg" is stored as "ab.jpg".
                // Two sources with the same name share one stored file.
                string filename = RemoveBraces(Path.GetFileName(imagePath));
                // Control APIにて取得に必要なURLを作成
                string filepath = string.Format("{0}/{1}", DeviceImageDirectory, filename);
                // サービスを起動しているディレクトリを起点に画像のある場所
                string serverpath = HostingEnvironment.MapPath(filepath);

                // 機器画像が存在していない場合は自身で取りにいく
                if (!File.Exists(serverpath))
                {
                    // An existing stored file is reused as it is, so a changed source image with
                    // the same name is never copied again.
                    try
                    {
                        // 格納先ディレクトリが未作成の場合は作成
                        string directory = GetDirectoryPath();
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        Bitmap clone = null;
                        // 画像を直接保存しようとすると
                        // bitmap を直接保存しようとすると GDI+ で例外を投げてくる
                        using (Bitmap bmap = new Bitmap(imagePath))
                        {
                            // The clone outlives the using block, which disposes the bitmap read
                            // from imagePath before anything is saved.
                            clone = (Bitmap)bmap.Clone();
                        }

                        // using (clone) disposes the clone even when rotating or saving throws.
                        using (clone)
                        {
                            clone.ApplyExifRotation();
                            clone.Save(serverpath);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Output("SaveFailed to {1} : {0}", ex.Message, serverpath);
                        // Any failure, from an unreadable source to a folder that cannot be
                        // written, is logged and returns an empty string instead of a path.
                        return string.Empty;
                    }
                }
                else
                {
                    DebugLog.Output("{0} is Exists", serverpath);
                }
                // Returns the virtual path, such as "~/Image/Devices/ab.jpg", not the physical
                // serverpath.
                return filepath;
            }

            return imagePath;
        }

        /// <summary>
        /// 機器から直接画像(への参照)が送られてきた場合
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <param name="base64String">Base64文字列</param>
        public static bool SaveImageFromBase64(string name, string base64String)
        {
            // ストリームをイメージファイルに置き換えて保存
            try
            {
                string directory = GetDirectoryPath();
                // A null name throws here, inside the try, and the method ends by returning false.
                string filename = RemoveBraces(name);
                string serverPath = Path.Combine(directory, filename);
                // Rejects names that resolve outside the folder, such as "..\x.png". It also
                // rejects a rooted name, because Path.Combine returns a rooted second argument
                // unchanged.
                if (!IsUnderDirectory(serverPath, directory))
                {
                    DebugLog.Output("SaveFailed {0} : to {1}", "invalid file name", name);
                    return false;
                }

                // Invalid Base64 text throws FormatException, which is caught below and gives
                // false.
                byte[] data = Convert.FromBase64String(base64String);
                DebugLog.Output("API : DeviceController Receive {0}", filename);
                // input the stream as a Bitmap
                using (MemoryStream stream = new MemoryStream(data))
                {
                    using (Bitmap img = new Bitmap(stream))
                    {
                        // Decoding and rotating come before the delete, so an image that fails to
                        // load leaves any existing file in place.
                        img.ApplyExifRotation();
                        if (File.Exists(serverPath))
                        {
                            // An existing file with the same name is replaced by the new image.
                            File.Delete(serverPath);
                        }

                        img.Save(serverPath);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Output("SaveFailed {0} : to {1}", ex.Message, name);
                return false;
            }

            // True only after the image has been saved.
            return true;
        }

        /// <summary>
        /// パスが指定ディレクトリ配下にあるかを判定する
        /// </summary>
        /// <param name="path">判定するパス</param>
        /// <param name="directory">基準ディレクトリ</param>
        /// <returns>配下にあれば true</returns>
        private static bool IsUnderDirectory(string path, string directory)
        {
            // Both paths are made absolute, and the base gets exactly one trailing separator. For
            // a folder "C:\s\Devices", the base is "C:\s\Devices\", so "C:\s\Devices2\a.png" does
            // not match.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The prefix test ignores case. "C:\s\Devices\..\a.png" resolves to "C:\s\a.png" and
            // gives false.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 使われていないイメージがあれば削除
        /// </summary>
        public static void CleanImages()
        {
            SmpDataService dataService = new SmpDataService();
            List<string> imageList = dataService.CollectImagePathList();
            // A null or empty list returns before any file is looked at, so nothing is deleted,
            // not even files no record uses.
            if (imageList == null || !imageList.Any())
            {
                return;
            }

            // This is lazy, so the brace removal runs again for every Contains check below. The
            // stored images are named by the source's file name (GetImagePath, SaveImageFromBase64).
            IEnumerable<string> fileList = imageList.Select(img => RemoveBraces(Path.GetFileName(img)));
            string directory = GetDirectoryPath();
            // Directory.GetFiles throws if the folder has not been created yet.
            string[] files = Directory.GetFiles(directory);
            // Names are compared exactly, case included, so "A.png" on disk does not match a
            // referenced "a.png" and is deleted.
            var unusedFiles = files.Where(file => !fileList.Contains(Path.GetFileName(file)));
            if (unusedFiles != null && unusedFiles.Any())
            {
                foreach (var file in unusedFiles)
                {
                    // GetFiles returns full paths, and Path.Combine returns a rooted second
                    // argument unchanged, so each file's own path is deleted.
                    File.Delete(Path.Combine(directory, file));
                }
            }
        }
    }

}
