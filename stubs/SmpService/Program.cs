// Stand-in for the maker's device-monitoring service "SmpService" (Sxsmp Service), which watches the
// devices on the network and is not part of this repository. It answers only from devices.json beside
// it: it fills Smpdevdb.db, serves the named pipes Getdev02, Setdev and Utility, and sends the UDP
// notices of the service event listener, on typed commands or once from the command line.
//   mono SmpService.exe [--address IP]                  start, then read commands from the console
//   mono SmpService.exe [--address IP] --send COMMAND   send one notice and exit
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;

namespace Garlatix.Stubs.SmpService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var address = ConfigurationManager.AppSettings["NoticeAddress"] ?? "127.0.0.1";
            int at = Array.IndexOf(args, "--address");
            if (at >= 0 && at + 1 < args.Length)
            {
                address = args[at + 1];
            }

            var devices = Device.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json"));
            var notices = new Notices(address, devices);

            int send = Array.IndexOf(args, "--send");
            if (send >= 0)
            {
                if (send + 1 < args.Length && notices.Command(args.Skip(send + 1).ToArray()))
                    return 0;
                Console.WriteLine(Notices.Usage);
                return 1;
            }

            var file = DeviceDatabase.Fill(devices);
            Console.WriteLine("SmpService stand-in: {0} devices written to {1}", devices.Count, file);
            devices.ForEach(d => Console.WriteLine("  {0}  {1,-15} vendor {2} category 0x{3:x}  {4}", d.Mac, d.Ip, d.VendorId, d.Category, d.ProductName));
            new PipeServer(devices, notices).Start();
            Console.WriteLine("pipes served; notices go to {0}:{1}", address, Notices.Port);
            Console.WriteLine(Notices.Usage);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit" || words[0] == "exit")
                    return 0;
                if (!notices.Command(words))
                    Console.WriteLine(Notices.Usage);
            }

            // No console (started in the background): keep serving until killed.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
