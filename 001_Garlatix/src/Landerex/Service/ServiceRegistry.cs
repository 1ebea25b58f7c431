using System;
using Microsoft.Win32;

namespace Garlatix.Landerex.Service
{
    public static class ServiceRegistry
    {
        private const string RegistryPath = @"Software\garlatix\Landerex Service";

        private const string IntervalKey = "Interval";

        /// <summary>
        /// Returns uint.MaxValue when the key or value is missing, not a DWORD, or negative, so a
        /// failure differs from a stored 0.
        /// </summary>
        public static uint GetInterval()
        {
            uint interval = 0;

            try
            {
                // Closed also when the value cannot be read.
                using (var reg = Registry.LocalMachine.OpenSubKey(RegistryPath))
                {
                    interval = Convert.ToUInt32((int)reg.GetValue(IntervalKey));
                }
            }
            catch (Exception e)
            {
                DebugLog.Output("Read registry error : " + e.Message);

                interval = uint.MaxValue;
            }

            return interval;
        }
    }
}
