using System.Text.RegularExpressions;

namespace Garlatix.AmpManager
{
    public static class StringExtension
    {
        /// <summary>
        /// One "@" with a non-empty local part before it and a dotted domain after it, no blanks.
        /// </summary>
        public static bool IsEMailAddress(this string text)
        {
            return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");
        }
    }
}
