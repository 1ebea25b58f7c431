// Stand-in for the maker's device-monitoring service (SmpService): its device database
// Smpdevdb.db in CommonApplicationData/garlatix/Sxsmp Service/, with the tables and columns that
// 003's Entity/SxsmpContext.cs and 002's Models/Sxsmp/DAO read. Each start writes the rows of the
// device list anew.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace Garlatix.Stubs.SmpService
{
    public static class DeviceDatabase
    {
        // The tags written: system info and status on interface 0; wired ports (the first one also with
        // the IP address); wireless radios and their access points (VAP); VLAN; USB; printer; serial
        // interfaces and their virtual ports (VSP).
        private static readonly int[] TagIds = { 0x101201, 0x101202, 0x101204, 0x101205, 0x102401, 0x102402, 0x201201, 0x201403, 0x302201, 0x301402, 0x301403,
            0x202201, 0x202402, 0x203201, 0x203404, 0x205201, 0x206201, 0x206402, 0x20b201, 0x209201, 0x20a201 };

        public static string Fill(List<Device> devices)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "garlatix", "Sxsmp Service");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "Smpdevdb.db");

            using (var conn = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection())
            {
                conn.ConnectionString = string.Format("Data Source={0}", file);
                conn.Open();
                using (var tx = conn.BeginTransaction())
                {
                    var tables = new List<string>
                    {
                        "MachineTable (id INTEGER PRIMARY KEY, EthernetAddress BLOB)",
                        "MachineInfoTable (MachineID INTEGER PRIMARY KEY, MonitoringFlag INTEGER, VendorID INTEGER, HostID BLOB, Hash INTEGER, IPAddress INTEGER, LastUpdateTime DATETIME)",
                        "UniqueIDTable (id INTEGER PRIMARY KEY AUTOINCREMENT, MachineID INTEGER, IFIndex INTEGER, UniqueID BLOB)",
                        "LocationInfoTable (MachineID INTEGER PRIMARY KEY, Location TEXT, ImagePath TEXT)",
                    };
                    tables.AddRange(TagIds.Select(id => string.Format("TagsID{0:x6}Table (id INTEGER PRIMARY KEY AUTOINCREMENT, MachineID INTEGER, TagsID INTEGER, UniqueID BLOB, Capabilities INTEGER, DataSize INTEGER, Data BLOB, GetTime DATETIME)", id)));
                    foreach (var table in tables)
                    {
                        Execute(conn, "CREATE TABLE IF NOT EXISTS " + table);
                        Execute(conn, "DELETE FROM " + table.Substring(0, table.IndexOf(' ')));
                    }

                    var now = DateTime.Now;
                    for (int i = 0; i < devices.Count; i++)
                    {
                        var d = devices[i];
                        long id = i + 1;
                        var mac = d.MacBytes;
                        Execute(conn, "INSERT INTO MachineTable (id, EthernetAddress) VALUES (@p0, @p1)", id, mac);
                        Execute(conn, "INSERT INTO MachineInfoTable (MachineID, MonitoringFlag, VendorID, HostID, Hash, IPAddress, LastUpdateTime) VALUES (@p0, 1, @p1, @p2, 0, @p3, @p4)",
                            id, d.VendorId, mac, Device.IpNumber(d.Ip), now);
                        if (!string.IsNullOrEmpty(d.Location))
                            Execute(conn, "INSERT INTO LocationInfoTable (MachineID, Location, ImagePath) VALUES (@p0, @p1, @p2)", id, d.Location, d.ImagePath());

                        // An interface's UniqueID: the MAC and the interface index, unique over all machines.
                        var interfaces = d.Numbered();
                        var unique = Enumerable.Range(0, interfaces.Count + 1).Select(i => mac.Concat(new[] { (byte)(i >> 8), (byte)i }).ToArray()).ToArray();
                        for (int ifIndex = 0; ifIndex < unique.Length; ifIndex++)
                            Execute(conn, "INSERT INTO UniqueIDTable (MachineID, IFIndex, UniqueID) VALUES (@p0, @p1, @p2)", id, ifIndex, unique[ifIndex]);

                        var cpu = d.CpuLoadBytes();
                        var rows = new List<(int tag, int ifIndex, int caps, byte[] data)>
                        {
                            // interface counts, one byte per kind
                            (0x101201, 0, 0x7ff, d.InterfaceCounts()),
                            // category, product name, firmware (4 code bytes + text), company, host name, country code, status info
                            (0x101202, 0, 0x7f, Data(d.Category, d.ProductName, d.FirmwareCode(), d.Firmware, d.Company, d.HostName, d.CountryCode, d.StatusInfo)),
                            // per interface kind a count byte and the indexes
                            (0x101204, 0, 0x7ff, d.InterfaceIndexes()),
                            // special functions: none
                            (0x101205, 0, 0x1, Data(0u)),
                            // CPU count and loads, tick count (seconds)
                            (0x102401, 0, 0x3, Data((byte)(cpu.Length / 2), cpu, d.Uptime)),
                            // kernel panics, out of memory, module error
                            (0x102402, 0, 0x7, Data(d.KernelPanics, d.OutOfMemory, d.ModuleError)),
                        };
                        void Add(int tag, int ifIndex, params object[] fieldsByBit)
                        {
                            var (caps, data) = Fields(fieldsByBit);
                            rows.Add((tag, ifIndex, caps, data));
                        }
                        bool addressed = false;
                        foreach (var (f, kind, ifIndex, parent) in interfaces)
                        {
                            var ifMac = f.Mac != null ? Device.ParseMac(f.Mac) : null;
                            switch (kind)
                            {
                                case "Wired":
                                    // enabled, MAC address, link speed; link-down count; the first port
                                    // has the device's IP address and netmask; traffic and its errors
                                    Add(0x201201, ifIndex, f.Enabled, ifMac ?? mac, (ushort)f.LinkSpeed);
                                    Add(0x201403, ifIndex, f.LinkDowns);
                                    if (!addressed)
                                        Add(0x302201, ifIndex, Device.IpNumber(d.Ip), Device.IpNumber(d.Netmask ?? "255.255.255.0"));
                                    addressed = true;
                                    Add(0x301402, ifIndex, (f.Traffic ?? new ulong[4]).Cast<object>().ToArray());
                                    Add(0x301403, ifIndex, (f.TrafficErrors ?? new ulong[4]).Cast<object>().ToArray());
                                    break;
                                case "Wireless":
                                    // enabled, MAC, IEEE modes, channel, (extension channel), channel width;
                                    // (beacon and data RSSI), noise floor
                                    Add(0x202201, ifIndex, f.Enabled, ifMac, f.IeeeModes, f.Channel, null, f.ChannelWidth);
                                    Add(0x202402, ifIndex, null, null, f.NoiseFloor);
                                    break;
                                case "VAP":
                                    // enabled, BSSID, link speed (kbps), mode, (WDS), SSID, (stealth), authentication, encryption
                                    Add(0x203201, ifIndex, f.Enabled, ifMac, f.LinkSpeed, f.Mode, null, f.Ssid, null, f.Auth, f.Encrypt);
                                    if (f.Stations != null)
                                        Add(0x203404, ifIndex, (ushort)f.Stations.Count,
                                            f.Stations.SelectMany(st => Device.ParseMac(st.Mac)).ToArray(), f.Stations.Select(st => (byte)st.Rssi).ToArray());
                                    break;
                                case "VLAN":
                                    // enabled, VLAN id, (VAP index), type
                                    Add(0x205201, ifIndex, f.Enabled, f.VlanId, null, f.VlanType);
                                    break;
                                case "USB":
                                    // enabled; the connected devices: count, names, makers, speeds, PC addresses, seconds connected
                                    var usb = f.UsbDevices ?? new List<UsbDevice>();
                                    Add(0x206201, ifIndex, f.Enabled);
                                    Add(0x206402, ifIndex, (byte)usb.Count, Data(usb.Select(u => u.Name).ToArray()), Data(usb.Select(u => u.Vendor).ToArray()),
                                        usb.Select(u => u.Speed).ToArray(), Data(usb.Select(u => (object)Device.IpNumber(u.ConnectedPc)).ToArray()), Data(usb.Select(u => (object)u.Duration).ToArray()));
                                    break;
                                case "Printer":
                                    // enabled, printer name, raw port number, queue name
                                    Add(0x20b201, ifIndex, f.Enabled, f.PrinterName, f.RawPort, f.QueueName);
                                    break;
                                case "Serial":
                                    // enabled, master port
                                    Add(0x209201, ifIndex, f.Enabled, f.MasterPort);
                                    break;
                                case "VSP":
                                    // enabled, its serial interface, port name, baud rate, character bits, parity, stop bits, flow control
                                    Add(0x20a201, ifIndex, f.Enabled, (byte)parent, f.PortName, f.BaudRate, f.CharBits, f.Parity, f.StopBits, f.FlowControl);
                                    break;
                            }
                        }
                        foreach (var row in rows)
                            Execute(conn, string.Format("INSERT INTO TagsID{0:x6}Table (MachineID, TagsID, UniqueID, Capabilities, DataSize, Data, GetTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", row.tag),
                                id, row.tag, unique[row.ifIndex], row.caps, row.data.Length, row.data, now);
                    }
                    tx.Commit();
                }
            }
            return file;
        }

        private static void Execute(DbConnection conn, string sql, params object[] values)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = values[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A tag's capability bits and Data: bit i is set for each field i given (not null).
        /// </summary>
        private static (int caps, byte[] data) Fields(object[] fieldsByBit)
        {
            var caps = Enumerable.Range(0, fieldsByBit.Length).Where(i => fieldsByBit[i] != null).Sum(i => 1 << i);
            return (caps, Data(fieldsByBit.Where(field => field != null).ToArray()));
        }

        /// <summary>
        /// A tag's Data as TagsDataHelper reads it: fields back to back, numbers most significant
        /// byte first, text in UTF-8 ending in a NUL, byte arrays as they are.
        /// </summary>
        private static byte[] Data(params object[] fields)
        {
            var bytes = new List<byte>();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case bool b: bytes.Add((byte)(b ? 1 : 0)); break;
                    case byte b: bytes.Add(b); break;
                    case sbyte v: bytes.Add((byte)v); break;
                    case ushort v: bytes.AddRange(BigEndian(v, 2)); break;
                    case uint v: bytes.AddRange(BigEndian(v, 4)); break;
                    case int v: bytes.AddRange(BigEndian((uint)v, 4)); break;
                    case ulong v: bytes.AddRange(BigEndian(v, 8)); break;
                    case byte[] raw: bytes.AddRange(raw); break;
                    default: bytes.AddRange(Encoding.UTF8.GetBytes((string)field ?? "")); bytes.Add(0); break;
                }
            }
            return bytes.ToArray();
        }

        private static IEnumerable<byte> BigEndian(ulong value, int size)
        {
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i))));
        }
    }
}
