using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Garlatix.AmcManager.Service.Hubs;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Security.DataProtection;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garlatix.AmcManager.Service.Tests.TestDatabase;

namespace Garlatix.AmcManager.Service.Tests
{
    /// <summary>
    /// The service's three hub clients (as its OnStart makes them) against the web application's
    /// Control, Device and Error hubs, hosted here through the site's own Startup under /Amc on the
    /// IIS stand-in file's port, and a page stand-in: a SignalR client on the three hubs that keeps
    /// every message the hubs push to the pages.
    /// </summary>
    [Collection("Service")]
    public class HubJobTests : IClassFixture<HubJobTests.Site>
    {
        private const byte Found = 2, Error = 4, Event = 9;
        // One of DeviceMonitor's devices; DeviceJobTests sends this one only a location notice.
        private const string Mac = "02:00:00:00:00:04", Mac12 = "020000000004";
        private static readonly byte[] HostId = Mac.ToEthernetBytes();

        private readonly MspDiscoveryTests.RunningService _service;
        private readonly DeviceJobTests.DeviceMonitor _monitor;
        private readonly Site _site;

        /// <summary>
        /// Starts the hubs once the service's clients have failed to connect (nothing listens on the
        /// port before), so they come up only through their reconnect.
        /// </summary>
        public class Site : IDisposable
        {
            public readonly bool DownBeforeStart;
            private readonly IDisposable _host;
            public readonly HubConnection Page;
            public readonly IHubProxy Device, Error, Control;
            public readonly List<JObject> Pushed = new List<JObject>();

            public Site(MspDiscoveryTests.RunningService service)
            {
                DownBeforeStart = SpinWait.SpinUntil(() => Hubs(service).All(c => c.State == ConnectionState.Disconnected), 15000);
                _host = WebApp.Start($"http://localhost:{MspDiscoveryTests.SitePort}/Amc", app =>
                {
                    app.SetDataProtectionProvider(new PlainProtector());
                    new Garlatix.AmcWebService.Startup().Configuration(app);
                });
                Page = new HubConnection($"http://localhost:{MspDiscoveryTests.SitePort}/Amc");
                Device = Page.CreateHubProxy("Device");
                Error = Page.CreateHubProxy("Error");
                Control = Page.CreateHubProxy("Control");
                Page.Received += data =>
                {
                    lock(Pushed)
                    {
                        Pushed.Add(JObject.Parse(data));
                    }
                };
                Page.Start().Wait();
            }

            /// <summary>
            /// Off System.Web the sign-in cookie would be protected with DPAPI, which Mono lacks; this
            /// host's cookies are not kept secret.
            /// </summary>
            private class PlainProtector : IDataProtectionProvider, IDataProtector
            {
                public IDataProtector Create(params string[] purposes) => this;
                public byte[] Protect(byte[] userData) => userData;
                public byte[] Unprotect(byte[] protectedData) => protectedData;
            }

            public void Dispose()
            {
                Page.Stop();
                _host.Dispose();
                // ErrorHub.AddErrorItem queued mail: its 60-second timer is not left to write a mail file.
                var mailer = Garlatix.AmcWebService.Models.MailerService.Instance;
                ((System.Timers.Timer)typeof(Garlatix.AmcWebService.Models.MailerService).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mailer))?.Stop();
            }
        }

