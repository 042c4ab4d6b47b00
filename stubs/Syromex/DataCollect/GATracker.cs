// Stand-in for Syromex.DataCollect.GATracker (usage analytics): events are written to the debug
// trace only; nothing is sent anywhere.
using System;
using System.Diagnostics;

namespace Syromex.DataCollect
{
	public class GATracker
	{
		private static readonly GATracker instance = new GATracker();

		private GATracker()
		{
		}

		public static GATracker Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Sets the tracking account and the application the events belong to; only noted in the
		/// debug trace.
		/// </summary>
		public static void Init(string trackingId, string appId, string appName, string appVersion)
		{
			Trace.WriteLine(string.Format("Event tracking for {0} {1} ({2}); nothing is sent.", appName, appVersion, appId));
		}

		/// <summary>
		/// Records an event (category, action, label) in the debug trace.
		/// </summary>
		public void TrackEvent(string category, string action, string label)
		{
			Trace.WriteLine(string.Format("Event {0}/{1}/{2}", category, action, label));
		}
	}
}
