using System.ServiceProcess;
using Garlatix.AmcManager.Service;

namespace Garlatix.AmcManager.Service
{
    internal static class Program
    {
        private const string debugPath = @"garlatix\AMC Manager Plus\";
        private const string debugFile = "service.txt";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // For example "C:\garlatix\AMC Manager Plus\service.txt" when SystemDrive is "C:".
            string systemDrive = System.Environment.GetEnvironmentVariable("SystemDrive");
            DebugLog.Start(DebugLog.DebugMode.File, string.Format(@"{0}\{1}", systemDrive, debugPath), debugFile);
            // Hands control to the Service Control Manager and blocks until the service stops.
            ServiceBase.Run(new ServiceBase[]
            {
                new AmcManagerService()
            });
        }
    }
}
