using System;
using System.IO;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	/// <summary>
	/// A file stream on the phone-side program's app-data channel (port 7869), which carries an
	/// app's data folder packed: reading the path of a data folder gives its packed content, and
	/// what is written to such a path is unpacked into it by the phone.
	/// </summary>
	internal class CompressionFileStream : AndroidFileStream {
		private CompressionFileStream(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, int timeout)
			: base(sessionMgr, sessionMgr.NewAppDataFileSession, deviceFilePath, mode, options, timeout) {
		}

		public static CompressionFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, int timeout, SyncCompletedHandler completed, object userState) {
			CompressionFileStream stream = new CompressionFileStream(sessionMgr, deviceFilePath, mode, options, timeout);
			stream.OpenOnSession(0L, completed, userState);
			return stream;
		}

		public static CompressionFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamAccess access, FileOptions options, int timeout) {
			return Create(sessionMgr, deviceFilePath, ToStreamMode(access), options, timeout, null, null);
		}
	}
}
