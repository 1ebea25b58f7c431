using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Garlatix.AmcManager.Service.Hubs;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garlatix.AmcManager.Service.Tests.TestDatabase;

namespace Garlatix.AmcManager.Service.Tests
{
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<MspDiscoveryTests.RunningService>, ICollectionFixture<DeviceJobTests.SmpPipes> { }

    /// <summary>
    /// The service's device jobs, from a notice sent to its listener (UDP 127.0.0.1:60010) or a
    /// Control hub message to the rows in device.db / event.db, the pipe requests and the web API
    /// post that result. SmpPipes answers the Getdev02 and Setdev pipes in SmpService's place.
    /// </summary>
    [Collection("Service")]
    public class DeviceJobTests
    {
        private const byte GetDeviceInfo = 4, Update = 5;
        private const byte Found = 2, Error = 4, Location = 8, Event = 9;
        private const string Marker = "02:00:00:00:00:00", Unknown = "02:00:00:00:00:0F", Svl = "02:00:00:00:00:0E";

        private readonly MspDiscoveryTests.RunningService _service;
        private readonly SmpPipes _pipes;

        public DeviceJobTests(MspDiscoveryTests.RunningService service, SmpPipes pipes)
        {
            _service = service;
            _pipes = pipes;
        }

        /// <summary>
        /// Getdev02 and Setdev: each connection carries one request and the client's Disconnect.
        /// GetDeviceInfo answers a level-6 record (vendor id 1, the listed category) for a listed MAC
        /// and Failed otherwise; Update answers Success. Every request is kept.
        /// </summary>
        public class SmpPipes
        {
            private readonly Dictionary<string, uint> _categories = new Dictionary<string, uint> { { Svl, 0x40000000 } };
            public readonly List<Tuple<byte, string>> Requests = new List<Tuple<byte, string>>();

            public SmpPipes()
            {
                for(int i = 0; i <= 9; i++)
                {
                    _categories["02:00:00:00:00:0" + i] = 1; // PrintServer
                }
                foreach(var name in new[] { @"Garlatix\SmpService\Getdev02", @"Garlatix\SmpService\Setdev" })
                {
                    new Thread(() => Serve(name)) { IsBackground = true }.Start();
                }
            }

            public int Count(byte command, string mac)
            {
                lock(Requests)
                {
                    return Requests.Count(r => r.Item1 == command && r.Item2.EndsWith(mac));
                }
            }

