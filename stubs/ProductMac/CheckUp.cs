// Stand-in for the crash reporter (CheckUp): while it runs, an unhandled exception is written to
// the trace; no report is sent anywhere.
using System;
using System.Diagnostics;

namespace Product.Helper
{
	public static class CheckUp
	{
		private static bool running;

		public static void runCrashReporter()
		{
			if (running)
				return;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			running = true;
		}

		public static void stopCrashReporter()
		{
			if (!running)
				return;
			AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
			running = false;
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Trace.WriteLine("Crash: " + e.ExceptionObject + " (the crash report is kept here; nothing is sent).");
		}
	}
}
