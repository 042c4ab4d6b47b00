using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    internal static class BlockedNumberOperator
    {

        public static IIQAsyncResult LoadBlockedNumbers(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Blocked numbers are read in pages of pageSize entries, just like the media listings.
            IQPacket packet = new IQPacket(IQPacketType.get, new IQQuery("blocked", pageSize));
            return session.SendIQPacket(packet, callback, pageCompleted, completed, userState);
        }

    }

    internal static class SmsOperator
    {

        public static IAsyncTask LoadThreads(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("thread"), callback, completed, userState);
        }

        public static IAsyncTask LoadSms(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("sms"), callback, completed, userState);
        }

        /// <summary>
        /// With a thread id, only that conversation's messages are loaded. Without one, all
        /// messages are loaded.
        /// </summary>
        public static IAsyncTask LoadSms(Session session, int threadId, IQResponseEventHandler callback, 
            SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new SmsQuery(threadId), callback, completed, userState);
        }

        public static IAsyncTask UpdateRENVATEC(Session session, int mediaid, long length, IQResponseEventHandler callback, 
            SyncCompletedHandler completed, object userState)
        {
            // This tells the phone the new length of an RENVATEC attachment identified by its media id.
            return session.SendIQPacket(IQPacketType.set, new RENVATECUpdateQuery(mediaid, length), callback, completed, userState);
        }

    }

}
