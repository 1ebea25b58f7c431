/*
 * Static helpers that turn numbers into readable size and rate text and round values toward zero.
 * They also build and parse the base64 "userId:password" token that ErrorHub.RemoveErrorItem
 * checks. The byte formatters compare the value with powers of the base from the largest down and
 * divide by the first power it reaches, keeping one decimal.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Garlatix.AmcWebService
{
    public class Utilities
    {
        /// <summary>
        /// WindowsAPI：文字列として整形して正確な容量を出すもの（たとえば9958535は9.49 MB）
        /// </summary>
        /// <param name="qdw"></param>
        /// <param name="flags"></param>
        /// <param name="builder"></param>
        /// <param name="cchBuf"></param>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern void StrFormatByteSizeEx(ulong qdw, uint flags, StringBuilder builder, uint cchBuf);

        /// <summary>
        /// 整形した文字列を返す
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatSize(ulong value)
        {
            // The capacity is passed as the buffer length, so the formatted text is limited to 128
            // characters.
            StringBuilder formattedSize = new StringBuilder(128);
            StrFormatByteSizeEx(value, 2, formattedSize, (uint)formattedSize.Capacity);

            return formattedSize.ToString();
        }

        /// <summary>
        /// 文字列として整形して正確な容量（1k=1024）を出すもの
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatSize_Bytes(ulong value)
        {
            double fileSize = value;
            var splitter = 1024;
            // The first threshold reached wins; for example 1536 is at least 1024 but below
            // 1024^2, so it becomes 1536/1024 = "1.5 KB", while 1023 falls through to "1023
            // bytes".
            if (fileSize >= System.Math.Pow(splitter, 8))
                return (fileSize / System.Math.Pow(splitter, 8)).ToString("F1") + " YB";
            if (fileSize >= System.Math.Pow(splitter, 7))
                return (fileSize / System.Math.Pow(splitter, 7)).ToString("F1") + " ZB";
            if (fileSize >= System.Math.Pow(splitter, 6))
                return (fileSize / System.Math.Pow(splitter, 6)).ToString("F1") + " EB";
            if (fileSize >= System.Math.Pow(splitter, 5))
                return (fileSize / System.Math.Pow(splitter, 5)).ToString("F1") + " PB";
            if (fileSize >= System.Math.Pow(splitter, 4))
                return (fileSize / System.Math.Pow(splitter, 4)).ToString("F1") + " TB";
            if (fileSize >= System.Math.Pow(splitter, 3))
                return (fileSize / System.Math.Pow(splitter, 3)).ToString("F1") + " GB";
            if (fileSize >= System.Math.Pow(splitter, 2))
                return (fileSize / System.Math.Pow(splitter, 2)).ToString("F1") + " MB";
            if (fileSize >= System.Math.Pow(splitter, 1))
                return (fileSize / System.Math.Pow(splitter, 1)).ToString("F1") + " KB";
            return value.ToString() + " bytes";
        }

        /// <summary>
        /// 文字列として整形して正確な容量（1k=1000）を出すもの
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatSize_bps(ulong value)
        {
            double fileSize = value;
            // The input unit is kbps, so each step moves up one decimal prefix; for example 2500
            // becomes 2500/1000 = "2.5 Mbps" and 999 stays "999 kbps".
            var splitter = 1000;
            if (fileSize >= System.Math.Pow(splitter, 7))
                return (fileSize / System.Math.Pow(splitter, 7)).ToString("F1") + " Ybps"; 
            if (fileSize >= System.Math.Pow(splitter, 6))
                return (fileSize / System.Math.Pow(splitter, 6)).ToString("F1") + " Zbps";
            if (fileSize >= System.Math.Pow(splitter, 5))
                return (fileSize / System.Math.Pow(splitter, 5)).ToString("F1") + " Ebps";
            if (fileSize >= System.Math.Pow(splitter, 4))
                return (fileSize / System.Math.Pow(splitter, 4)).ToString("F1") + " Pbps";
            if (fileSize >= System.Math.Pow(splitter, 3))
                return (fileSize / System.Math.Pow(splitter, 3)).ToString("F1") + " Tbps";
            if (fileSize >= System.Math.Pow(splitter, 2))
                return (fileSize / System.Math.Pow(splitter, 2)).ToString("F1") + " Gbps";
            if (fileSize >= System.Math.Pow(splitter, 1))
                return (fileSize / System.Math.Pow(splitter, 1)).ToString("F1") + " Mbps";
            return value.ToString() + " kbps";
        }

        /// <summary>
        /// 小数点以下切り下げ
        /// </summary>
        /// <param name="dValue">対象数値</param>
        /// <param name="iDigits">丸める桁数</param>
        /// <returns>丸めた結果</returns>
        public static double ToRoundDown(double dValue, int iDigits)
        {
            // Scaling by 10^iDigits and then flooring positives or ceiling negatives truncates
            // toward zero; for example 1.239 with 2 digits gives 123/100 = 1.23, and -1.239 gives
            // -1.23.
            double dCoef = System.Math.Pow(10, iDigits);
            if (dValue > 0)
                return System.Math.Floor(dValue * dCoef) / dCoef;
            else
                return System.Math.Ceiling(dValue * dCoef) / dCoef;
        }

        public static string GetTokenString(string userId, string password)
        {
            var credentials = userId + ":" + password;
            // Encoding.ASCII turns each non-ASCII character into '?', so such ids or passwords do
            // not survive a round trip.
            var bytes = Encoding.ASCII.GetBytes(credentials);
            return System.Convert.ToBase64String(bytes);
        }

        public static void AnalyzeToken(string token64, out string userId, out string password)
        {
            userId = "";
            password = "";

            var bytes = System.Convert.FromBase64String(token64);
            var credentials = Encoding.ASCII.GetString(bytes);
            // The split stops at the first colon, so the password may contain colons while the
            // user id cannot; for example "u:a:b" gives user "u" and password "a:b".
            var parts = credentials.Split(new[] { ':' }, 2);
            if (parts.Length == 2)
            {
                userId = parts[0];
                password = parts[1];
            }
        }
    }
}
