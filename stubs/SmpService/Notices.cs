// Stand-in for the maker's device-monitoring service (SmpService): the UDP notices that
// ServiceEventListener (001's Landerex/Service) parses. A notice is a 12-byte header in machine
// byte order (magic 0x4D53 at 0, version 1 at 2, event id at 4, payload size at 8) and the payload.
// The product multicasts them; this stand-in sends them to one address, 127.0.0.1 by default.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Garlatix.Stubs.SmpService
{
    public class Notices
    {
        public const int Port = 60010;
        public const string Usage =
            "commands: found MAC|all [slot] | error MAC|all CODE | location MAC|all 0|1 | event MAC|all TYPE 0|1 | license PATH | quit\n" +
            "          (error code 1 = connection lost; event 1 = occurred, 0 = resolved)";

        private static readonly Dictionary<string, byte> EventIds = new Dictionary<string, byte>
        {
            { "found", 2 }, { "error", 4 }, { "license", 7 }, { "location", 8 }, { "event", 9 },
        };

        private readonly string _address;
        private readonly List<Device> _devices;

        public Notices(string address, List<Device> devices)
        {
            _address = address;
            _devices = devices;
        }

        /// <summary>
        /// Runs one typed command; false when it is not understood.
        /// </summary>
        public bool Command(string[] words)
        {
            try
            {
                if (words[0] == "license" && words.Length > 1)
                {
                    Send("license", new byte[0], Encoding.ASCII.GetBytes(string.Join(" ", words.Skip(1))));
                    return true;
                }

                byte[] rest;
                switch (words[0])
                {
                    case "found": rest = new[] { words.Length > 2 ? byte.Parse(words[2]) : (byte)0 }; break;
                    case "error": rest = BitConverter.GetBytes(int.Parse(words[2])); break;
                    case "location": rest = new[] { byte.Parse(words[2]) }; break;
                    case "event": rest = BitConverter.GetBytes(int.Parse(words[2])).Concat(new[] { byte.Parse(words[3]) }).ToArray(); break;
                    default: return false;
                }

                var macs = words[1] == "all" ? _devices.Select(d => d.MacBytes) : new[] { Device.ParseMac(words[1]) };
                foreach (var mac in macs)
                    Send(words[0], mac, rest);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }

        public void Send(string name, byte[] mac, byte[] rest)
        {
            var payload = mac.Concat(rest).ToArray();
            var frame = new byte[12 + payload.Length];
            BitConverter.GetBytes((ushort)0x4D53).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)1).CopyTo(frame, 2);
            frame[4] = EventIds[name];
            BitConverter.GetBytes((uint)payload.Length).CopyTo(frame, 8);
            payload.CopyTo(frame, 12);

            using (var udp = new UdpClient())
            {
                udp.Send(frame, frame.Length, _address, Port);
            }
            Console.WriteLine("notice {0} ({1}) to {2}:{3}: {4}", name, frame[4], _address, Port, BitConverter.ToString(payload));
        }
    }
}
