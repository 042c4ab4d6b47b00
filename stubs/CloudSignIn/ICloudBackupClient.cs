// Stand-in for the iCloud backup client: signs in with an Apple ID, lists the account's device
// backups and downloads one. The service can't be reached from here: every sign-in is refused, so
// the client never holds a session and has no backups to list or download.
using System;

namespace Syromex.Cloud
{
	public class ICloudBackupClient
	{
		/// <summary>
		/// The Apple ID of the session, or null when not signed in.
		/// </summary>
		public string AppleId { get; private set; }

		public bool IsSignedIn
		{
			get { return AppleId != null; }
		}

		/// <summary>
		/// Signs in; false when the service refuses the Apple ID and password (always, here).
		/// </summary>
		public bool SignIn(string appleId, string password)
		{
			if (string.IsNullOrEmpty(appleId))
				throw new ArgumentException("An Apple ID is needed.", "appleId");
			AppleId = null;
			return false;
		}

		public void SignOut()
		{
			AppleId = null;
		}
	}
}
