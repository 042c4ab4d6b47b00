// Stand-in for the product helper framework (Product.Helper): the licence re-check, which
// reaches no server and so reports a network error to its delegate, and the usage counters,
// which send nothing.
using System;
using System.Diagnostics;
using MonoMac.Foundation;

namespace Product.Helper
{
	public enum CBSRegCheckResult
	{
		NoError,
		NetWorkError,
		InvalidPublicKey,
	}

	/// <summary>
	/// Why the registration is checked; its members come with the callers that pass them.
	/// </summary>
	public enum CBSRegCheckType
	{
	}

	public abstract class CBSRegCheckerDelegate : NSObject
	{
		public abstract void Message(CBSRegCheckResult result, string message);
	}

	public class WSHPHelper : NSObject
	{
		private bool stopped;

		public WSHPHelper()
		{
		}

		public CBSRegCheckerDelegate Delegate { get; set; }

		public string LocalEmail { get; private set; }

		/// <summary>
		/// Checks the registration with the licence server; there is none to reach, so the
		/// delegate hears of a network error.
		/// </summary>
		public void RegCheck(string pid, string version, string email, string language, CBSRegCheckType type)
		{
			if (stopped)
				return;
			CBSRegCheckerDelegate del = Delegate;
			if (del != null)
				del.Message(CBSRegCheckResult.NetWorkError, "The licence server can not be reached.");
		}

		public void LocalRegisterEmail(string email)
		{
			LocalEmail = email;
		}

		public void StopHelper()
		{
			stopped = true;
		}

		public void CommIncreaseDataCollect(string target, string key)
		{
			Trace.WriteLine(string.Format("Usage counter {0}/{1}: not sent.", target, key));
		}

		public void AutoCreatedIncreaseDataCollect(string target, string key)
		{
			Trace.WriteLine(string.Format("Usage counter {0}/{1}: not sent.", target, key));
		}

		public void CustomStringDataCollect(string target, string key)
		{
			Trace.WriteLine(string.Format("Usage value {0}/{1}: not sent.", target, key));
		}
	}
}
