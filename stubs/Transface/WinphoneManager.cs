// Stand-in for the framework's OneDrive sign-in helper (WinphoneManager): it turns the
// authorisation code the OneDrive sign-in page gave into an access token. The sign-in service
// can't be reached from here, so no code is ever exchanged and no token is given.
using MonoMac.Foundation;

namespace MobileTrans.UI
{
	public static class WinphoneManager
	{
		/// <summary>
		/// The access token for the authorisation code, or null when the service refuses it.
		/// </summary>
		public static string getAcessToken(NSString authorizationCode)
		{
			return null;
		}
	}
}
