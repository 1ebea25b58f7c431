using System;
using System.Text;

namespace Garlatix.AmpManager.Models
{
    /// <summary>
    /// Keeps the SMTP password out of plain sight in the registry: UTF-8 bytes XORed with a fixed
    /// key, as Base64. Reversible by design; whoever reads SmtpPhrase (the mailer) uses Decrypt.
    /// </summary>
    public static class StringObfuscationHelper
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}");

        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Returns null for text that is not Base64.
        /// </summary>
        public static string Decrypt(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= Key[i % Key.Length];
            }
            return bytes;
        }
    }
}
