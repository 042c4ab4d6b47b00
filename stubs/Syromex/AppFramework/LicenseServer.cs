// Stand-in for the licence/account server the account framework talks to. There is no server:
// this one refuses every login, registration and licence request, makes no key and accepts none,
// and makes no network call. Every purchase answers Trial (unpaid).
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Foundation
{
	internal static class LicenseServer
	{
		public const string RefusedText = "The licence server refused the request: no account service is available.";

		/// <summary>
		/// Checks an account; always refused.
		/// </summary>
		public static bool Login(string email, string password, out string errorText)
		{
			errorText = RefusedText;
			return false;
		}

		/// <summary>
		/// Registers a device or code for a purchase; always refused.
		/// </summary>
		public static bool Register(string purchaseId, string deviceId, out string errorText)
		{
			errorText = RefusedText;
			return false;
		}

		/// <summary>
		/// The state of a purchase: nothing is ever paid.
		/// </summary>
		public static AuthorizationStatus GetStatus(string purchaseId, string deviceId)
		{
			return AuthorizationStatus.Trial;
		}

		/// <summary>
		/// The licence held for a purchase: there is none.
		/// </summary>
		public static WAFLicenseInfo GetLicense(string purchaseId)
		{
			return null;
		}
	}
}
