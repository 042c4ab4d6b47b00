using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Root
{
	/// <summary>
	/// Restarts the phone's adb daemon as root (adb's "root" service). The phone may ask its user to
	/// confirm first (the daemon manager's ElevationRootConfirm); a build that can't run adbd as root
	/// answers "cannot run as root", and the task fails.
	/// </summary>
	public class RootTask : AsyncTask
	{
		protected readonly IDeviceConnection connection;

		public RootTask(IDeviceConnection connection, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.connection = connection;
		}

		protected virtual string Command
		{
			get { return "root"; }
		}

		protected override bool OnWork(object workUserState)
		{
			string output;
			if (!AdbHelper.Execute(this, Command, connection.DeviceInfo.PSN, out output))
				return false;

			Loger.Trace(string.Format("adb {0}: {1}", Command, output));
			return output == null || output.IndexOf("cannot", StringComparison.OrdinalIgnoreCase) < 0;
		}
	}

	/// <summary>
	/// Restarts the phone's adb daemon without root again (adb's "unroot" service).
	/// </summary>
	public class UnRootTask : RootTask
	{
		public UnRootTask(IDeviceConnection connection, SyncCompletedHandler completed, object userState)
			: base(connection, completed, userState)
		{
		}

		protected override string Command
		{
			get { return "unroot"; }
		}
	}
}
