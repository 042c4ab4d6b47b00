// Stand-in for the Syromex.AppFramework licence service enums (the account/licence framework):
// the authorisation states and licence kinds, in all the spellings the program's callers use.
namespace Syromex.AppFramework.Services
{
	/// <summary>
	/// What the licence service says about a purchase id. The stand-in service answers Trial
	/// (unpaid) for every purchase.
	/// </summary>
	public enum AuthorizationStatus
	{
		None,
		Trial,
		Authorized,
		Expired,
		Not_Match,
		Trail_Time_Expired,
		Valid_Unlimited,
		Registered,
		RegisteredBySN,
		RegisteredByEmail,
		RegisteredByEmailAndSN
	}

	/// <summary>
	/// The kind of a licence.
	/// </summary>
	public enum LicenseType
	{
		None,
		Unlimit,
		Period,
		Count,
		Subscription
	}
}
