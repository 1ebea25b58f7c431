using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Xunit;
using Garlatix.AmcWebService.Controllers;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Users;
using static AmcWebService.Tests.TestDatabase;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The device list, device property and error list pages through their controllers, over a
    /// Smpdevdb.db, device.db and event.db the test writes in the databases' folder (the files found
    /// there are put aside and put back afterwards) and a userinfo.db of its own.
    /// </summary>
    public class DevicePageJobTests : IDisposable
    {
        private static readonly string[] Files = { "Smpdevdb.db", "device.db", "event.db" };
        private readonly string _userDb = Path.Combine(Path.GetTempPath(), "userinfo-" + Guid.NewGuid().ToString("N") + ".db");

        // host-b: found, wired port 1, wireless radio 2 and a port of each other kind; host-a: newer,
        // not found; host-c: no device.db row.
        private const string MacB = "001122334401", MacA = "001122334402", MacC = "001122334403";

        public DevicePageJobTests()
        {
            Directory.CreateDirectory(Folder);
            foreach (var file in Files.Select(f => Path.Combine(Folder, f)).Where(File.Exists))
            {
                File.Move(file, file + ".aside");
            }

            CreateMachineTables();
            Machine(1, MacB, "SX-B", "host-b", DateTime.Now.AddHours(-1), "Room 1");
            Machine(2, MacA, "SX-A", "host-a", DateTime.Now, null);
            Machine(3, MacC, "SX-C", "host-c", DateTime.Now.AddHours(-2), null);
            // interface counts (wired, wireless) and indexes (wired 1, wireless 2)
            Tag(1, 0x101201, 0, 0x3, (byte)1, (byte)1);
            Tag(1, 0x101204, 0, 0x3, new byte[] { 1, 1, 1, 2 });
            // CPU count and loads, tick count
            Tag(1, 0x102401, 0, 0x3, (byte)1, new byte[] { 12, 5 }, 90061u);
            Tag(1, 0x201403, 1, 0x1, (ushort)2);
            // enabled, MAC, IEEE mode B|G|N, channel
            Tag(1, 0x202201, 2, 0xf, true, new byte[] { 0, 0x11, 0x22, 0x33, 0xF0, 0x01 }, (ushort)0xB, (byte)6);
            // VLAN: enabled, id, VAP index, type Managed
            Tag(1, 0x205201, 3, 0xf, true, (ushort)10, (byte)0, (byte)1);
            // USB: enabled; one device with name, maker, speed, PC and duration
            Tag(1, 0x206201, 4, 0x1, true);
            Tag(1, 0x206402, 4, 0x3f, (byte)1, "USB-Printer", "Garlatix", (byte)4, unchecked((int)0xC0A80A64), 3600u);
            Tag(1, 0x20b201, 5, 0xf, true, "LP1", (ushort)9100, "lp");
            Tag(1, 0x209201, 6, 0x3, true, "COM1");

            Execute("device.db", "CREATE TABLE DeviceStatusTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, HostId BLOB NOT NULL UNIQUE, FoundFlag FLAG NOT NULL, UpdateTime TIMESTAMP NOT NULL DEFAULT(DateTime('now')), ReadFlag FLAG NOT NULL)");
            Execute("device.db", "INSERT INTO DeviceStatusTable (HostId, FoundFlag, ReadFlag) VALUES (@p0, 1, 0), (@p1, 0, 0)", Mac(MacB), Mac(MacA));
            Execute("event.db", "CREATE TABLE EventTable (Id INTEGER NOT NULL PRIMARY KEY, Level INTEGER NOT NULL, EventType INTEGER NOT NULL, HostId BLOB, Status INTEGER NOT NULL, ResponderId TEXT, Date TIMESTAMP NOT NULL)");

            using (var db = OpenUsers(_userDb))
            {
                db.CreateTable();
                db.UserRoleTable.Add(new UserRoleRecord() { Id = "role-admin", Name = "Administrator" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "admin@example.com", UserName = "管理者", Password = "secret1", RoleId = "role-admin" });
                db.UserInfoTable.Add(new UserInfoRecord() { Id = "user@example.com", UserName = "User", Password = "secret2", RoleId = "role-user" });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            foreach (var file in Files.Select(f => Path.Combine(Folder, f)))
            {
                File.Delete(file);
                if (File.Exists(file + ".aside"))
                {
                    File.Move(file + ".aside", file);
                }
            }
            File.Delete(_userDb);
        }

        private static byte[] Mac(string hex) => Enumerable.Range(0, 6).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>A machine with its MachineInfo tag (product name, host name) on interface 0.</summary>
        private static void Machine(long id, string mac, string product, string host, DateTime updated, string location)
        {
            Execute("Smpdevdb.db", "INSERT INTO MachineTable VALUES (@p0, @p1)", id, Mac(mac));
            Execute("Smpdevdb.db", "INSERT INTO MachineInfoTable VALUES (@p0, 1, 1, @p1, 0, @p2, @p3)", id, Mac(mac), unchecked((int)0xC0A80A00) + (int)id, updated);
            if (location != null)
            {
                Execute("Smpdevdb.db", "INSERT INTO LocationInfoTable VALUES (@p0, @p1, NULL)", id, location);
            }
            Tag(id, 0x101202, 0, 0x12, product, host);
        }

        /// <summary>
        /// One tags row on an interface (with its UniqueID row): the fields of the capability bits back
        /// to back, numbers most significant byte first, text in UTF-8 ending in a NUL.
        /// </summary>
        private static void Tag(long machine, int tagsId, int ifIndex, int caps, params object[] fields)
        {
            var data = new List<byte>();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case bool b: data.Add((byte)(b ? 1 : 0)); break;
                    case byte b: data.Add(b); break;
                    case ushort v: data.AddRange(BitConverter.GetBytes(v).Reverse()); break;
                    case uint v: data.AddRange(BitConverter.GetBytes(v).Reverse()); break;
                    case int v: data.AddRange(BitConverter.GetBytes(v).Reverse()); break;
                    case byte[] raw: data.AddRange(raw); break;
                    case string s: data.AddRange(Encoding.UTF8.GetBytes(s)); data.Add(0); break;
                }
            }
            var unique = new byte[] { (byte)machine, (byte)ifIndex };
            Execute("Smpdevdb.db", "INSERT INTO UniqueIDTable (MachineID, IFIndex, UniqueID) SELECT @p0, @p1, @p2 WHERE NOT EXISTS (SELECT 1 FROM UniqueIDTable WHERE UniqueID = @p2)", machine, ifIndex, unique);
            var table = $"TagsID{tagsId:x6}Table";
            Execute("Smpdevdb.db", $"CREATE TABLE IF NOT EXISTS {table} (id INTEGER PRIMARY KEY AUTOINCREMENT, MachineID INTEGER, TagsID INTEGER, UniqueID BLOB, Capabilities INTEGER, DataSize INTEGER, Data BLOB, GetTime DATETIME)");
            Execute("Smpdevdb.db", $"INSERT INTO {table} (MachineID, TagsID, UniqueID, Capabilities, DataSize, Data, GetTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                machine, tagsId, unique, caps, data.Count, data.ToArray(), DateTime.Now);
        }

        private static void Event(long id, int level, int type, string mac, int status, string responder, DateTime date)
        {
            Execute("event.db", "INSERT INTO EventTable VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", id, level, type, Mac(mac), status, responder, date);
        }

        /// <summary>The controller as the host hands it a signed-in user (roles as claims) and the OWIN user manager.</summary>
        private T Signed<T>(T controller, string userId, string role) where T : Controller
        {
            var owin = new OwinContext();
            owin.Set(new ApplicationUserManager(new UserStore(OpenUsers(_userDb))));
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim(ClaimTypes.Role, role) }, "test");
            controller.ControllerContext = new ControllerContext(new SignedHttpContext(owin, new ClaimsPrincipal(identity)), new RouteData(), controller);
            return controller;
        }

        private class SignedHttpContext : HttpContextBase
        {
            private readonly IDictionary _items = new Hashtable();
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

        private static TModel Model<TModel>(ActionResult result) => Assert.IsAssignableFrom<TModel>(Assert.IsType<ViewResult>(result).Model);

        [Fact]
        public void DeviceListsShowTheFoundDevicesNewestFirstAndTheMenuMarksOpenErrors()
        {
            Event(1, 1, 1, MacB, 0, null, DateTime.Now);

            var main = Model<IEnumerable<DeviceItemViewModel>>(new MainController().Index()).ToList();
            Assert.Equal(new[] { "host-a (SX-A)", "host-b (SX-B)" }, main.Select(d => d.Name));
            Assert.Equal(new[] { false, true }, main.Select(d => d.IsFound));
            Assert.Equal(("00:11:22:33:44:01", "192.168.10.1", "Room 1"), (main[1].EthernetAddress, main[1].IpAddress, main[1].Location));
            Assert.Equal(3, Model<IEnumerable<DeviceItemViewModel>>(new MainController().All()).Count());

            var menu = Model<DeviceIndexViewModel>(Signed(new DeviceController(), "admin@example.com", "Administrator").Index("1"));
            Assert.Equal(("host-a", false), (menu.SelectedItem.HostName, menu.SelectedItem.HasError));
            var b = Assert.Single(menu.DeviceList);
            Assert.Equal((MacB, "SX-B", "Room 1", true), (b.MacAddress, b.DeviceName, b.Location, b.HasError));
            Assert.Equal("/Image", b.LinkList[0]);
            Assert.Contains("/Wired/1", b.LinkList);
            Assert.Contains("/Wireless/2", b.LinkList);
            Assert.Equal(Garlatix.AmcWebService.Utilities.GetTokenString("admin@example.com", "secret1"), menu.LoginToken);
        }

        [Fact]
        public void PropertyIndexLinksTheStatusPageOfEachPortAndImageKeepsTheHost()
        {
            var model = Model<PropertyIndexViewModel>(new PropertyController().Index(MacB));

            Assert.Equal(new[] { ("基本ステータス", "Basic", (int?)null), ("有線 LAN ステータス", "Wired", 1), ("無線 LAN ステータス", "Wireless", 2) },
                model.LinkList.Select(l => (l.LinkText, l.ActionName, l.PageNum)));
            Assert.Equal(MacA, Model<PropertyImageViewModel>(new PropertyController().Image(MacA)).HostId);
            Assert.IsType<RedirectToRouteResult>(new PropertyController().Index(""));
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
            var result = page == "Basic" ? c.Basic(MacB) : page == "Wired" ? c.Wired(MacB, ifIndex) : page == "Wireless" ? c.Wireless(MacB, ifIndex)
                : page == "VLAN" ? c.VLAN(MacB, ifIndex) : page == "USB" ? c.USB(MacB, ifIndex) : page == "Printer" ? c.Printer(MacB, ifIndex) : c.Serial(MacB, ifIndex);

            Assert.Equal("Status", Assert.IsType<ViewResult>(result).ViewName);
            var rows = Model<PropertyStatusCommonViewModel>(result).StatusList;
            Assert.True(rows[0].IsHeader);
            Assert.Contains(rows, r => r.Item == item && r.Value == value);
        }

        [Fact]
        public void ErrorListShowsOpenEventsNewestFirstAndSelectsThePostedOne()
        {
            Event(1, 1, 1, MacB, 0, null, DateTime.Now.AddDays(-3));
            Event(2, 2, 3, MacA, 1, "admin@example.com", DateTime.Now.AddHours(-2).AddMinutes(-1));
            Event(3, 1, 6, MacB, 4, null, DateTime.Now);
            Event(4, 1, 7, "0011223344FF", 0, null, DateTime.Now.AddMinutes(-1));

            var list = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "admin@example.com", "Administrator").Index());
            Assert.Equal((2L, false, true, "ja-JP\n"), (list.SelectedItem.ID, list.ShowSingle, list.IsAdministrator, list.Language));
            Assert.Equal(("host-a", "SX-A", "admin@example.com", "2時間前", 1), (list.SelectedItem.HostName, list.SelectedItem.DeviceName, list.SelectedItem.MailAddress, list.SelectedItem.GenTimeStr, list.SelectedItem.EventStatus));
            Assert.Equal(MacA, list.SelectedAddress);
            var open = Assert.Single(list.EventList);
            Assert.Equal((1L, "装置未検出", "Room 1", 1), (open.ID, open.EventType, open.Location, open.Level));
            Assert.StartsWith("*****", open.Help);

            var posted = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "user@example.com", "User").Index(1L));
            Assert.Equal((1L, true, false), (posted.SelectedItem.ID, posted.ShowSingle, posted.IsAdministrator));
            var mailed = Assert.IsType<ViewResult>(Signed(new ErrorController(), "user@example.com", "User").Main(2));
            Assert.Equal(("Index", 2L), (mailed.ViewName, ((ErrorIndexViewModel)mailed.Model).SelectedItem.ID));
        }

        /// <summary>Complete events leave the error list; Done and Complete ones no longer mark the device.</summary>
        [Theory]
        [InlineData(0, true, true)]
        [InlineData(1, true, true)]
        [InlineData(2, true, true)]
        [InlineData(3, true, false)]
        [InlineData(4, false, false)]
        public void EventStatusDecidesListAndMarker(int status, bool listed, bool marked)
        {
            Event(1, 1, 1, MacA, status, null, DateTime.Now);
            Event(2, 2, 3, MacB, 0, null, DateTime.Now.AddDays(-1));

            var list = Model<ErrorIndexViewModel>(Signed(new ErrorController(), "user@example.com", "User").Index());
            Assert.Equal(listed, list.EventList.Prepend(list.SelectedItem).Any(e => e.ID == 1));
            var menu = Model<DeviceIndexViewModel>(Signed(new DeviceController(), "user@example.com", "User").Index());
            Assert.Equal(marked, menu.SelectedItem.HasError);
        }

        [Theory]
        [InlineData(30, "最新")]
        [InlineData(300, "5 分前")]
        [InlineData(2 * 3600 + 59 * 60, "2時間前")]
        [InlineData(2 * 86400, "MM月dd日 HH:mm:ss")]
        [InlineData(364 * 86400, "MM月dd日 HH:mm:ss")]
        [InlineData(365 * 86400, "yyyy年MM月dd日 HH:mm:ss")]
        public void TimeTextFollowsTheEventsAge(int seconds, string text)
        {
            var time = DateTime.Now.AddSeconds(-seconds);

            Assert.Equal(text.Contains("MM") ? time.ToString(text) : text, ErrorMenuItemViewModel.GetTimeText(time));
        }
    }
}
