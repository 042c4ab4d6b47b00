// Stand-in for the registration manager library (Product.Registration.Manager.IMRegisterMgr). It
// reads the registration the program stored in the user defaults; it holds no licence key
// material and cannot verify a registration code, so nothing is ever registered.
using System;
using MonoMac.Foundation;

namespace Product.Registration.Manager
{
	public class IMRegisterMgr : NSObject
	{
		private string publicKey;

		public IMRegisterMgr()
		{
		}

		/// <summary>
		/// The e-mail address registered with, or null.
		/// </summary>
		public string RegEmail()
		{
			return NSUserDefaults.StandardUserDefaults.StringForKey("RegEmail");
		}

		/// <summary>
		/// The registration code stored with the e-mail address, or null.
		/// </summary>
		public string RegSN()
		{
			return NSUserDefaults.StandardUserDefaults.StringForKey("RegSN");
		}

		/// <summary>
		/// Whether the stored registration verifies against the product key.
		/// </summary>
		public bool IsRegistered()
		{
			return Verify(RegEmail(), RegSN());
		}

		/// <summary>
		/// Takes the product's public key (from the bundle's "PubKey") to verify codes with.
		/// </summary>
		public void LoadKey(string pubKey, string privateKey)
		{
			if (pubKey == null)
				throw new ArgumentNullException("pubKey");
			publicKey = pubKey;
		}

		/// <summary>
		/// Checks a registration code for the e-mail address. The verification algorithm belongs
		/// to the licence library, which is not here, so no code verifies.
		/// </summary>
		public bool Verify(string email, string code)
		{
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(code))
				return false;
			Console.WriteLine("Registration for {0} refused: no licence verification is available{1}.", email,
			                  publicKey == null ? " and no product key is loaded" : string.Empty);
			return false;
		}
	}
}
