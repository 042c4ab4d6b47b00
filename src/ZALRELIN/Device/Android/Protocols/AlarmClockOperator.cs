/*
 * Asks the phone for its alarm clocks. It sends one get packet with an "alarmclock" query and
 * pageSize, passes every handler straight to Session.SendIQPacket, and returns that call's async
 * result.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	internal static class AlarmClockOperator {
		// 从手机里查询所有的AlarmClock
		public static IIQAsyncResult LoadAlarmClocks(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState) {
			return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("alarmclock", pageSize)), callback, pageCompleted, completed, userState);
		}
	}
}
