// Stand-in for the managed OpenSSL binding (OpenSSL.Core.Native): the functions the iOS SSL streams
// call, bound to the system's OpenSSL 3 libraries (libssl.so.3, libcrypto.so.3). Macros of the C
// API (BIO_set_fd, SSL_get_cipher) are written out as the calls they expand to.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenSSL.Core
{
	public static class Native
	{
		private const string SSLDLLNAME = "libssl.so.3";
		private const string DLLNAME = "libcrypto.so.3";

		/// <summary>BIO_set_fd flag: the BIO does not close the descriptor when freed.</summary>
		public const int BIO_NOCLOSE = 0x00;
		private const int BIO_C_SET_FD = 104;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int VerifyCertCallback(int ok, IntPtr x509_store_ctx);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int PasswordCallback(IntPtr buf, int size, int rwflag, IntPtr userdata);

		#region libssl

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr TLSv1_method();

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr TLSv1_1_method();

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SSL_CTX_new(IntPtr method);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SSL_CTX_free(IntPtr ctx);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_CTX_use_certificate(IntPtr ctx, IntPtr x509);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_CTX_use_RSAPrivateKey(IntPtr ctx, IntPtr rsa);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SSL_new(IntPtr ctx);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SSL_free(IntPtr ssl);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_shutdown(IntPtr ssl);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SSL_set_connect_state(IntPtr ssl);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SSL_set_verify(IntPtr ssl, int mode, VerifyCertCallback callback);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SSL_set_bio(IntPtr ssl, IntPtr rbio, IntPtr wbio);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_do_handshake(IntPtr ssl);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_get_error(IntPtr ssl, int ret);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_read(IntPtr ssl, IntPtr buf, int num);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SSL_write(IntPtr ssl, IntPtr buf, int num);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SSL_get_current_cipher(IntPtr ssl);

		[DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SSL_CIPHER_get_name(IntPtr cipher);

		/// <summary>The name of the cipher the connection uses (the SSL_get_cipher macro).</summary>
		public static string SSL_get_cipher(IntPtr ssl)
		{
			IntPtr name = SSL_CIPHER_get_name(SSL_get_current_cipher(ssl));
			return name == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(name);
		}

		#endregion

		#region libcrypto

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr BIO_new(IntPtr type);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int BIO_free(IntPtr bio);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr BIO_s_socket();

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr BIO_s_mem();

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr BIO_new_mem_buf(byte[] buf, int len);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int BIO_read(IntPtr bio, byte[] buf, int len);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern int BIO_write(IntPtr bio, byte[] buf, int len);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		private static extern long BIO_int_ctrl(IntPtr bio, int cmd, long larg, int iarg);

		/// <summary>Sets the socket of a socket BIO (the BIO_set_fd macro).</summary>
		public static long BIO_set_fd(IntPtr bio, int fd, int closeFlag)
		{
			return BIO_int_ctrl(bio, BIO_C_SET_FD, closeFlag, fd);
		}

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr PEM_read_bio_X509(IntPtr bio, out IntPtr x509, PasswordCallback callback, IntPtr userdata);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr PEM_read_bio_RSAPrivateKey(IntPtr bio, out IntPtr rsa, PasswordCallback callback, IntPtr userdata);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void X509_free(IntPtr x509);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void RSA_free(IntPtr rsa);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ERR_remove_thread_state(IntPtr threadId);

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong ERR_peek_last_error();

		[DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
		private static extern void ERR_error_string_n(ulong e, byte[] buf, UIntPtr len);

		/// <summary>
		/// Text of an SSL_get_error result, with the last queued library error when there is one.
		/// </summary>
		public static string errorstring(int sslError)
		{
			string text = Enum.IsDefined(typeof(SslErrorCode), sslError) ? ((SslErrorCode)sslError).ToString() : sslError.ToString();
			ulong error = ERR_peek_last_error();
			if (error != 0)
			{
				byte[] buffer = new byte[256];
				ERR_error_string_n(error, buffer, (UIntPtr)buffer.Length);
				int length = Array.IndexOf(buffer, (byte)0);
				text += ": " + Encoding.ASCII.GetString(buffer, 0, length < 0 ? buffer.Length : length);
			}
			return text;
		}

		private enum SslErrorCode
		{
			SSL_ERROR_NONE = 0,
			SSL_ERROR_SSL = 1,
			SSL_ERROR_WANT_READ = 2,
			SSL_ERROR_WANT_WRITE = 3,
			SSL_ERROR_WANT_X509_LOOKUP = 4,
			SSL_ERROR_SYSCALL = 5,
			SSL_ERROR_ZERO_RETURN = 6,
			SSL_ERROR_WANT_CONNECT = 7,
			SSL_ERROR_WANT_ACCEPT = 8,
		}

		#endregion
	}

	/// <summary>Peer verification modes of SSL_set_verify.</summary>
	[Flags]
	public enum SslVerifyMode
	{
		None = 0x00,
		Peer = 0x01,
		FailIfNoPeerCert = 0x02,
		ClientOnce = 0x04,
	}

	/// <summary>A failed OpenSSL call.</summary>
	public class OpenSslException : Exception
	{
		public OpenSslException()
			: base("OpenSSL call failed.")
		{
		}

		public OpenSslException(string message)
			: base(message)
		{
		}
	}
}
