using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Common
{
	/// <summary>
	/// MD5 and SHA-1 digests as hex text, as phones name files by them (iTunes backups by the SHA-1 of
	/// "domain-path", chat folders by the MD5 of an account id).
	/// </summary>
	public static class HashHelper
	{
		static string Hex(byte[] hash, bool upperCase)
		{
			return ByteArrayHelper.ToHexString(hash, upperCase);
		}

		/// <summary>Lower-case hex SHA-1 of the text in the encoding.</summary>
		public static string ComputeSHA1(string text, Encoding encoding)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				return Hex(sha1.ComputeHash(encoding.GetBytes(text ?? string.Empty)), false);
			}
		}

		/// <summary>Lower-case hex MD5 of the text in the encoding.</summary>
		public static string ComputeMD5(string text, Encoding encoding)
		{
			return ComputeMD5(text, encoding, false);
		}

		public static string ComputeMD5(string text, Encoding encoding, bool upperCase)
		{
			using (MD5 md5 = MD5.Create())
			{
				return Hex(md5.ComputeHash(encoding.GetBytes(text ?? string.Empty)), upperCase);
			}
		}

		/// <summary>Lower-case hex MD5 of the file's content.</summary>
		public static string ComputeFileMD5(string fileName)
		{
			return ComputeFileMD5(fileName, false);
		}

		public static string ComputeFileMD5(string fileName, bool upperCase)
		{
			using (MD5 md5 = MD5.Create())
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return Hex(md5.ComputeHash(stream), upperCase);
			}
		}
	}
}
