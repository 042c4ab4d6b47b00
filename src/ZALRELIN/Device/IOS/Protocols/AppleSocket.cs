/*
 * Carries length-prefixed messages over a stream socket, with optional SSL on top. A socket is
 * either connected from an endpoint or wrapped from an existing handle, then StartSSL can replace
 * the plain stream with an authenticated one. All reads and writes go through the Stream property,
 * so they use SSL once it has started. Packets are a four-byte length header, big-endian unless
 * IsLittleEndian is set, followed by the payload, which may be a serialized property list. Socket
 * failures close the connection and are reported as -1 or false rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
	/// <summary>
	/// Owns the socket, its network stream and the optional SSL stream; Close and Dispose release
	/// them in the order SSL, network stream, socket.
	/// </summary>
	public class AppleSocket : IDisposable
	{
		/// <summary>
		/// Largest slice passed to one Read or Write call; bigger transfers are split into slices
		/// of this size.
		/// </summary>
		public const int SOCKET_SEND_RECV_SIZE			= 0x8001;
        /// <summary>
        /// Upper bound on one receive. FixSizeReceive refuses counts above it and ReceivePacket
        /// throws for headers at or above it.
        /// </summary>
        public const int SOCKET_SEND_RECV_MAX_SIZE      = 0x8001000;
        /// <summary>
        /// Static, so one failure of the SslSocketStream path that carries an inner exception
        /// switches every later StartSSL, on any instance, to SslStream.
        /// </summary>
        private static bool openssldllnotfound;

        private bool			writelog;
		private string			name;
		private EndPoint		address;
		private Socket			socket;
		private Stream			stream;
        private Stream          sslStream;
        /// <summary>
        /// Chooses the byte order of the length header used by Send(uint) and Receive(out uint);
        /// false, the default, means big-endian.
        /// </summary>
        private bool isLittleEndian;

		public AppleSocket(EndPoint address)
		{
			this.address	= address;
		}

		/// <summary>
		/// Wraps an already open handle as an IPv4 stream socket, so the instance is usable at once
		/// without Connect; address stays null, which makes Connect a no-op here.
		/// </summary>
		public AppleSocket(IntPtr socketHandle, bool owned)
		{
			socket	= SocketHelper.SocketFromHandle(socketHandle, 
													AddressFamily.InterNetwork, 
													SocketType.Stream, 
													ProtocolType.IP,
													true);

			stream	= new NetworkStream(socket);
		}

		/// <summary>
		/// The finalizer passes false, so nothing is closed from the finalizer thread.
		/// </summary>
		~AppleSocket()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the explicit Dispose path closes the streams and socket; derived classes can
		/// override to release more.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
				socket	= null;
			}
		}


		/// <summary>
		/// Takes each field into a local and nulls the field before closing, so a second call, or a
		/// call from another path, finds nothing left to close.
		/// </summary>
		public void Close()
		{
            Stream sl = sslStream;

            if (sl != null)
            {
                sslStream   = null;

                sl.Close();
            }

            Stream s    = stream;
            if (s != null)
            {
                stream  = null;
                s.Close();
            }

			// Errors from closing the socket are swallowed so that Close can be called after the
			// socket has already failed.
			Socket c	= socket;
			
			if (c != null)
			{
				try
				{
					c.Close();
				}
				catch {}
			}
        }


		/// <summary>
		/// Returns true when a network stream exists afterwards; with no address, as for the handle
		/// constructor, it only reports the current state.
		/// </summary>
		public bool Connect()
		{
			if (address != null)
			{
				// Drops any earlier connection and SSL stream, so a reconnect always starts plain
				// and StartSSL must be called again.
				Close();

				try
				{
					socket				= new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.IP);
					socket.ReceiveBufferSize = 65536;
                    socket.SendBufferSize    = 65536;
					socket.Connect(address);
					stream				= new NetworkStream(socket);
				}
				catch(SocketException e)
				{
					// A refused connection is not an error here: stream stays null, which Close
					// left it as, and the method returns false. Any other socket error propagates.
					if (e.SocketErrorCode != SocketError.ConnectionRefused)
						throw;
				} 
			}

			return stream != null;
		}

        /// <summary>
        /// Returns true only when an SSL stream was set up by this call; with one already active,
        /// or a null pairRecord, it returns false and changes nothing.
        /// </summary>
        public bool StartSSL(PairRecordData pairRecord)
        {
            bool useOpenSSL = false;

            if (sslStream == null)
            {
                try
                {
                    if (pairRecord != null)
                    {
                        // First tries SslSocketStream directly on the socket with the root
                        // certificate and private key from the pair record.
                        if (!openssldllnotfound)
                        {
                            try
                            {
                                SslSocketStream sock = new SslSocketStream(socket, OnCertificateValidation, OnCertificateSelection);

                                SslProtocols protocolType = 0;
                                protocolType |= SslProtocols.Ssl3;
                                protocolType |= SslProtocols.Tls;
                                protocolType |= SslProtocols.Tls11;
                                protocolType |= SslProtocols.Tls12;

                                sock.AuthenticateAsClient(address.ToString(), pairRecord.RootCertificate, pairRecord.RootPrivateKey,
                                    protocolType, false);

                                sslStream       = sock;
                                useOpenSSL      = true;                            }
                            catch (Exception e)
                            {
                                Loger.Write(e);
                                // Only a failure with an inner exception disables this path for
                                // later calls; other failures just fall through to the SslStream
                                // attempt below.
                                if (e.InnerException != null)
                                {
                                    openssldllnotfound = true;
                                }
                            }
                        }

                        // Falls back to SslStream over the existing network stream, authenticating
                        // with the pair record's certificate collection.
                        if (!useOpenSSL && stream != null)
                        {
                            X509CertificateCollection certificates = pairRecord.Certificates;

                            // The true argument keeps the network stream open when the SSL stream
                            // is closed, so StopSSL returns the connection to plain traffic.
                            SslStream sslStream = new SslStream(stream, true, OnCertificateValidation, OnCertificateSelection);

                            SslProtocols protocolType       = 0;
                            protocolType                    |= SslProtocols.Ssl3;
                            protocolType                    |= SslProtocols.Tls;
                            protocolType                    |= SslProtocols.Tls11;
                            protocolType                    |= SslProtocols.Tls12;

                            sslStream.AuthenticateAsClient(address.ToString(), certificates, protocolType, false);

                            this.sslStream                  = sslStream;
                            
                            useOpenSSL = true;
                        }

                        Loger.WriteLine("Start SSL OK");
                    }
                }
                catch (AuthenticationException)
                {
                    // An authentication failure marks the pair record invalid before the partial
                    // SSL state is removed and the exception is rethrown.
                    pairRecord.Invalid();
                    StopSSL();

                    throw;
                }
                catch (Exception)
                {
                    StopSSL();

                    throw;
                }
            }

            return useOpenSSL;
        }

        /// <summary>
        /// Closes only the SSL layer; afterwards the Stream property falls back to the plain
        /// network stream.
        /// </summary>
        public void StopSSL()
        {
            Stream sl = sslStream;

            if (sl != null)
            {
                sslStream   = null;

                sl.Close();
            }
        }

        private bool OnCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Offers the first local certificate, or none when the collection is empty.
        /// </summary>
        private X509Certificate OnCertificateSelection(object sender, string targetHost, 
                                                        X509CertificateCollection localCertificates, 
                                                        X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            if (localCertificates.Count > 0)
                return localCertificates[0];

            return null;
        }

        public void Flush()
        {
            Stream m = Stream;

            if (m != null)
            {
                m.Flush();
            }
        }

        /// <summary>
        /// Receives into a managed array first and copies only the bytes actually read to the
        /// unmanaged buffer; on -1 or 0 nothing is copied.
        /// </summary>
        public int FixSizeReceive(IntPtr buffer, int count, int timeout)
        {
            byte[] data = new byte[count];

            int size = FixSizeReceive(data, 0, count, timeout);

            if (size > 0)
            {
                Marshal.Copy(data, 0, buffer, size);
            }

            return size;
        }

        /// <summary>
        /// Marshals a formatted structure to its unmanaged byte layout and sends those bytes; the
        /// fixed block pins the array while StructureToPtr writes into it.
        /// </summary>
        public unsafe int FixSizeSend(object structure, int timeout = 0)
        {
            int structLen   = Marshal.SizeOf(structure);
            Byte[] data     = new byte[structLen];

            fixed (byte* p = data)
            {
                Marshal.StructureToPtr(structure, (IntPtr)p, false);

                return FixSizeSend(data, 0, structLen, timeout);
            }
        }

        /// <summary>
        /// Fills the given object in place, which needs an instance of a class with sequential or
        /// explicit layout; a short read leaves it unchanged but still returns the count.
        /// </summary>
        public unsafe int FixSizeReceive(object structure, int timeout = 0)
        {
            int structLen   = Marshal.SizeOf(structure);
            Byte[] data     = new byte[structLen];

            fixed (byte* p = data)
            {
                int size    = FixSizeReceive(data, 0, structLen, timeout);

                if (size >= structLen)
                {
                    Marshal.PtrToStructure((IntPtr)p, structure);
                }

                return size;
            }
        }

        /// <summary>
        /// Value-type variant: the structure is replaced only when all Marshal.SizeOf bytes
        /// arrived.
        /// </summary>
        public unsafe int FixSizeReceive<T>(ref T structure, int timeout = 0)
        {
            int structLen = Marshal.SizeOf(structure);
            byte[] data = new byte[structLen];

            fixed (byte* p = data)
            {
                int size = FixSizeReceive(data, 0, structLen, timeout);

                if (size >= structLen)
                {
                    structure = (T)Marshal.PtrToStructure((IntPtr)p, typeof(T));
                }

                return size;
            }
        }

        /// <summary>
        /// The timeout argument is always 0 here.
        /// </summary>
        public int FixSizeSend(IntPtr buffer, int count)
        {
            byte[] data = new byte[count];

            Marshal.Copy(buffer, data, 0, count);

            return FixSizeSend(data, 0, count, 0);
        }
        
        /// <summary>
        /// Returns count once every slice is written, or -1 when there is no stream or a write
        /// fails.
        /// </summary>
        public int FixSizeSend(byte[] buffer, int offset, int count, int timeout = 0)
		{
			int size				= 0;

            Stream m                = Stream;

            try
			{
                if (m != null)
				{
                    int sendsize    = count;
					// Example: count 70000 with slices of 32769 bytes writes 32769, 32769, then
					// 4462.
					if (count > SOCKET_SEND_RECV_SIZE)
						sendsize	= SOCKET_SEND_RECV_SIZE;

                    int offInData   = 0;

                    // The do-while runs once even for count 0, writing an empty slice.
                    do
                    {
                        int thisLen = Math.Min(sendsize, count - offInData);

                        m.Write(buffer, offset + offInData, thisLen);
                        offInData   += thisLen;
                    }
                    while (offInData < count);

                    size            = offInData;
				}
				else
					size			= -1;
			}
			catch (ObjectDisposedException)
			{
				size				= -1;
			}
			catch(Exception e)
			{
                // Errors of the listed kinds mean the connection is gone: the socket is closed and
                // nothing is logged; any other error is logged. Both give -1.
                SocketException se  = e.InnerException as SocketException;
                bool log            = true;

                if (se != null)
                {
                    switch (se.SocketErrorCode)
                    {
                        case SocketError.OperationAborted:
                        case SocketError.Interrupted:
                        case SocketError.WouldBlock:
                        case SocketError.NotSocket:
                        case SocketError.ConnectionAborted:
                        case SocketError.ConnectionReset:
                        case SocketError.NotConnected:
                        case SocketError.Shutdown:
                        case SocketError.ConnectionRefused:
                            Close();
                            log = false;
                            break;
                    }
                }

                if (log)
                    Loger.WriteLine(String.Format("Service {0} Send Error {1}", name, e), LogLevel.ERROR);
                size				= -1;
			}

			return size;
		}

        public int FixSizeReceive(byte[] buffer, int offset, int count)
		{
            return FixSizeReceive(buffer, offset, count, 0);
		}

        /// <summary>
        /// Loops until count bytes arrive or the stream reports end of data, so a result below
        /// count means the peer closed early; count 0 returns 0 without touching the stream.
        /// </summary>
        public int FixSizeReceive(byte[] buffer, int offset, int count, int timeout)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException("count");

            // Oversized requests give -1 after the argument checks and before any reading.
            if (count > SOCKET_SEND_RECV_MAX_SIZE)
                return -1;

            int size	= 0;

            try
            {
                if (count > 0)
                {
                    int recvsize = count;
                    if (count > SOCKET_SEND_RECV_SIZE)
                        recvsize = SOCKET_SEND_RECV_SIZE;

                    Stream m = Stream;

                    if (m != null)
                    {
                        // Socket.ReceiveTimeout of 0 means wait indefinitely, which is what the
                        // timeout-less overloads pass.
                        Socket c = socket;
                        if (c != null)
                            c.ReceiveTimeout = timeout;

                        int read;

                        // Each Read asks for at most one slice and never more than what remains,
                        // so no bytes of the next message are consumed.
                        while ((read = m.Read(buffer, offset + size, Math.Min(recvsize, count - size))) > 0)
                        {
                            size += read;

                            if (size >= count)
                                break;
                        }
                    }
                    else
                        size = -1;
                }
            }
            catch (ObjectDisposedException)
			{
				size				= -1;
			}
            catch (Exception e)
            {
                // Same classification as FixSizeSend: connection-loss errors close silently,
                // others are logged, and the result is -1 either way.
                SocketException se = e.InnerException as SocketException;
                bool log = true;

                if (se != null)
                {
                    switch (se.SocketErrorCode)
                    {
                        case SocketError.OperationAborted:
                        case SocketError.Interrupted:
                        case SocketError.WouldBlock:
                        case SocketError.NotSocket:
                        case SocketError.ConnectionAborted:
                        case SocketError.ConnectionReset:
                        case SocketError.NotConnected:
                        case SocketError.Shutdown:
                        case SocketError.ConnectionRefused:
                            Close();
                            log = false;
                            break;
                    }
                }

                size = -1;

                if (log)
                    Loger.WriteLine(String.Format("Service {0} Receive Error {1}", name, e), LogLevel.ERROR);
            }

			return size;
		}

        /// <summary>
        /// Writes the four bytes of the value in the chosen byte order; for example 300 is sent
        /// big-endian as 00 00 01 2C.
        /// </summary>
        public bool Send(uint value)
        {
            int len     = Marshal.SizeOf(value);
            byte[] data;
            if (isLittleEndian)
                data = LEBitConverter.GetBytes(value);
            else
                data = BEBitConverter.GetBytes(value);

            int size    = FixSizeSend(data, 0, len);

            return (size == len);
        }


        /// <summary>
        /// Returns true only when all four bytes arrived; value is reset to 0 on any failure.
        /// </summary>
        public bool Receive(out uint value, int timeout = 0)
        {
            value       = 0;

            int len     = Marshal.SizeOf(value);
            byte[] data = new byte[len];

            bool ok     = FixSizeReceive(data, 0, len, timeout) == len;

            if (ok)
            {
                if (isLittleEndian)
                    value = LEBitConverter.ToUInt32(data, 0);
                else
                    value = BEBitConverter.ToUInt32(data, 0);

                return ok;
            }

            value = 0;

            return ok;
        }

        public bool SendArrayPacket(NSPropertyListFormat format, params object[] values)
        {
            NSArray array = new NSArray(values);

            return SendPacket(array, format);
        }

        public bool SendPacket(NSArray array, NSPropertyListFormat format)
        {
            return SendPacket(new NSPropertyList(array), format);
        }

        public bool SendPacket(NSDictionary dict, NSPropertyListFormat format)
        {
            return SendPacket(new NSPropertyList(dict), format);
        }

        /// <summary>
        /// Sends a marshalled header structure followed by the raw data, without a length prefix or
        /// flush.
        /// </summary>
        public bool SendPacket(object head, byte[] data, int timeout = 0)
        {
            if (FixSizeSend(head, timeout) >= 0 && FixSizeSend(data, 0, data.Length, timeout) >= 0)
                return true;

            return false;
        }

		public bool SendPacket(NSPropertyList plist, NSPropertyListFormat format)
		{
			if (writelog && Loger.Contain(LogLevel.DEBUG))
			{
				Loger.WriteLine(String.Format("{0} Send Packet:",name), LogLevel.DEBUG);
				Loger.WriteLine(plist.ToString(), LogLevel.DEBUG);
			}
			
			using (MemoryStream mem = new MemoryStream())
			{
				plist.Save(mem, format);
				// GetBuffer can return an array longer than what was written, so only mem.Length
				// bytes are sent.
				byte[] data				= mem.GetBuffer();
				return SendPacket(data, 0, (int)mem.Length);
			}
		}

        public bool SendPacket(byte[] buffer)
        {
            return SendPacket(buffer, 0, buffer.Length);
        }

		/// <summary>
		/// Frames the payload as a four-byte length followed by the bytes, then flushes so an SSL
		/// stream pushes out buffered data.
		/// </summary>
		public bool SendPacket(byte[] buffer, int offset, int count)
		{
            uint head				= (uint)count;

            bool ok = Send(head) &&
				(FixSizeSend(buffer, offset, count) == count);

            if (ok)
            {
                Stream m                = Stream;

                if (m != null)
                {
                    m.Flush();
                }
            }

            return ok;
		}

        public bool SendRawPacket(byte[] buffer, int timeout = 0)
        {
            return SendRawPacket(buffer, 0, buffer.Length, timeout);
        }

        /// <summary>
        /// Sends the bytes as they are, with no length header, and flushes on success.
        /// </summary>
        public bool SendRawPacket(byte[] buffer, int offset, int count, int timeout = 0)
        {
            bool ok     = (FixSizeSend(buffer, offset, count, timeout) == count);
            if (ok)
            {
                Stream m                = Stream;

                if (m != null)
                {
                    m.Flush();
                }
            }

            return ok;
        }

        private bool Send(byte[] buffer)
        {
            return (FixSizeSend(buffer, 0, buffer.Length) == buffer.Length);
        }

        public bool ReceivePacket()
        {
            byte[] data;

            return ReceivePacket(out data);
        }

        /// <summary>
        /// Reads the length header, then exactly that many bytes; a zero length gives an empty
        /// array and true.
        /// </summary>
        public bool ReceivePacket(out byte[] buffer, int timeout = 0)
        {
            buffer		            = null;

			uint size;

            bool ok                 = Receive(out size, timeout);

            if (ok)
            {
                // A header at or above SOCKET_SEND_RECV_MAX_SIZE is logged and thrown as
                // MobileIOException instead of being allocated.
                if (size < SOCKET_SEND_RECV_MAX_SIZE)
                {
                    buffer			= new byte[(int)size];

                    if (size > 0)
                        ok       = (FixSizeReceive(buffer, 0, (int)size, timeout) == size);
                    else
                        ok       = true;
                }
                else
                {
                    string msg  = String.Format("Service {0} ReceivePacket Error, Packet too large {1}", name, size);
                    Loger.WriteLine(msg, LogLevel.ERROR);
                    throw new MobileIOException(msg);
                }
            }
            return ok;
        }

		/// <summary>
		/// Reads at most count bytes of the next packet and returns through remainder how many are
		/// left unread; for example a 1000-byte packet with count 256 returns 256 and remainder
		/// 744.
		/// </summary>
		public int ReceivePacket(byte[] buffer, int offset, int count, out int remainder)
		{           
            remainder               = 0;
            uint size;
			if (Receive(out size, 0))
			{
                int rsize            = 0;
				if (size > 0)
				{
                    rsize			= FixSizeReceive(buffer, offset, (int)Math.Min(size, count));
					if (rsize > 0)
					{
						// The leftover bytes stay in the stream, so the caller must read them
						// before the next header.
						remainder	= (int)(size - rsize);
					}
					else
					{
						return -1;
					}
				}
				return rsize;
			}
			
            return -1;
		}

        public bool ReceivePacket(out NSPropertyList plist, int timeout = 0)
        {
            return ReceivePacket(out plist, NSPropertyListFormat.Binary, timeout);
        }

        public bool ReceivePacket(out NSDictionary dict, int timeout = 0)
        {
            return ReceivePacket(out dict, NSPropertyListFormat.Binary, timeout);
        }

        public bool ReceivePacket(out NSArray array, int timeout = 0)
        {
            return ReceivePacket(out array, NSPropertyListFormat.Binary, timeout);
        }

        /// <summary>
        /// The overloads without a format assume a binary property list; a false result always
        /// comes with a null plist.
        /// </summary>
        public bool ReceivePacket(out NSPropertyList props, NSPropertyListFormat format, int timeout = 0)
        {
            byte[] data;
            if (ReceivePacket(out data, timeout))
            {
                props			= NSPropertyList.FromData(data, 0, data.Length, format);

                if (writelog && Loger.Contain(LogLevel.DEBUG))
                {
                    Loger.WriteLine(String.Format("{0} ReceivePacket {1}:", name, data.Length), LogLevel.DEBUG);
                    Loger.WriteLine(props.ToString(), LogLevel.DEBUG);
                }
                return true;
            }
            else
            {
                props       = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the receive result even when the content is not a dictionary, in which case dict
        /// comes from ContentDict of the parsed list.
        /// </summary>
        public bool ReceivePacket(out NSDictionary dict, NSPropertyListFormat format, int timeout = 0)
        {
            NSPropertyList plist;
            bool result = ReceivePacket(out plist, format, timeout);
            dict        = plist != null ? plist.ContentDict : null;
            return result;
        }

        public bool ReceivePacket(out NSArray array, NSPropertyListFormat format, int timeout = 0)
        {
            NSPropertyList plist;
            bool result = ReceivePacket(out plist, format, timeout);
            array   = plist != null ? plist.ContentArray : null;
            return result;
        }

        public bool Connected 
        {
            get
            {
                return (socket != null && socket.Connected);
            }
        }

        public bool WriteLog
		{
			get
			{
				return writelog;
			}
			set
			{
				writelog = value;
			}
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name    = value;
            }
        } 

		public int SendBufferSize
		{
			get
			{
				return socket.SendBufferSize;
			}
			set
			{
				socket.SendBufferSize	= value;
			}
		}

		public int ReceiveBufferSize
		{
			get
			{
				return socket.ReceiveBufferSize;
			}
			set
			{
				socket.ReceiveBufferSize	= value;
			}
		}

        /// <summary>
        /// The SSL stream takes priority whenever one is active; every send, receive and flush goes
        /// through this property.
        /// </summary>
        public Stream Stream 
        { 
            get
            {
                if (sslStream != null)
                    return sslStream;
                return stream;
            }
        }
            
        public bool IsUseSSL
        {
            get
            {
                return this.sslStream != null;
            }
        }

        public IntPtr Handle
        {
            get
            {
                if (socket != null)
                    return this.socket.Handle;
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Must match the peer before any packet is exchanged, since both the length header and
        /// Receive(out uint) depend on it.
        /// </summary>
        public bool IsLittleEndian { get => isLittleEndian; set => isLittleEndian = value; }
    }
}
