// Stand-in for Syromex.CBS.CBSSupportHelper (sends support mail with the program's logs to the
// vendor's support service). It sends nothing and makes no network call: every send completes,
// on a worker thread, as failed with a text saying so. It is compiled into the program (not into
// the Syromex stand-in project) because its completion handler and arguments are the program's own
// task types.
using System;
using System.Threading;
using ZALRELIN.Device;

namespace Syromex.CBS
{
	public static class CBSSupportHelper
	{
		public const string NotSentText = "The support mail was not sent: no mail service is available.";

		/// <summary>
		/// Sends a support mail; completes as failed without sending anything.
		/// </summary>
		public static void SendMail(object mail, object options, SyncCompletedHandler completed, object userState)
		{
			if (mail == null)
				throw new ArgumentNullException("mail");
			ThreadPool.QueueUserWorkItem(delegate
			{
				if (completed != null)
					completed(null, new SyncCompletedEventArgs(userState, SyncResult.Failed, 0, NotSentText));
			});
		}
	}
}
