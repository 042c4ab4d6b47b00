// Stand-in for Syromex.DraveBex.Common.GATracker.GATracker (the tool-kit's usage analytics):
// events are written to the debug trace only; nothing is sent anywhere.
using System.Diagnostics;

namespace Syromex.DraveBex.Common.GATracker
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

		public void TrackEvent(string category, string action, string label)
		{
			TrackEvent(category, action, label, null);
		}

		public void TrackEvent(string category, string action, string label, int? value)
		{
			Trace.WriteLine(string.Format("Event {0}/{1}/{2}{3}", category, action, label, value.HasValue ? "/" + value.Value : string.Empty));
		}
	}
}
