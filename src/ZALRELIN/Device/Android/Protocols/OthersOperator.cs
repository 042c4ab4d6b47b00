using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    internal static class OthersOperator
    {
        /// <summary>
        /// Requests that read device information are sent as get, and destructive actions are sent
        /// as set.
        /// </summary>
        public static IAsyncTask GetStorageInfo(Session session, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            IQQuery query = new IQQuery("storageinfo");
            return session.SendIQPacket(IQPacketType.get, query, callback, completed, userState);
        }

        public static IAsyncTask GetStatisticsInfo(Session session, IQResponseEventHandler callback, 
            SyncCompletedHandler completed, object userState)
        {
            DeviceInfoQuery query = new DeviceInfoQuery(MediaAction.length);
            return session.SendIQPacket(IQPacketType.get, query, callback, completed, userState);
        }

        public static IAsyncTask RequestDaemonRootPower(Session session, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            DeviceInfoQuery query = new DeviceInfoQuery(MediaAction.root);
            return session.SendIQPacket(IQPacketType.get, query, callback, completed, userState);
        }

        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        public static IAsyncTask ResetFactory(Session session, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            // This asks the phone to restore factory settings. The request is sent as soon as this
            // is called, with no confirmation step here.
            DeviceInfoQuery query = new DeviceInfoQuery(MediaAction.revert, "file");
            return session.SendIQPacket(IQPacketType.set, query, callback, completed, userState);
        }

        /// <summary>
        /// 擦除SD卡
        /// </summary>
        public static IAsyncTask WipeSdcard(Session session, IQResponseEventHandler callback, 
            SyncCompletedHandler completed, object userState)
        {
            // This asks the phone to erase the memory card. CancelWipeSdcard below can only ask
            // the phone to stop a wipe that is already running.
            DeviceInfoQuery query = new DeviceInfoQuery(MediaAction.wipedata, "file");
            return session.SendIQPacket(IQPacketType.set, query, callback, completed, userState);
        }

        /// <summary>
        /// 取消擦除SD卡
        /// </summary>
        public static IAsyncTask CancelWipeSdcard(Session session, IQResponseEventHandler callback,
             SyncCompletedHandler completed, object userState)
        {
            DeviceInfoQuery query = new DeviceInfoQuery(MediaAction.stopwipedata, "file");
            return session.SendIQPacket(IQPacketType.set, query, callback, completed, userState);
        }
    }
}
