/*
 * Drives the running service the way SmpService and the web application would, and checks the
 * rows, pipe requests and posts that result. Most tests take their own MAC from DeviceMonitor's
 * devices, clear it with Forget, and send notices as UDP frames built by Notice. They then either
 * poll the databases with Wait, or call Settle so the monitor's pipe log shows that earlier
 * notices were handled. Control hub messages are injected by reflection into the service's own
 * subscription, and the service's update list is read the same way. The service and the monitor
 * are shared fixtures, so tests keep apart by MAC rather than by a fresh service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Garlatix.AmcManager.Service.Hubs;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Garlatix.Stubs.SmpService;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garlatix.AmcManager.Service.Tests.TestDatabase;
using static Garlatix.Tests.DatabaseFiles;

namespace Garlatix.AmcManager.Service.Tests
{
    /// <summary>
    /// xUnit builds one RunningService and one DeviceMonitor for the whole "Service" collection and
    /// hands them to every class marked with it. Classes in one collection do not run in parallel,
    /// which the before/after pipe counts depend on.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<MspDiscoveryTests.RunningService>, ICollectionFixture<DeviceJobTests.DeviceMonitor> { }

    /// <summary>
    /// The service's device jobs, from a notice sent to its listener (UDP 127.0.0.1:60010) or a
    /// Control hub message to the rows in device.db / event.db, the pipe requests and the web API
    /// post that result. The SmpService stand-in answers the pipes in SmpService's place.
    /// </summary>
    [Collection("Service")]
    public class DeviceJobTests
    {
        /// <summary>
        /// Notice ids written into byte 4 of each frame: Error carries a four-byte error code,
        /// Location one registered byte, and Event a four-byte event type followed by an occurred
        /// (1) or resolved (0) byte.
        /// </summary>
        private const byte Found = 2, Error = 4, Location = 8, Event = 9;
        /// <summary>
        /// Marker is the monitor's device 00 and is used only by Settle; Unknown is not among the
        /// monitor's devices; Svl is the one device with category 0x40000000.
        /// </summary>
        private const string Marker = "02:00:00:00:00:00", Unknown = "02:00:00:00:00:0F", Svl = "02:00:00:00:00:0E";

        private readonly MspDiscoveryTests.RunningService _service;
        private readonly DeviceMonitor _monitor;

        public DeviceJobTests(MspDiscoveryTests.RunningService service, DeviceMonitor monitor)
        {
            _service = service;
            _monitor = monitor;
        }

        /// <summary>
        /// The SmpService stand-in over the tests' devices (02:00:00:00:00:00-09 print servers, 0E an SVL
        /// device; 04 with a location and image): their Smpdevdb.db (the file found there is put aside)
        /// and its pipes. Its console lines, one per pipe request, are kept to count the requests.
        /// </summary>
        public class DeviceMonitor : IDisposable
        {
            /// <summary>
            /// Image path given to device 04; the location test restores every ImagePath to it
            /// afterwards.
            /// </summary>
            public static readonly string Image = Path.Combine(Folder, "device-job-test.png");
            private readonly StringWriter _lines = new StringWriter();
            private readonly TextWriter _console;

            public DeviceMonitor()
            {
                // Ten devices 00 to 09 with category 1, plus the SVL device, all sharing one IP;
                // HostName takes the MAC's last two characters, e.g. test-04.
                var devices = Enumerable.Range(0, 10).Select(i => TestDevice("02:00:00:00:00:0" + i, 1)).Append(TestDevice(Svl, 0x40000000)).ToList();
                devices[4].Location = "Room 4";
                devices[4].Image = Image;
                // The existing Smpdevdb.db is set aside before Fill writes the test devices;
                // Dispose puts it back.
                PutAside("Smpdevdb.db");
                DeviceDatabase.Fill(devices);
                _console = TextWriter.Synchronized(_lines);
                // Redirects the console for the whole process; the synchronized wrapper keeps
                // concurrent writers from interleaving inside one write.
                Console.SetOut(_console);
                // Started only after the redirect, so every request line the pipe server prints is
                // captured.
                new PipeServer(devices, new Notices("127.0.0.1", devices)).Start();
            }

            private static Device TestDevice(string mac, uint category)
            {
                return new Device { Mac = mac, Ip = "192.0.2.1", VendorId = 1, Category = category, Firmware = "1.0.0", ProductName = "Test device", HostName = "test-" + mac.Substring(15) };
            }

            /// <summary>How many pipe requests the stand-in has printed that contain the text.</summary>
            public int Count(string request)
            {
                // Reading under the synchronized writer's lock keeps a write from landing
                // mid-read.
                lock(_console)
                {
                    // Counts only lines that start with "pipe " and contain the text; e.g.
                    // Count("Update all") matches the broadcast request but no single device's
                    // Update line.
                    return _lines.ToString().Split('\n').Count(line => line.StartsWith("pipe ") && line.Contains(request));
                }
            }

            /// <summary>
            /// Notices are handled one after another, so once the marker's found notice reaches the
            /// pipe every notice sent before it has been handled.
            /// </summary>
            public void Settle()
            {
                // Counted before sending, so the wait needs a new request for the marker, not one
                // left by an earlier test.
                var before = Count("GetDeviceInfo level 6 " + Marker);
                Notice(Found, Marker, 0);
                Wait(() => Count("GetDeviceInfo level 6 " + Marker) > before);
            }

            public void Dispose()
            {
                PutBack("Smpdevdb.db");
            }
        }

        private static byte[] Mac(string mac)
        {
            // Byte form of the MAC, used both in frames and as the HostId query parameter.
            return mac.ToEthernetBytes();
        }

        internal static void Notice(byte id, string mac, params byte[] rest)
        {
            // Payload is the MAC's bytes followed by the notice-specific bytes; a Found notice,
            // for instance, appends a single zero.
            var payload = Mac(mac).Concat(rest).ToArray();
            // A 12-byte header comes before the payload.
            var frame = new byte[12 + payload.Length];
            // Bytes 0 and 1 hold a fixed ushort in machine byte order, byte 2 is 1, and bytes 3,
            // 5, 6 and 7 stay zero.
            BitConverter.GetBytes((ushort)0x4D53).CopyTo(frame, 0);
            frame[2] = 1;
            frame[4] = id;
            // Bytes 8 to 11 hold the payload length as an int. If the MAC yields six bytes, an
            // Error notice with its four-byte code gives 10 here and a 22-byte frame.
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 8);
            payload.CopyTo(frame, 12);
            using(var udp = new UdpClient())
            {
                // Nothing confirms that the datagram arrived or was handled, so callers follow
                // with Wait or Settle.
                udp.Send(frame, frame.Length, "127.0.0.1", 60010);
            }
        }

        internal static void Wait(Func<bool> condition)
        {
            // Polls for up to 15 seconds and fails the test with "timed out" rather than returning
            // false.
            Assert.True(SpinWait.SpinUntil(condition, 15000), "timed out");
        }

        private void FoundRow(string mac)
        {
            Notice(Found, mac, 0);
            // Passes only when exactly one status row exists for the MAC and its FoundFlag is 1.
            Wait(() => Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Select(r => (long)r[0]).SequenceEqual(new[] { 1L }));
        }

        private static List<object[]> Events(string mac)
        {
            // Columns are Id, EventType, Level, Status, so tests Skip(1) to compare type, level
            // and status.
            return Sql("event.db", "SELECT Id, EventType, Level, Status FROM EventTable WHERE HostId=@p0 ORDER BY Id", Mac(mac));
        }

        /// <summary>
        /// A message from the web application's Control hub, handed to the subscription the service's
        /// ControlHub registered on its proxy.
        /// </summary>
        private void ControlHubMessage(string name, params string[] args)
        {
            // Reads the service's private _controlHub and then BaseHubClient's _proxy; renaming
            // either field breaks every test that uses this.
            var hub = typeof(AmcManagerService).GetField("_controlHub", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);
            var proxy = (IHubProxy)typeof(BaseHubClient).GetField("_proxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hub);
            // Subscribe returns the subscription already registered under that name, which carries
            // the handlers the service attached.
            var subscription = proxy.Subscribe(name);
            // Invoking the internal OnReceived runs those handlers with the arguments as JSON
            // string tokens.
            typeof(Subscription).GetMethod("OnReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(subscription, new object[] { args.Select(a => (JToken)a).ToList() });
        }

        private List<string> UpdatingList()
        {
            // The service's live list of MACs with an update still pending.
            return (List<string>)typeof(AmcManagerService).GetField("_updatingList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);
        }

        [Fact]
        public void Found_device_is_validated_over_the_pipe_gets_a_status_row_and_resolves_its_DeviceNotFound_event()
        {
            const string mac = "02:00:00:00:00:01";
            Forget(mac);
            // An open event (Level 1, EventType 1, Status 0) that the found notice is expected to
            // resolve.
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status) VALUES (1, 1, @p0, 0)", Mac(mac));
            var before = _monitor.Count("GetDeviceInfo level 6 " + mac);

            Notice(Found, mac, 0);

            // Waits until the single event reaches Status 3; the asserts then expect exactly one
            // new level 6 GetDeviceInfo request, with FoundFlag 1 and ReadFlag 0.
            Wait(() => Events(mac).Select(r => (long)r[3]).SequenceEqual(new[] { 3L }));
            Assert.Equal(before + 1, _monitor.Count("GetDeviceInfo level 6 " + mac));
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
                // The null check covers a missing key; passing false keeps DeleteValue from
                // throwing when the value is absent.
                key?.DeleteValue("NotifyNotFound", false);
            }
            using(var users = Garlatix.AmcWebService.Models.Users.UserContext.Create())
            {
                // Makes sure the user tables exist before a row goes in.
                users.CreateTable();
            }
            // INSERT OR REPLACE tolerates a row left behind by an earlier failed run.
            Sql("userinfo.db", "INSERT OR REPLACE INTO UserInfoTable (Id, UserName) VALUES ('device-job-user', 'device-job-user')");
            try
            {
                FoundRow(mac);

                // Connection-lost code 1 as a four-byte int; Settle then shows the notice was
                // handled before anything is read.
                Notice(Error, mac, BitConverter.GetBytes(1));
                _monitor.Settle();

                // One event: EventType 1, Level 1, still open.
                Assert.Equal(new[] { 1L, 1L, 0L }, Events(mac).Single().Skip(1).Cast<long>());
                Assert.Equal(0L, Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Single()[0]);
                var users = Sql("userinfo.db", "SELECT Id FROM UserInfoTable ORDER BY Id").Select(r => r[0]);
                // Every user in UserInfoTable, not just the one added here, needs a Status 0
                // notification for that event, compared in Id order.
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

            // Event type 9 followed by 1 opens the event; the same notice with 0 below resolves
            // it, which shows as Status 3.
            Notice(Event, mac, BitConverter.GetBytes(9).Concat(new byte[] { 1 }).ToArray());
            Wait(() => Events(mac).Count == 1);
            // FrequentlyCrcError, level Error, open
            Assert.Equal(new[] { 9L, 1L, 0L }, Events(mac).Single().Skip(1).Cast<long>());

            Notice(Event, mac, BitConverter.GetBytes(9).Concat(new byte[] { 0 }).ToArray());
            Wait(() => (long)Events(mac).Single()[3] == 3);
        }

        [Theory]
        [InlineData(true, "device-job-test.png")]
        [InlineData(true, "device \"job\" test.png")] // the quotes are escaped in the JSON
        [InlineData(false, "device-job-test.png")]
        public void Location_update_posts_the_device_image_to_the_web_api(bool registered, string imageName)
        {
            const string mac = "02:00:00:00:00:04";
            var image = Path.Combine(Folder, imageName);
            // Three bytes 1, 2 and 3, whose Base64 form is the expected ImageData "AQID".
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            // There is no WHERE, so every LocationInfoTable row points at this file until finally
            // restores the monitor's image.
            Sql("Smpdevdb.db", "UPDATE LocationInfoTable SET ImagePath=@p0", image);
            try
            {
                using(var listener = new HttpListener())
                {
                    listener.Prefixes.Add($"http://127.0.0.1:{MspDiscoveryTests.SitePort}/Amc/Api/Device/");
                    listener.Start();
                    // The wait for one request starts before the notice goes out, so the post
                    // cannot be missed.
                    var request = listener.GetContextAsync();

                    // One byte: 1 for a registered location, 0 otherwise; an unregistered location
                    // posts empty FileName and ImageData.
                    Notice(Location, mac, (byte)(registered ? 1 : 0));

                    Assert.True(request.Wait(15000), "no post");
                    var context = request.Result;
                    Assert.Equal("POST", context.Request.HttpMethod);
                    Assert.Equal("/Amc/Api/Device", context.Request.Url.AbsolutePath);
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    // The body is compared exactly, spaces included; a quote in the file name must
                    // arrive as \".
                    Assert.Equal(registered ? @"{ ""FileName"" : """ + imageName.Replace("\"", "\\\"") + @""",""ImageData"" : ""AQID"" }"
                                            : @"{ ""FileName"" : """",""ImageData"" : """" }", body);
                }
            }
            finally
            {
                Sql("Smpdevdb.db", "UPDATE LocationInfoTable SET ImagePath=@p0", DeviceMonitor.Image);
                File.Delete(image);
            }
        }

        [Fact]
        public void Update_request_by_event_id_goes_over_the_Setdev_pipe_and_completes_when_the_device_is_found_again()
        {
            const string mac = "02:00:00:00:00:05";
            Forget(mac);
            FoundRow(mac);
            // An open event of EventType 3, Level 2; the update request below names the device
            // only by this event's id.
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status) VALUES (2, 3, @p0, 0)", Mac(mac));
            var eventId = (long)Events(mac).Single()[0];
            var before = _monitor.Count("Update " + mac);

            // What the web application's ErrorHub.DeviceUpdate sends: no MAC, the event id.
            ControlHubMessage("DeviceUpdate", "", eventId.ToString());

            // Checked without waiting: by the time ControlHubMessage returns, the Update has been
            // requested and the MAC is on the updating list.
            Assert.Equal(before + 1, _monitor.Count("Update " + mac));
            Assert.Contains(mac, UpdatingList());
            // the stand-in reports the updated device found again a second later
            Wait(() => !UpdatingList().Contains(mac));
        }

        [Fact]
        public void Update_of_all_devices_requests_each_found_device_and_the_broadcast_address()
        {
            const string first = "02:00:00:00:00:06", second = "02:00:00:00:00:07";
            Forget(first);
            Forget(second);
            FoundRow(first);
            FoundRow(second);
            // Counts taken before, for both devices and the broadcast "all" request, in the order
            // compared below.
            var before = new[] { first, second, "all" }.Select(m => _monitor.Count("Update " + m)).ToArray();
            var svlFound = _monitor.Count("GetDeviceInfo level 6 " + Svl);

            ControlHubMessage("AllDeviceUpdate");

            // Each found device and the broadcast address get exactly one new Update request.
            Assert.Equal(before.Select(n => n + 1), new[] { first, second, "all" }.Select(m => _monitor.Count("Update " + m)));
            // the stand-in reports every device found again a second later, the SVL device last: all of
            // them are handled before the next test
            Wait(() => !UpdatingList().Contains(first) && !UpdatingList().Contains(second) && _monitor.Count("GetDeviceInfo level 6 " + Svl) > svlFound);
            // Settling after the wait leaves no notice from this test unhandled when the next one
            // starts.
            _monitor.Settle();
        }

        [Theory]
        [InlineData(Unknown)]
        [InlineData(Svl)]
        public void Unknown_or_SVL_device_is_dropped(string mac)
        {
            Forget(mac);
            var before = _monitor.Count("GetDeviceInfo level 6 " + mac);

            Notice(Found, mac, 0);
            // A found notice and a type 2 event; the service asks the pipe about the device for
            // each, then drops both.
            Notice(Event, mac, BitConverter.GetBytes(2).Concat(new byte[] { 1 }).ToArray());
            _monitor.Settle();

            // Two new level 6 GetDeviceInfo requests, one per notice.
            Assert.Equal(before + 2, _monitor.Count("GetDeviceInfo level 6 " + mac));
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

            // With no status row, only type 2 adds an event; type 9 is dropped.
            Notice(Event, mac, BitConverter.GetBytes(type).Concat(new byte[] { 1 }).ToArray());
            _monitor.Settle();

            Assert.Equal(rows, Events(mac).Count);
        }

        [Fact]
        public void Error_codes_other_than_connection_lost_are_ignored()
        {
            const string mac = "02:00:00:00:00:09";
            Forget(mac);
            FoundRow(mac);

            // Error code 2 instead of connection-lost code 1.
            Notice(Error, mac, BitConverter.GetBytes(2));
            _monitor.Settle();

            // The device stays found and no event is added.
            Assert.Equal(1L, Sql("device.db", "SELECT FoundFlag FROM DeviceStatusTable WHERE HostId=@p0", Mac(mac)).Single()[0]);
            Assert.Empty(Events(mac));
        }
    }
}
