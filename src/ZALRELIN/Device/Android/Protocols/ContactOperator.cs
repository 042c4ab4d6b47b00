/*
 * Asks the phone for its contact accounts and contact groups. Each method sends a get packet with
 * an "account" or "contactgroup" query and no page size, hands the callbacks to
 * Session.SendIQPacket, and returns the pending task.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	internal static class ContactOperator {
		#region logic
		public static IAsyncTask LoadAccounts(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState) {
			return session.SendIQPacket(IQPacketType.get, new IQQuery("account"), callback, completed, userState);
		}

		public static IAsyncTask LoadGroups(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState) {
			return session.SendIQPacket(IQPacketType.get, new IQQuery("contactgroup"), callback, completed, userState);
		}
		#endregion
	}
}