            /// <summary>
            /// The next instance is made as soon as a client is connected, before that client's
            /// pipe can be closed: closing the last instance removes the name, and a client that
            /// connects meanwhile is reset.
            /// </summary>
            private void Serve(string name)
            {
                var next = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                while(true)
                {
                    var pipe = next;
                    pipe.WaitForConnection();
                    next = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    new Thread(() =>
                    {
                        try
                        {
                            var header = Read(pipe, 12);
                            var payload = Read(pipe, BitConverter.ToInt32(header, 8));
                            lock(Requests)
                            {
                                Requests.Add(Tuple.Create(header[4], payload.ToEthernetString()));
                            }
                            var body = header[4] == GetDeviceInfo ? Info(payload.Skip(2).ToArray()) : new byte[0];
                            var reply = new byte[12 + (body?.Length ?? 0)];
                            Array.Copy(header, reply, 5);
                            reply[5] = (byte)(body != null ? 1 : 0);
                            BitConverter.GetBytes(reply.Length - 12).CopyTo(reply, 8);
                            body?.CopyTo(reply, 12);
                            pipe.Write(reply, 0, reply.Length);
                            Read(pipe, 12); // Disconnect
                        }
                        catch(IOException)
                        {
                        }
                        finally
                        {
                            pipe.Dispose();
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            private byte[] Info(byte[] mac)
            {
                if(!_categories.TryGetValue(mac.ToEthernetString(), out var category))
                {
                    return null;
                }
                // Host id, address, vendor id at 10, ...; the SysInfoMac tag's category at 34
                // (present: byte 38); every other field zero.
                var info = new byte[965];
                mac.CopyTo(info, 0);
                info[10] = 1;
                BitConverter.GetBytes(category).CopyTo(info, 34);
                info[38] = 1;
                return info;
            }

            private static byte[] Read(Stream pipe, int size)
            {
                var buffer = new byte[size];
                for(int read = 0, n; read < size; read += n)
                {
                    if((n = pipe.Read(buffer, read, size - read)) == 0) break;
                }
                return buffer;
            }
        }

        private static byte[] Mac(string mac)
        {
            return mac.ToEthernetBytes();
        }

        internal static void Notice(byte id, string mac, params byte[] rest)
        {
            var payload = Mac(mac).Concat(rest).ToArray();
            var frame = new byte[12 + payload.Length];
            BitConverter.GetBytes((ushort)0x4D53).CopyTo(frame, 0);
            frame[2] = 1;
            frame[4] = id;
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 8);
            payload.CopyTo(frame, 12);
            using(var udp = new UdpClient())
            {
                udp.Send(frame, frame.Length, "127.0.0.1", 60010);
            }
        }

        private static void Wait(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 15000), "timed out");
        }

        /// <summary>
        /// Notices are handled one after another, so once the marker's found notice reaches the
        /// pipe every notice sent before it has been handled.
        /// </summary>
        private void Settle()
        {
            var before = _pipes.Count(GetDeviceInfo, Marker);
            Notice(Found, Marker, 0);
            Wait(() => _pipes.Count(GetDeviceInfo, Marker) > before);
        }

        private void FoundRow(string mac)
        {
            Notice(Found, mac, 0);
            Wait(() => Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Select(r => (long)r[0]).SequenceEqual(new[] { 1L }));
        }

        private static List<object[]> Events(string mac)
        {
            return Sql("event.db", "SELECT Id, EventType, Level, Status FROM EventTable WHERE HostId=@p0 ORDER BY Id", Mac(mac));
        }

        /// <summary>
        /// A message from the web application's Control hub, handed to the subscription the service's
        /// ControlHub registered on its proxy.
        /// </summary>
        private void ControlHubMessage(string name, params string[] args)
        {
            var hub = typeof(AmcManagerService).GetField("_controlHub", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);
            var proxy = (IHubProxy)typeof(BaseHubClient).GetField("_proxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hub);
            var subscription = proxy.Subscribe(name);
            typeof(Subscription).GetMethod("OnReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(subscription, new object[] { args.Select(a => (JToken)a).ToList() });
        }

        private List<string> UpdatingList()
        {
            return (List<string>)typeof(AmcManagerService).GetField("_updatingList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);
        }

        [Fact]
        public void Found_device_is_validated_over_the_pipe_gets_a_status_row_and_resolves_its_DeviceNotFound_event()
        {
            const string mac = "02:00:00:00:00:01";
            Forget(mac);
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status) VALUES (1, 1, @p0, 0)", Mac(mac));
            var before = _pipes.Count(GetDeviceInfo, "06:01:" + mac);

            Notice(Found, mac, 0);

            Wait(() => Events(mac).Select(r => (long)r[3]).SequenceEqual(new[] { 3L }));
            Assert.Equal(before + 1, _pipes.Count(GetDeviceInfo, "06:01:" + mac));
            Assert.Equal(new[] { 1L, 0L }, Sql("device.db", "SELECT FoundFlag, ReadFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Single().Cast<long>());
        }

        [Fact]
        public void Lost_device_is_set_not_found_and_gets_a_DeviceNotFound_event_with_one_notification_per_user()
        {
            const string mac = "02:00:00:00:00:02";
            Forget(mac);
            using(var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using(var key = root.OpenSubKey(@"Software\garlatix\AMC Manager Service", true))
            {
                key?.DeleteValue("NotifyNotFound", false);
            }
            Sql("userinfo.db", "CREATE TABLE IF NOT EXISTS 'UserInfoTable' ('Id' TEXT NOT NULL PRIMARY KEY, 'UserName' TEXT NOT NULL, 'Password' TEXT, 'RoleId' TEXT)");
            Sql("userinfo.db", "INSERT OR REPLACE INTO UserInfoTable (Id, UserName) VALUES ('device-job-user', 'device-job-user')");
            try
            {
                FoundRow(mac);

                Notice(Error, mac, BitConverter.GetBytes(1));
                Settle();

                Assert.Equal(new[] { 1L, 1L, 0L }, Events(mac).Single().Skip(1).Cast<long>());
                Assert.Equal(0L, Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Single()[0]);
                var users = Sql("userinfo.db", "SELECT Id FROM UserInfoTable ORDER BY Id").Select(r => r[0]);
                Assert.Equal(users, Sql("event.db", "SELECT UserId FROM NotificationTable WHERE EventId=@p0 AND Status=0 ORDER BY UserId", Events(mac).Single()[0]).Select(r => r[0]));
            }
            finally
            {
                Sql("userinfo.db", "DELETE FROM UserInfoTable WHERE Id='device-job-user'");
            }
        }

        [Fact]
        public void Device_event_occurred_adds_an_event_row_and_resolved_sets_it_done()
        {
            const string mac = "02:00:00:00:00:03";
            Forget(mac);
            FoundRow(mac);

            Notice(Event, mac, BitConverter.GetBytes(9).Concat(new byte[] { 1 }).ToArray());
            Wait(() => Events(mac).Count == 1);
            // FrequentlyCrcError, level Error, open
            Assert.Equal(new[] { 9L, 1L, 0L }, Events(mac).Single().Skip(1).Cast<long>());

            Notice(Event, mac, BitConverter.GetBytes(9).Concat(new byte[] { 0 }).ToArray());
            Wait(() => (long)Events(mac).Single()[3] == 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Location_update_posts_the_device_image_to_the_web_api(bool registered)
        {
            const string mac = "02:00:00:00:00:04";
            var image = Path.Combine(Folder, "device-job-test.png");
            // Smpdevdb.db is SmpService's: a file made here is removed after, else only the rows.
            var made = !File.Exists(Path.Combine(Folder, "Smpdevdb.db"));
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            Sql("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS MachineTable (id INTEGER PRIMARY KEY, EthernetAddress BLOB)");
            Sql("Smpdevdb.db", "CREATE TABLE IF NOT EXISTS LocationInfoTable (MachineID INTEGER PRIMARY KEY, Location TEXT, ImagePath TEXT)");
            Sql("Smpdevdb.db", "INSERT OR REPLACE INTO MachineTable (id, EthernetAddress) VALUES (9004, @p0)", Mac(mac));
            Sql("Smpdevdb.db", "INSERT OR REPLACE INTO LocationInfoTable (MachineID, Location, ImagePath) VALUES (9004, 'Room 4', @p0)", image);
            try
            {
                using(var listener = new HttpListener())
                {
                    listener.Prefixes.Add($"http://127.0.0.1:{MspDiscoveryTests.SitePort}/Amc/Api/Device/");
                    listener.Start();
                    var request = listener.GetContextAsync();

                    Notice(Location, mac, (byte)(registered ? 1 : 0));

                    Assert.True(request.Wait(15000), "no post");
                    var context = request.Result;
                    Assert.Equal("POST", context.Request.HttpMethod);
                    Assert.Equal("/Amc/Api/Device", context.Request.Url.AbsolutePath);
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    Assert.Equal(registered ? @"{ ""FileName"" : ""device-job-test.png"",""ImageData"" : ""AQID"" }"
                                            : @"{ ""FileName"" : """",""ImageData"" : """" }", body);
                }
            }
            finally
            {
                File.Delete(image);
                if(made)
                {
                    File.Delete(Path.Combine(Folder, "Smpdevdb.db"));
                }
                else
                {
                    Sql("Smpdevdb.db", "DELETE FROM MachineTable WHERE id=9004");
                    Sql("Smpdevdb.db", "DELETE FROM LocationInfoTable WHERE MachineID=9004");
                }
            }
        }

        [Fact]
        public void Update_request_by_event_id_goes_over_the_Setdev_pipe_and_completes_when_the_device_is_found_again()
        {
            const string mac = "02:00:00:00:00:05";
            Forget(mac);
            FoundRow(mac);
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status) VALUES (2, 3, @p0, 0)", Mac(mac));
            var eventId = (long)Events(mac).Single()[0];
            var before = _pipes.Count(Update, mac);

            // What the web application's ErrorHub.DeviceUpdate sends: no MAC, the event id.
            ControlHubMessage("DeviceUpdate", "", eventId.ToString());

            Assert.Equal(before + 1, _pipes.Count(Update, mac));
            Assert.Contains(mac, UpdatingList());
            Notice(Found, mac, 0);
            Settle();
            Assert.DoesNotContain(mac, UpdatingList());
        }

        [Fact]
        public void Update_of_all_devices_requests_each_found_device_and_the_broadcast_address()
        {
            const string first = "02:00:00:00:00:06", second = "02:00:00:00:00:07";
            Forget(first);
            Forget(second);
            FoundRow(first);
            FoundRow(second);
            var before = new[] { first, second, "FF:FF:FF:FF:FF:FF" }.Select(m => _pipes.Count(Update, m)).ToArray();

            ControlHubMessage("AllDeviceUpdate");

            Assert.Equal(before.Select(n => n + 1), new[] { first, second, "FF:FF:FF:FF:FF:FF" }.Select(m => _pipes.Count(Update, m)));
            Notice(Found, first, 0);
            Notice(Found, second, 0);
            Settle();
            Assert.DoesNotContain(first, UpdatingList());
            Assert.DoesNotContain(second, UpdatingList());
        }

        [Theory]
        [InlineData(Unknown)]
        [InlineData(Svl)]
        public void Unknown_or_SVL_device_is_dropped(string mac)
        {
            Forget(mac);
            var before = _pipes.Count(GetDeviceInfo, mac);

            Notice(Found, mac, 0);
            Notice(Event, mac, BitConverter.GetBytes(2).Concat(new byte[] { 1 }).ToArray());
            Settle();

            Assert.Equal(before + 2, _pipes.Count(GetDeviceInfo, mac));
            Assert.Empty(Sql("device.db", "SELECT Id FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)));
            Assert.Empty(Events(mac));
        }

        [Theory]
        [InlineData(2, 1)] // DeviceFirstDetected
        [InlineData(9, 0)]
        public void Event_of_a_device_without_status_row_is_dropped_unless_DeviceFirstDetected(int type, int rows)
        {
            const string mac = "02:00:00:00:00:08";
            Forget(mac);

            Notice(Event, mac, BitConverter.GetBytes(type).Concat(new byte[] { 1 }).ToArray());
            Settle();

            Assert.Equal(rows, Events(mac).Count);
        }

        [Fact]
        public void Error_codes_other_than_connection_lost_are_ignored()
        {
            const string mac = "02:00:00:00:00:09";
            Forget(mac);
            FoundRow(mac);

            Notice(Error, mac, BitConverter.GetBytes(2));
            Settle();

            Assert.Equal(1L, Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Single()[0]);
            Assert.Empty(Events(mac));
        }
    }
}
