using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Garlatix.AmcManager.Service.Tests
{
    /// <summary>
    /// Starts the service as the service host does (OnStart) with an IIS stand-in file naming one
    /// http binding, and talks MSP to it on 127.0.0.1:60002. One service is started for the whole
    /// "Service" collection.
    /// </summary>
    [Collection("Service")]
    public class MspDiscoveryTests
    {
        internal const int SitePort = 8931;

        private readonly RunningService _service;

        public MspDiscoveryTests(RunningService service)
        {
            _service = service;
        }

        public class RunningService : AmcManagerService, IDisposable
        {
            private readonly string _configPath = Path.Combine(Path.GetTempPath(), "msp-test-applicationHost.config");

            public RunningService()
            {
                File.WriteAllText(_configPath,
                    "<configuration><system.applicationHost><sites><site name=\"Amc\" id=\"1\">" +
                    "<application path=\"/Amc\"><virtualDirectory path=\"/\" physicalPath=\"/srv/Amc\" /></application>" +
                    $"<bindings><binding protocol=\"http\" bindingInformation=\"*:{SitePort}:\" /></bindings>" +
                    "</site></sites></system.applicationHost></configuration>");
                Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", _configPath);
                // No manager name in the registry, so the machine name is answered.
                using(var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using(var key = root.OpenSubKey(@"Software\garlatix\AMC Manager Service", true))
                {
                    key?.DeleteValue("AMC Manager Name", false);
                }
                Directory.CreateDirectory(Garlatix.Tests.DatabaseFiles.Folder);
                OnStart(new string[0]);
            }

            void IDisposable.Dispose()
            {
                OnStop();
                File.Delete(_configPath);
            }

            /// <summary>Stops the service as its host does, runs the check, and starts it again.</summary>
            public void Restart(Action whileStopped)
            {
                OnStop();
                whileStopped();
                OnStart(new string[0]);
            }
        }

        private static byte[] Header(ushort magic, ushort opcode)
        {
            return new byte[] { (byte)(magic >> 8), (byte)magic, 1, 0, (byte)(opcode >> 8), (byte)opcode, 0, 0 };
        }

        private static UdpClient Client()
        {
            var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            client.Client.ReceiveTimeout = 3000;
            return client;
        }

        [Fact]
        public void Search_is_answered_with_http_capability_local_address_site_port_and_machine_name()
        {
            using(var client = Client())
            {
                client.Send(Header(0xD1F0, 0x0001), 8, new IPEndPoint(IPAddress.Loopback, 60002));
                var from = new IPEndPoint(IPAddress.Any, 0);
                var answer = client.Receive(ref from);

                var name = Encoding.UTF8.GetBytes(Environment.MachineName).Concat(new byte[] { 0 }).ToArray();
                Assert.Equal(new byte[] { 0xD1, 0xF0, 1, 0, 0x80, 0x01, 0, (byte)(10 + name.Length) }, answer.Take(8).ToArray());
                Assert.Equal(new byte[] { 0, 0, 0, 1, 127, 0, 0, 1, SitePort >> 8, SitePort & 0xFF }, answer.Skip(8).Take(10).ToArray());
                Assert.Equal(name, answer.Skip(18).ToArray());
            }
        }

        [Fact]
        public void Stop_releases_the_ports_and_the_hub_clients_and_a_new_start_answers_again()
        {
            var hubs = HubJobTests.HubClients(_service);

            _service.Restart(() => Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners(), ep => ep.Port == 60002 || ep.Port == 60010));

            // longer than a hub client's 5-second retry: the stopped clients stay without a connection
            Thread.Sleep(6000);
            Assert.All(hubs, hub => Assert.Null(HubJobTests.Connection(hub)));
            using(var client = Client())
            {
                client.Send(Header(0xD1F0, 0x0001), 8, new IPEndPoint(IPAddress.Loopback, 60002));
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(0x80, client.Receive(ref from)[4]);
            }
        }

        [Fact]
        public void Datagram_with_wrong_magic_gets_no_answer()
        {
            using(var client = Client())
            {
                var server = new IPEndPoint(IPAddress.Loopback, 60002);
                client.Send(Header(0xD1F1, 0x0001), 8, server);
                client.Send(Header(0xD1F0, 0x0001), 8, server);
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Only the good Search is answered: one answer, then nothing.
                Assert.Equal(0x80, client.Receive(ref from)[4]);
                client.Client.ReceiveTimeout = 1000;
                Assert.Throws<SocketException>(() => client.Receive(ref from));
            }
        }
    }
}
