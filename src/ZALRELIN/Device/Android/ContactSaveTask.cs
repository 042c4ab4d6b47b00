/*
 * Carries a pending contact save as an async task whose work does nothing but check for
 * cancellation. The real effect is at completion, where the IQ callback and then the per-item
 * callback run before the base completion.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	internal class ContactSaveTask : AsyncTask, ITransactionAsyncTask
	{
		IQResponseEventHandler callback;
		SyncItemCompletedHandler completed;
		Contact contact;
		SyncItemAction action;

		public ContactSaveTask(Contact contact, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
			: base(null, userState)
		{
			this.contact = contact;
			this.callback = callback;
			this.completed = completed;
		}

		protected override bool OnWork(object workUserState)
		{
			if (this.IsCancelled)
				return false;

			return true;
		}

		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			// The IQ callback gets the completion status and user state, not a device reply.
			if (this.callback != null)
				this.callback(this, new IQResponseEventArgs(e.Status, e.UserState));

			if (this.completed != null)
				this.completed(this, new SyncItemCompletedEventArgs(e, action));

			base.OnCompleted(e);
		}

		public Contact Contact { get { return contact; } }

		public bool WithCount
		{
			get
			{
				return true;
			}
		}
	}
}
