// Stand-in for the maker's licence library (Garlatix.License). It is not part of this repository,
// so this stand-in always refuses: no key parses and no key is generated. The licence checks of the
// utility and the web application stay in force.
using System;

namespace Garlatix.License
{
    public static class KeyGenerator
    {
        // Day counts start here, as the web application's LicenseManager.BaseTime does.
        private static readonly DateTime BaseTime = new DateTime(2015, 1, 1, 0, 0, 0);

        public static bool Parse(string key, out ushort productId, out ushort versionNo, out ushort expireDays, out byte branchNo, params string[] hashSources)
        {
            productId = 0;
            versionNo = 0;
            expireDays = 0;
            branchNo = 0;
            return false;
        }

        public static string Generate(ushort productId, ushort versionNo, ushort expireDays, byte branchNo, string hashKey)
        {
            return null;
        }

        public static DateTime GetExpireDateTime(ushort expireDays)
        {
            return BaseTime.AddDays(expireDays);
        }
    }
}
