/*
 * Checks what the device, property and error pages build from three device database files, filled
 * per test, and a private user file. The constructor writes three devices with their update times
 * and found flags, plus two users. Each test then adds the events it needs through Event before
 * calling a controller, so every test sees the same devices but only its own events. Controllers
 * that read the signed-in user get their context from Signed, which carries the claims, an OWIN
 * user manager over the private user file and a ja-JP language; the others run with no context.
 * Dispose restores the three files and deletes the user file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Xunit;
using Garlatix.AmcWebService.Controllers;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Device;
using Garlatix.AmcWebService.Models.Event;
using Garlatix.AmcWebService.Models.Users;
using Garlatix.Stubs.SmpService;
using static AmcWebService.Tests.TestDatabase;
using static Garlatix.Tests.DatabaseFiles;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The device list, device property and error list pages through their controllers, over the
    /// test's Smpdevdb.db (written by the SmpService stand-in), device.db and event.db in the databases'
    /// folder (the files found there are put aside and put back afterwards) and a userinfo.db of its own.
    /// </summary>
    public class DevicePageJobTests : IDisposable
    {
        private static readonly string[] Files = { "Smpdevdb.db", "device.db", "event.db" };
        /// <summary>
        /// Each instance gets its own user file, so every test's user manager reads only the two
        /// users added here.
        /// </summary>
        private readonly string _userDb = Path.Combine(Path.GetTempPath(), "userinfo-" + Guid.NewGuid().ToString("N") + ".db");

        // host-b: found, wired port 1, wireless radio 2 and a port of each other kind; host-a: newer,
        // not found; host-c: no device.db row.
        private const string MacB = "021122334401", MacA = "021122334402", MacC = "021122334403";

        public DevicePageJobTests()
        {
            PutAside(Files);
            var b = TestDevice(MacB, "SX-B", "host-b", "Room 1");
            // Values for the status theory: a CPU load of 12.05 shows as "12.05 %", and an uptime
            // of 90061 seconds, that is 90000 s (25 h) plus 61 s, shows as "25:01:01".
            b.CpuLoads = new[] { 12.05 };
            b.Uptime = 90061;
            // The list order sets the interface indexes the status theory passes: Wired 1,
            // Wireless 2, VLAN 3, USB 4, Printer 5, Serial 6.
            b.Interfaces = new List<Interface>
            {
                new Interface { Type = "Wired", Enabled = true, LinkDowns = 2 },
                new Interface { Type = "Wireless", Enabled = true, Mac = "02:11:22:33:F0:01", IeeeModes = 0xB, Channel = 6 },
                new Interface { Type = "VLAN", Enabled = true, VlanId = 10, VlanType = 1 },
                new Interface { Type = "USB", Enabled = true, UsbDevices = new List<UsbDevice> { new UsbDevice { Name = "USB-Printer", Vendor = "Example", Speed = 4, ConnectedPc = "192.168.10.100", Duration = 3600 } } },
                new Interface { Type = "Printer", Enabled = true, PrinterName = "LP1", RawPort = 9100, QueueName = "lp" },
                new Interface { Type = "Serial", Enabled = true, MasterPort = "COM1" },
            };
            DeviceDatabase.Fill(new List<Device> { b, TestDevice(MacA, "SX-A", "host-a", null), TestDevice(MacC, "SX-C", "host-c", null) });
            // The rows with MachineID 1, 2 and 3 get update times of one hour ago, now and two
            // hours ago; the list test expects host-a before host-b.
            foreach (var (id, updated) in new[] { (1, DateTime.Now.AddHours(-1)), (2, DateTime.Now), (3, DateTime.Now.AddHours(-2)) })
            {
                Execute("Smpdevdb.db", "UPDATE MachineInfoTable SET LastUpdateTime = @p0 WHERE MachineID = @p1", updated, id);
            }

            using (var db = DeviceManageContext.Create())
            {
                // host-b is found and host-a is not; host-c gets no status row, so Index leaves it
                // out while All lists all three.
                db.Database.ExecuteSqlCommand("INSERT INTO DeviceStatusTable (HostId, FoundFlag, ReadFlag) VALUES (@p0, 1, 0), (@p1, 0, 0)", Mac(MacB), Mac(MacA));
            }
            // Opened and closed once here, before any Event insert goes to event.db through
            // Execute.
            EventContext.Create().Dispose();

            using (var db = OpenUsers(_userDb))
            {
                // The menu's login token is built from the admin's password; the second user's
                // role id has no row in UserRoleTable.
                db.CreateTable();
                db.UserRoleTable.Add(new UserRoleRecord() { Id = "role-admin", Name = "Administrator" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "admin@example.com", UserName = "管理者", Password = "secret1", RoleId = "role-admin" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "user@example.com", UserName = "User", Password = "secret2", RoleId = "role-user" });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            PutBack(Files);
            File.Delete(_userDb);
        }

        /// <summary>
        /// For example, "021122334401" gives the bytes 02 11 22 33 44 01; a string shorter than 12
        /// characters makes Substring throw.
        /// </summary>
        private static byte[] Mac(string hex) => Enumerable.Range(0, 6).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>A device of the SmpService stand-in's list, at 192.168.10.1, .2, ... in the order of the MACs.</summary>
        private static Device TestDevice(string mac, string product, string host, string location)
        {
            return new Device { Mac = string.Join(":", Enumerable.Range(0, 6).Select(i => mac.Substring(i * 2, 2))), Ip = "192.168.10." + mac.Substring(11), VendorId = 1, Category = 1,
                ProductName = product, HostName = host, Firmware = "1.0.0", Location = location };
        }

        private static void Event(long id, int level, int type, string mac, int status, string responder, DateTime date)
        {
            // The id is given explicitly so that tests can assert it and post it; HostId is stored
            // as the six MAC bytes.
            Execute("event.db", "INSERT INTO EventTable (Id, Level, EventType, HostId, Status, ResponderId, Date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", id, level, type, Mac(mac), status, responder, date);
        }

        /// <summary>The controller as the host hands it a signed-in user (roles as claims) and the OWIN user manager.</summary>
        private T Signed<T>(T controller, string userId, string role) where T : Controller
        {
            var owin = new OwinContext();
            // Each call builds a new UserStore over the private file, so every controller gets its
            // own user context.
            owin.Set(new ApplicationUserManager(new UserStore(OpenUsers(_userDb))));
            // The role travels as a claim, and the error page uses it to tell an Administrator
            // from a User; the non-empty authentication type makes the identity authenticated.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim(ClaimTypes.Role, role) }, "test");
            controller.ControllerContext = new ControllerContext(new SignedHttpContext(owin, new ClaimsPrincipal(identity)), new RouteData(), controller);
            return controller;
        }

        private class SignedHttpContext : HttpContextBase
        {
            private readonly IDictionary _items = new Hashtable();
            /// <summary>
            /// The request answers only UserLanguages, which the error page turns into a Language
            /// of "ja-JP\n".
            /// </summary>
            private readonly HttpRequestBase _request = new LanguageRequest();

            public SignedHttpContext(IOwinContext owin, ClaimsPrincipal user)
            {
                _items["owin.Environment"] = owin.Environment;
                User = user;
            }

            public override IDictionary Items => _items;
            public override System.Security.Principal.IPrincipal User { get; set; }
            public override HttpRequestBase Request => _request;
        }

        private class LanguageRequest : HttpRequestBase
        {
            public override string[] UserLanguages => new[] { "ja-JP" };
        }

        /// <summary>
        /// Fails unless the action returned a ViewResult whose model can be assigned to TModel.
        /// </summary>
        private static TModel Model<TModel>(ActionResult result) => Assert.IsAssignableFrom<TModel>(Assert.IsType<ViewResult>(result).Model);

        [Fact]
        public void DeviceListsShowTheFoundDevicesNewestFirstAndTheMenuMarksOpenErrors()
        {
            // An open event (status 0) on host-b, which is what marks host-b in the menu.
            Event(1, 1, 1, MacB, 0, null, DateTime.Now);

            var main = Model<IEnumerable<DeviceItemViewModel>>(new MainController().Index()).ToList();
            // Newest first, each named as host (product).
            Assert.Equal(new[] { "host-a (SX-A)", "host-b (SX-B)" }, main.Select(d => d.Name));
            Assert.Equal(new[] { false, true }, main.Select(d => d.IsFound));
            Assert.Equal(("02:11:22:33:44:01", "192.168.10.1", "Room 1"), (main[1].EthernetAddress, main[1].IpAddress, main[1].Location));
            Assert.Equal(3, Model<IEnumerable<DeviceItemViewModel>>(new MainController().All()).Count());

            // Index("1") selects host-a, and the selected device is not repeated in DeviceList,
            // which leaves host-b alone there.
            var menu = Model<DeviceIndexViewModel>(Signed(new DeviceController(), "admin@example.com", "Administrator").Index("1"));
            Assert.Equal(("host-a", false), (menu.SelectedItem.HostName, menu.SelectedItem.HasError));
            var b = Assert.Single(menu.DeviceList);
            Assert.Equal((MacB, "SX-B", "Room 1", true), (b.MacAddress, b.DeviceName, b.Location, b.HasError));
            // The image link comes first, then the port links with their port numbers, here wired
            // port 1 and wireless radio 2.
            Assert.Equal("/Image", b.LinkList[0]);
            Assert.Contains("/Wired/1", b.LinkList);
            Assert.Contains("/Wireless/2", b.LinkList);
            Assert.Equal(Garlatix.AmcWebService.Utilities.GetTokenString("admin@example.com", "secret1"), menu.LoginToken);
        }

        [Fact]
        public void PropertyIndexLinksTheStatusPageOfEachPortAndImageKeepsTheHost()
        {
            // Only the basic page and the wired and wireless ports get links, although host-b has
            // six interfaces.
            var model = Model<PropertyIndexViewModel>(new PropertyController().Index(MacB));

            Assert.Equal(new[] { ("基本ステータス", "Basic", (int?)null), ("有線 LAN ステータス", "Wired", 1), ("無線 LAN ステータス", "Wireless", 2) },
                model.LinkList.Select(l => (l.LinkText, l.ActionName, l.PageNum)));
            Assert.Equal(MacA, Model<PropertyImageViewModel>(new PropertyController().Image(MacA)).HostId);
            // An empty host gives a redirect instead of a page.
            Assert.IsType<RedirectToRouteResult>(new PropertyController().Index(""));

            // a host the device database does not hold has the basic link alone
            Assert.Equal(new[] { "Basic" }, Model<PropertyIndexViewModel>(new PropertyController().Index("0211223344FF")).LinkList.Select(l => l.ActionName));
            // a service info record without the special-function field adds no link
            Execute("Smpdevdb.db", "UPDATE TagsID101205Table SET Capabilities = 0, DataSize = 0, Data = X''");
            // The count stays at three, the same links as before the record was cleared.
            Assert.Equal(3, Model<PropertyIndexViewModel>(new PropertyController().Index(MacB)).LinkList.Count);
        }

        [Theory]
        [InlineData("Basic", 0, "CPU Usage", "12.05 %")]
        [InlineData("Basic", 0, "Ellapsed Time", "25:01:01")]
        [InlineData("Basic", 0, "HostName", "host-b")]
        [InlineData("Wired", 1, "Link Down", "2 Count")]
        [InlineData("Wireless", 2, "IEEE Mode", "IEEEB/G/N")]
        [InlineData("VLAN", 3, "Vlan Type", "Admin")]
        [InlineData("USB", 4, "Connect Time", "1:00:00")]
        [InlineData("Printer", 5, "Queue Name", "lp")]
        [InlineData("Serial", 6, "Master Port", "COM1")]
        public void StatusPageShowsTheDecodedTagValue(string page, int ifIndex, string item, string value)
        {
            var c = new PropertyController();
            // Dispatches on the page name; any name not matched earlier falls through to Serial.
            var result = page == "Basic" ? c.Basic(MacB) : page == "Wired" ? c.Wired(MacB, ifIndex) : page == "Wireless" ? c.Wireless(MacB, ifIndex)
                : page == "VLAN" ? c.VLAN(MacB, ifIndex) : page == "USB" ? c.USB(MacB, ifIndex) : page == "Printer" ? c.Printer(MacB, ifIndex) : c.Serial(MacB, ifIndex);

            // Every status page renders the shared "Status" view, whose first row is a header.
            Assert.Equal("Status", Assert.IsType<ViewResult>(result).ViewName);
            var rows = Model<PropertyStatusCommonViewModel>(result).StatusList;
            Assert.True(rows[0].IsHeader);
            Assert.Contains(rows, r => r.Item == item && r.Value == value);
        }

        [Fact]
        public void ErrorListShowsOpenEventsNewestFirstAndSelectsThePostedOne()
        {
            // only an event of a device the device database does not hold: nothing to list
            Event(4, 1, 7, "0211223344FF", 0, null, DateTime.Now.AddMinutes(-1));
            // The only event belongs to a host the database does not hold, so no item is selected
            // and the list is empty.
            var none = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "admin@example.com", "Administrator").Index());
            Assert.Equal((null, 0), (none.SelectedItem, none.EventList.Count));

            // Event 1 is open and three days old; event 2 on host-a is in progress and 2 h 1 min
            // old; event 3 has status 4 and stays off the list.
            Event(1, 1, 1, MacB, 0, null, DateTime.Now.AddDays(-3));
            Event(2, 2, 3, MacA, 1, "admin@example.com", DateTime.Now.AddHours(-2).AddMinutes(-1));
            Event(3, 1, 6, MacB, 4, null, DateTime.Now);

            var list = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "admin@example.com", "Administrator").Index());
            // With nothing posted, the newest listed event, 2, is selected and ShowSingle is
            // false; the Administrator role claim sets IsAdministrator.
            Assert.Equal((2L, false, true, "ja-JP\n"), (list.SelectedItem.ID, list.ShowSingle, list.IsAdministrator, list.Language));
            // An age of 121 minutes shows as "2時間前"; the responder id fills MailAddress.
            Assert.Equal(("host-a", "SX-A", "admin@example.com", "2時間前", 1), (list.SelectedItem.HostName, list.SelectedItem.DeviceName, list.SelectedItem.MailAddress, list.SelectedItem.GenTimeStr, list.SelectedItem.EventStatus));
            Assert.Equal(MacA, list.SelectedAddress);
            // The selected event is kept out of EventList, which leaves only event 1, with
            // Location taken from host-b's row.
            var open = Assert.Single(list.EventList);
            Assert.Equal((1L, "装置未検出", "Room 1", 1), (open.ID, open.EventType, open.Location, open.Level));
            Assert.StartsWith("*****", open.Help);

            // Index with an id selects that event and shows it alone; a User role is not an
            // administrator.
            var posted = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "user@example.com", "User").Index(1L));
            Assert.Equal((1L, true, false), (posted.SelectedItem.ID, posted.ShowSingle, posted.IsAdministrator));
            // Main renders the Index view with the given event selected.
            var mailed = Assert.IsType<ViewResult>(Signed(new ErrorController(), "user@example.com", "User").Main(2));
            Assert.Equal(("Index", 2L), (mailed.ViewName, ((ErrorIndexViewModel)mailed.Model).SelectedItem.ID));
        }

        /// <summary>Complete events leave the error list; Done and Complete ones no longer mark the device.</summary>
        [Theory]
        [InlineData(0, true, true)]
        [InlineData(3, true, false)]
        [InlineData(4, false, false)]
        public void EventStatusDecidesListAndMarker(int status, bool listed, bool marked)
        {
            // Event 1 is on host-a, the device the menu selects with no argument, at the status
            // under test; event 2 on host-b stays open but is a day older.
            Event(1, 1, 1, MacA, status, null, DateTime.Now);
            Event(2, 2, 3, MacB, 0, null, DateTime.Now.AddDays(-1));

            var list = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "user@example.com", "User").Index());
            // Prepend adds the selected event back, since EventList leaves it out.
            Assert.Equal(listed, list.EventList.Prepend(list.SelectedItem).Any(e => e.ID == 1));
            var menu = Model<DeviceIndexViewModel>(Signed(new DeviceController(), "user@example.com", "User").Index());
            Assert.Equal(marked, menu.SelectedItem.HasError);
        }

        [Fact]
        public void TimeTextFollowsTheEventsAge()
        {
            var twoDays = DateTime.Now.AddDays(-2);

            // Under a minute gives "最新"; 300 seconds gives "5 分前".
            Assert.Equal("最新", ErrorMenuItemViewModel.GetTimeText(DateTime.Now.AddSeconds(-30)));
            Assert.Equal("5 分前", ErrorMenuItemViewModel.GetTimeText(DateTime.Now.AddSeconds(-300)));
            // 179 minutes is 2 h 59 min and shows as 2 hours, so the hour count is rounded down.
            Assert.Equal("2時間前", ErrorMenuItemViewModel.GetTimeText(DateTime.Now.AddMinutes(-179)));
            // An event two days old shows month, day and time, without the year.
            Assert.Equal($"{twoDays.Month:00}月{twoDays.Day:00}日 {twoDays.Hour:00}:{twoDays.Minute:00}:{twoDays.Second:00}", ErrorMenuItemViewModel.GetTimeText(twoDays));
            // An event from an earlier year shows the year as well.
            Assert.Equal("2000年01月02日 03:04:05", ErrorMenuItemViewModel.GetTimeText(new DateTime(2000, 1, 2, 3, 4, 5)));
        }
    }
}
