/*
 * Keeps a process-wide debug log that Start configures and Output uses. Start stores the mode,
 * opens an appending file writer for the File flag and turns on Trace output for the Debugger
 * flag. Output adds the local time to each message, formats it and writes it to each active
 * output. Defining TRACE keeps the Trace calls compiled in.
 */
#define TRACE
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Garlatix
{
    public class DebugLog
    {
        [Flags]
        public enum DebugMode
        {
            None = 0,
            File = 0x01,
            /// <summary>
            /// Both outputs together are File | Debugger, which is 0x11.
            /// </summary>
            Debugger = 0x10,
        }

        public static DebugMode CurrentMode { get; set; }
        public static string DebugPath { get; private set; }

        static StreamWriter writer;
        static bool doTrace;

        static DebugLog()
        {
            writer = null;
            doTrace = false;
            CurrentMode = DebugMode.None;
        }

        private DebugLog()
        {
            writer = null;
            doTrace = false;
        }

        public static bool Start(DebugMode mode, string outputPath, string fileName)
        {
            CurrentMode = mode;
            DebugPath = outputPath;
           
            // CurrentMode and DebugPath are stored before this check, so None still records them.
            if (mode == DebugMode.None)
            {
                return false;
            }

            if ((mode & DebugMode.File) == DebugMode.File)
            {
                string fullPath = null;
                try
                {
                    Directory.CreateDirectory(outputPath);
                    // With outputPath C:\logs and fileName app.log, this gives C:\logs\app.log.
                    fullPath = String.Format("{0}\\{1}", outputPath, fileName);
                    writer = new StreamWriter(fullPath, true);
                } catch(Exception x)
                {
                    Trace.WriteLine(String.Format("Debug Start Error : {0}", x.ToString()));
                }

                if (writer == null)
                {
                    Trace.WriteLine(String.Format("Start Debug Log Error at {0}", fullPath));
                }

            }

            if ((mode & DebugMode.Debugger) == DebugMode.Debugger)
            {
                doTrace = true;
            }

            return true;
        }

        public static void Output(string format, params object[] args)
        {
            if (writer == null && !doTrace)
            {
                return;
            }

            // The time goes in front of the format string rather than the formatted result, so
            // placeholders still match args.
            string message = DateTime.Now.ToString() + ":" + format;

            if (writer != null)
            {
                // Requests log at the same time; one writer at a time keeps lines whole.
                lock (writer)
                {
                    writer.WriteLine(message, args);
                    // Each line is flushed so the file stays current without closing the writer.
                    writer.Flush();
                }
            }

            if (doTrace)
            {
                Trace.WriteLine(String.Format(message, args));
            }
        }
        
    };
}
