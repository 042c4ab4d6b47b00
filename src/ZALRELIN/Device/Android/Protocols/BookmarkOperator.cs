/*
 * Asks the phone for its bookmarks. It sends one get packet with a "bookmark" query and pageSize,
 * passes every handler straight to Session.SendIQPacket, and returns that call's async result.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	internal static class BookmarkOperator {
		// 从手机里查询所有的Bookmark
		public static IIQAsyncResult LoadBookmarks(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState) {
			return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("bookmark", pageSize)), callback, pageCompleted, completed, userState);
		}
	}
}