        public HubJobTests(MspDiscoveryTests.RunningService service, DeviceJobTests.DeviceMonitor monitor, Site site)
        {
            _service = service;
            _monitor = monitor;
            _site = site;
            Forget(Mac);
            using(var root = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using(var key = root.OpenSubKey(@"Software\garlatix\AMC Manager Service", true))
            {
                key?.DeleteValue("NotifyNotFound", false);
            }
        }

        private static IEnumerable<HubConnection> Hubs(AmcManagerService service)
        {
            return HubClients(service).Select(Connection);
        }

        /// <summary>The service's three hub clients, as its OnStart made them.</summary>
        internal static List<BaseHubClient> HubClients(AmcManagerService service)
        {
            return new[] { "_controlHub", "_errorHub", "_deviceHub" }
                .Select(name => (BaseHubClient)typeof(AmcManagerService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).ToList();
        }

        /// <summary>The client's current connection (null once it is disposed).</summary>
        internal static HubConnection Connection(BaseHubClient hub)
        {
            return (HubConnection)typeof(BaseHubClient).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hub);
        }

        private void Connected()
        {
            Assert.True(SpinWait.SpinUntil(() => Hubs(_service).All(c => c.State == ConnectionState.Connected), 20000), "service hubs not connected");
        }

        private int Mark()
        {
            lock(_site.Pushed)
            {
                return _site.Pushed.Count;
            }
        }

        /// <summary>The first message after <paramref name="from"/> of one of the hub's methods whose first argument is given.</summary>
        private JObject Pushed(int from, string hub, string first, params string[] methods)
        {
            JObject found = null;
            SpinWait.SpinUntil(() =>
            {
                lock(_site.Pushed)
                {
                    found = _site.Pushed.Skip(from).FirstOrDefault(m => (string)m["H"] == hub && methods.Contains((string)m["M"]) && (first == null || (string)m["A"][0] == first));
                }
                return found != null;
            }, 20000);
            Assert.True(found != null, $"{hub}.{string.Join("/", methods)}({first}) not pushed");
            return found;
        }

        private static void Notice(byte id, params byte[] rest)
        {
            DeviceJobTests.Notice(id, Mac, rest);
        }

        private static long OpenEvent(long type)
        {
            return (long)Sql("event.db", "SELECT Id FROM EventTable WHERE HostId=@p0 AND EventType=@p1 AND Status=0", HostId, type).Single()[0];
        }

        [Fact]
        public void Service_hubs_connect_to_the_sites_Amc_by_reconnecting_while_it_was_down()
        {
            Assert.True(_site.DownBeforeStart, "service hubs were not down before the site started");
            Connected();
            Assert.All(Hubs(_service), c => Assert.Equal($"http://localhost:{MspDiscoveryTests.SitePort}/Amc/signalr/", c.Url));
        }

        /// <summary>
        /// Found, lost and a device event reach the pages; the device keeps its error marker while one
        /// of its errors is still open (the Error hub looks the open errors up by the MAC's hex digits).
        /// </summary>
        [Fact]
        public void Found_lost_and_event_notices_reach_the_pages_and_the_marker_goes_with_the_last_open_error()
        {
            Connected();
            var start = Mark();
            Notice(Found, 0);
            Pushed(start, "Device", Mac12, "DeviceFound");

            start = Mark();
            Notice(Event, BitConverter.GetBytes(9).Concat(new byte[] { 1 }).ToArray());
            Pushed(start, "Device", Mac12, "AddErrorMarker");
            var crc = OpenEvent(9);
            Pushed(start, "Error", crc.ToString(), "AddErrorItem");

            start = Mark();
            Notice(Error, BitConverter.GetBytes(1));
            Pushed(start, "Device", Mac12, "AddErrorMarker");
            Pushed(start, "Error", OpenEvent(1).ToString(), "AddErrorItem");

            start = Mark();
            Notice(Event, BitConverter.GetBytes(9).Concat(new byte[] { 0 }).ToArray());
            Assert.Equal(3L, (long)Pushed(start, "Error", crc.ToString(), "UpdateErrorStatus")["A"][1]);
            Assert.Equal("AddErrorMarker", (string)Pushed(start, "Device", Mac12, "AddErrorMarker", "RemoveErrorMarker")["M"]);

            start = Mark();
            Notice(Found, 0);
            Pushed(start, "Error", null, "UpdateErrorStatus");
            Assert.Equal("RemoveErrorMarker", (string)Pushed(start, "Device", Mac12, "AddErrorMarker", "RemoveErrorMarker")["M"]);
        }

        [Fact]
        public void Update_all_and_one_events_update_from_the_pages_go_over_Setdev_and_come_back_complete()
        {
            Connected();
            Notice(Found, 0);
            Assert.True(SpinWait.SpinUntil(() => Sql("device.db", "SELECT Id FROM DeviceStatusTable WHERE HostId=@p0", HostId).Count == 1, 15000));
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status, Date) VALUES (2, 3, @p0, 0, @p1)", HostId, DateTime.Now);
            var before = _monitor.Count("Update " + Mac);
            var broadcast = _monitor.Count("Update all");

            // the stand-in reports each updated device found again a second later: the device for its
            // own Update and again in the broadcast's list, whose SVL device comes last
            var found = _monitor.Count("GetDeviceInfo level 6 " + Mac);
            var svlFound = _monitor.Count("GetDeviceInfo level 6 02:00:00:00:00:0E");
            var start = Mark();
            _site.Control.Invoke("AllDeviceUpdate").Wait();
            Pushed(start, "Control", null, "CompleteAllDeviceUpdateRequest");
            Assert.Equal(before + 1, _monitor.Count("Update " + Mac));
            Assert.Equal(broadcast + 1, _monitor.Count("Update all"));
            Pushed(start, "Control", Mac, "DeviceUpdateComplete");
            DeviceJobTests.Wait(() => _monitor.Count("GetDeviceInfo level 6 " + Mac) >= found + 2 && _monitor.Count("GetDeviceInfo level 6 02:00:00:00:00:0E") > svlFound);
            _monitor.Settle();

            start = Mark();
            found = _monitor.Count("GetDeviceInfo level 6 " + Mac);
            _site.Error.Invoke("DeviceUpdate", OpenEvent(3).ToString()).Wait();
            Assert.True(SpinWait.SpinUntil(() => _monitor.Count("Update " + Mac) == before + 2, 15000), "no Update on Setdev");
            Pushed(start, "Control", Mac, "DeviceUpdateComplete");
            Assert.True(_monitor.Count("GetDeviceInfo level 6 " + Mac) > found);
        }

