/*
 * Follows one event from registration through ErrorHub to a mail received by an SMTP listener the
 * test runs on the loopback address. The test writes the SMTP settings into the 64-bit HKLM
 * registry, copies AmcMailer.exe into the site's bin folder and points the application path at the
 * site. It then registers a DeviceNotFound event for its own device and hands the id to
 * AddErrorItem. After that it waits for the mail that carries this event's link, decodes its
 * subject and body, and checks the recipients, the text and that the queued mail file is gone. The
 * constructor and Dispose clear this device's events and notifications.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Win32;
using Xunit;
using Garlatix.AmcWebService;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Event;
using Garlatix.Stubs.SmpService;
using static AmcWebService.Tests.TestDatabase;
using static Garlatix.Tests.DatabaseFiles;

namespace AmcWebService.Tests
{
    /// <summary>
    /// The notification mail that ErrorHub.AddErrorItem queues, sent by MailerService through AmcMailer.exe
    /// from ~/bin to an SMTP sink on 127.0.0.1. The SmpService stand-in writes a device of the test's own into
    /// a Smpdevdb.db of its own (the file found is put aside); ~/ is a temporary site folder.
    /// </summary>
    public class MailJobTests : IDisposable
    {
        /// <summary>
        /// Events and notifications are tied to these bytes, which is how Cleanup finds exactly
        /// this test's rows.
        /// </summary>
        private static readonly byte[] Mac = { 0x02, 0x00, 0x00, 0x00, 0x93, 0x01 };
        private const string MailKey = @"SOFTWARE\garlatix\AMC Manager Service\Mail";
        private readonly string _site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));

        public MailJobTests()
        {
            // AmcMailer.exe is copied into this bin folder later, so the folder must exist first.
            Directory.CreateDirectory(Path.Combine(_site, "bin"));
            PutAside("Smpdevdb.db");
            DeviceDatabase.Fill(new List<Device> { new Device { Mac = "02:00:00:00:93:01", Ip = "192.0.2.1", VendorId = 1, Category = 1, Firmware = "1.0.0",
                ProductName = "MAIL-BOX", HostName = "MAIL-9301", Location = "Mail room" } });
            using (var db = Garlatix.AmcWebService.Models.Users.UserContext.Create())
            {
                db.CreateTable();
            }
            // Clears events left by a run that never reached Dispose, since they could produce
            // another mail with the same link.
            Cleanup();

            AppDomain.CurrentDomain.SetData(".appVPath", "/Amc");
            // With the application path at _site, ~/bin is the folder AmcMailer.exe is copied
            // into; Dispose resets it to null.
            AppDomain.CurrentDomain.SetData(".appPath", _site + "/");
            HttpContext.Current = new HttpContext(new SiteRequest(_site));
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            AppDomain.CurrentDomain.SetData(".appPath", null);
            Cleanup();
            PutBack("Smpdevdb.db");
            Directory.Delete(_site, true);
        }

        private static void Cleanup()
        {
            using (var db = EventContext.Create())
            {
                // Notifications go first because the subquery finds them through the EventTable
                // rows that the next statement deletes.
                db.Database.ExecuteSqlCommand("DELETE FROM NotificationTable WHERE EventId IN (SELECT Id FROM EventTable WHERE HostId = @p0)", Mac);
                db.Database.ExecuteSqlCommand("DELETE FROM EventTable WHERE HostId = @p0", Mac);
            }
        }

        /// <summary>Hub clients that take every call.</summary>
        private class AnyClients : DynamicObject, IHubCallerConnectionContext<object>
        {
            /// <summary>
            /// Returns true for any method name, so hub calls made on this object do nothing and
            /// raise no error.
            /// </summary>
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result) { result = null; return true; }
            /// <summary>
            /// Every selector returns this same object, so any chain of them ends at
            /// TryInvokeMember.
            /// </summary>
            public object All => this;
            public object Caller => this;
            public object CallerState => this;
            public object Others => this;
            public object AllExcept(params string[] ids) => this;
            public object Client(string id) => this;
            public object Clients(IList<string> ids) => this;
            public object Group(string name, params string[] ids) => this;
            public object Groups(IList<string> names, params string[] ids) => this;
            public object OthersInGroup(string name) => this;
            public object OthersInGroups(IList<string> names) => this;
            public object User(string id) => this;
            public object Users(IList<string> ids) => this;
        }

        /// <summary>A minimal SMTP server on 127.0.0.1: each message's envelope and data, as received.</summary>
        private static BlockingCollection<string> SmtpSink(TcpListener listener)
        {
            // The accept thread hands messages to the test through this collection, and TryTake
            // waits until one arrives or the timeout passes.
            var messages = new BlockingCollection<string>();
            new Thread(() =>
            {
                while (true)
                {
                    // Serves one connection at a time: the next is accepted only after this one
                    // ends.
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        var message = new StringBuilder();
                        writer.WriteLine("220 sink");
                        // Each command line is recorded and answered with 250; QUIT, or the client
                        // closing the stream, ends the session and is not recorded.
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                        {
                            message.Append(line).Append('\n');
                            // After DATA, the lines up to the lone "." are the message itself, and
                            // the 250 below acknowledges them.
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line).Append('\n');
                            }
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                        // Lines are joined with '\n', so the blank line after the headers becomes
                        // the "\n\n" the test searches for.
                        messages.Add(message.ToString());
                    }
                }
            }) { IsBackground = true }.Start();
            return messages;
        }

        [Fact]
        public void EventAddedOverTheErrorHubIsMailedAfterTheMailersTimerThroughAmcMailer()
        {
            // Port 0 lets the system pick a free port, which LocalEndpoint reports once the
            // listener has started.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var messages = SmtpSink(smtp);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AmcMailer.exe"), Path.Combine(_site, "bin", "AmcMailer.exe"));
            bool keyExisted;
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Remembered so the finally block removes the key only when this test created it.
                keyExisted = root.OpenSubKey(MailKey) != null;
                using (var key = root.CreateSubKey(MailKey))
                {
                    // as the utility's mail and users pages write them
                    key.SetValue("SmtpServer", "127.0.0.1");
                    // The port is stored as the two bytes BitConverter gives for a ushort, not as
                    // a DWord.
                    key.SetValue("SmtpPort", BitConverter.GetBytes((ushort)((IPEndPoint)smtp.LocalEndpoint).Port), RegistryValueKind.Binary);
                    key.SetValue("SmtpEncrypt", new byte[2], RegistryValueKind.Binary);
                    key.SetValue("SmtpTimeout", 10, RegistryValueKind.DWord);
                    key.SetValue("MailFromAddress", "amc@example.com");
                    key.SetValue("MailFromName", "AMC");
                    // Two addresses separated by ';'; each one gets its own RCPT TO line, as
                    // asserted below.
                    key.SetValue("MailEachToAddress", "one@example.com;two@example.com");
                }
            }
            try
            {
                long id = new EventDataService().RegistNewEvent(EventDefines.EventType.DeviceNotFound, Mac);
                // The hub calls go to clients that accept anything, and the mail is queued for
                // this event id.
                new ErrorHub() { Clients = new AnyClients() }.AddErrorItem(id.ToString());

                // the mailer's 60-second timer; a batch queued by another test may come first
                string mail = null, text = null;
                // Each TryTake waits up to 120 seconds; mails without this event's link are
                // skipped, and if nothing more arrives the loop ends with text still null.
                while (text == null && messages.TryTake(out mail, 120000))
                {
                    // the subject (Q-encoded) and the Base64 body after the headers' blank line
                    var subject = Uri.UnescapeDataString(Regex.Match(mail, @"^Subject: =\?utf-8\?Q\?(.*)\?=\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Replace('_', ' ').Replace('=', '%'));
                    // The body is everything after the first blank line; all whitespace is removed
                    // before it is Base64-decoded as UTF-8.
                    var body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(mail.Substring(mail.IndexOf("\n\n") + 2), @"\s", "")));
                    text = body.Contains($"url=Error/Main/{id}") ? subject + "\n" + body : null;
                }
                Assert.NotNull(text);
                // mail still holds the message the loop stopped on, which is the one that matched.
                Assert.Contains("RCPT TO:<one@example.com>", mail);
                Assert.Contains("RCPT TO:<two@example.com>", mail);
                // the file's first line is the subject, the rest the body
                Assert.StartsWith("[AMC-SUITE通知]管理対象機器・装置の不具合通知\n", text);
                Assert.Contains("発生装置へのリンク : 装置未検出", text);
                Assert.Contains("設置場所 : Mail room", text);
                // Waits up to 10 seconds for Folder to hold no mail_*.txt file.
                Assert.True(SpinWait.SpinUntil(() => !Directory.GetFiles(Folder, "mail_*.txt").Any(), 10000), "mail file left");
            }
            finally
            {
                smtp.Stop();
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // A key that already existed stays in place after the test.
                    if (!keyExisted)
                        root.DeleteSubKeyTree(MailKey, false);
                }
            }
        }
    }
}
