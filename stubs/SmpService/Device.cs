// Stand-in for the maker's device-monitoring service (SmpService): one device of the list in
// devices.json beside the program. The stand-in answers only from this list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;

namespace Garlatix.Stubs.SmpService
{
    public class Device
    {
        public string Mac { get; set; }
        public string Ip { get; set; }
        public string Netmask { get; set; }
        public int VendorId { get; set; }
        public uint Category { get; set; }
        public string ProductName { get; set; }
        public string HostName { get; set; }
        public string Company { get; set; }
        public string CountryCode { get; set; }
        public string StatusInfo { get; set; }
        public string Firmware { get; set; }
        public string Location { get; set; }
        public string Image { get; set; }
        public double[] CpuLoads { get; set; }
        public uint Uptime { get; set; }
        public ushort KernelPanics { get; set; }
        public ushort OutOfMemory { get; set; }
        public byte ModuleError { get; set; }
        public bool WiredEnabled { get; set; }
        public ushort LinkSpeed { get; set; }
        public ushort LinkDowns { get; set; }
        // rx packets, rx bytes, tx packets, tx bytes
        public ulong[] Traffic { get; set; }
        public ulong[] TrafficErrors { get; set; }

        public byte[] MacBytes { get { return ParseMac(Mac); } }

        public static List<Device> Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (List<Device>)new DataContractJsonSerializer(typeof(List<Device>)).ReadObject(stream);
            }
        }

        public static byte[] ParseMac(string mac)
        {
            var bytes = mac.Split(':', '-').Select(b => Convert.ToByte(b, 16)).ToArray();
            if (bytes.Length != 6)
                throw new FormatException("MAC address needs 6 bytes: " + mac);
            return bytes;
        }

        public static string MacString(byte[] mac)
        {
            return string.Join(":", mac.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// a.b.c.d as one number with a in the top byte, as the web application shows it.
        /// </summary>
        public static int IpNumber(string ip)
        {
            var bytes = IPAddress.Parse(ip).GetAddressBytes();
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        /// <summary>
        /// Four version bytes; a three-part version gets 0xff as its fourth byte.
        /// </summary>
        public byte[] FirmwareCode()
        {
            var parts = Firmware.Split('.').Select(byte.Parse).ToList();
            while (parts.Count < 4)
                parts.Add(0xff);
            return parts.Take(4).ToArray();
        }

        /// <summary>
        /// Each load as a whole-number byte and a hundredths byte: 12.34 gives 12, 34.
        /// </summary>
        public byte[] CpuLoadBytes()
        {
            return (CpuLoads ?? new double[0]).SelectMany(l => new[] { (byte)l, (byte)Math.Round((l - Math.Floor(l)) * 100) }).ToArray();
        }

        public string ImagePath()
        {
            return string.IsNullOrEmpty(Image) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Image);
        }
    }
}