        [Fact]
        public void Administrators_delete_completes_the_event_and_removes_it_from_the_pages_a_users_is_refused()
        {
            Connected();
            using(var users = Garlatix.AmcWebService.Models.Users.UserContext.Create())
            {
                users.CreateTable();
            }
            Sql("userinfo.db", "INSERT OR REPLACE INTO UserRoleTable VALUES ('hub-job-admin', 'Administrator'), ('hub-job-user', 'User')");
            // the administrator's password hashed as the utility stores it, the user's as typed (stored before that)
            var adminHash = new Microsoft.AspNet.Identity.PasswordHasher().HashPassword("secret1");
            Sql("userinfo.db", "INSERT OR REPLACE INTO UserInfoTable VALUES ('hub-admin@example.com', 'admin', @p0, 'hub-job-admin'), ('hub-user@example.com', 'user', 'secret2', 'hub-job-user')", adminHash);
            Sql("event.db", "INSERT INTO EventTable (Level, EventType, HostId, Status, Date) VALUES (1, 9, @p0, 0, @p1)", HostId, DateTime.Now);
            var id = OpenEvent(9).ToString();
            try
            {
                var start = Mark();
                _site.Error.Invoke("RemoveErrorItem", id, Garlatix.AmcWebService.Utilities.GetTokenString("hub-user@example.com", "secret2")).Wait();
                Assert.Equal(0L, Sql("event.db", "SELECT Status FROM EventTable WHERE Id=@p0", id).Single()[0]);

                // the pages' token carries the stored value (DeviceController, ErrorController)
                _site.Error.Invoke("RemoveErrorItem", id, Garlatix.AmcWebService.Utilities.GetTokenString("hub-admin@example.com", adminHash)).Wait();
                Assert.Equal("hub-admin@example.com", (string)Pushed(start, "Error", id, "RemoveErrorItem")["A"][1]);
                Assert.Equal(4L, Sql("event.db", "SELECT Status FROM EventTable WHERE Id=@p0", id).Single()[0]);
            }
            finally
            {
                Sql("userinfo.db", "DELETE FROM UserInfoTable WHERE Id IN ('hub-admin@example.com', 'hub-user@example.com')");
                Sql("userinfo.db", "DELETE FROM UserRoleTable WHERE Id IN ('hub-job-admin', 'hub-job-user')");
            }
        }
    }
}
