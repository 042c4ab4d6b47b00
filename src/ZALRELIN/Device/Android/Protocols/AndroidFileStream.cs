/*
 * Implements a Stream over a file on the phone. Opening a stream picks a transfer session, sends
 * an IQ request on the main session carrying that session's remote port, and waits for the reply;
 * OnCreate then records the length and connects the transfer socket. Reads and writes then go over
 * the transfer socket in one of two ways. In random-access mode every call exchanges a 24-byte
 * DataHeader request and response before the data. In sequential mode a single request covers the
 * rest of the file and later calls move raw bytes. Dispose sends a CloseRequest header and then
 * tears the transfer session down.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Net.Sockets;

namespace ZALRELIN.Device.Android.Protocols {
	// 与手机建立的文件传输数据流
	internal partial class AndroidFileStream : Stream {
		#region struct
		/// <summary>
		/// Values for the header's type field. This class sends only WriteRequest, ReadRequest and
		/// CloseRequest, and accepts only ReadResponse or WriteResponse as the reply to a request.
		/// </summary>
		public enum DataCode : int {
			WriteRequest = 1,
			ReadRequest = 2,
			FlushRequest = 3,
			WriteResponse = 4,
			ReadResponse = 5,
			FlushResponse = 6,
			CloseRequest = 7,
		}

		/// <summary>
		///  Data Error Code
		/// </summary>
		public enum DataErrorCode : int {
			/// <summary>
			///  No Error;
			/// </summary>
			None = 0,
			/// <summary>
			///  Unauthorized Access;
			/// </summary>
			UnauthorizedAccess = 6,
			/// <summary>
			///  Not Enough Space;
			/// </summary>
			NotEnoughSpace = 21,
			/// <summary>
			///  File Too Large;
			/// </summary>
			FileTooLarge = 22,
			/// <summary>
			///  File Does Not Exist
			/// </summary>
			FileDoesNotExist = 24,
		}

		/// <summary>
		/// The 24-byte wire header. buff overlays the whole struct, so copying from buff with
		/// Marshal.Copy gives the bytes to send, and copying back into buff decodes a reply. code
		/// and offset share bytes 16 to 19: the constructor writes code first and then offset, so
		/// the bytes sent carry the offset, and on a reply code reads the first four bytes of that
		/// slot.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = DataHeader.SizeOfDataHeader)]
		public unsafe struct DataHeader {
			public const int SizeOfDataHeader = 24;
			[FieldOffset(0)]
			public int id;              // 文件标识
			[FieldOffset(4)]
			public DataCode type;   // 文件通讯协议类型
			[FieldOffset(8)]
			public long size;               // 进行操作的字节数
			[FieldOffset(16)]
			public Int32 code;              // 执行结果
			[FieldOffset(16)]
			public Int64 offset;        // 文件位置
			[FieldOffset(0)]
			public fixed byte buff[SizeOfDataHeader];


			public DataHeader(int id, DataCode type, long offset, long size) {
				this.id = id;
				this.type = type;
				this.code = 0;
				this.offset = offset;
				this.size = size;
			}
		}

		#endregion

		protected AndroidFileStream(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, bool isUriMode, FileOptions options, int timeout, bool renvatecFileRequest) {
			// Any stream not opened for sequential scan is treated as random access. If a caller
			// passes both flags, sequential wins, because Read and Write test SequentialScan
			// first.
			if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan) {
				options |= FileOptions.RandomAccess;
			}

			this.sessionMgr = sessionMgr;
			this.renvatecFileRequest = renvatecFileRequest;

			// RENVATEC sessions take priority over URI mode, which takes priority over plain file
			// sessions.
			if (renvatecFileRequest) {
				this.filesession = sessionMgr.NewRENVATECFileSession;
			}
			else if (isUriMode) {
				this.filesession = sessionMgr.NewUriFileSession;
			}
			else {
				this.filesession = sessionMgr.NewFileSession;
			}

			this.path = deviceFilePath;
			this.mode = mode;
			// Only three flags are kept. For example, SequentialScan|WriteThrough becomes
			// SequentialScan, and None becomes RandomAccess.
			this.options = options & (FileOptions.RandomAccess | FileOptions.DeleteOnClose | FileOptions.SequentialScan);
			this.timeout = timeout;
			// The id stays 0 and is written into every header this stream sends.
			this.id = 0;
		}

		#region construct
		/// <summary>
		/// Forwards with URI mode off and a file size of 0.
		/// </summary>
		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamAccess mode, FileOptions options, int timeout, SyncCompletedHandler completed, object userState) {
			return Create(sessionMgr, deviceFilePath, mode, options, false, 0L, timeout, completed, userState);
		}

		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, bool isUriMode, long fileSize, int timeout, SyncCompletedHandler completed, object userState) {
			// The shared static lock serializes stream creation across all sessions that go
			// through this path and GetStream.
			lock (syncObject) {
				return CreateStream(sessionMgr, deviceFilePath, mode, options, isUriMode, fileSize, timeout, completed, userState);
			}
		}

		/// <summary>
		/// This opens an RENVATEC media stream for writing. hasWriteRequest is set, so Write sends data
		/// at once without a WriteRequest header. WaitDone has no timeout here.
		/// </summary>
		public static AndroidFileStream Create(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, FileAction fileAction, long fileSize, int timeout, int mediaId, SyncCompletedHandler completed, object userState) {
			AndroidFileStream stream = new AndroidFileStream(sessionMgr, deviceFilePath, mode, false, options, timeout, true);

			// Any mode other than read sends a set packet; read sends a get packet.
			IQPacketType type = IQPacketType.get;
			if (mode != FileStreamMode.read) {
				type = IQPacketType.set;
			}

			IIQAsyncResult result = sessionMgr.Session.SendIQPacket(new IQPacket(type
							, new RENVATECFileStreamQuery(FileAction.initmms, fileSize, mediaId)
							), stream.OnCreate, completed, userState);
			// WaitDone is called without a timeout here, so this blocks until the request
			// finishes.
			if (result.WaitDone()) {
				stream.hasWriteRequest = true;
				return stream;
			}

			// The stream is disposed before throwing, so its transfer session is removed and
			// disconnected.
			stream.Dispose();
			if (result != null && result.Response!=null) {
				throw new AndroidFileStreamException("Create file stream Exception: " + result.Response.ErrorText, result.Response.ErrorCode);
			}
			else {
				throw new AndroidFileStreamException("Create file stream Exception");
			}
		}

		/// <summary>
		/// Opens a read-only, sequential stream with a 20000 timeout. Passing false means a plain
		/// file session is used, not a RENVATEC session.
		/// </summary>
		public static AndroidFileStream OpenRENVATECAttachmentStream(SessionManager sessionMgr, int renvatecId) {
			RENVATECFileStreamQuery query = new RENVATECFileStreamQuery(renvatecId, FileAction.mmspart);
			return GetStream(sessionMgr, query, 20000, false);
		}

		private static AndroidFileStream OpenFileThumbnailStream(SessionManager sessionMgr, int mediaId, string filePath, ThumbnailType thumbnailType, Size resolution) {
			MediaThumbnailQuery query = new MediaThumbnailQuery(mediaId, filePath, thumbnailType, resolution.Width, resolution.Height);
			return GetStream(sessionMgr, query, 20000, false);
		}

		/// <summary>
		/// Maps the media type to a thumbnail type; any value other than audio, video or image
		/// requests ThumbnailType.none.
		/// </summary>
		public static AndroidFileStream OpenFileThumbnailStream(SessionManager sessionMgr, int mediaId, string filePath, MediaType mediaType, Size resolution) {
			ThumbnailType thumbnailType;
			switch (mediaType) {
				case MediaType.audio:
					thumbnailType = ThumbnailType.audio;
					break;
				case MediaType.video:
					thumbnailType = ThumbnailType.video;
					break;
				case MediaType.image:
					thumbnailType = ThumbnailType.image;
					break;
				default:
					thumbnailType = ThumbnailType.none;
					break;
			}
			return OpenFileThumbnailStream(sessionMgr, mediaId, filePath, thumbnailType, resolution);
		}

		private static AndroidFileStream GetStream(SessionManager sessionMgr, FileStreamQuery query, int timeout, bool isRenvatec) {
			lock (syncObject) {
				AndroidFileStream stream = new AndroidFileStream(sessionMgr, query.path, FileStreamMode.read, false, FileOptions.SequentialScan, timeout, isRenvatec);
				// The query carries the new transfer session's remote port so that the reply data
				// can be tied to this stream's socket.
				query.port = stream.filesession.RemotePort;

				IIQAsyncResult result = sessionMgr.Session.SendIQPacket(IQPacketType.get, query, stream.OnCreate, null, null);
				if (result.WaitDone(timeout)) {
					return stream;
				}
				
				stream.Dispose();
				if (result != null) {
					// A request that timed out is cancelled before the exception is thrown.
					if (!((IAsyncTask)result).IsCompleted) {
						result.Cancel();
					}
					if (result.Response != null) {
						throw new AndroidFileStreamException("get file stream Exception: " + result.Response.ErrorText, result.Response.ErrorCode);
					}
				}
				throw new AndroidFileStreamException("get file stream Exception");
			}
		}

		// 与手机建立起操作文件流
		private static AndroidFileStream CreateStream(SessionManager sessionMgr, string deviceFilePath, FileStreamMode mode, FileOptions options, bool isUriMode, long fileSize, int timeout, SyncCompletedHandler completed, object userState) {
			AndroidFileStream stream = new AndroidFileStream(sessionMgr, deviceFilePath, mode, isUriMode, options, timeout, false);

			IQPacketType type = IQPacketType.get;
			if (mode != FileStreamMode.read) {
				type = IQPacketType.set;
			}

			IIQAsyncResult result;
			// The direct stream protocol is used only for non-URI paths on a manager that supports
			// it. In that case OnCreate connects the socket, and the stream keeps the options
			// chosen by the constructor.
			if (!isUriMode && sessionMgr.supportStreamMode) {
				FileStreamQuery query = new FileStreamQuery(deviceFilePath, mode, stream.filesession.RemotePort, fileSize);
				result = sessionMgr.Session.SendIQPacket(new IQPacket(type, query), stream.OnCreate, completed, userState);
				if (result.WaitDone(timeout))
					return stream;
			}
			else {
				// In the older transfer path, reads send ReceiveFileQuery. Because of
				// short-circuiting, the socket is connected before the reply is awaited, and
				// WaitDone is skipped if Connect fails.
				if (mode == FileStreamMode.read) {
					result = sessionMgr.Session.SendIQPacket(new IQPacket(type, new ReceiveFileQuery(deviceFilePath, stream.filesession.RemotePort)), stream.OnCreate, completed, userState);
					if (stream.filesession.Connect() && result.WaitDone(timeout)) {
						// These streams are forced to sequential mode, and both request flags are
						// set, so Read and Write never send request headers and only move raw
						// bytes.
						stream.options |= FileOptions.SequentialScan;
						stream.options &= ~FileOptions.RandomAccess;

						stream.hasWriteRequest = stream.hasReadRequest = true;
						return stream;
					}
				}
				else {
					// Writes first ask the phone to create the file, with no callback. Only if
					// that succeeds is SendFileQuery sent with the size and port.
					result = sessionMgr.Session.SendIQPacket(new IQPacket(type, new CreateFileQuery(deviceFilePath, false)), null, null, userState);

					if (result.WaitDone(timeout)) {
						result = sessionMgr.Session.SendIQPacket(new IQPacket(type, new SendFileQuery(deviceFilePath, fileSize, stream.filesession.RemotePort)), stream.OnCreate, completed, userState);

						if (stream.filesession.Connect() && result.WaitDone(timeout)) {
							stream.options |= FileOptions.SequentialScan;
							stream.options &= ~FileOptions.RandomAccess;

							stream.hasWriteRequest = stream.hasReadRequest = true;
							return stream;
						}
					}
				}
			}

			stream.Dispose();

			// With no response, the code stays 0. HandleException then falls to its default
			// branch: MobileFileCreateException in create mode, and file-not-found otherwise.
			string errorText=String.Empty;
			int errorCode = 0;
			if (result != null && result.Response != null) {
				errorText = result.Response.ErrorText;
				errorCode = result.Response.ErrorCode;
			}
			throw HandleException(mode, deviceFilePath, errorCode, errorText);
		}

		/// <summary>
		/// Turns a phone error code into an exception. For example, 21 gives
		/// MobileNotEnoughSpaceException. Code 6 (UnauthorizedAccess) has no case, so it takes the
		/// default branch like any unknown code.
		/// </summary>
		private static Exception HandleException(FileStreamMode mode, string filePath, Int32 errorCode, string errorText) {
			switch ((DataErrorCode)errorCode) {
				case DataErrorCode.NotEnoughSpace:
					return new MobileNotEnoughSpaceException();
				case DataErrorCode.FileTooLarge:
					return new MobileFileTooLargeException();
				case DataErrorCode.FileDoesNotExist:
					return new MobileFileNotFoundException();
				default:
					string m = string.Format("Could not create file {0}", filePath);
					if (mode == FileStreamMode.create) {
						return new MobileFileCreateException(m + Environment.NewLine + errorText, errorCode);
					}
					else {
						return new MobileFileNotFoundException();
					}
			}
		}
		#endregion

		#region network
		/// <summary>
		/// Runs as the IQ reply callback. Only a successful reply with a ReceiveFileResponse sets
		/// the length and connects. Every failure sets mode to 0, which makes CanRead, CanWrite and
		/// CanSeek false.
		/// </summary>
		private void OnCreate(object sender, IQResponseEventArgs e) {
			if (e.State == IQResponseType.response) {
				ReceiveFileResponse receiveFileResponse = e.GetResponse<ReceiveFileResponse>();
				if (receiveFileResponse != null) {
					length = receiveFileResponse.length;
					// A failed connect is reported by turning the reply into an error with a
					// message.
					if (!filesession.TryConnect(2, 1000)) {
						e.State = IQResponseType.error;
						e.ErrorText = "File transport connect failure.";
						mode = 0;
					}
				}
				else {
					mode = 0;
				}
			}
			else {
				mode = 0;
			}
		}

		public void Close(int timeout) {
			// Only checks that timeout is -1 or more, then closes through the base Stream, which
			// ends in Dispose.
			if (timeout < -1) {
				throw new ArgumentOutOfRangeException("timeout");
			}
			base.Close();
		}

		protected override void Dispose(bool disposing) {
			// The cleanup flag makes the teardown run once, even if Dispose is called again or
			// from both Close and the finalizer path.
			if (!cleanup) {
				cleanup = true;

				// The CloseRequest header must be sent while the socket is still connected, so it
				// comes before DisConnect.
				CloseSession();
				sessionMgr.RemoveTransferSession(filesession);
				filesession.DisConnect();
				filesession.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region prop

		#region Stream

		public override bool CanRead {
			get {
				return filesession.IsConnected && (mode & FileStreamMode.read) == FileStreamMode.read;
			}
		}

		public override bool CanWrite {
			get {
				return filesession.IsConnected && (mode & FileStreamMode.write) == FileStreamMode.write;
			}
		}

		public override bool CanSeek {
			get {
				// Only connected, open, random-access streams can seek; sequential streams cannot.
				return filesession.IsConnected && mode != 0 && (options & FileOptions.RandomAccess) == FileOptions.RandomAccess;
			}
		}

		public override int ReadTimeout {
			get {
				// Reports the transfer socket's receive timeout when a TcpClient exists, and the
				// base value otherwise.
				TcpClient socket = filesession.TcpClient;
				return socket != null ? socket.ReceiveTimeout : base.ReadTimeout;
			}
			set {
				base.ReadTimeout = value;

				TcpClient socket = filesession.TcpClient;
				if (socket != null) {
					socket.ReceiveTimeout = value;
				}
			}
		}

		public override int WriteTimeout {
			get {
				TcpClient socket = filesession.TcpClient;
				return socket != null ? socket.SendTimeout : base.WriteTimeout;
			}
			set {
				base.WriteTimeout = value;

				TcpClient socket = filesession.TcpClient;
				if (socket != null) {
					socket.SendTimeout = value;
				}
			}
		}

		public override long Position {
			get {
				return position;
			}
			set {
				Seek(value, SeekOrigin.Begin);
			}
		}

		public override long Length {
			get {
				return this.length;
			}
		}

		public override bool CanTimeout {
			get {
				return true;
			}
		}

		/// <summary>
		/// Only moves the local position; nothing is sent. The next random-access Read or Write
		/// carries the position in its header.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin) {
			if (!CanSeek) {
				throw new InvalidOperationException("This stream not support seek");
			}
			long p = position;
			switch (origin) {
				case SeekOrigin.Begin:
					p = offset;
					break;
				case SeekOrigin.Current:
					p += offset;
					break;
				case SeekOrigin.End:
					p = length + offset;
					break;
			}
			// Clamps the position. For example, with length 100, Seek(30, End) gives 130: a
			// read-only stream is clamped to 100, while a writable stream keeps 130.
			if (p < 0) {
				p = 0;
			}
			else if (p > length) {
				if (!CanWrite) {
					p = length;
				}
			}
			this.position = p;
			return position;
		}

		private unsafe void CloseSession() {
			if (filesession.IsConnected) {
				System.IO.Stream stream = filesession.Stream;

				DataHeader header = new DataHeader(this.id, DataCode.CloseRequest, 0, 0);
				// The header is serialized by copying its 24 bytes out through the buff pointer.
				byte* p = header.buff;
				byte[] headerBytes = new byte[DataHeader.SizeOfDataHeader];
				Marshal.Copy((IntPtr)p, headerBytes, 0, headerBytes.Length);
				stream.Write(headerBytes, 0, headerBytes.Length);
				stream.Flush();
			}
		}

		/// <summary>
		/// Sends a ReadRequest for expectLength bytes at the current position, then reads back
		/// exactly one 24-byte header. It returns the size the phone granted, throws on a bad
		/// reply, and returns -1 if the socket is not connected.
		/// </summary>
		private unsafe long RequestRead(long expectLength) {
			if (filesession.IsConnected) {
				System.IO.Stream stream = filesession.Stream;

				DataHeader header = new DataHeader(this.id, DataCode.ReadRequest, this.position, expectLength);
				byte* p = header.buff;
				byte[] headerBytes = new byte[DataHeader.SizeOfDataHeader];

				Marshal.Copy((IntPtr)p, headerBytes, 0, headerBytes.Length);
				stream.Write(headerBytes, 0, headerBytes.Length);
				stream.Flush();

				// Loops until the full 24-byte reply header arrives or the stream ends, since one
				// socket read may return fewer bytes.
				int readCount = 0;
				do {
					int c = stream.Read(headerBytes, readCount, headerBytes.Length - readCount);
					if (c <= 0)
						break;
					readCount += c;
				} while (readCount < headerBytes.Length);
				
				Marshal.Copy(headerBytes, 0, (IntPtr)p, headerBytes.Length);
				if (expectLength <= 0) {
					expectLength = header.size;
				}

				// Only a ReadResponse with code 0 is accepted.
				if (header.type == DataCode.ReadResponse && header.code == 0) {
					return header.size;
				}
				else {
					throw new MobileIOException(string.Format("Read stream exception: code = {0}", header.code));
				}
			}
			return -1;
		}

		private int RandomRead(byte[] buf, int offset, int count) {
			// Limits the request to the bytes left. For example, with length 100, position 90 and
			// count 32, it asks for 10; if the phone grants 10, it reads 10 bytes.
			count = (int)Math.Min(count, length - position);
			int resize = (int)RequestRead(count);
			if (resize > 0) {
				// A grant larger than the request would overflow the caller's range, so it is
				// refused. A grant of 0 returns 0 without reading.
				if (resize <= count) {
					resize = ReadData(buf, offset, count, resize);
				}
				else {
					throw new MobileIOException(string.Format("Read stream exception: expect size {0} actual {1}", count, resize));
				}
			}
			return resize;
		}

		/// <summary>
		/// Reads until resize bytes have arrived or the socket ends, and returns the number of
		/// bytes actually received.
		/// </summary>
		private int ReadData(byte[] buf, int offset, int expect, int resize) {
			System.IO.Stream stream = filesession.Stream;

			int readCount = 0;
			while (readCount < resize) {
				int c = stream.Read(buf, offset + readCount, resize - readCount);
				if (c <= 0)
					break;
				readCount += c;
			}

			// The position advances by the granted size resize.
			position += resize;

			return readCount;
		}

		// 从手机文件系统读取数据到流中。
		public override int Read(byte[] buf, int offset, int count) {
			// At or past the end, it returns 0 without touching the network.
			if (position >= length) {
				return 0;
			}

			if (filesession.IsConnected) {
				int read = 0;
				if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan) {
					read = RandomRead(buf, offset, count);
				}
				else {
					// In sequential mode, the first Read sends one request for the whole rest of
					// the file. Later reads only pull raw bytes.
					if (!hasReadRequest) {
						hasReadRequest = (RequestRead(length - position) >= 0);
					}

					if (hasReadRequest) {
						// The count is clamped to the bytes remaining, so a sequential read never
						// asks for more than the file holds.
						count = (int)Math.Min(count, length - position);
						read = ReadData(buf, offset, count, count);
					}
				}
				return read;
			}
			throw new ObjectDisposedException(this.path);
		}

		// 更新流缓冲区中的数据到文件。
		public override void Flush() {
			// Flushes only the transfer socket's stream; nothing is sent to the phone.
			if (filesession.IsConnected) {
				System.IO.Stream stream = filesession.Stream;
				stream.Flush();
			}
		}

		/// <summary>
		/// Sends a WriteRequest header for expectLength bytes at the current position and reads the
		/// 24-byte reply. It returns true only for a WriteResponse with code 0 and otherwise
		/// throws.
		/// </summary>
		private unsafe bool RequestWrite(long expectLength) {
			System.IO.Stream stream = filesession.Stream;

			DataHeader header = new DataHeader(this.id, DataCode.WriteRequest, this.position, expectLength);

			byte* p = header.buff;
			byte[] headerBytes = new byte[DataHeader.SizeOfDataHeader];
			Marshal.Copy((IntPtr)p, headerBytes, 0, headerBytes.Length);

			stream.Write(headerBytes, 0, headerBytes.Length);
			stream.Flush();

			int readCount = 0;
			do {
				int c = stream.Read(headerBytes, readCount, headerBytes.Length - readCount);
				if (c <= 0)
					break;
				readCount += c;
			} while (readCount < headerBytes.Length);

			Marshal.Copy(headerBytes, 0, (IntPtr)p, headerBytes.Length);

			bool writable = header.type == DataCode.WriteResponse && header.code == 0;
			if (!writable) {
				string m = string.Format("Write stream exception: code = {0}", header.code);
				// The phone's code goes through HandleException in write mode. For example, 21
				// becomes MobileNotEnoughSpaceException.
				throw HandleException(FileStreamMode.write, path, header.code, m);
			}
			return writable;
		}

		/// <summary>
		/// Writes the bytes, advances the position by count, and flushes after every call.
		/// </summary>
		public void WriteData(byte[] buf, int offset, int count) {
			System.IO.Stream stream = filesession.Stream;

			stream.Write(buf, offset, count);
			this.position += count;
			stream.Flush();
		}

		// 将流中的数据写入文件。
		public override void Write(byte[] buf, int offset, int count) {
			// A count of zero or less is ignored, even on a closed stream.
			if (count <= 0) {
				return;
			}

			if (filesession.IsConnected) {
				if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan) {
					// Random-access writes pay one request/response header exchange per call.
					if (RequestWrite(count)) {
						WriteData(buf, offset, count);
						return;
					}
				}
				else {
					if (!hasWriteRequest) {
						// The first sequential write announces length minus position. Any
						// SetLength call must come before it if the new size is to be part of that
						// request.
						hasWriteRequest = RequestWrite(length - position);
					}

					if (hasWriteRequest) {
						WriteData(buf, offset, count);
						return;
					}
				}
			}
			else {
				throw new MobileIOException("Stream has been Closed.");
			}
		}

		// 更新文件的长度
		public override void SetLength(long value) {
			// 如果只读，则设置预期长度无效；
			if (!this.CanWrite) {
				throw new InvalidOperationException();
			}
			// Changes only the local length and sends nothing. If the position is beyond the new
			// length, it is pulled back to it.
			this.length = value;
			if (this.position > this.length) {
				this.position = this.length;
			}
		}
		#endregion

		public int Timeout {
			get {
				return timeout;
			}
			set {
				this.timeout = value;
			}
		}
		#endregion

		private SessionManager sessionMgr;
		private FileTransferSession filesession;
		private string path;                            // 文件路径
		private FileStreamMode mode;    // 访问模式
		private FileOptions options;    // 存取方式
		/// <summary>
		/// Stays 0 in this class and goes into every header.
		/// </summary>
		private int id;                                 // 服务器端代表此文件流的唯一标识
		private int timeout = 60000;    // 传输超时
		private long position;                  // 位置
		private long length;                    // 文件长度
		private bool cleanup;
		/// <summary>
		/// Set once a sequential request has been granted, so later calls skip the header exchange.
		/// </summary>
		private bool hasReadRequest, hasWriteRequest, renvatecFileRequest;
		/// <summary>
		/// A static lock, so creation is serialized across all instances.
		/// </summary>
		private static object syncObject = new object();
	}

	//手机文件访问错误
	public class AndroidFileStreamException : IOException {
		/// <summary>
		/// Carries the phone's error code. The message-only constructor leaves it at 0.
		/// </summary>
		public AndroidFileStreamException(string message, int errorCode)
			: base(message) {
			this.errorCode = errorCode;
		}

		public AndroidFileStreamException(string message)
			: base(message) {
		}

		public int ErrorCode {
			get { return errorCode; }
		}

		private int errorCode;
	}
}
