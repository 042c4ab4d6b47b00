using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Log levels. The parts name the same levels in several spellings; each spelling is the same flag.
	/// </summary>
	[Flags]
	public enum LogLevel
	{
		None = 0,
		Verbose = 0x1, V = Verbose, Verbos = Verbose, verbose = Verbose,
		Debug = 0x2, DEBUG = Debug, LogDebug = Debug,
		Information = 0x4, Info = Information, INFO = Information, Normal = Information,
		Warning = 0x8,
		Error = 0x10, ERROR = Error, ERR = Error, error = Error,
		FatalError = 0x20,
		InfoConsole = 0x40,
		InfoFile = 0x80,
		NetInfo = 0x100,
		NetError = 0x200,
		TRANSFER = 0x400,
		EVENT = 0x800,
		Comonent = 0x1000,
		All = 0xFFFF,
	}

	/// <summary>
	/// The program's log: lines go to the trace listeners and, once <see cref="LogFile"/> is set, to that file.
	/// </summary>
	public static class Loger
	{
		static readonly object locker = new object();
		static StreamWriter writer;
		static string logFile;

		/// <summary>The levels written; the others are dropped.</summary>
		public static LogLevel Levels = LogLevel.All;

		/// <summary>The file the log goes to; null writes to the trace listeners only.</summary>
		public static string LogFile
		{
			get { return logFile; }
			set
			{
				lock (locker)
				{
					if (writer != null) { writer.Dispose(); writer = null; }
					logFile = value;
					if (!string.IsNullOrEmpty(value))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(value)));
						writer = new StreamWriter(value, true, Encoding.UTF8) { AutoFlush = true };
					}
				}
			}
		}

		public static bool Contain(LogLevel level)
		{
			return (Levels & level) != 0;
		}

		public static void Write(string text, LogLevel level)
		{
			if (!Contain(level))
				return;
			lock (locker)
			{
				System.Diagnostics.Trace.Write(text);
				if (writer != null)
					writer.Write(text);
			}
		}

		public static void WriteLine(string text, LogLevel level)
		{
			Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine), level);
		}

		public static void WriteLine(string text)
		{
			WriteLine(text, LogLevel.Information);
		}

		public static void WriteLine(string text, Exception ex)
		{
			WriteLine(text + ex, LogLevel.Error);
		}

		public static void Write(string text, Exception ex)
		{
			WriteLine(text, ex);
		}

		public static void Write(Exception ex)
		{
			WriteLine(ex.ToString(), LogLevel.Error);
		}

		public static void WriteFormat(LogLevel level, string format, params object[] args)
		{
			WriteLine(string.Format(format, args), level);
		}

		public static void WriteError(string text)
		{
			WriteLine(text, LogLevel.Error);
		}

		public static void Trace(string text)
		{
			WriteLine(text, LogLevel.Debug);
		}

		public static void Info(string text)
		{
			WriteLine(text, LogLevel.Information);
		}

		public static void Warn(string text)
		{
			WriteLine(text, LogLevel.Warning);
		}

		public static void Error(string text)
		{
			WriteLine(text, LogLevel.Error);
		}

		public static void Error(Exception ex)
		{
			Write(ex);
		}

		public static void Error(string text, Exception ex)
		{
			WriteLine(text, ex);
		}

		/// <summary>An error with its message given as text.</summary>
		public static void Error(string text, string message)
		{
			WriteLine(text + message, LogLevel.Error);
		}

		/// <summary>A user action, logged as an event.</summary>
		public static void ActionLog(string text)
		{
			WriteLine(text, LogLevel.EVENT);
		}

		public static void Flush()
		{
			lock (locker)
			{
				System.Diagnostics.Trace.Flush();
				if (writer != null)
					writer.Flush();
			}
		}
	}
}
