using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Requests about installed apps, sent in the "installedappinfo" namespace on the command
    /// session. Each returns the started request; replies go to the given handler.
    /// </summary>
    internal static class AppOperator
    {
        /// <summary>
        /// The user's installed apps, in pages of pageSize.
        /// </summary>
        public static IAsyncTask GetAppList(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.read, pageSize, false));
            return session.SendIQPacket(packet, callback, pageCompleted, completed, userState);
        }

        /// <summary>
        /// Everything the phone knows about one package; the reply is an InstallAppResponse.
        /// </summary>
        public static IAsyncTask GetAppInfo(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return Send(session, IQPacketType.get, MediaAction.read, packageName, callback, completed, userState);
        }

        /// <summary>
        /// The package's icon (base64 in the reply's item).
        /// </summary>
        public static IAsyncTask GetAppThumbnail(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return Send(session, IQPacketType.get, MediaAction.thumbnail, packageName, callback, completed, userState);
        }

        public static IAsyncTask ClearAppdata(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return Send(session, IQPacketType.set, MediaAction.clearappdata, packageName, callback, completed, userState);
        }

        /// <summary>
        /// Takes the package out of the apps started at boot.
        /// </summary>
        public static IAsyncTask ClearBoot(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return Send(session, IQPacketType.set, MediaAction.bootapp, packageName, callback, completed, userState);
        }

        /// <summary>
        /// Moves the package between phone memory and the card; the reply carries the moved app.
        /// </summary>
        public static IAsyncTask MovePlaceApp(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return Send(session, IQPacketType.set, MediaAction.app2sd, packageName, callback, completed, userState);
        }

        /// <summary>
        /// The apps running now; the reply is an AppResponse.
        /// </summary>
        public static IAsyncTask GetCurrentRunningApp(Session session, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, new MediaIQQuery("installedappinfo", MediaAction.runningapp));
            return session.SendIQPacket(packet, callback, completed, userState);
        }

        /// <summary>
        /// Installs the package file already on the phone at packagePath.
        /// </summary>
        public static IAsyncTask InstallApp(Session session, string packagePath, AppInstallLocation location, IQResponseEventHandler callback)
        {
            IQPacket packet = new IQPacket(IQPacketType.set, new AppQuery(MediaAction.add, packagePath, location));
            return session.SendIQPacket(packet, callback, null);
        }

        private static IAsyncTask Send(Session session, IQPacketType type, MediaAction action, string packageName,
            IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(type, new AppInfoQuery(action, packageName));
            return session.SendIQPacket(packet, callback, completed, userState);
        }
    }
}
