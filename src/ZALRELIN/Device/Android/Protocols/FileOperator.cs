using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Thin builders that turn file commands into IQ packets on a command session. Nothing is sent
    /// until the packet is handed to the session, and replies come back through the given handler.
    /// </summary>
    internal static class FileOperator
    {
        #region Send File

        /// <summary>
        /// With isdir true the phone is asked to create a directory, and with false a file.
        /// CreateDirectory below always passes true.
        /// </summary>
        public static IIQAsyncResult RequestCreateFile(Session cmdSession, string filePath, bool isdir,
            IQResponseEventHandler handler)
        {
            CreateFileQuery query = new CreateFileQuery(filePath, isdir);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        /// <summary>
        /// 请求发送文件
        /// </summary>
        /// <param name="cmdSession">命令控制会话</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="length">文件长度</param>
        /// <param name="port">传输端口</param>
        /// <param name="handler">回调函数</param>
        /// <returns>IQ异步结果</returns>
        public static IIQAsyncResult RequestSendFile(Session cmdSession, string filePath, long length, int port, 
            IQResponseEventHandler handler)
        {
            // The phone is told the full length up front so it can tell when the stream sent on
            // the given port is complete.
            SendFileQuery query = new SendFileQuery(filePath, length, port);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        /// <summary>
        /// 取消发送文件，停止发送文件
        /// </summary>
        /// <param name="cmdSession">命令控制会话</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="handler">回调函数</param>
        /// <returns>IQ异步结果</returns>
        public static IIQAsyncResult CancelSendFile(Session cmdSession, string filePath, IQResponseEventHandler handler)
        {
            // The length is always sent as zero, because cancelling needs only the path.
            CancelSendQuery query = new CancelSendQuery(filePath, 0L);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        #endregion

        #region Receive file

        /// <summary>
        /// 请求接受文件
        /// </summary>
        /// <param name="cmdSession">命令控制会话</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="port">传输端口</param>
        /// <param name="handler">回调函数</param>
        /// <returns>IQ异步结果</returns>
        public static IIQAsyncResult RequestReceiveFile(Session cmdSession, string filePath, int port,
            IQResponseEventHandler handler)
        {
            // This is the only transfer request sent as a get, because it asks the phone to hand
            // data back on the port instead of changing state.
            ReceiveFileQuery query = new ReceiveFileQuery(filePath, port);
            return cmdSession.SendIQPacket(IQPacketType.get, query, handler, null);
        }

        /// <summary>
        /// 取消接受文件,停止传输
        /// </summary>
        /// <param name="cmdSession">命令控制会话</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="handler">回调函数</param>
        /// <returns>IQ异步结果</returns>
        public static IIQAsyncResult CancelReceiveFile(Session cmdSession, string filePath, IQResponseEventHandler handler)
        {
            CancelReceiveQuery query = new CancelReceiveQuery(filePath);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        /// <summary>
        /// 向队列尾部加入一个文件，等待后台收取
        /// </summary>
        /// <param name="cmdSession">命令控制会话</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="handler">回调函数</param>
        /// <returns>IQ异步结果</returns>
        public static IIQAsyncResult AddReceiveFile(Session cmdSession, string filePath, IQResponseEventHandler handler)
        {
            // This only queues the path at the tail of the phone's receive queue. The data itself
            // moves later, over a bound port.
            FileQuery query = new FileQuery(FileAction.receivefile, filePath);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        #endregion

        public static IIQAsyncResult BindFilePort(Session cmdSession, int port, bool newStreamMode, IQResponseEventHandler handler)
        {
            // Bind, RENVATEC bind and unbind share one query type. Only the FileAction differs, and
            // this overload leaves it to the constructor.
            BindPortQuery query = new BindPortQuery(port, newStreamMode);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        public static IIQAsyncResult RENVATECBindFilePort(Session cmdSession, int port, bool newStreamMode, IQResponseEventHandler handler)
        {
            BindPortQuery query = new BindPortQuery(port, FileAction.bindmms, newStreamMode);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        public static IIQAsyncResult UnBindFilePort(Session cmdSession, int port, bool newStreamMode, IQResponseEventHandler handler)
        {
            BindPortQuery query = new BindPortQuery(port, FileAction.unbind, newStreamMode);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        #region Delete Rename FileInfo

        /// <summary>
        /// This overload sends the delete on the session only and has no cable fallback. Use the
        /// AndroidDevice overload to get one.
        /// </summary>
        public static IAsyncTask DeleteFile(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            FileQuery query = new FileQuery(FileAction.del, path);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        public static IAsyncTask DeleteDirectory(AndroidDevice device, string path, IQResponseEventHandler handler)
        {
            // This only builds the task and does not start it, so the caller decides when and how
            // it runs.
            AsyncTask newTask = AsyncTask.NewTask(string.Empty,
                new AsyncTaskFunc<AndroidDevice, string, IQResponseEventHandler>(DoDeleteDirectory), device, path, handler, null, null);
            return newTask;
        }

        private static bool DoDeleteDirectory(AsyncTask task, AndroidDevice device, string path, 
            IQResponseEventHandler handler)
        {
            FileQuery query = new FileQuery(FileAction.del, path);
            IIQAsyncResult result = device.Session.SendIQPacket(IQPacketType.set, query, handler, null);

            // A false result here means the phone app did not resolve the request, which is the
            // only case where the cable fallback is tried.
            bool bMTPResolved = task.WaitTaskDone(result);

            IQResponseEventArgs args = result.Response;

            // The cable fallback is used only when the connection reports ADB support. Otherwise
            // the failed reply goes to the handler unchanged.
            if (!bMTPResolved && device.Connection.IsSupportADB)
            {
                AsyncTask newTask = ADBFileHelper.DeleteDirectory(device.Connection.DeviceInfo.PSN, path, null, null);
                if (task.ExecuteTask(newTask))
                {
                    // The reply's state is rewritten to success so the handler sees one outcome
                    // whichever path deleted the directory.
                    args.State = IQResponseType.response;
                    bMTPResolved = true;
                }
            }

            if (handler != null)
            {
                // The handler is called here as well as being passed to SendIQPacket, so it may
                // run more than once for one request.
                handler(task, result.Response);
            }

            return bMTPResolved;
        }

        public static IAsyncTask DeleteFile(AndroidDevice device, string path, IQResponseEventHandler handler)
        {
            AsyncTask newTask = AsyncTask.NewTask(string.Empty,
                new AsyncTaskFunc<AndroidDevice, string, IQResponseEventHandler>(DoDeleteFile), device, path, handler, null, null);
            return newTask;
        }

        private static bool DoDeleteFile(AsyncTask task, AndroidDevice device, string path,
            IQResponseEventHandler handler)
        {
            FileQuery query = new FileQuery(FileAction.del, path);
            IIQAsyncResult result = device.Session.SendIQPacket(IQPacketType.set, query, handler, null);

            // Same flow as DoDeleteDirectory: try the phone app first, then the cable helper, then
            // report.
            bool bMTPResolved = task.WaitTaskDone(result);

            IQResponseEventArgs args = result.Response;

            if (!bMTPResolved && device.Connection.IsSupportADB)
            {
                AsyncTask newTask = ADBFileHelper.DeleteFile(device.Connection.DeviceInfo.PSN, path, null, null);
                if (task.ExecuteTask(newTask))
                {
                    // The reply is marked as success only when the cable task itself succeeded.
                    args.State = IQResponseType.response;
                    bMTPResolved = true;
                }
            }

            if (handler != null)
            {
                handler(task, result.Response);
            }

            return bMTPResolved;
        }

        public static IAsyncTask RenameFile(Session cmdSession, string path, string newname,
            IQResponseEventHandler handler)
        {
            RenameFileQuery query = new RenameFileQuery(path, newname);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        public static IAsyncTask RenameFile(AndroidDevice device, string path, string newname,
            IQResponseEventHandler handler)
        {
            AsyncTask newTask = AsyncTask.NewTask(string.Empty,
                new AsyncTaskFunc<AndroidDevice, string, string, IQResponseEventHandler>(DoRenameFile), device, path,
                newname, handler, null, null);
            return newTask;
        }

        private static bool DoRenameFile(AsyncTask task, AndroidDevice device, string path, string newname,
            IQResponseEventHandler handler)
        {
            RenameFileQuery query = new RenameFileQuery(path, newname);
            IIQAsyncResult result = device.Session.SendIQPacket(IQPacketType.set, query, handler, null);

            // Same flow as the delete workers: try the phone app, fall back to the cable when ADB
            // is supported, then report to the handler.
            bool bMTPResolved = task.WaitTaskDone(result);

            IQResponseEventArgs args = result.Response;

            if (!bMTPResolved && device.Connection.IsSupportADB)
            {
                AsyncTask newTask = ADBFileHelper.RenameFile(device.Connection.DeviceInfo.PSN, path, newname,
                    null, null);
                if (task.ExecuteTask(newTask))
                {
                    args.State = IQResponseType.response;
                    bMTPResolved = true;
                }
            }

            if (handler != null)
            {
                handler(task, result.Response);
            }

            return bMTPResolved;
        }


        public static IIQAsyncResult GetFileInfo(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            FileQuery query = new FileQuery(FileAction.prop, path);
            return cmdSession.SendIQPacket(IQPacketType.get, query, handler, null);
        }

        public static IIQAsyncResult GetFileMd5(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            QueryFileMd5Query query = new QueryFileMd5Query(path);
            return cmdSession.SendIQPacket(IQPacketType.get, query, handler, null);
        }

        public static IIQAsyncResult CreateDirectory(Session cmdSession, string path, IQResponseEventHandler handler, SyncCompletedHandler complted, object userState)
        {
            CreateFileQuery query = new CreateFileQuery(path, true);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, complted, userState);
        }

        /// <summary>
        /// The reply comes back in pages of pageSize entries. pageCompleted fires for each page and
        /// completed fires once at the end.
        /// </summary>
        public static IIQAsyncResult GetFiles(Session cmdSession, int pageSize, string path, FileSearchOption option, bool hasChild, 
            IQResponseEventHandler handler, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, new FileQuery(FileAction.dir, pageSize, path, hasChild, option));
            return cmdSession.SendIQPacket(packet, handler, pageCompleted, completed, userState);
        }

        /// <summary>
        /// The thumbnail is requested as a get, and the image is expected on the given port, not
        /// inside the reply.
        /// </summary>
        public static IIQAsyncResult RequestReceiveFileThumbnail(Session cmdSession, int mediaId, string filePath, 
            ThumbnailType thumbType, int width, int height, int port, IQResponseEventHandler completed, object userState)
        {
            MediaThumbnailQuery query = new MediaThumbnailQuery(mediaId, filePath, port, thumbType, width, height);
            return cmdSession.SendIQPacket(IQPacketType.get, query, completed, userState);
        }

        public static IIQAsyncResult RequestSearch(Session cmdSession, int pageSize, string path, string key, 
            IQResponseEventHandler handle, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.get, 
                new FileSearchQuery(FileAction.search, pageSize, path, key));
            return cmdSession.SendIQPacket(packet, handle, pageCompleted, completed, userState);
        }

        public static IIQAsyncResult UpdateDirectoryUserID(Session cmdSession, int uid, string path, IQResponseEventHandler handler)
        {
            UpdateUIdQurey query = new UpdateUIdQurey(uid, path);
            return cmdSession.SendIQPacket(IQPacketType.set, query, handler, null);
        }

        #endregion
        
    }
}
