// Stand-in for BugSplatDotNet.CrashReporter (crash reporting service client). It keeps the settings
// the program makes, and on an unhandled exception hands it to the program's ExceptionHandled
// callback; it sends nothing anywhere.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BugSplatDotNet
{
	public static class CrashReporter
	{
		public delegate void Callback(Exception e);

		static readonly List<string> additionalFiles = new List<string>();

		public static event Callback ExceptionHandled;

		public static string Database { get; private set; }
		public static string Application { get; private set; }
		public static string Version { get; private set; }
		public static bool QuietMode { get; set; }
		public static string User { get; set; }
		public static bool LegacyMode { get; set; }

		public static List<string> AdditionalFiles
		{
			get { return additionalFiles; }
		}

		public static void Init(string database, string application, string version)
		{
			Database = database;
			Application = application;
			Version = version;
		}

		public static void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			Report(args.ExceptionObject as Exception);
		}

		public static void ApplicationThreadException(object sender, ThreadExceptionEventArgs args)
		{
			Report(args.Exception);
		}

		static void Report(Exception e)
		{
			if (e == null)
			{
				return;
			}
			Callback handler = ExceptionHandled;
			if (handler != null)
			{
				handler(e);
			}
		}
	}
}
