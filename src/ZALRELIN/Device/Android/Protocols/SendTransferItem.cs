/*
 * Copies one file to or from an Android device, with each item's work done in an OnWork override.
 * A send first tries a local move when the connection is local, then an ADB push, and otherwise a
 * stream copy over the command session. A receive tries an ADB pull first, then a stream copy, and
 * then copies the device file's times onto the destination. Send subclasses swap the destination
 * stream or add a follow-up call that runs only after a successful base send, and the receive
 * subclass swaps in a thumbnail source stream.
 */
using System;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Sends one IFileProvider to destPath, which is a device path or, on a local connection, a
    /// path on the local file system.
    /// </summary>
    internal class SendTransferItem : TransferItem
    {
        private IFileProvider source;
        private string destPath;

        public SendTransferItem(AndroidDevice device, IFileProvider source, string destPath, SyncCompletedHandler completed, object userState) : base(device, completed, userState)
        {
            this.source = source;
            this.destPath = destPath;
        }

        /// <summary>
        /// Virtual so subclasses can supply a different source.
        /// </summary>
        protected virtual Stream CreateSourceStream()
        {
            return source.OpenRead(FileOptions.SequentialScan);
        }

        /// <summary>
        /// On a local connection a missing parent directory is created first, and FileMode.Create
        /// truncates any existing file. Otherwise a device stream is opened in create mode and
        /// given sourceLength.
        /// </summary>
        internal virtual Stream CreateDestStream(long sourceLength)
        {
            if (device.Connection.IsLocalConnection)
            {
                var file = new FileInfo(destPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                return new FileStream(destPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096,
                    FileOptions.SequentialScan);
            }

            return AndroidFileStream.Create(SessionMgr, destPath, Protocols.Packets.FileStreamMode.create, FileOptions.SequentialScan, false, sourceLength);
        }

        protected override bool OnWork(object args)
        {
            // Null when the provider is not a file, which skips the local shortcuts below.
            var file = source as IFileInfo;
            if (device.Connection.IsLocalConnection && file != null)
            {
                // Source and destination are the same existing file, so there is nothing to copy
                // and the send counts as done.
                if (string.Equals(file.FullName, destPath) && File.Exists(file.FullName))
                {
                    return true;
                }

                // A hosted, writable source is moved rather than copied, so the source file no
                // longer exists after a successful move.
                if (file.IsHosted && !file.IsReadOnly)
                {
                    var srcFile = new MutableFileInfo(source.GetFullFileName());
                    if (srcFile.Exists)
                    {
                        var distFile = new MutableFileInfo(destPath);
                        // An existing target is deleted so the move does not collide with it. When
                        // the target is absent, its directory is created if missing.
                        if (distFile.Exists)
                        {
                            distFile.SafeDelete();
                        }
                        else if (!distFile.Directory.Exists)
                        {
                            distFile.Parent.Create();
                        }

                        try
                        {
                            srcFile.MoveTo(distFile);

                            return true;
                        }
                        catch
                        {
                            // A move that threw but still left the target in place is treated as
                            // success. In every other case control falls through to the copy paths
                            // below.
                            if (distFile.Exists)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            var session = CommandSession;
            var exmedia = device.FileManager.IsExternalCardPath(destPath);
            if (!IsCancelled && device.Connection.IsSupportADB)
            {
                // ADB push is used for external card destinations, or when a session exists but is
                // not in session. With a null session and a non-external path, neither branch runs
                // and the item returns false.
                if (exmedia || (session != null && !session.InSession))
                {
                    return ExecuteTask(ADBFileHelper.PushFile(device.Connection.DeviceInfo.PSN, source, destPath, true),
                        1);
                }
            }
            StepCount = 1;
            if (!IsCancelled && session != null)
            {
                try
                {
                    var result = false;
                    using (var sourceStream = CreateSourceStream())
                    {
                        // A seekable stream gives the bytes left from its current position, so
                        // Length 1000 at Position 200 gives 800. A non-seekable stream may throw
                        // on Length, and then the provider's length is kept.
                        var sourceLength = source.Length;
                        if (sourceStream.CanSeek)
                        {
                            sourceLength = sourceStream.Length - sourceStream.Position;
                        }
                        else
                        {
                            try
                            {
                                sourceLength = sourceStream.Length;
                            }
                            catch (Exception exp)
                            {
                                Loger.WriteLine("Get Stream Length Error: ", exp);
                            }
                        }
                        using (var destStream = CreateDestStream(sourceLength))
                        {
                            // The remote file is pre-sized only on a remote connection and only
                            // for a positive length.
                            if (!device.Connection.IsLocalConnection && sourceLength > 0 && destStream.CanWrite)
                            {
                                destStream.SetLength(sourceLength);
                            }

                            result = ExecuteTask(StreamHelper.CopyToAsync(sourceStream, destStream));
                            // The step is counted even when the copy fails.
                            IncStep();
                        }
                        if (result)
                        {
                            SaveDestFileTime();
                        }
                        else
                        {
                            // A failed copy removes the partial destination. An exception thrown
                            // in this block skips both branches and goes to the catches below.
                            DeleteDestFile();
                        }
                    }
                    return result;
                }
                catch (MobileIOException exp)
                {
                    // Errors are recorded only when the item was not cancelled. Both catches then
                    // fall through to return false.
                    if (!IsCancelled)
                    {
                        Error = exp;

                        ErrorCode = exp.ErrorCode;
                        ErrorText = exp.Message;
                        Trace.WriteLine("[FileSession] " + ErrorText);
                    }
                }
                catch (Exception exp)
                {
                    if (!IsCancelled)
                    {
                        // Unlike the MobileIOException case, ErrorCode is left as it was.
                        Error = exp;

                        ErrorText = exp.Message;
                        Trace.WriteLine("[FileSession] " + ErrorText);
                    }
                }
            }
            return false;
        }

        private void SaveDestFileTime()
        {
        }

        /// <summary>
        /// Deletes through the device FileManager and logs any failure without rethrowing it.
        /// </summary>
        private void DeleteDestFile()
        {
            try
            {
                device.FileManager.Delete(destPath);
            }
            catch (Exception exp)
            {
                Loger.WriteLine("delete file error: ", exp);
            }
        }

        public IFileProvider Source
        {
            get { return source; }
        }

        public string DestPath
        {
            get { return destPath; }
        }
    }

    /// <summary>
    /// Writes the file as a part of a saved attachment instead of as a plain device file.
    /// </summary>
    internal class SendRENVATECTransferItem : SendTransferItem
    {
        private Attachment attachment;

        public SendRENVATECTransferItem(AndroidDevice device, IFileProvider source, string destPath, Attachment attachment, SyncCompletedHandler completed, object userState) : base(device, source, destPath, completed, userState)
        {
            this.attachment = attachment;
        }

        internal override Stream CreateDestStream(long sourceLength)
        {
            // Blocks until the attachment is saved. An Id of zero or less means there is no saved
            // record to attach to, and the exception thrown is caught by OnWork as a general
            // error, making the item return false.
            attachment.WaitSaveDone();
            if (attachment.Id <= 0)
            {
                throw new InvalidOperationException("Cannt save attachment before save sms.");
            }

            return AndroidFileStream.Create(SessionMgr, DestPath, Protocols.Packets.FileStreamMode.create,
                FileOptions.SequentialScan, Protocols.Packets.FileAction.mmspart, sourceLength, 100000, attachment.Id);
        }
    }

    /// <summary>
    /// Sends a file and then asks the device's media scanner to index DestPath.
    /// </summary>
    internal class SendMediaTransferItem : SendTransferItem
    {
        private Protocols.Packets.MediaScanResponse scanResult;

        public SendMediaTransferItem(AndroidDevice device, IFileProvider source, string destPath, SyncCompletedHandler completed, object userState) : base(device, source, destPath, completed, userState)
        {
        }

        protected override bool OnWork(object args)
        {
            // StepCount is raised for the scan step before the base runs.
            StepCount++;
            var result = base.OnWork(args);
            if (result)
            {
                var task = MediaOperator.GetMediaScannerTask(device.Session, DestPath, 
                    OnScanCompleted, null);
                // The scan outcome does not change the value returned. A failure is only recorded
                // through OnScanCompleted.
                WaitTaskDone(task, 5000, 0);
                IncStep();
            }

            return result;
        }

        /// <summary>
        /// Maps the scan reply onto the item. A cancelled reply cancels the item, an error records
        /// its code and text without calling Failed, and a timeout or a reply with no
        /// MediaScanResponse calls Failed.
        /// </summary>
        private void OnScanCompleted(object sender, Protocols.Packets.IQResponseEventArgs e)
        {
            switch (e.State)
            {
                case Protocols.Packets.IQResponseType.cancelled:
                    Cancel();
                    break;
                case Protocols.Packets.IQResponseType.error:
                    ErrorCode = e.ErrorCode;
                    ErrorText = e.ErrorText;
                    break;
                case Protocols.Packets.IQResponseType.response:
                    scanResult = e.GetResponse<Protocols.Packets.MediaScanResponse>();
                    if (scanResult == null)
                    {
                        Failed();
                    }
                    break;
                case Protocols.Packets.IQResponseType.timeout:
                    Failed();
                    break;
            }
        }

        /// <summary>
        /// Stays null until a scan response arrives.
        /// </summary>
        public Protocols.Packets.MediaScanResponse ScanResult
        {
            get { return scanResult; }
        }
    }

    /// <summary>
    /// Sends to the path the media object reports, then triggers that media's own scan.
    /// </summary>
    internal class FastSendMediaTransferItem : SendTransferItem
    {
        private IAndroidFileMedia media;

        public FastSendMediaTransferItem(AndroidDevice device, IFileProvider source, IAndroidFileMedia media, SyncCompletedHandler completed, object userState) : base(device, source, media.Path, completed, userState)
        {
            this.media = media;
        }

        protected override bool OnWork(object args)
        {
            StepCount++;
            var result = base.OnWork(args);
            if (result)
            {
                // Null is passed for both arguments, and the item returns the base result whatever
                // the scan does.
                media.Scan(null, null);
                IncStep();
            }

            return result;
        }
    }

    /// <summary>
    /// Sends a file and then registers DestPath through FileOperator.AddReceiveFile on the command
    /// session.
    /// </summary>
    internal class SendFileAddListTransferItem : SendTransferItem
    {
        public SendFileAddListTransferItem(AndroidDevice device, IFileProvider source, string destPath, SyncCompletedHandler completed, object userState) : base(device, source, destPath, completed, userState)
        {
        }

        protected override bool OnWork(object args)
        {
            StepCount++;
            var result = base.OnWork(args);
            if (result)
            {
                var task = FileOperator.AddReceiveFile(CommandSession, DestPath, null);
                // Unlike the media variants, the follow-up outcome replaces the result, so a
                // failed registration fails the whole item.
                result = WaitTaskDone(task);
                IncStep();
            }

            return result;
        }
    }

    /// <summary>
    /// Sends a package file and then requests its install at the chosen location.
    /// </summary>
    internal class SendAppTransferItem : SendTransferItem
    {
        private Protocols.Packets.InstallAppResponse installResult;
		private Protocols.Packets.AppInstallLocation instalLocation;
        private IAsyncTask scanTask;

        public SendAppTransferItem(AndroidDevice device, IFileProvider source, string destPath, Protocols.Packets.AppInstallLocation instalLocation, SyncCompletedHandler completed, object userState) : base(device, source, destPath, completed, userState)
        {
			this.instalLocation = instalLocation;
        }

        /// <summary>
        /// Cancels the install task as well, when one has started, before the base cancel.
        /// </summary>
        public override void Cancel()
        {
            if (scanTask != null)
            {
                scanTask.Cancel();
            }
            base.Cancel();
        }

        protected override bool OnWork(object args)
        {
            var result = base.OnWork(args);
            if (result)
            {
				scanTask = AppOperator.InstallApp(CommandSession, DestPath, instalLocation, OnInstallCompleted);
                // The value ExecuteTask returns is ignored. An install error is instead reported
                // through OnInstallCompleted calling Failed.
                ExecuteTask(scanTask);
            }

            return result;
        }

        /// <summary>
        /// Only response and error states are handled. Any other state leaves installResult null
        /// and the item's state unchanged.
        /// </summary>
        private void OnInstallCompleted(object sender, Protocols.Packets.IQResponseEventArgs e)
        {
            switch (e.State)
            {
                case Protocols.Packets.IQResponseType.response:
                    installResult = e.GetResponse<Protocols.Packets.InstallAppResponse>();
                    break;
                case Protocols.Packets.IQResponseType.error:
                    ErrorCode = e.ErrorCode;
                    ErrorText = e.ErrorText;
                    Failed();
                    break;
            }
        }

        public Protocols.Packets.InstallAppResponse InstallResult
        {
            get { return installResult; }
        }
    }

    /// <summary>
    /// Adds no overrides, so it behaves exactly like SendTransferItem.
    /// </summary>
    internal class ContactIconSendTransferItem : SendTransferItem
    {
        public ContactIconSendTransferItem(AndroidDevice device, IFileProvider source, string destPath, SyncCompletedHandler completed,
            object userState) : base(device, source, destPath, completed, userState)
        {
        }
    }

    /// <summary>
    /// Copies the device file at sourcePath into an IFileConsumer.
    /// </summary>
    internal class ReceiveTransferItem : TransferItem
    {
        protected string sourcePath;
        protected IFileConsumer destStorage;

        public ReceiveTransferItem(AndroidDevice device, string sourcePath, IFileConsumer destStorage, SyncCompletedHandler completed, object userState) : base(device, completed, userState)
        {
            this.sourcePath = sourcePath;
            this.destStorage = destStorage;
        }

        /// <summary>
        /// A local connection reads sourcePath straight from the file system. Otherwise a device
        /// stream is opened for reading.
        /// </summary>
        internal virtual Stream CreateSourceStream()
        {
            if (device.Connection.IsLocalConnection)
            {
                return File.OpenRead(sourcePath);
            }

            return AndroidFileStream.Create(device.SessionMgr, sourcePath, FileStreamAccess.Read, FileOptions.SequentialScan);
        }

        internal virtual Stream CreateDestStream()
        {
            return destStorage.Create(System.IO.FileOptions.SequentialScan);
        }

        /// <summary>
        /// ADB pull is taken only with a session that is not in session and a non-empty sourcePath.
        /// Its result is returned directly, with no time copy and no cleanup.
        /// </summary>
        protected override bool OnWork(object args)
        {
            var session = CommandSession;
            if (device.Connection.IsSupportADB && session != null && !session.InSession && !string.IsNullOrEmpty(sourcePath))
            {
                return ExecuteTask(
                    ADBFileHelper.PullFile(device.Connection.DeviceInfo.PSN, sourcePath, destStorage, true), 1);
            }

            var result = false;

            if (!IsCancelled && session != null)
            {
                try
                {
                    using (var sourceStream = CreateSourceStream())
                    {
                        using (var destStream = CreateDestStream())
                        {
                            var copyTask = StreamHelper.CopyToAsync(sourceStream, destStream);
                            result = ExecuteTask(copyTask);
                        }
                    }

                    // Creation and write times are copied only when the destination is an
                    // IFileInfo, the device still reports the file, and each time passes
                    // CheckIsValidFileTime. This runs whether or not the copy succeeded.
                    var destFile = destStorage as IFileInfo;
                    if (destFile != null)
                    {
                        var mFile = device.FileManager.GetFileInfo(sourcePath);
                        if (mFile != null)
                        {
                            if (mFile.CreationTime.CheckIsValidFileTime())
                            {
                                destFile.CreationTime = mFile.CreationTime;
                            }
                            if (mFile.LastWriteTime.CheckIsValidFileTime())
                            {
                                destFile.LastWriteTime = mFile.LastWriteTime;
                            }
                        }
                    }

                    // The finally block still runs, and it sees the result already set here.
                    return result;
                }
                catch (MobileIOException exp)
                {
                    if (!IsCancelled)
                    {
                        Error = exp;

                        ErrorCode = exp.ErrorCode;
                        ErrorText = exp.Message;
                        Trace.WriteLine("[FileSession] " + ErrorText);

                        // Unlike the send path, receive errors also mark the item failed.
                        Failed();
                    }
                }
                catch (Exception exp)
                {
                    if (!IsCancelled)
                    {
                        ErrorText = exp.Message;
                        Trace.WriteLine("[FileSession] " + ErrorText);

                        Failed();
                    }
                }
                finally
                {
                    // Any unsuccessful outcome here, whether a false copy result or an exception,
                    // removes an existing mutable destination so no partial file is left.
                    if (!result)
                    {
                        var mFile = destStorage as IMutableFileInfo;
                        if (mFile != null && mFile.Exists)
                        {
                            mFile.Delete();
                        }
                    }
                }
            }

            return result;
        }

        public string SourcePath
        {
            get { return sourcePath; }
        }

        public IFileConsumer DestStorage
        {
            get { return destStorage; }
        }
    }

    /// <summary>
    /// Receives a thumbnail of a device media file instead of the file itself.
    /// </summary>
    internal class ReceiveThumbnailItem : ReceiveTransferItem
    {
        private int sourceFileId;
        private MediaType mediaType;
        private Size resolution;

        public ReceiveThumbnailItem(AndroidDevice device, int sourceFileId, string sourcePath, IFileConsumer destStorage, MediaType mediaType, Size resolution,
            SyncCompletedHandler completed, object userState) : base(device, sourcePath, destStorage, completed, userState)
        {
            this.sourceFileId = sourceFileId;
            this.mediaType = mediaType;
            this.resolution = resolution;
        }

        /// <summary>
        /// Looks up the thumbnail by file id, media type and resolution. When the base OnWork takes
        /// the ADB pull branch, this stream is not used, and the file at SourcePath is pulled
        /// instead.
        /// </summary>
        internal override Stream CreateSourceStream()
        {
            return AndroidFileStream.OpenFileThumbnailStream(SessionMgr, sourceFileId, SourcePath, mediaType, resolution);
        }
    }
}
