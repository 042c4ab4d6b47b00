using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// The check before apps are written to a phone reached without adb: the phone must allow apps
	/// from outside its store, or the installs the helper app starts are refused. The purpose does
	/// not change the check.
	/// </summary>
	internal class AppCheckSaveTask : AsyncTask
	{
		private readonly AppManager owner;

		public AppCheckSaveTask(AppManager owner, PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.owner = owner;
		}

		protected override bool OnWork(object workUserState)
		{
			if (this.owner.IsAllowUnMarketInstall)
			{
				return true;
			}
			this.ErrorText = "Installing apps from unknown sources is not allowed on the phone.";
			return false;
		}

		/// <summary>
		/// Also stops the wait for the phone's answer.
		/// </summary>
		public override void Cancel()
		{
			this.owner.CancelGetAllowUnMarket();
			base.Cancel();
		}
	}

	/// <summary>
	/// Removes an app over adb (pm uninstall) as the save of a deleted app item. Started like the
	/// other save tasks on the device session; the handler given to Start (or the item's own
	/// completion) learns the outcome as a reply.
	/// </summary>
	internal class AppRemoveQueryTask : IQQueryTask
	{
		private readonly AppItem item;
		private readonly string deviceSN;
		private readonly string packageName;
		private readonly AndroidAppUninstallOptions options;
		private readonly SyncItemCompletedHandler itemCompleted;
		private IQResponseEventHandler handler;

		public AppRemoveQueryTask(AppItem item, string deviceSN, string packageName, AndroidAppUninstallOptions options, SyncItemCompletedHandler itemCompleted, object userState)
			: base(null, (SyncCompletedHandler)null, userState)
		{
			this.item = item;
			this.deviceSN = deviceSN;
			this.packageName = packageName;
			this.options = options;
			this.itemCompleted = itemCompleted;
		}

		public override IAsyncTask Start(Session session, IQResponseEventHandler handler)
		{
			this.session = session;
			this.handler = handler;
			base.Start();
			return this;
		}

		protected override bool OnWork(object workUserState)
		{
			AppUninstallTask uninstall = new AppUninstallTask(this.deviceSN, this.packageName, this.options, null, null);
			bool ok = ExecuteTask(uninstall);
			if (ok)
			{
				this.item.AcceptChanges();
			}
			else
			{
				this.item.RejectChanges();
			}
			IQResponseEventArgs e = new IQResponseEventArgs(ok ? IQResponseType.response : (IsCancelled ? IQResponseType.cancelled : IQResponseType.error), this.userState);
			IQResponseEventHandler h = this.handler;
			if (h != null)
			{
				h(this, e);
			}
			else
			{
				OnIQCompleted(this, e);
			}
			if (this.itemCompleted != null)
			{
				this.itemCompleted(this, new SyncItemCompletedEventArgs(this.userState, this.item, ok ? SyncResult.Success : SyncResult.Failed, uninstall.ErrorCode, uninstall.ErrorText, SyncItemAction.Delete));
			}
			return ok;
		}
	}

	/// <summary>
	/// File extensions of app packages.
	/// </summary>
	internal static class PackageExtensions
	{
		public const string Apk_Extension = "apk";
	}
}
