using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Request builders for media scans and for paged image, audio, video and playlist listings.
    /// </summary>
    internal static class MediaOperator
    {
        #region Private Method

        private static IAsyncTask MediaScanner(Session session, string path, IQResponseEventHandler callback, object userState)
        {
            MediaScanerQuery query = new MediaScanerQuery(path);
            return session.SendIQPacket(IQPacketType.get, query, callback, userState);
        }

        #endregion

        public static IAsyncTask GetMediaScannerTask(Session session, string path, IQResponseEventHandler callback, object userState)
        {
            return MediaScanner(session, path, callback, userState);
        }

        public static IAsyncTask GetMediaScannerTask(ExpectTaskState expectState, AndroidDevice device, string path, SyncCompletedHandler callback, object userState)
        {
            // The task is started immediately with the given run mode, unlike the FileOperator
            // builders, which return tasks that have not been started.
            IAsyncTask task = AsyncTask.NewTask<AndroidDevice, string>(string.Empty, new AsyncTaskFunc<AndroidDevice, string>(OnScanWorker), device, path, callback, userState).Start(expectState);
            return task;
        }

        public static IAsyncTask GetMediaScannerTask(AndroidDevice device, string path, SyncCompletedHandler callback, object userState)
        {
            // By default the scan runs on its own thread.
            return GetMediaScannerTask(ExpectTaskState.Thread, device, path, callback, userState);
        }

        private static bool OnScanWorker(AsyncTask task, AndroidDevice device, string path)
        {
            IAsyncTask scan = MediaScanner(device.Session, path, null, null);
            // During a restore, the scan is also registered with the restore manager so it can be
            // tracked along with the restore.
            if (device.RestoreManager.InRestoreMode)
            {
                device.RestoreManager.AddScanTask(scan);
            }

            // This blocks the worker until the scan finishes. Its result becomes the task's
            // success value.
            return task.ExecuteTask(scan);
        }

        public static IAsyncTask LoadImages(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The listing kind is chosen only by the query name, and pageSize sets how many
            // entries come back in each page.
            IQPacket packet = new IQPacket(IQPacketType.get, new IQQuery("image", pageSize));
            return session.SendIQPacket(packet, callback, pageCompleted, completed, userState);
        }

        public static IAsyncTask SaveMedias(Session session, IQQuery query, IQResponseEventHandler callback,
            object userState)
        {
            return session.SendIQPacket(IQPacketType.set, query, callback, userState);
        }

        public static IAsyncTask LoadMusics(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, new IQQuery("audio", pageSize));
            return session.SendIQPacket(packet, callback, pageCompleted, completed, userState);
        }

        public static IAsyncTask LoadMovies(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, new IQQuery("video", pageSize));
            return session.SendIQPacket(packet, callback, pageCompleted, completed, userState);
        }

        #region 播放列表

        public static IAsyncTask LoadPlaylists(Session session, IQResponseEventHandler callback, 
            SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("playlist"), callback, completed, userState);
        }
        #endregion

        public static IIQAsyncResult RequestReceiveFileThumbnail(Session cmdSession, int mediaId, string filePath,
            ThumbnailType thumbType, int width, int height, int port, IQResponseEventHandler handler, object userState)
        {
            // Forwarded unchanged so that media code and file code share one thumbnail request.
            return FileOperator.RequestReceiveFileThumbnail(cmdSession, mediaId, filePath, thumbType, width, height, port, handler, userState);
        }

    }
}
