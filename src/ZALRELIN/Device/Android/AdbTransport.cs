/*
 * Implements the client side of the ADB server's TCP protocol. A request is a 4-hex-digit length
 * followed by the command, and the reply starts with a 4-byte status optionally followed by a
 * length-prefixed message. Connect opens the socket, optionally checks the server version, kills
 * an old server or launches a new one as needed, and can switch the connection to a device
 * transport. After that, SendRequest, ReadResponse and ReadAndDump drive single exchanges over the
 * one stream. Error lines collect in an output buffer that callers read through Output. Cancel
 * sets a permanent flag and closes the socket to break blocking reads.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;

using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// TCP client used by ADB java part.
    /// </summary>
    internal class ADBTransport : IDisposable
    {
        /// <summary>
        /// Lowest server version Connect accepts; a server reporting a smaller value is killed and
        /// the connection retried.
        /// </summary>
        const int expertAdbServerVersion = 31;
        /// <summary>
        /// Static and therefore shared by all transports: it holds the last version parsed from any
        /// host:version reply, and stays 0 until one is parsed.
        /// </summary>
        internal static int AdbServerVersion = 0;

        static readonly Encoding DefaultEncoding = Encoding.UTF8;
        static readonly byte[] OKAY = new byte[4] { 0x4F, 0x4B, 0x41, 0x59 }; // "OKAY"

        /// <summary>
        /// Replaced by each ConnectInternal call and set to null by Close, so both are null between
        /// connections.
        /// </summary>
        Socket socket = null;
        string deviceSn;
        /// <summary>
        /// Set only by Cancel and never cleared, so a cancelled transport refuses every later
        /// request and connection attempt.
        /// </summary>
        bool isCancelled = false;
		/// <summary>
		/// Set by Connect on success; until then AdbTrace writes nothing, so handshake traffic is
		/// not traced.
		/// </summary>
		bool isConnected = false;

		NetworkStream stream = null;
		/// <summary>
		/// Collects every ErrorTrace line until ClearOutput is called; ADBTransportTask appends it
		/// to its error text and result.
		/// </summary>
		StringBuilder output = null;
		/// <summary>
		/// Overwritten by every InternalReadResponse call, so the Response property always returns
		/// the most recent reply.
		/// </summary>
		AdbResponse response;
		IPEndPoint host = new IPEndPoint(IPAddress.Loopback, 5037);//127.0.0.1:5037
		Encoding encoding = ADBTransport.DefaultEncoding;

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ADBTransport"/> class.
		/// </summary>
		/// <param name="deviceSn">The device SN.</param>
		public ADBTransport(string deviceSn)
		{
			this.deviceSn = deviceSn;
            output = new StringBuilder();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ADBTransport"/> class.
		/// </summary>
		/// <param name="deviceSn">The device SN.</param>
		/// <param name="host">The host.</param>
		public ADBTransport(string deviceSn, IPEndPoint host)
            : this(deviceSn)
        {
			this.host = host;
		}

		/// <summary>
		/// Both the finalizer and Dispose() end up in Close, which is the only cleanup this class
		/// performs.
		/// </summary>
		~ADBTransport()
		{
			Dispose(false);
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// The disposing flag is ignored: managed and finalizer paths both just close the stream
		/// and socket.
		/// </summary>
		public void Dispose(bool disposing)
		{
			Close();
		}

		public void Close()
        {
			#region Stream
			// Each field is copied to a local and set to null before it is closed, so a second
			// Close call finds null and does nothing.
			NetworkStream currentStream = stream;
			if (currentStream != null)
			{
				stream = null;
				currentStream.Close();
			}
			#endregion
			#region Socket
			Socket currentSocket = socket;
			if (currentSocket != null)
			{
				socket = null;

				// Errors while closing the socket are swallowed so Close never throws during
				// Dispose or Cancel.
				try
				{
					currentSocket.Close();
				}
				catch
				{
				}
			}
			#endregion
		}

		public void Cancel()
		{
			isCancelled = true;

			// Closing the stream and socket makes any read blocked in another thread fail right
			// away, instead of waiting up to the 60-second read timeout.
			Close();//if we can, interrupt timeout wait
		}

		#region private

		bool ConnectInternal()
		{
			try
			{
				// Any previous connection is closed first, so one transport holds at most one
				// socket at a time.
				Close();
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				socket.Connect(host);
                stream = new NetworkStream(socket);
                // A read that gets no data for 60000 ms (60 seconds) fails instead of blocking
                // forever.
                stream.ReadTimeout = 60000;
                return true;
            }
			catch (SocketException ex)
			{
				Loger.Write("cannot connect to daemon", ex);
				// The exception is logged and rethrown. The method never returns false, and
				// Connect relies on catching this SocketException to decide whether to launch the
				// server.
				throw;
			}
		}
        #endregion

        public void AdbTrace(string message, bool send)
        {
			bool writeTrace; LogLevel level;
			// With the ADB log setting on, traces go to the console-level log; otherwise they are
			// written only when debug logging is enabled.
			if (BaseConfig.Instance.Logger.AdbLog)
			{
				writeTrace = true; level = LogLevel.InfoConsole;
			}
			else
			{
				writeTrace = Loger.Contain(LogLevel.LogDebug); level = LogLevel.LogDebug;
			}
            if (writeTrace && isConnected)
            {
                Loger.Write("adb:", level);
                if (send)
                {
                    Loger.Write("> ", level);
                }
                else
                {
                    Loger.Write("< ", level);
                }
				Loger.WriteLine(message, level);
			}
        }

        public void ErrorTrace(string message)
        {
			// The message goes both to the error log and to the per-transport output buffer that
			// callers read through Output.
			output.AppendLine(message);
			Loger.WriteLine(message, LogLevel.Error);
		}

        /// <summary>
        /// Connects to the specific device
        /// </summary>
        /// <param name="checkVersion"></param>
        /// <param name="needSwitch"></param>
        /// <returns></returns>
        public bool Connect(IAsyncTaskExecution parentTask, bool checkVersion, bool needSwitch)
        {
            bool connected = false;
            isConnected = false;
            // Despite its name, true means a server launch is still allowed; it is cleared after
            // the first launch, so the server is started at most once per Connect call.
            bool triedLaunch = true;
            // Retries until connected, until this transport or the parent task is cancelled, or
            // until a branch returns or breaks.
            while (!this.isCancelled && !(parentTask != null && parentTask.IsCancelled) && !connected)
            {
                try
                {
                    if (ConnectInternal())
                    {
                        if (checkVersion)
                        {
                            // The version request is made on a fresh host connection, which is
                            // closed straight after the reply is read.
                            AdbResponse resp = RequestAndGetResponse("host:version", true);
                            Close();
                            if (resp.Status == AdbResponseStatus.OKAY)
                            {
                                int adbServerVersion;
                                // The reply message is hex, e.g. "001f" parses to 31, which meets
                                // the minimum and leads to a fresh connection.
                                if (int.TryParse(resp.Message, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out adbServerVersion))
                                {
                                    AdbServerVersion = adbServerVersion;
                                    if (adbServerVersion >= ADBTransport.expertAdbServerVersion)
                                    {
                                        // The version exchange used up the first socket, so a new
                                        // one is opened for the caller's real requests.
                                        isConnected = connected = ConnectInternal();
                                        if (connected)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //The current running server is too old; we need to kill it.
                                        Loger.WriteLine("adb server is out of date.  killing...", LogLevel.InfoConsole);
                                        // After a successful kill the loop waits one second and
                                        // retries. The retry finds no server, gets a
                                        // SocketException and moves to the launch branch.
                                        if (SendHostKillRequests())
                                        {
                                            //success.
                                            if (parentTask != null)
                                            {
                                                parentTask.Sleep(1000);
                                            }
                                            else
                                            {
                                                AsyncTask.ThreadSleep(1000);
                                            }//1 秒之后再进行重试操作
                                        }
                                        else
                                        {
                                            //failure.
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    //parsing the version failed.
                                    Loger.WriteLine("Invalid adb server version. killing...", LogLevel.InfoConsole);
                                    if (SendHostKillRequests())
                                    {
                                        //success.
                                        if (parentTask != null)
                                        {
                                            parentTask.Sleep(1000);
                                        }
                                        else
                                        {
                                            AsyncTask.ThreadSleep(1000);
                                        }//1 秒之后再进行重试操作
                                    }
                                    else
                                    {
                                        //failure.
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                //the version request failed.
                                return false;
                            }
                        }
                        else
                        {
                            isConnected = connected = true;
                            break;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    ErrorTrace("connect to daemon error. " + ex.Message);
                    Loger.WriteLine(string.Format("* daemon not running. starting it now on port {0}", host.Port), LogLevel.InfoConsole);
                    // The first connection failure kills any adb process, starts the server and
                    // waits two seconds before retrying; a second failure ends the loop
                    // unconnected.
                    if (triedLaunch)
                    {
                        AdbHelper.KillADBProcess();
                        triedLaunch = false;
                        LaunchServer(parentTask);
                        if (parentTask != null)
                        {
                            parentTask.Sleep(2000);
                        }
                        else
                        {
                            AsyncTask.ThreadSleep(2000);
                        }
                    }
                    else
                    {
                        //launching the server ourselve failed. no retrial
                        break;
                    }
                }
            }

            // With needSwitch, the connection is bound to the device before it is returned; if
            // binding fails the socket is closed and false is returned.
            if (connected && needSwitch && !SwitchSocketTransport())
            {
                Close();
                connected = false;
            }

            return connected;
        }

        public static bool LaunchServer(IAsyncTaskExecution parentTask)
        {
            string adbPath = BaseConfig.Instance.Drivers.ADBPath;

            // If the configured adb path does not exist, only the file name is kept, e.g.
            // tools\adb.exe becomes adb.exe, and the process start resolves it from the search
            // path.
            var fi = new FileInfo(adbPath);
            if (!fi.Exists)
            {
                //If we can not locate adb.exe
                adbPath = fi.Name;//use regsvc path
            }

            return LaunchServer(parentTask, adbPath);
        }

        public static bool LaunchServer(IAsyncTaskExecution parentTask, string adbPath)
        {
            var task = new LaunchAdbServerTask(adbPath, null, null);

            bool ret = false;
            // Without a parent task the launch task is started directly with Start(true);
            // otherwise it runs through the parent's ExecuteTask. Either way only the returned
            // flag is checked.
            if (parentTask == null)
            {
                ret = task.Start(true);
            }
            else
            {
                ret = parentTask.ExecuteTask(task);
            }

            if (ret)
            {
                Loger.WriteLine("* daemon started successfully", LogLevel.InfoConsole);
            }
            else
            {
                Loger.WriteLine("* failed to start daemon *", LogLevel.Error);
            }
            return ret;
        }

        public bool SendHostKillRequests()
        {
            bool success = false;
            // The commands are tried in this order, stopping at the first one counted as
            // successful.
            string[] hostKillCmds = new[] { "host:kill", "host:sjk-kill", "host:wdj-kill", "host:kill_wdj", "host:close", "host:exit", "host:nd-kill" };
            foreach (var cmd in hostKillCmds)
            {
                success = HostKillInternal(cmd);
                if (success) break;
            }

            return success;
        }

        private bool HostKillInternal(string cmd)
        {
            bool success = false;
            // Each attempt uses its own connection. If no server is listening, ConnectInternal's
            // SocketException propagates to the caller.
            if (ConnectInternal())
            {
                if (SendRequest(cmd))
                {
                    try
                    {
                        var response = ReadResponse(false, true);
                        success = response.Status == AdbResponseStatus.OKAY;
                    }
                    catch (IOException)
                    {
                        // This can happen if the ADB server kills itself faster than it
                        // can issue a reply.
                        success = true;
                    }
                }
                // The connection is closed whatever the outcome, so the next kill command or the
                // later reconnect starts from a clean socket.
                Close();
            }
            return success;
        }

        public bool SwitchSocketTransport()
        {
            bool success = false;
            string tCmd;
            if (!string.IsNullOrEmpty(deviceSn))
            {
                // With a serial the connection is bound to that device; with a null or empty
                // serial the server picks any attached device.
                tCmd = string.Format("host:transport:{0}", deviceSn);
            }
            else
            {
                tCmd = "host:transport-any";
            }
            if (SendRequest(tCmd))
            {
                var response = ReadResponse(false, true);
                if (response.Status == AdbResponseStatus.OKAY)
                {
                    // success is set only when the reply status is OKAY; every other status leaves
                    // it false.
                    success = response.Status == AdbResponseStatus.OKAY;
                }
            }

            return success;
        }

        private AdbResponse RequestAndGetResponse(string cmd, bool hasResponseMsg)
        {
            // encode the command
            if (SendRequest(cmd))
            {
                // read the response
                return ReadResponse(hasResponseMsg, true);
            }
            // A failed write produces a Failure response instead of an exception, so the caller
            // checks Status in both cases.
            return new AdbResponse(AdbResponseStatus.Failure, "write failure during connection.");
        }

        public bool SendRequest(string cmd)
        {
            // Once cancelled, nothing is written and false is returned.
            if (this.isCancelled)
            {
                return false;
            }

            bool success = false;
            AdbTrace(cmd, true);
            // Framing example: "host:version" is 12 bytes, so the bytes sent are "000c" followed
            // by the command.
            var buf = FormAdbRequest(cmd);
            try
            {
                success = this.writex(buf, 0, buf.Length);
                Flush();
            }
            catch (SocketException)
            {
                // Only SocketException is caught here; other stream exceptions reach the caller.
                ErrorTrace("write failure during connection");
            }
            return success;
        }

        public AdbResponse ReadResponse(bool hasResponseMsg, bool trace = true)
        {
            var resp = InternalReadResponse(hasResponseMsg, trace);

            return resp;
        }

        public void ClearOutput()
        {
            // Empties the error buffer so Output and the task's error text reflect only later
            // exchanges.
            output.Length = 0;
        }

        public bool ReadAndDump(NewLineHandler newlineHandler)
        {
            if (this.isCancelled)
            {
                return false;
            }

            // The status is read first; the rest of the stream is then read as text lines until
            // end of stream or cancellation.
            this.response = ReadResponse(false, true);
            bool ret =  this.response.Status == AdbResponseStatus.OKAY;

            var sb = new StringBuilder();
            StreamReader reader = new StreamReader(this.stream);
            string line;
            while (!IsCancelled && (line = reader.ReadLine()) != null)
            {
                // Lines are joined with no separator, so the stored message is one unbroken string
                // for the keyword checks below.
                sb.Append(line);
                if (newlineHandler != null)
                {
                    newlineHandler(line);
                }
                AdbTrace(line, false);
            }
            this.response.Message = sb.ToString();

            //根据反馈信息而修改返回值
            if (ret && !string.IsNullOrEmpty(this.response.Message))
            {
                if (this.response.Message.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ret = false;
                }
                else if (this.response.Message.IndexOf("failed", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ret = false;
                }
                else if (this.response.Message.IndexOf("failure", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ret = false;
                }
                else if (this.response.Message.IndexOf("invalid option", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ret = false;
                }
            }

            return ret;
        }

        #region private
        private AdbResponse InternalReadResponse(bool readDiagString, bool trace)
        {
            // A new response object replaces the shared field on each call, so earlier AdbResponse
            // instances are not changed by later reads.
            response = new AdbResponse();
            AdbResponse resp = response;
            resp.Message = null;
 
            if (this.isCancelled)
            {
                return resp;
            }

            // mResult is the protocol's way of saying the result of a command.
            // ASCII char constants ("OKAY" and "FAIL")
            // We have: OKAY (one message serves as a kind of result) or FAIL (two messages needed for a reply)
            byte[] reply = new byte[4];

            // Reads exactly 4 status bytes; anything other than OKAY is treated as failure.
            if (Read(reply))
            {
                if (ByteArrayHelper.ContentEquals(reply, ADBTransport.OKAY))
                {
                    resp.Status = AdbResponseStatus.OKAY;
                }
                else
                {
                    // A non-OKAY status always has a message after it, so readDiagString is forced
                    // on to read the failure reason.
                    string fail = Encoding.GetString(reply);

                    if (trace)
                    {
                        AdbTrace(fail, false);
                        ErrorTrace(string.Format("protocol fault (status {0}!) psn:{1} port:{2}", fail, this.deviceSn, this.host.Port));
                    }

                    resp.Status = AdbResponseStatus.Failure;

                    // 解析失败原因
                    readDiagString = true;
                }
            }
            else
            {
                // A short status read yields status Read, and no message is attempted.
                readDiagString = false;
                resp.Status = AdbResponseStatus.Read;
                if (trace)
                {
                    ErrorTrace("protocol fault (no status)");
                }
            }

            if (!this.isCancelled && readDiagString)
            {
                // The message length is 4 ASCII hex digits, e.g. "000c" means 12 bytes follow.
                byte[] lenbuf = new byte[4];
                if (Read(lenbuf))
                {
                    string slen = Encoding.GetString(lenbuf);
                    int len;
                    if (int.TryParse(slen, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out len))
                    {
                        if (len > 0)
                        {
                            // The message contains what's the response
                            byte[] data = new byte[len];
                            if (Read(data))
                            {
                                resp.Message = Encoding.GetString(data);

                                AdbTrace(resp.Message, false);
                            }
                            else
                            {
                                resp.Status = AdbResponseStatus.ResponseInvalid;
                                ErrorTrace("protocol fault (status read)");
                            }
                        }
                        else
                        {
                            // A zero length gives an empty message instead of null.
                            resp.Message = string.Empty;
                        }
                    }
                    else
                    {
                        // If the 4 bytes are not hex, they are kept as the message, and the status
                        // becomes OKAY only if they are exactly "OKAY".
                        AdbTrace(slen, false);
                        resp.Status = string.Equals(slen, "OKAY", StringComparison.Ordinal) ? AdbResponseStatus.OKAY : AdbResponseStatus.Failure;
                        resp.Message = slen;
                    }
                }
                else
                {
                    resp.Status = AdbResponseStatus.ReadResponseError;
                    ErrorTrace("protocol fault (status len)");
                }

                // Cancellation during the message read overrides any status set above.
                if (this.isCancelled)
                {
                    resp.Status = AdbResponseStatus.Cancelled;
                }
            }
            return resp;
        }
        #endregion

        internal bool Read(byte[] msg)
        {
            // True only when the whole buffer was filled; a short read from a closed or timed-out
            // stream gives false.
            return SocketHelper.FixSizeReceive(stream, msg, 0, msg.Length) == msg.Length;
        }

        private byte[] FormAdbRequest(string req)
        {
            byte[] header;
            try
            {
                int len = Encoding.GetByteCount(req);
                header = new byte[len + 4];

                // "x4" pads the byte count to at least four lowercase hex digits, e.g. 5 becomes
                // "0005".
                string resultPrefix = len.ToString("x4");
                Encoding.GetBytes(resultPrefix, 0, resultPrefix.Length, header, 0);
                Encoding.GetBytes(req, 0, req.Length, header, 4);
            }
            catch (EncoderFallbackException)
            {
                return null;
            }

            return header;
        }

        public void Flush()
        {
            this.stream.Flush();
        }

        internal int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public bool writex(Object structure)
        {
            return SocketHelper.Send(stream, structure);
        }

        public bool writex(byte[] buffer, int offset, int count)
        {
            // True only if all count bytes were written.
            return SocketHelper.FixSizeSend(stream, buffer, offset, count) == count;
        }

        public int readx(byte[] buffer, int offset, int count)
        {
            return SocketHelper.FixSizeReceive(stream, buffer, offset, count);
        }

        public bool readx<T>(out T structure)
        {
            return SocketHelper.Receive(stream, out structure);
        }

        public int FixSizeReceive(byte[] buffer, int offset, int count)
        {
            return SocketHelper.FixSizeReceive(stream, buffer, offset, count);
        }

        public Stream GetStream()
        {
            return this.stream;
        }

        public bool IsCancelled
        {
            get { return isCancelled; }
        }

        public string DeviceSn
        {
            get { return deviceSn; }
            set { deviceSn = value; }
        }

        public AdbResponse Response
        {
            get
            {
                return response;
            }
        }

        public Socket Socket
        {
            get { return socket; }
        }

        public string Output
        {
            get { return output.ToString(); }
        }

        /// <summary>
        /// Used to frame requests and decode status and message bytes; defaults to UTF-8.
        /// </summary>
        public Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }
    }

    /// <summary>
    /// Message stays null when only an OKAY status arrived and no message was read.
    /// </summary>
    class AdbResponse
    {
        public string Message;
        public AdbResponseStatus Status;

        public AdbResponse()
        {
        }

        public AdbResponse(AdbResponseStatus status, string message)
        {
            this.Status = status;
            this.Message = message;
        }
    }
}
