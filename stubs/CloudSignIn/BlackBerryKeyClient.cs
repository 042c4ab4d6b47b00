// Stand-in for the BlackBerry ID key service: a BlackBerry 10 backup is encrypted with a key the
// service gives to the BlackBerry ID it belongs to. The service can't be reached from here, so
// every sign-in is refused and no key is given.
namespace Syromex.Cloud
{
	public class BlackBerryKeyClient
	{
		/// <summary>
		/// The error code of a refused sign-in.
		/// </summary>
		public const int SignInRefused = -1;

		/// <summary>
		/// The backup key of the BlackBerry ID, or null with errorCode set when the service
		/// refuses the account and password (always, here).
		/// </summary>
		public string GetBackupKey(string account, string password, out int errorCode)
		{
			errorCode = SignInRefused;
			return null;
		}
	}
}
