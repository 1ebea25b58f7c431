/*
 * Decides whether the web service is licensed by reading two keys from the 64-bit view of the
 * local machine registry. The first key belongs to AMC Manager and holds a license key, company,
 * user name and mail address; the second is the plugin's own license key. ValidateLicense loads
 * the AMC values first and returns false if any of them is missing. It then requires the plugin
 * key to parse against the AMC key, and the AMC key to parse against the three owner values. A
 * parsed day count of zero means no expiry; any other count sets the license to last until
 * BaseTime plus that many days.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Web;

namespace Garlatix.AmcWebService.License
{
    public class LicenseManager
    {
        public static string RegistryPath = @"Software\garlatix\AMC Manager\Plugin\{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}";
        public static string AmcRegistPath = @"Software\garlatix\AMC Manager";
        public static string RegistryLicenseKey = "LicenseKey";
        public static string RegistryCompany = "Company";
        public static string RegistryUserName = "UserName";
        public static string RegistryMailAddress = "MailAddress";

        /// <summary>
        /// Day zero for the day count parsed from the AMC key; a day value of 90 gives an expiry
        /// instant of BaseTime.AddDays(90).
        /// </summary>
        public static DateTime BaseTime = new DateTime(2015, 1, 1, 0, 0, 0);

        public static bool ValidateLicense()
        {
            string amcLicenseKey;
            string amcCompany, amcUserName, amcMailAddress;

            if (LoadAmcManagerLicenseKey(out amcLicenseKey, out amcCompany, out amcUserName, out amcMailAddress)) {
                string licenseKey = LoadLicenseKey();

                if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(amcLicenseKey)) {
                    return false;
                }

                ushort productId, options;
                ushort day;
                byte sum;

                // validate checksum product options days
                if (!Garlatix.License.KeyGenerator.Parse(licenseKey, out productId, out options, out day, out sum, amcLicenseKey)) {
                    return false;
                }

                // validate amcLicenseKey
                if (Garlatix.License.KeyGenerator.Parse(amcLicenseKey, out productId, out options, out day, out sum, amcCompany, amcUserName, amcMailAddress)) {
                    if (day == 0) {
                        return true;
                    }

                    DateTime date = BaseTime.AddDays(day);
                    // The license stays valid while the current local time is at or before the
                    // expiry instant, and ends once that instant passes.
                    return (DateTime.Now.CompareTo(date) <= 0);
                }

                return false;
            }

            return false;
        }

        private static string LoadLicenseKey()
        {
            using (RegistryKey key1 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)) {
                using (RegistryKey key2 = key1.OpenSubKey(RegistryPath)) {
                    // A missing registry key leaves key2 null, which gives a null license key, and
                    // ValidateLicense treats that as unlicensed.
                    return (key2?.GetValue(RegistryLicenseKey) as string);
                }
            }
        }

        private static bool LoadAmcManagerLicenseKey(out string licenseKey, out string company, out string userName, out string mailAddress)
        {
            using (RegistryKey key1 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)) {
                using (RegistryKey key2 = key1.OpenSubKey(AmcRegistPath)) {
                    licenseKey = key2?.GetValue(RegistryLicenseKey) as string;
                    company = key2?.GetValue(RegistryCompany) as string;
                    userName = key2?.GetValue(RegistryUserName) as string;
                    mailAddress = key2?.GetValue(RegistryMailAddress) as string;
                }
            }
            return (!string.IsNullOrEmpty(licenseKey) &&
                      !string.IsNullOrEmpty(company) &&
                      !string.IsNullOrEmpty(userName) &&
                      !string.IsNullOrEmpty(mailAddress));
        }
    }
}
