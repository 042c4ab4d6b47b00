using System;
using System.IO;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	/// <summary>
	/// The Create forms the callers use besides the ones in AndroidFileStream.cs: by access
	/// (FileStreamAccess) instead of by stream mode, and without the timeout or completion
	/// arguments (the device's default timeout, no completion handler).
	/// </summary>
	internal partial class AndroidFileStream {
		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamAccess access, FileOptions options, bool isUriMode, long fileSize, int timeout, SyncCompletedHandler completed, object userState) {
			return Create(sessionMgr, deviceFilePath, ToStreamMode(access), options, isUriMode, fileSize, timeout, completed, userState);
		}

		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamAccess access, FileOptions options) {
			return Create(sessionMgr, deviceFilePath, access, options, AndroidDevice.DefaultTimeout, null, null);
		}

		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, bool isUriMode, long fileSize) {
			return Create(sessionMgr, deviceFilePath, mode, options, isUriMode, fileSize, AndroidDevice.DefaultTimeout, null, null);
		}

		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, FileAction fileAction, long fileSize, int timeout, int mediaId) {
			return Create(sessionMgr, deviceFilePath, mode, options, fileAction, fileSize, timeout, mediaId, null, null);
		}

		/// <summary>
		/// A stream on the given transfer session (CompressionFileStream's app-data session).
		/// </summary>
		protected AndroidFileStream(SessionManager sessionMgr, FileTransferSession session, string deviceFilePath, FileStreamMode mode, FileOptions options, int timeout) {
			if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan) {
				options |= FileOptions.RandomAccess;
			}
			this.sessionMgr = sessionMgr;
			this.filesession = session;
			this.path = deviceFilePath;
			this.mode = mode;
			this.options = options & (FileOptions.RandomAccess | FileOptions.DeleteOnClose | FileOptions.SequentialScan);
			this.timeout = timeout;
			this.id = 0;
		}

		/// <summary>
		/// Asks the phone to open the stream's path on the stream's session (a filestream query,
		/// as CreateStream does in stream mode) and waits for the answer. Throws as CreateStream
		/// does when the phone refuses.
		/// </summary>
		protected void OpenOnSession(long fileSize, SyncCompletedHandler completed, object userState) {
			IQPacketType type = this.mode == FileStreamMode.read ? IQPacketType.get : IQPacketType.set;
			FileStreamMode requested = this.mode;
			FileStreamQuery query = new FileStreamQuery(this.path, requested, this.filesession.RemotePort, fileSize);
			IIQAsyncResult result = this.sessionMgr.Session.SendIQPacket(new IQPacket(type, query), this.OnCreate, completed, userState);
			if (result.WaitDone(this.timeout)) {
				return;
			}
			this.Dispose();
			string errorText = String.Empty;
			int errorCode = 0;
			if (result.Response != null) {
				errorText = result.Response.ErrorText;
				errorCode = result.Response.ErrorCode;
			}
			throw HandleException(requested, this.path, errorCode, errorText);
		}

		/// <summary>
		/// A creating access (Create) makes a new file, any other writing access writes to the
		/// file, and a read-only access reads it.
		/// </summary>
		internal static FileStreamMode ToStreamMode(FileStreamAccess access) {
			if ((access & FileStreamAccess.Create) == FileStreamAccess.Create) {
				return FileStreamMode.create;
			}
			if ((access & FileStreamAccess.Write) == FileStreamAccess.Write) {
				return FileStreamMode.write;
			}
			return FileStreamMode.read;
		}
	}
}
