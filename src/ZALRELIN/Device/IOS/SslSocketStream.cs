/*
 * Wraps a connected Socket as a Stream. Before AuthenticateAsClient succeeds, reads and writes go
 * straight to the socket; afterwards they go through a native OpenSSL session. The handshake
 * builds an SSL context from a PEM client certificate and RSA private key, attaches a socket BIO
 * to the socket's handle, and keeps the SSL and context handles in fields that Close shuts down
 * and frees. A non-zero ssl field is the one switch between plain and encrypted I/O. The stream
 * cannot seek and has no length or position.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

using OpenSSL;
using OpenSSL.Core;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 适用于 openssl for window 的SslSocketStream
    /// 须先安装 openssl shinning 版本，需使用兼容代码的支持 SHA256的 加密算法。
    /// </summary>
    class SslSocketStream : Stream
    {
        /// <summary>
        /// Must already be connected when the handshake runs. Its handle is shared with the BIO,
        /// and neither Close nor the BIO closes the socket.
        /// </summary>
        Socket socket;
        RemoteCertificateValidationCallback userCertificateValidationCallback;
        LocalCertificateSelectionCallback userCertificateSelectionCallback;

        /// <summary>
        /// Stays IntPtr.Zero until a handshake succeeds and again after Close; Read and Write check
        /// it to choose their path.
        /// </summary>
        IntPtr ssl;
        IntPtr ssl_ctx;
        /// <summary>
        /// The delegate is held in a field so it lives as long as the stream; native code keeps
        /// only a function pointer, and invoking a collected delegate would crash.
        /// </summary>
        Native.VerifyCertCallback vertyCertCallback;

        public SslSocketStream(Socket socket)
            : this(socket, null)
        {

        }
        public SslSocketStream(Socket socket, RemoteCertificateValidationCallback userCertificateValidationCallback)
            : this(socket, userCertificateValidationCallback, null)
        {
        }

        public SslSocketStream(Socket socket, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            this.socket = socket;
            this.userCertificateValidationCallback = userCertificateValidationCallback;
            this.userCertificateSelectionCallback = userCertificateSelectionCallback;
            this.vertyCertCallback = new Native.VerifyCertCallback(ssl_verify_callback);
        }

        /// <summary>
        /// SSL_shutdown comes before the frees. SSL_free also releases the BIO that was attached
        /// with SSL_set_bio. Zeroing the handles makes a second Close do nothing and sends Read and
        /// Write back to the plain socket.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (this.ssl != IntPtr.Zero)
            {
                Native.SSL_shutdown(this.ssl);
                Native.SSL_free(this.ssl);
                Native.SSL_CTX_free(this.ssl_ctx);
                this.ssl = IntPtr.Zero;
                this.ssl_ctx = IntPtr.Zero;
            }
        }
        public void AuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            // Only the first certificate is used. It must be an X509Certificate2 whose private key
            // is an RSACryptoServiceProvider, or the casts below throw InvalidCastException.
            if (clientCertificates == null || clientCertificates.Count == 0)
            {
                throw new ArgumentException("clientCertificates");
            }
            X509Certificate2 x509cert = (X509Certificate2)clientCertificates[0];

            // The certificate is exported as DER and converted to PEM text, because the handshake
            // parses both the certificate and the key with PEM readers.
            byte[] certPEMData = CertificateUtils.MakeCertificatePEM(x509cert.Export(X509ContentType.Cert));
            byte[] privatePEMData = CertificateUtils.MakePrivateKeyPEM((RSACryptoServiceProvider)x509cert.PrivateKey);

            this.AuthenticateAsClient(targetHost, certPEMData, privatePEMData, enabledSslProtocols, checkCertificateRevocation);
        }
        public void AuthenticateAsClient(string targetHost, byte[] certPEMData, byte[] privatePEMData, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            if (certPEMData == null || privatePEMData == null) { throw new ArgumentNullException(); }
            IntPtr method = Native.TLSv1_method();
            this.HandShake(method, certPEMData, privatePEMData);
        }
        void HandShake(IntPtr method, byte[] certPEMData, byte[] privatePEMData)
        {
            // Resources are allocated in order: socket BIO, context, certificate, key, SSL object.
            // Each failure path frees whatever has been allocated so far before throwing
            // OpenSslException.
            IntPtr bioPtr = Native.BIO_new(Native.BIO_s_socket());
            if (bioPtr == IntPtr.Zero)
            {
                Loger.WriteError("ERROR: Could not create SSL bio.");
                throw new OpenSslException();
            }
            // BIO_NOCLOSE stops the BIO from closing the socket handle when it is freed, because
            // the Socket object still owns that handle.
            Native.BIO_set_fd(bioPtr, this.socket.Handle.ToInt32(), Native.BIO_NOCLOSE);
            IntPtr ctxPointer = Native.SSL_CTX_new(method);
            if (ctxPointer == IntPtr.Zero)
            {
                Loger.WriteError("ERROR: Could not create SSL context.");
                Native.BIO_free(bioPtr);
                throw new OpenSslException();
            }

            IntPtr sslPtr = IntPtr.Zero;
            IntPtr x509Ptr;
            // The certificate is parsed from an in-memory BIO, which is freed as soon as the X509
            // object exists.
            IntPtr bio = Native.BIO_new_mem_buf(certPEMData, certPEMData.Length);
            Native.PEM_read_bio_X509(bio, out x509Ptr, null, IntPtr.Zero);
            Native.BIO_free(bio);

            if (Native.SSL_CTX_use_certificate(ctxPointer, x509Ptr) != 1)
            {
                Native.X509_free(x509Ptr);
                Native.SSL_CTX_free(ctxPointer);
                Native.BIO_free(bioPtr);
                Loger.WriteError("WARNING: Could not load RootCertificate");
                throw new OpenSslException();
            }
            // The context keeps its own reference to the certificate, so the local reference can
            // be freed here; the key is handled the same way below.
            Native.X509_free(x509Ptr);
            IntPtr evpPrivateKey;
            IntPtr keyBio = Native.BIO_new_mem_buf(privatePEMData, privatePEMData.Length);
            Native.PEM_read_bio_RSAPrivateKey(keyBio, out evpPrivateKey, null, IntPtr.Zero);
            Native.BIO_free(keyBio);
            if (Native.SSL_CTX_use_RSAPrivateKey(ctxPointer, evpPrivateKey) != 1)
            {
                Native.RSA_free(evpPrivateKey);
                Native.SSL_CTX_free(ctxPointer);
                Native.BIO_free(bioPtr);
                Loger.WriteError("WARNING: Could not load RootPrivateKey");
                throw new OpenSslException();
            }

            Native.RSA_free(evpPrivateKey);

            sslPtr = Native.SSL_new(ctxPointer);
            if (sslPtr == IntPtr.Zero)
            {
                Loger.WriteError("ERROR: Could not create SSL object");
                Native.SSL_CTX_free(ctxPointer);
                Native.BIO_free(bioPtr);
                throw new OpenSslException();
            }

            // Client mode is set before the BIO is attached. SSL_set_bio gives ownership of the
            // socket BIO to sslPtr, which is why the handshake-failure path frees only the SSL
            // object and the context.
            Native.SSL_set_connect_state(sslPtr);
            Native.SSL_set_verify(sslPtr, 0, this.vertyCertCallback);
            Native.SSL_set_bio(sslPtr, bioPtr, bioPtr);
            int connectResult = Native.SSL_do_handshake(sslPtr);
            if (connectResult != 1)
            {
                Loger.WriteError(string.Format("ERROR in SSL_do_handshake: {0}", Native.errorstring(Native.SSL_get_error(sslPtr, connectResult))));
                Native.SSL_free(sslPtr);
                Native.SSL_CTX_free(ctxPointer);
                throw new OpenSslException();
            }


            // The handles are stored only after a successful handshake, so a failed one leaves the
            // stream in plain socket mode.
            this.ssl = sslPtr;
            this.ssl_ctx = ctxPointer;
            Loger.WriteLine(string.Format("SSL mode enabled, cipher: {0}", Native.SSL_get_cipher(sslPtr)), ZALRELIN.Common.LogLevel.Verbose);
        }

        int ssl_verify_callback(int ok, IntPtr x509_store_ctx)
        {
            return 1;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.ssl != IntPtr.Zero)
            {
                unsafe
                {
                    // Pinning &buffer[offset] needs offset to be a valid index even when count is
                    // 0; offset equal to the buffer length throws IndexOutOfRangeException.
                    fixed (byte* pBuffer = &buffer[offset])
                    {
                        int retval = 0;
                        int read = 0;
                        // Loops until count bytes are filled or SSL_read returns zero or less,
                        // then returns what was gathered. For example, count 100 with reads of 60
                        // and then 0 returns 60.
                        while (read < count)
                        {
                            retval = Native.SSL_read(this.ssl, (IntPtr)(pBuffer + read), count - read);
                            if (retval <= 0)
                            {
                                break;
                            }
                            read += retval;
                        }
                        return read;
                    }
                }
            }
            else
            {
                // The plain path returns whatever a single Receive delivers, which can be fewer
                // than count.
                return socket.Receive(buffer, offset, count, SocketFlags.None);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (this.ssl != IntPtr.Zero)
            {

                unsafe
                {
                    fixed (byte* pBuffer = &buffer[offset])
                    {
                        int retval = 0;
                        int written = 0;
                        // Partial writes are continued from where they stopped. Any non-positive
                        // result throws an IOException carrying OpenSSL's error text.
                        while (written < count)
                        {
                            retval = Native.SSL_write(this.ssl, (IntPtr)(pBuffer + written), count - written);
                            if (retval <= 0)
                            {
                                throw new IOException(string.Format("ERROR in SSL_write: {0}", Native.errorstring(Native.SSL_get_error(this.ssl, retval))));
                            }
                            written += retval;
                        }
                    }
                }
            }
            else
            {
                socket.Send(buffer, offset, count, SocketFlags.None);
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// Only ReadTimeout is overridden; it maps to the socket's ReceiveTimeout.
        /// </summary>
        public override bool CanTimeout
        {
            get { return true; }
        }

        /// <summary>
        /// Nothing is buffered here: bytes go straight to SSL_write or Socket.Send.
        /// </summary>
        public override void Flush()
        {
        }

        public override int ReadTimeout
        {
            get
            {
                return socket.ReceiveTimeout;
            }
            set
            {
                socket.ReceiveTimeout = value;
            }
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
