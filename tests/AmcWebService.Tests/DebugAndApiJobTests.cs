/*
 * Drives the debug controller, the events API and the device image API against shared database
 * files, and checks what each action writes and what later reads see. The constructor fills one
 * device, marks it found in DeviceStatusTable and adds two users. It runs Cleanup first, so rows
 * left by an earlier run cannot upset the Single and exact-list assertions. Dispose runs Cleanup
 * again, restores Smpdevdb.db and deletes the site folder. Actions that read the signed-in user
 * get a UserHttpContext, which carries the claims and the OWIN user manager; the others run with
 * no controller context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Xunit;
using Garlatix.AmcWebService.ApiControllers;
using Garlatix.AmcWebService.Controllers;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Event;
using Garlatix.AmcWebService.Models.Users;
using Garlatix.Stubs.SmpService;
using ImageApi = Garlatix.AmcWebService.ApiControllers.DeviceController;
using static AmcWebService.Tests.TestDatabase;
using static Garlatix.Tests.DatabaseFiles;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The debug pages and the client application's Web API through their controllers. Their services open
    /// Smpdevdb.db, device.db, event.db and userinfo.db in the real database folder: the SmpService stand-in
    /// writes the test's device into a Smpdevdb.db of its own there (the file found is put aside), and the test
    /// adds two users and removes them and their events again. ~/ is a temporary site folder.
    /// </summary>
    public class DebugAndApiJobTests : IDisposable
    {
        /// <summary>
        /// MacHex holds the same six bytes as Mac, written as hex digits: controller actions take
        /// the hex form, while the database rows key on the bytes.
        /// </summary>
        private const string MacHex = "020000009101";
        private static readonly byte[] Mac = { 0x02, 0x00, 0x00, 0x00, 0x91, 0x01 };
        private const string UserA = "debug-a@example.com", UserB = "debug-b@example.com";
        // a 16x16 PNG
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAFklEQVR42mNwSFhAEmIY1TCqYfhqAAC/t0AQ7m5RSwAAAABJRU5ErkJggg==";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own site folder, which
        /// the constructor creates and Dispose deletes.
        /// </summary>
        private readonly string _site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));

        public DebugAndApiJobTests()
        {
            // The image test saves into this folder and cleans it, so it must exist before any
            // action runs.
            Directory.CreateDirectory(Path.Combine(_site, "Image", "Devices"));
            PutAside("Smpdevdb.db");
            // The file name in Image matches the one the image test posts, which is why that file
            // survives the image clean-up.
            DeviceDatabase.Fill(new List<Device> { new Device { Mac = "02:00:00:00:91:01", Ip = "192.0.2.1", VendorId = 1, Category = 1, Firmware = "1.0.0",
                ProductName = "TEST-BOX", HostName = "TEST-9101", Location = "Test room", Image = "/images/dev-9101.png" } });
            // Creates the user tables if they are missing, so the INSERT into UserInfoTable below
            // has a table to go into.
            using (var db = UserContext.Create())
            {
                db.CreateTable();
            }
            // Cleanup runs before the inserts to clear rows from a run that never reached Dispose,
            // so the Single lookups find only this test's rows.
            Cleanup();
            // device.db: the service has found it; userinfo.db: two users to be notified
            DeviceStatus("INSERT INTO DeviceStatusTable (HostId, FoundFlag, ReadFlag) VALUES (@p0, 1, 0)", Mac);
            // Both ids start with "debug-", the prefix the assertions filter on to ignore other
            // users in the shared file; UserA's name matches the Name claim used in the first
            // test.
            Execute("userinfo.db", "INSERT INTO UserInfoTable VALUES (@p0, 'Debug A', 'pw', 'role-admin'), (@p1, 'Debug B', 'pw', 'role-user')", UserA, UserB);

            // Sets the application virtual path to /Amc before the HttpContext is built from
            // SiteRequest.
            AppDomain.CurrentDomain.SetData(".appVPath", "/Amc");
            HttpContext.Current = new HttpContext(new SiteRequest(_site));
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            // Cleanup works on device.db, event.db and userinfo.db, so it does not depend on the
            // Smpdevdb.db being put back.
            Cleanup();
            PutBack("Smpdevdb.db");
            Directory.Delete(_site, true);
        }

        private void Cleanup()
        {
            DeviceStatus("DELETE FROM DeviceStatusTable WHERE HostId = @p0", Mac);
            // Control rows go too, because the confirm step of the first test adds one for this
            // device.
            DeviceStatus("DELETE FROM DeviceControlTable WHERE HostId = @p0", Mac);
            using (var db = EventContext.Create())
            {
                // Notifications are deleted before events because the subquery finds them through
                // EventTable; if the events went first, other users' notifications for them would
                // stay behind.
                db.Database.ExecuteSqlCommand("DELETE FROM NotificationTable WHERE UserId IN (@p0, @p1) OR EventId IN (SELECT Id FROM EventTable WHERE HostId = @p2)", UserA, UserB, Mac);
                db.Database.ExecuteSqlCommand("DELETE FROM EventTable WHERE HostId = @p0", Mac);
            }
            Execute("userinfo.db", "DELETE FROM UserInfoTable WHERE Id IN (@p0, @p1)", UserA, UserB);
        }

        private static void DeviceStatus(string sql, params object[] values)
        {
            // Each statement gets its own context, disposed at once, so no connection is held
            // between setup steps.
            using (var db = Garlatix.AmcWebService.Models.Device.DeviceManageContext.Create())
            {
                db.Database.ExecuteSqlCommand(sql, values);
            }
        }

        /// <summary>A signed-in user's request, carrying the OWIN environment with the user manager.</summary>
        private class UserHttpContext : HttpContextBase
        {
            private readonly IDictionary _items = new Hashtable();

            public UserHttpContext(string userId, string userName)
            {
                var owin = new OwinContext();
                // The user manager goes into the OWIN context, whose environment is stored under
                // "owin.Environment", the Items key that the Katana GetOwinContext extension
                // reads.
                owin.Set(new ApplicationUserManager(new UserStore(UserContext.Create())));
                _items["owin.Environment"] = owin.Environment;
                // The NameIdentifier claim is the user id the actions use; the non-empty
                // authentication type "Test" makes the identity count as authenticated.
                User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim(ClaimTypes.Name, userName) }, "Test"));
            }

            public override IDictionary Items => _items;
            public override IPrincipal User { get; set; }
        }

        private static List<NotificationRecord> Notifications(long eventId)
        {
            using (var db = EventContext.Create())
            {
                // ToList runs the query while the context is open; an IQueryable returned as is
                // would fail after the using block disposes it.
                return db.NotificationTable.Where(n => n.EventId == eventId).ToList();
            }
        }

        [Fact]
        public void DebugPageRaisesAnEventWithNotificationsThatTheEventListWorksThrough()
        {
            var controller = new DebugController();
            controller.ControllerContext = new ControllerContext(new UserHttpContext(UserA, "Debug A"), new RouteData(), controller);

            var page = Assert.IsType<DebugIndexViewModel>(Assert.IsType<ViewResult>(controller.Index()).Model);
            var device = Assert.Single(page.DeviceList, d => d.HostId == MacHex);
            Assert.Equal(("TEST-BOX", "TEST-9101", "Test room"), (device.DeviceName, device.HostName, device.Location));
            Assert.Contains(new KeyValuePair<EventDefines.EventType, string>(EventDefines.EventType.HighCpuUtilization, "CPU使用率"), page.EventList);

            // raising pushes to the hubs with no client connected and shows the page again
            Assert.IsType<DebugIndexViewModel>(Assert.IsType<ViewResult>(controller.Index(MacHex, EventDefines.EventType.HighCpuUtilization)).Model);
            // HostId is a byte array, so SequenceEqual compares its contents; == would compare
            // references and never match.
            var raised = new EventDataService().GetAllEvents().Single(e => e.HostId.SequenceEqual(Mac));
            Assert.Equal(((int)EventDefines.EventLevel.Error, (int)EventDefines.EventType.HighCpuUtilization, (int)EventDefines.EventStatus.NoOne), (raised.Level, raised.EventType, raised.Status));
            // Both users get a NotRead notification; the "debug-" filter drops users of the shared
            // userinfo.db that this test did not add.
            Assert.Equal(new[] { UserA, UserB }, Notifications(raised.Id).Where(n => n.Status == (int)EventDefines.NotificationStatus.NotRead).Select(n => n.UserId).Where(u => u.StartsWith("debug-")).OrderBy(u => u));

            // Queries the list afresh on every call, so each assertion sees the state after the
            // last action; SingleOrDefault gives null once the event leaves the list.
            DebugEventItemViewModel Listed() => ((DebugEventListViewModel)((ViewResult)controller.EventList()).Model).EventList.SingleOrDefault(e => e.Id == raised.Id);
            Assert.Equal(("CPU 使用率が異常です", "TEST-9101 (TEST-BOX)", "未割当"), (Listed().EventType, Listed().DeviceName, Listed().Charge));
            // Taking charge moves the event from NoOne to InTask, and the charge text then names
            // the signed-in user.
            controller.EventCharge(raised.Id);
            Assert.Equal((EventDefines.EventStatus.InTask, "対応中 (Debug A)"), (Listed().Status, Listed().Charge));
            // Confirming moves the event to InConfirm and leaves exactly one pending control row
            // for it in device.db.
            controller.EventConfirm(raised.Id);
            Assert.Equal(EventDefines.EventStatus.InConfirm, Listed().Status);
            using (var db = Garlatix.AmcWebService.Models.Device.DeviceManageContext.Create())
            {
                Assert.Single(db.DeviceControlTable.Where(c => c.EventId == raised.Id && !c.DoneControl));
            }
            // Completing the event takes it off the list.
            controller.EventComplete(raised.Id);
            Assert.Null(Listed());

            // the event form registers the chosen type for the chosen device
            new DebugController().Event(new DebugEventViewModel() { EventName = "FirmwareChanged", DeviceAddress = MacHex });
            // Single holds only because the event completed above is not among what
            // GetAllEvents(true) returns for this host.
            var registered = new EventDataService().GetAllEvents(true).Single(e => e.HostId.SequenceEqual(Mac));
            Assert.Equal(((int)EventDefines.EventType.FirmwareChanged, (int)EventDefines.EventLevel.Warn), (registered.EventType, registered.Level));
        }

        [Fact]
        public void DebugActionsThatWriteAskForSignInAndItsPagesStayOpen()
        {
            // The class-level Authorize covers every action; the check below requires each action
            // without HttpPost to allow anonymous access, and each HttpPost action not to.
            Assert.NotNull(typeof(DebugController).GetCustomAttribute<AuthorizeAttribute>());
            // The DeclaringType filter drops the public methods inherited from Controller, which
            // carry neither attribute.
            Assert.All(typeof(DebugController).GetMethods().Where(m => m.DeclaringType == typeof(DebugController)),
                action => Assert.Equal(action.GetCustomAttribute<HttpPostAttribute>() == null, action.GetCustomAttribute<AllowAnonymousAttribute>() != null));
        }

        [Fact]
        public void EventsApiGivesTheUsersNewNotificationsOnceAndMarksOnlyThemRead()
        {
            long id = new EventDataService().RegistNewEvent(EventDefines.EventType.DeviceNotFound, Mac);
            var api = new EventsController();

            // The first call returns UserA's one new notice: the link target, the event id as post
            // parameter and a message naming the product.
            var notice = Assert.Single(api.Get(UserA));
            Assert.Equal(("Error/Index", $"eventId={id}", "TEST-BOX は通信途絶している装置です。"), (notice.Url, notice.PostParameter, notice.Message));
            // A second call finds nothing new and returns null, not an empty list.
            Assert.Null(api.Get(UserA));
            // Only UserA's notification changes to status 1; UserB's stays 0.
            Assert.Equal(new[] { (UserA, 1), (UserB, 0) }, Notifications(id).Where(n => n.UserId.StartsWith("debug-")).OrderBy(n => n.UserId).Select(n => (n.UserId, n.Status)));
        }

        [Fact]
        public void DeviceApiSavesThePostedImageAndItsCleanUpKeepsOnlyRegisteredImages()
        {
            var folder = Path.Combine(_site, "Image", "Devices");
            File.WriteAllText(Path.Combine(folder, "stale.png"), "");
            var api = new ImageApi();

            // The Base64 data is decoded and saved under the posted name, and the same post
            // removes stale.png, which no device names.
            Assert.Equal("SUCCESS", api.Post(new ImageApi.DeviceImagePostData() { FileName = "dev-9101.png", ImageData = Png }));
            Assert.Equal(new[] { "dev-9101.png" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            // Get returns the image folder inside the temporary site, together with true.
            Assert.Equal((folder, true), api.Get());

            // Data that is not valid Base64 gives FAIL.
            Assert.Equal("FAIL", api.Post(new ImageApi.DeviceImagePostData() { FileName = "other.png", ImageData = "not base64" }));
            File.WriteAllText(Path.Combine(folder, "stale.png"), "");
            // An empty name and empty data save nothing and run only the clean-up, which again
            // removes stale.png and keeps the file named by the device's Image path.
            Assert.Equal("Delete Complete", api.Post(new ImageApi.DeviceImagePostData() { FileName = "", ImageData = "" }));
            Assert.Equal(new[] { "dev-9101.png" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }
    }
}
