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
        public List<Interface> Interfaces { get; set; }

        public byte[] MacBytes { get { return ParseMac(Mac); } }

        // Interface kinds in the order of the interface count and index tags (0x101201, 0x101204);
        // VAP and VSP are the access points of a Wireless radio and the ports of a Serial interface.
        private static readonly string[] Kinds = { "Wired", "Wireless", "VAP", "Bridge", "VLAN", "USB", "PushSwitch", "DipSwitch", "Serial", "VSP", "Printer" };

        /// <summary>
        /// Each interface with its index (1, 2, ... in list order, a radio's access points and a serial
        /// interface's ports right after it) and the index of the interface it belongs to (0: none).
        /// </summary>
        public List<(Interface iface, string kind, int index, int parent)> Numbered()
        {
            var list = new List<(Interface, string, int, int)>();
            foreach (var iface in Interfaces ?? new List<Interface>())
            {
                int parent = list.Count + 1;
                list.Add((iface, iface.Type, parent, 0));
                foreach (var vap in iface.Vaps ?? new List<Interface>())
                    list.Add((vap, "VAP", list.Count + 1, parent));
                foreach (var port in iface.Ports ?? new List<Interface>())
                    list.Add((port, "VSP", list.Count + 1, parent));
            }
            return list;
        }

        /// <summary>One count byte per interface kind.</summary>
        public byte[] InterfaceCounts()
        {
            var numbered = Numbered();
            return Kinds.Select(k => (byte)numbered.Count(n => n.kind == k)).ToArray();
        }

        /// <summary>
        /// Per interface kind a count byte and the indexes; a VAP or VSP as its own index and its parent's.
        /// </summary>
        public byte[] InterfaceIndexes()
        {
            var numbered = Numbered();
            return Kinds.SelectMany(k =>
            {
                var ofKind = numbered.Where(n => n.kind == k).ToList();
                var entries = ofKind.SelectMany(n => k == "VAP" || k == "VSP" ? new[] { (byte)n.index, (byte)n.parent } : new[] { (byte)n.index });
                return new[] { (byte)ofKind.Count }.Concat(entries);
            }).ToArray();
        }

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

    /// <summary>
    /// One interface of a device. Type says which fields it has; a field left out of the list is not
    /// reported (its capability bit stays clear).
    /// </summary>
    public class Interface
    {
        // Wired, Wireless, VLAN, USB, Serial or Printer
        public string Type { get; set; }
        public bool Enabled { get; set; }
        // Wired: link speed code; VAP: kbps
        public uint LinkSpeed { get; set; }
        public ushort LinkDowns { get; set; }
        // Wired: rx packets, rx bytes, tx packets, tx bytes, and their errors
        public ulong[] Traffic { get; set; }
        public ulong[] TrafficErrors { get; set; }
        // Wireless radio (and VAP: the BSSID); a radio's access points
        public string Mac { get; set; }
        public ushort? IeeeModes { get; set; }
        public byte? Channel { get; set; }
        public ushort? ChannelWidth { get; set; }
        public sbyte? NoiseFloor { get; set; }
        public List<Interface> Vaps { get; set; }
        // VAP
        public string Ssid { get; set; }
        public byte? Mode { get; set; }
        public ushort? Auth { get; set; }
        public ushort? Encrypt { get; set; }
        public List<Station> Stations { get; set; }
        // VLAN
        public ushort? VlanId { get; set; }
        public byte? VlanType { get; set; }
        // USB
        public List<UsbDevice> UsbDevices { get; set; }
        // Printer
        public string PrinterName { get; set; }
        public ushort? RawPort { get; set; }
        public string QueueName { get; set; }
        // Serial, and its virtual serial ports (VSP)
        public string MasterPort { get; set; }
        public List<Interface> Ports { get; set; }
        public string PortName { get; set; }
        public uint? BaudRate { get; set; }
        public byte? CharBits { get; set; }
        public byte? Parity { get; set; }
        public byte? StopBits { get; set; }
        public byte? FlowControl { get; set; }
    }

    public class Station
    {
        public string Mac { get; set; }
        public sbyte Rssi { get; set; }
    }

    public class UsbDevice
    {
        public string Name { get; set; }
        public string Vendor { get; set; }
        public byte Speed { get; set; }
        public string ConnectedPc { get; set; }
        public uint Duration { get; set; }
    }
}
