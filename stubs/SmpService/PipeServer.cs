// Stand-in for the maker's device-monitoring service (SmpService): the named pipes that
// ServicePipeController (001 and 003, Landerex/Service) opens. Frames are 12-byte headers in machine
// byte order (magic 0x4D53 at 0, version 1 at 2, command at 4, result at 5 in replies, payload size
// at 8) and the payload; the client ends each connection with a header-only Disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.Stubs.SmpService
{
    public class PipeServer
    {
        private const ushort MagicId = 0x4D53;
        private const ushort ProtocolVersion = 1;
        private const byte Disconnect = 0, GetDeviceInfo = 4, Update = 5, NotifyOperation = 12, SetDebugMode = 0xff;
        private const byte Failed = 0, Success = 1;

        private readonly List<Device> _devices;
        private readonly Notices _notices;

        public PipeServer(List<Device> devices, Notices notices)
        {
            _devices = devices;
            _notices = notices;
        }

        public void Start()
        {
            foreach (var name in new[] { @"Garlatix\SmpService\Getdev02", @"Garlatix\SmpService\Setdev", @"Garlatix\SmpService\Utility" })
            {
                new Thread(() => Listen(name)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// A new instance waits as soon as a client is connected, before that client's pipe can be
        /// closed: closing the last instance removes the name, and a client connecting then fails.
        /// </summary>
        private void Listen(string name)
        {
            var shortName = name.Substring(name.LastIndexOf('\\') + 1);
            var next = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            while (true)
            {
                var pipe = next;
                pipe.WaitForConnection();
                next = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                Task.Run(() =>
                {
                    try
                    {
                        Serve(shortName, pipe);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("pipe {0}: {1}", shortName, e.Message);
                    }
                    finally
                    {
                        pipe.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Answers requests until the client's Disconnect or the end of the stream.
        /// </summary>
        private void Serve(string name, Stream pipe)
        {
            var header = new byte[12];
            while (ReadFull(pipe, header))
            {
                var command = header[4];
                var payload = new byte[BitConverter.ToUInt32(header, 8)];
                if (command == Disconnect || !ReadFull(pipe, payload))
                    return;

                var (result, data, text) = Handle(command, payload);
                Console.WriteLine("pipe {0}: {1} -> {2}", name, text, result == Success ? "Success" : "Failed");

                var reply = new byte[12 + data.Length];
                BitConverter.GetBytes(MagicId).CopyTo(reply, 0);
                BitConverter.GetBytes(ProtocolVersion).CopyTo(reply, 2);
                reply[4] = command;
                reply[5] = result;
                BitConverter.GetBytes((uint)data.Length).CopyTo(reply, 8);
                data.CopyTo(reply, 12);
                pipe.Write(reply, 0, reply.Length);
                pipe.Flush();
            }
        }

        private (byte result, byte[] data, string text) Handle(byte command, byte[] payload)
        {
            var none = new byte[0];
            switch (command)
            {
                case GetDeviceInfo when payload.Length >= 8:
                {
                    var mac = payload.Skip(2).Take(6).ToArray();
                    var device = Find(mac);
                    var text = string.Format("GetDeviceInfo level {0} {1}", payload[0], Device.MacString(mac));
                    return device == null ? (Failed, none, text + " (unknown)") : (Success, DeviceInfoRecord(device), text);
                }
                case Update when payload.Length >= 6:
                {
                    var mac = payload.Take(6).ToArray();
                    var all = mac.All(b => b == 0xff);
                    var found = all ? _devices : _devices.Where(d => d.MacBytes.SequenceEqual(mac)).ToList();
                    var text = "Update " + (all ? "all" : Device.MacString(mac));
                    if (!all && found.Count == 0)
                        return (Failed, none, text + " (unknown)");
                    // The updated devices come back a moment later, as a real device does after its update.
                    Task.Delay(1000).ContinueWith(t => found.ForEach(d => _notices.Send("found", d.MacBytes, new byte[] { 0 })));
                    return (Success, none, text);
                }
                case SetDebugMode when payload.Length >= 1:
                    return (Success, none, "SetDebugMode " + (payload[0] == 1 ? "on" : "off"));
                case NotifyOperation:
                    return (Success, none, "NotifyOperation " + BitConverter.ToString(payload));
                default:
                    return (Failed, none, string.Format("command {0} ({1} bytes)", command, payload.Length));
            }
        }

        private Device Find(byte[] mac)
        {
            return _devices.FirstOrDefault(d => d.MacBytes.SequenceEqual(mac));
        }

        /// <summary>
        /// The level-6 DeviceInfo record (965 bytes) in the layout ServicePipeController.AnalyzeDeviceInfo
        /// parses: a fixed header, then the tags SysInfoMac, SysInfoIf, StBasic, StError, UtilSysInfo and
        /// SysInfoService. Each value in a tag is followed by a presence byte (1); texts are UTF-16 of a
        /// fixed width ending in a NUL.
        /// </summary>
        private static byte[] DeviceInfoRecord(Device d)
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(d.MacBytes);
                w.Write(System.Net.IPAddress.Parse(d.Ip).GetAddressBytes());
                w.Write((ushort)d.VendorId);
                w.Write((ushort)0);                 // config hash
                w.Write(1);                         // monitored
                w.Write((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                w.Write(0u);                        // properties
                w.Write(0u);                        // OEM properties

                w.Write(0x101202u);                 // SysInfoMac
                Value(w, BitConverter.GetBytes(d.Category));
                Text(w, d.ProductName, 65);
                Value(w, d.FirmwareCode());
                Text(w, d.Firmware, 65);
                Text(w, d.Company, 65);
                Text(w, d.HostName, 65);
                Text(w, d.CountryCode, 3);
                Text(w, d.StatusInfo, 129);

                w.Write(0x101201u);                 // SysInfoIf: the interface counts
                foreach (var count in d.InterfaceCounts())
                    Value(w, new[] { count });

                w.Write(0x102401u);                 // StBasic: CPU count, a 64-byte load area, tick count
                var loads = d.CpuLoadBytes();
                Value(w, new[] { (byte)(loads.Length / 2) });
                w.Write(loads.Concat(new byte[64]).Take(64).ToArray());
                Value(w, BitConverter.GetBytes(d.Uptime));

                w.Write(0x102402u);                 // StError
                Value(w, BitConverter.GetBytes(d.KernelPanics));
                Value(w, BitConverter.GetBytes(d.OutOfMemory));
                Value(w, new[] { d.ModuleError });

                w.Write(0xD01201u);                 // UtilSysInfo: no utilities
                Value(w, BitConverter.GetBytes(0UL));
                Value(w, new byte[] { 0 });

                w.Write(0x101205u);                 // SysInfoService: no special functions
                Value(w, BitConverter.GetBytes(0u));
                w.Flush();
                return stream.ToArray();
            }
        }

        private static void Value(BinaryWriter w, byte[] value)
        {
            w.Write(value);
            w.Write((byte)1);
        }

        private static void Text(BinaryWriter w, string text, int units)
        {
            var buffer = new byte[units * 2];
            text = text ?? "";
            Encoding.Unicode.GetBytes(text.Substring(0, Math.Min(text.Length, units - 1))).CopyTo(buffer, 0);
            w.Write(buffer);
        }

        private static bool ReadFull(Stream stream, byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }
    }
}
