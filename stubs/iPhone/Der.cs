// Stand-in phone (see iPhone.csproj): the little DER and PEM work lockdown's pairing needs: the
// phone's public key as a PEM PKCS#1 RSAPublicKey (DevicePublicKey) and the PEM blocks of the
// certificates a host pairs with.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Phone
{
	internal static class Der
	{
		/// <summary>
		/// SEQUENCE { INTEGER modulus, INTEGER exponent }.
		/// </summary>
		public static byte[] PublicKeyDer(RSA rsa)
		{
			RSAParameters p = rsa.ExportParameters(false);
			return Tagged(0x30, Concat(Integer(p.Modulus), Integer(p.Exponent)));
		}

		public static byte[] PublicKeyPem(RSA rsa)
		{
			string base64 = Convert.ToBase64String(PublicKeyDer(rsa));
			StringBuilder sb = new StringBuilder("-----BEGIN RSA PUBLIC KEY-----\n");
			for (int i = 0; i < base64.Length; i += 64)
			{
				sb.Append(base64, i, Math.Min(64, base64.Length - i)).Append('\n');
			}
			sb.Append("-----END RSA PUBLIC KEY-----\n");
			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		/// <summary>
		/// The DER bytes of the first PEM block; null when there is none.
		/// </summary>
		public static byte[] DecodePem(byte[] pem)
		{
			if (pem == null)
			{
				return null;
			}
			string text = Encoding.ASCII.GetString(pem);
			int begin = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			int bodyStart = begin < 0 ? -1 : text.IndexOf('\n', begin);
			int end = text.IndexOf("-----END ", StringComparison.Ordinal);
			if (bodyStart < 0 || end < bodyStart)
			{
				return null;
			}
			try
			{
				return Convert.FromBase64String(text.Substring(bodyStart + 1, end - bodyStart - 1).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim());
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static bool Contains(byte[] data, byte[] part)
		{
			for (int i = 0; i + part.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < part.Length && data[i + j] == part[j])
				{
					j++;
				}
				if (j == part.Length)
				{
					return true;
				}
			}
			return false;
		}

		private static byte[] Integer(byte[] unsignedBigEndian)
		{
			int start = 0;
			while (start < unsignedBigEndian.Length - 1 && unsignedBigEndian[start] == 0)
			{
				start++;
			}
			List<byte> value = new List<byte>();
			if ((unsignedBigEndian[start] & 0x80) != 0)
			{
				value.Add(0);
			}
			for (int i = start; i < unsignedBigEndian.Length; i++)
			{
				value.Add(unsignedBigEndian[i]);
			}
			return Tagged(0x02, value.ToArray());
		}

		private static byte[] Tagged(byte tag, byte[] content)
		{
			List<byte> result = new List<byte>();
			result.Add(tag);
			int length = content.Length;
			if (length < 0x80)
			{
				result.Add((byte)length);
			}
			else
			{
				List<byte> lengthBytes = new List<byte>();
				while (length > 0)
				{
					lengthBytes.Insert(0, (byte)(length & 0xFF));
					length >>= 8;
				}
				result.Add((byte)(0x80 | lengthBytes.Count));
				result.AddRange(lengthBytes);
			}
			result.AddRange(content);
			return result.ToArray();
		}

		private static byte[] Concat(params byte[][] parts)
		{
			List<byte> result = new List<byte>();
			foreach (byte[] part in parts)
			{
				result.AddRange(part);
			}
			return result.ToArray();
		}
	}
}
