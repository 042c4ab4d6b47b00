/*
 * Wraps an inner stream in a client TLS session run by OpenSSL through two memory BIOs, so OpenSSL
 * never touches the stream itself. AuthenticateAsClient has to run first. It converts the first
 * client certificate and its RSA key to PEM, loads them into a context and creates the SSL object.
 * It then drives the handshake by calling Transfer, which moves bytes between the BIOs and the
 * inner stream. Only after a successful handshake is the ssl field set. From then on Read and
 * Write encrypt through SSL_read and SSL_write, and until then they pass straight through. Close
 * frees the native objects only when ssl is set.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using OpenSSL.Core;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class OSslStream : Stream
    {
        Stream innerStream;
        bool leaveInnerStreamOpen;
        RemoteCertificateValidationCallback userCertificateValidationCallback;
        LocalCertificateSelectionCallback userCertificateSelectionCallback;
        /// <summary>
        /// Zero until the handshake succeeds; Read, Write and Close all branch on it.
        /// </summary>
        IntPtr ssl;
        IntPtr ssl_ctx;
        /// <summary>
        /// Holds bytes from the peer waiting for OpenSSL to read them, while outPutBio collects
        /// bytes OpenSSL produced for the peer. After SSL_set_bio the SSL object owns both, so
        /// SSL_free releases them.
        /// </summary>
        IntPtr inPutBio;
        IntPtr outPutBio;

        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable for as long as
        /// this object.
        /// </summary>
        Native.VerifyCertCallback vertyCertCallback;

        /// <summary>
        /// OpenSSL's SSL_get_error code meaning more input from the peer is needed.
        /// </summary>
        const int SSL_ERROR_WANT_READ = 2;

        public OSslStream(Stream innerStream, bool leaveInnerStreamOpen)
            : this(innerStream, leaveInnerStreamOpen, null)
        {
        }

        public OSslStream(Stream innerStream, bool leaveInnerStreamOpen,
            RemoteCertificateValidationCallback userCertificateValidationCallback)
            : this(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, null)
        {
        }

        public OSslStream(Stream innerStream, bool leaveInnerStreamOpen,
            RemoteCertificateValidationCallback userCertificateValidationCallback,
            LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            this.innerStream = innerStream;
            this.leaveInnerStreamOpen = leaveInnerStreamOpen;
            this.userCertificateValidationCallback = userCertificateValidationCallback;
            this.userCertificateSelectionCallback = userCertificateSelectionCallback;

            //callback
            vertyCertCallback = ssl_verify_callback;
        }

        public override void Close()
        {
            base.Close();

            if (!leaveInnerStreamOpen)
            {
                this.innerStream.Close();
            }

            // Zeroing the fields below makes a second Close skip the native frees.
            IntPtr p = ssl;
            if (p != IntPtr.Zero)
            {
                Native.SSL_shutdown(p);
                Native.SSL_free(p);
                Native.SSL_CTX_free(ssl_ctx);
                ssl = IntPtr.Zero;
                ssl_ctx = IntPtr.Zero;
            }
        }

        public void AuthenticateAsClient(string targetHost,
            X509CertificateCollection clientCertificates,
            SslProtocols enabledSslProtocols,
            bool checkCertificateRevocation)
        {
            // At least one certificate is required, and only element 0 is used.
            if (clientCertificates == null || clientCertificates.Count == 0)
            {
                throw new ArgumentException("clientCertificates");
            }

            inPutBio = Native.BIO_new(Native.BIO_s_mem());
            outPutBio = Native.BIO_new(Native.BIO_s_mem());
            // The protocol version is fixed here by TLSv1_1_method.
            IntPtr ctx = Native.SSL_CTX_new(Native.TLSv1_1_method());
            if (ctx == IntPtr.Zero)
            {
                Loger.WriteError("ERROR: Could not create SSL context.");
                Native.BIO_free(inPutBio);
                Native.BIO_free(outPutBio);
                throw new OpenSslException();
            }

            //ssl certificate
            X509Certificate2 m2Cert = (X509Certificate2)clientCertificates[0];
            // Export gives DER bytes. Wrapping them as PEM lets PEM_read_bio_X509 parse them from
            // a read-only memory BIO.
            byte[] cert = CertificateUtils.MakeCertificatePEM(m2Cert.Export(X509ContentType.Cert));
            IntPtr certMem = Native.BIO_new_mem_buf(cert, cert.Length);

            IntPtr xPtr;
            Native.PEM_read_bio_X509(certMem, out xPtr, null, IntPtr.Zero);
            Native.BIO_free(certMem);

            //--ssl_ctx_state
            int res = Native.SSL_CTX_use_certificate(ctx, xPtr);
            if (res != 1)
            {
                Loger.WriteError("WARNING: Could not load RootCertificate");
                throw new OpenSslException();
            }

            // SSL_CTX_use_certificate keeps its own reference, so this releases only the local
            // one; the same holds for RSA_free below.
            Native.X509_free(xPtr);
            // The cast throws InvalidCastException unless the private key is an
            // RSACryptoServiceProvider.
            byte[] key = CertificateUtils.MakePrivateKeyPEM((RSACryptoServiceProvider)m2Cert.PrivateKey);
            IntPtr keyMem = Native.BIO_new_mem_buf(key, key.Length);
            IntPtr rsaPtr; 
            Native.PEM_read_bio_RSAPrivateKey(keyMem, out rsaPtr, null, IntPtr.Zero);
            Native.BIO_free(keyMem);
            
            //--ssl_ctx_state
            res = Native.SSL_CTX_use_RSAPrivateKey(ctx, rsaPtr);
            if (res != 1)
            {
                Loger.WriteError("WARNING: Could not load RootPrivateKey");
                throw new OpenSslException();
            }

            Native.RSA_free(rsaPtr);

			//--ssl_state_new
			IntPtr ssl = Native.SSL_new(ctx);
            if (ssl == IntPtr.Zero)
            {
                Loger.WriteError("ERROR: Could not create SSL object");
                Native.BIO_free(inPutBio);
                Native.BIO_free(outPutBio);
                Native.SSL_CTX_free(ctx);
                throw new OpenSslException();
            }

            // Client role, so the first SSL_do_handshake writes a ClientHello into outPutBio.
            Native.SSL_set_connect_state(ssl);
            Native.SSL_set_verify(ssl, (int)SslVerifyMode.None, vertyCertCallback);

            //--ssl_state_set_before_init
            Native.SSL_set_bio(ssl, inPutBio, outPutBio);
            int ret;
            // For example, the first call returns -1 with WANT_READ. Transfer sends the
            // ClientHello and feeds the server's reply into inPutBio, and the loop repeats until
            // the result is 1 or Transfer returns false.
            while ((ret = Native.SSL_do_handshake(ssl)) != 1 && Transfer(ssl, ret))
            {
            }
            if (ret != 1)
            {
                Loger.WriteError(string.Format("ERROR in SSL_do_handshake: {0}",
                    Native.errorstring(Native.SSL_get_error(ssl, ret))));
                Native.SSL_free(ssl);
                Native.SSL_CTX_free(ctx);
                throw new OpenSslException();
            }

            // Assigned only here, so a failed handshake leaves Read and Write in pass-through
            // mode.
            this.ssl = ssl;
            ssl_ctx = ctx;
            
            // Releases this thread's OpenSSL error-queue state once the handshake is done.
            Native.ERR_remove_thread_state(IntPtr.Zero);
        }

        /// <summary>
        /// Returning 1 tells OpenSSL to continue whatever ok reports.
        /// </summary>
        int ssl_verify_callback(int ok, IntPtr x509_store_ctx)
        {
            return 1;
        }

        /// <summary>
        /// The memory BIOs stand between OpenSSL and the inner stream: what OpenSSL wrote goes out,
        /// and when it waits for the peer the next bytes read come in. False when it can go no further.
        /// </summary>
        bool Transfer(IntPtr ssl, int ret)
        {
            // The error code is read before the BIOs change.
            int error = Native.SSL_get_error(ssl, ret);
            byte[] buffer = new byte[AppleSocket.SOCKET_SEND_RECV_SIZE];
            int length;
            // outPutBio is drained completely on every call, even when no input is needed.
            while ((length = Native.BIO_read(outPutBio, buffer, buffer.Length)) > 0)
            {
                this.innerStream.Write(buffer, 0, length);
            }
            if (error != SSL_ERROR_WANT_READ)
            {
                return false;
            }
            // A single Read of up to SOCKET_SEND_RECV_SIZE bytes. A return of 0 means end of
            // stream, so Transfer reports that it cannot continue.
            length = this.innerStream.Read(buffer, 0, buffer.Length);
            return length > 0 && Native.BIO_write(inPutBio, buffer, length) == length;
        }

        /// <summary>
        /// Keeps reading until count bytes are filled, so it blocks rather than return a partial
        /// record. For example, with count 100, SSL_read yields 40 and then -1, Transfer pulls more
        /// ciphertext, and SSL_read then yields 60, so the call returns 100. At end of stream it
        /// returns what it has, possibly 0.
        /// </summary>
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            if (ssl != IntPtr.Zero)
            {
                // Pinning needs offset to index an element, so offset equal to buffer.Length
                // throws even when count is 0.
                fixed (byte* pData = &buffer[offset])
                {
                    int p = 0;
                    while (p < count)
                    {
                        int line = Native.SSL_read(ssl, new IntPtr(pData+p), count - p);
                        if (line <= 0)
                        {
                            if (Transfer(ssl, line))
                            {
                                continue;
                            }
                            break;
                        }
                        p += line;
                    }
                    return p;
                }
            }
            else
            {
                return this.innerStream.Read(buffer, offset, count);
            }
        }

        /// <summary>
        /// Each SSL_write encrypts into outPutBio without touching the inner stream; bytes reach
        /// the peer only through Transfer below.
        /// </summary>
        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            if (ssl != IntPtr.Zero)
            {
                fixed (byte* pData = &buffer[offset])
                {
                    int p = 0;
                    while (p < count)
                    {
                        int line = Native.SSL_write(ssl, new IntPtr(pData+p), count - p);
                        if (line <= 0)
                        {
                            // Over memory BIOs a nonpositive result is treated as fatal here
                            // rather than retried.
                            throw new IOException(string.Format("ERROR in SSL_write: {0}",
                                Native.errorstring(Native.SSL_get_error(ssl, line))));
                        }
                        p += line;
                    }
                    // Here p is positive, so SSL_get_error reports no error. Transfer therefore
                    // flushes outPutBio to the inner stream and returns false without reading.
                    Transfer(ssl, p);
                }
            }
            else
            {
                this.innerStream.Write(buffer, offset, count);
            }
        }

        #region functions for using innerStream directly

        public override bool CanRead
        {
            get { return this.innerStream.CanRead; }
        }

        public override bool CanWrite
        {
            get { return this.innerStream.CanWrite; }
        }

        /// <summary>
        /// Reported as false even though the Position getter forwards to the inner stream.
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanTimeout
        {
            get { return this.innerStream.CanTimeout; }
        }

        /// <summary>
        /// Flushes only the inner stream; encrypted bytes already went out in Write.
        /// </summary>
        public override void Flush()
        {
            this.innerStream.Flush();
        }

        public override int ReadTimeout
        {
            get { return this.innerStream.ReadTimeout; }
            set { this.innerStream.ReadTimeout = value; }
        }

        public override void SetLength(long value)
        {
            this.innerStream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override long Position
        {
            get { return this.innerStream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

    }
}
