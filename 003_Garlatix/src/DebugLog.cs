/*
 * Provides process-wide debug logging through static state. Start picks the outputs from the
 * DebugMode flags: a text file opened for appending, the Trace listeners, or both. Output then
 * puts a timestamp in front of a formatted line and writes it to whichever outputs are active.
 * Output does nothing until Start has enabled an output, and each call to Start closes the
 * previous file first.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Garlatix
{
	public class DebugLog
	{
		[Flags]
		public enum DebugMode
		{
			None = 0,
			File = 1, 
			Debugger = 16,
		}
		private static StreamWriter _writer = null;
		private static bool _doTrace = false;
		public static DebugMode CurrentMode { get; set; } = DebugMode.None;
		public static string DebugPath { get; private set; } = null;

		private DebugLog()
		{
			_writer = null;
			_doTrace = false;
		}

		public static bool Start(DebugMode mode, string outputPath, string fileName)
		{
			// A later Start replaces the outputs of an earlier one.
			_writer?.Dispose();
			_writer = null;
			_doTrace = false;
			CurrentMode = mode;
			DebugPath = outputPath;
			if (mode == DebugMode.None)
			{
				// None returns false, but the mode and path above are still recorded.
				return false;
			}
			if ((mode & DebugMode.File) == DebugMode.File)
			{
				string filePath = null;
				try
				{
					System.IO.Directory.CreateDirectory(outputPath);
					// The directory and file name are joined with a backslash, which is the
					// Windows separator.
					filePath = String.Format("{0}\\{1}", outputPath, fileName);
					_writer = new StreamWriter(filePath,true);
				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("Debug Start Error : {0}", e.Message));
				}
				// When the open fails, only the Trace output can still be active, and Start still
				// returns true.
				if (_writer == null)
				{
					Trace.WriteLine(String.Format("Start Debug Log Error at {0}", filePath));
				}
			}
			if ((mode & DebugMode.Debugger) == DebugMode.Debugger)
			{
				_doTrace = true;
			}
			return true;
		}

		public static void Output(string format, params object[] args)
		{
			if (_writer == null && !_doTrace)
			{
				return;
			}

			// The timestamp is added to the format string before formatting, so placeholders such
			// as {0} still line up with args.
			var message = DateTime.Now.ToString() + ":" + format;

			if (_writer != null)
			{
				// The service's receive threads log at the same time; one writer at a time keeps lines whole.
				lock (_writer)
				{
					// This WriteLine overload formats the message with args, and flushing after
					// every line keeps the file current if the process stops.
					_writer.WriteLine(message, args);
					_writer.Flush();
				}
			}
			if (_doTrace)
			{
				Trace.WriteLine(String.Format(message, args));
			}
		}
	}
}
