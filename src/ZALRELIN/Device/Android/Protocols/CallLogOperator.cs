/*
 * Asks the phone for its call log. It sends one get packet with a "calllog" query and pageSize,
 * passes every handler straight to Session.SendIQPacket, and returns that call's async result.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	internal static class CallLogOperator {
		// 从手机里查询所有的CallLog
		public static IIQAsyncResult LoadCallLogs(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState) {
			return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("calllog", pageSize)), callback, pageCompleted, completed, userState);
		}
	}
}
