/*
 * Reads the service's Interval value from the 64-bit view of HKEY_LOCAL_MACHINE.
 */
using Microsoft.Win32;
using System;

namespace Garlatix.Landerex.Service
{
    public static class ServiceRegistry
    {
        private const string RegistryPath = @"Software\garlatix\Sxsmp Service";
        private const string IntervalKey = "Interval";

        public static uint GetInterval()
        {
            uint regKeyValue = 0;

            try
            {
                using (var hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var serviceKey = hklmBaseKey.OpenSubKey(RegistryPath))
                {
                    // The value must be a stored 32-bit integer; a negative one overflows the
                    // conversion.
                    regKeyValue = Convert.ToUInt32((int)serviceKey.GetValue(IntervalKey));
                }
            }
            catch (Exception ex)
            {
                DebugLog.Output("Read registry error : {0}", ex.Message);

                // Any failure, such as a missing key or value, gives uint.MaxValue, which no
                // stored value can produce since only 0 to int.MaxValue convert.
                regKeyValue = uint.MaxValue;
            }

            return regKeyValue;
        }
    }
}
