// Stand-in for the maker's mailer program AmcMailer.exe, which is not part of this repository. It sends
// one mail file with System.Net.Mail.SmtpClient, using the SMTP settings and recipients that the utility
// (MailConfigViewPresenter, UserConfigViewPresenter) writes under the registry key it is given.
//   AmcMailer.exe -m "<HKLM key>" -h "<HTML mail file>" -e "<encoding>"   (web application, MailerService)
//   AmcMailer.exe -u "<HKCU key>" -f "<mail file>" -e "<encoding>"        (utility's test mail)
// The file's first line is the subject and the rest the body. Exit code 0 when the mail was sent.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using Garlatix.AmpManager.Models;
using Microsoft.Win32;

namespace Garlatix.Stubs.AmcMailer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                string machineKey = Arg(args, "-m"), userKey = Arg(args, "-u");
                string htmlFile = Arg(args, "-h"), file = htmlFile ?? Arg(args, "-f");
                string encoding = Arg(args, "-e") ?? "utf-8";
                if ((machineKey == null) == (userKey == null) || file == null)
                {
                    Console.Error.WriteLine("usage: AmcMailer.exe (-m HKLM-key | -u HKCU-key) (-h html-file | -f file) [-e encoding]");
                    return 2;
                }

                var hive = (machineKey != null) ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(machineKey ?? userKey))
                {
                    if (key == null)
                    {
                        Console.Error.WriteLine("registry key not found: " + (machineKey ?? userKey));
                        return 3;
                    }
                    Send(key, File.ReadAllLines(file, Encoding.GetEncoding(encoding)), htmlFile != null);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("AmcMailer: " + ex);
                return 1;
            }
        }

        private static string Arg(string[] args, string name)
        {
            int at = Array.IndexOf(args, name);
            return (at >= 0 && at + 1 < args.Length) ? args[at + 1] : null;
        }

        private static void Send(RegistryKey key, string[] lines, bool html)
        {
            string body = string.Join(Environment.NewLine, lines.Skip(1));
            var message = new MailMessage
            {
                From = new MailAddress((string)key.GetValue("MailFromAddress"), key.GetValue("MailFromName") as string),
                Subject = lines.FirstOrDefault() ?? string.Empty,
                Body = body,
                // The web application's file is HTML (-h); the utility's test mail file is HTML too, so
                // a -f body that starts with a tag is sent as HTML and any other as plain text.
                IsBodyHtml = html || body.TrimStart().StartsWith("<"),
                SubjectEncoding = Encoding.UTF8,
                BodyEncoding = Encoding.UTF8,
            };

            // MailEachToAddress is the users page's list joined by ';' (may be empty); MailToAddress is the
            // test-mail recipient.
            string to = key.GetValue("MailEachToAddress") as string;
            if (string.IsNullOrWhiteSpace(to))
            {
                to = key.GetValue("MailToAddress") as string;
            }
            foreach (var address in (to ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                message.To.Add(address.Trim());
            }
            if (message.To.Count == 0)
            {
                throw new InvalidOperationException("no recipient (MailEachToAddress / MailToAddress)");
            }

            // SmtpPort and SmtpEncrypt are 2 bytes each (BitConverter of a ushort); EncryptType: 0 None, 1 TLS.
            var port = key.GetValue("SmtpPort") as byte[];
            var encrypt = key.GetValue("SmtpEncrypt") as byte[];
            var timeout = key.GetValue("SmtpTimeout");
            var client = new SmtpClient((string)key.GetValue("SmtpServer"), (port != null && port.Length >= 2) ? BitConverter.ToUInt16(port, 0) : 25)
            {
                EnableSsl = encrypt != null && encrypt.Length >= 2 && BitConverter.ToUInt16(encrypt, 0) == 1,
                Timeout = ((timeout is int) ? (int)timeout : 60) * 1000,
            };

            string account = key.GetValue("SmtpAccount") as string;
            if (!string.IsNullOrEmpty(account))
            {
                var phrase = key.GetValue("SmtpPhrase") as string;
                client.Credentials = new NetworkCredential(account, (phrase != null) ? StringObfuscationHelper.Decrypt(phrase) : null);
            }

            using (client)
            using (message)
            {
                client.Send(message);
            }
        }
    }
}
