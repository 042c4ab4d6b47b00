using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// PEM and DER helpers for the pairing certificates: PEM text of certificates and RSA keys
    /// (PKCS#1), reading those back, and signing the X.509 v3 certificates a pair record holds
    /// (empty names, serial 0, sha256WithRSAEncryption).
    /// </summary>
    public static class CertificateUtils
    {
        private const string CertificateLabel = "CERTIFICATE";
        private const string RsaPrivateKeyLabel = "RSA PRIVATE KEY";
        private static readonly byte[] OidRsaEncryption = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };
        private static readonly byte[] OidSha256WithRsa = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B };
        private static readonly byte[] OidBasicConstraints = { 0x55, 0x1D, 0x13 };
        private static readonly byte[] OidKeyUsage = { 0x55, 0x1D, 0x0F };
        private static readonly byte[] OidSubjectKeyIdentifier = { 0x55, 0x1D, 0x0E };

        /// <summary>
        /// PEM text (ASCII bytes) of a DER certificate.
        /// </summary>
        public static byte[] MakeCertificatePEM(byte[] derData)
        {
            return MakePEM(CertificateLabel, derData);
        }

        /// <summary>
        /// PEM text (ASCII bytes) of the key's PKCS#1 RSAPrivateKey structure.
        /// </summary>
        public static byte[] MakePrivateKeyPEM(RSACryptoServiceProvider rsa)
        {
            RSAParameters p = rsa.ExportParameters(true);
            byte[] der = Der.Sequence(
                Der.Integer(new byte[] { 0 }),
                Der.Integer(p.Modulus),
                Der.Integer(p.Exponent),
                Der.Integer(p.D),
                Der.Integer(p.P),
                Der.Integer(p.Q),
                Der.Integer(p.DP),
                Der.Integer(p.DQ),
                Der.Integer(p.InverseQ));
            return MakePEM(RsaPrivateKeyLabel, der);
        }

        internal static byte[] MakePEM(string label, byte[] der)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-----BEGIN ").Append(label).Append("-----\n");
            string base64 = Convert.ToBase64String(der);
            for (int i = 0; i < base64.Length; i += 64)
            {
                sb.Append(base64, i, Math.Min(64, base64.Length - i)).Append('\n');
            }
            sb.Append("-----END ").Append(label).Append("-----\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// The DER bytes of the first PEM block in the text; null when there is none.
        /// </summary>
        internal static byte[] DecodePEM(byte[] pem)
        {
            if (pem == null || pem.Length == 0)
            {
                return null;
            }
            string text = Encoding.ASCII.GetString(pem);
            int begin = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
            if (begin < 0)
            {
                return null;
            }
            int bodyStart = text.IndexOf('\n', begin);
            int end = text.IndexOf("-----END ", StringComparison.Ordinal);
            if (bodyStart < 0 || end < bodyStart)
            {
                return null;
            }
            string body = text.Substring(bodyStart + 1, end - bodyStart - 1).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
            try
            {
                return Convert.FromBase64String(body);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// The RSA key of a PEM PKCS#1 private key.
        /// </summary>
        internal static RSACryptoServiceProvider PrivateKeyFromPEM(byte[] pem)
        {
            byte[] der = DecodePEM(pem);
            if (der == null)
            {
                return null;
            }
            Der.Reader reader = new Der.Reader(der);
            Der.Reader seq = reader.ReadSequence();
            seq.ReadInteger();
            byte[] modulus = seq.ReadInteger();
            byte[] exponent = seq.ReadInteger();
            byte[] d = seq.ReadInteger();
            byte[] p = seq.ReadInteger();
            byte[] q = seq.ReadInteger();
            byte[] dp = seq.ReadInteger();
            byte[] dq = seq.ReadInteger();
            byte[] inverseQ = seq.ReadInteger();

            modulus = Der.TrimInteger(modulus);
            int size = modulus.Length;
            int half = (size + 1) / 2;
            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = modulus;
            parameters.Exponent = Der.TrimInteger(exponent);
            parameters.D = Der.FitInteger(d, size);
            parameters.P = Der.FitInteger(p, half);
            parameters.Q = Der.FitInteger(q, half);
            parameters.DP = Der.FitInteger(dp, half);
            parameters.DQ = Der.FitInteger(dq, half);
            parameters.InverseQ = Der.FitInteger(inverseQ, half);

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        /// <summary>
        /// A PKCS#1 RSAPublicKey structure of the key.
        /// </summary>
        internal static byte[] PublicKeyDer(RSA rsa)
        {
            RSAParameters p = rsa.ExportParameters(false);
            return Der.Sequence(Der.Integer(p.Modulus), Der.Integer(p.Exponent));
        }

        /// <summary>
        /// An X.509 v3 certificate for the PKCS#1 public key, signed by signer. A CA certificate
        /// carries basicConstraints CA:TRUE; the others CA:FALSE with the key usages for TLS.
        /// </summary>
        internal static byte[] CreateCertificate(byte[] publicKeyPkcs1, RSA signer, bool isCA, DateTime notBefore, int validYears)
        {
            byte[] algorithm = Der.Sequence(Der.ObjectIdentifier(OidSha256WithRsa), Der.Null());
            byte[] emptyName = Der.Sequence();
            byte[] validity = Der.Sequence(Der.UtcTime(notBefore), Der.UtcTime(notBefore.AddYears(validYears)));
            byte[] publicKeyInfo = Der.Sequence(
                Der.Sequence(Der.ObjectIdentifier(OidRsaEncryption), Der.Null()),
                Der.BitString(publicKeyPkcs1));

            List<byte[]> extensions = new List<byte[]>();
            if (isCA)
            {
                extensions.Add(Der.Sequence(
                    Der.ObjectIdentifier(OidBasicConstraints),
                    Der.Boolean(true),
                    Der.OctetString(Der.Sequence(Der.Boolean(true)))));
            }
            else
            {
                extensions.Add(Der.Sequence(
                    Der.ObjectIdentifier(OidBasicConstraints),
                    Der.Boolean(true),
                    Der.OctetString(Der.Sequence())));
                // digitalSignature | keyEncipherment
                extensions.Add(Der.Sequence(
                    Der.ObjectIdentifier(OidKeyUsage),
                    Der.Boolean(true),
                    Der.OctetString(Der.BitString(new byte[] { 0xA0 }, 5))));
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                extensions.Add(Der.Sequence(
                    Der.ObjectIdentifier(OidSubjectKeyIdentifier),
                    Der.OctetString(Der.OctetString(sha1.ComputeHash(publicKeyPkcs1)))));
            }

            byte[] tbs = Der.Sequence(
                Der.ContextExplicit(0, Der.Integer(new byte[] { 2 })),
                Der.Integer(new byte[] { 0 }),
                algorithm,
                emptyName,
                validity,
                emptyName,
                publicKeyInfo,
                Der.ContextExplicit(3, Der.Sequence(extensions.ToArray())));

            byte[] signature = signer.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Der.Sequence(tbs, algorithm, Der.BitString(signature));
        }

        /// <summary>
        /// Minimal DER encoding and reading for the structures above.
        /// </summary>
        internal static class Der
        {
            public static byte[] Sequence(params byte[][] items)
            {
                return Tagged(0x30, Concat(items));
            }

            public static byte[] Integer(byte[] unsignedBigEndian)
            {
                byte[] value = TrimInteger(unsignedBigEndian);
                if (value.Length == 0)
                {
                    value = new byte[] { 0 };
                }
                if ((value[0] & 0x80) != 0)
                {
                    byte[] padded = new byte[value.Length + 1];
                    Buffer.BlockCopy(value, 0, padded, 1, value.Length);
                    value = padded;
                }
                return Tagged(0x02, value);
            }

            public static byte[] Boolean(bool value)
            {
                return Tagged(0x01, new byte[] { value ? (byte)0xFF : (byte)0 });
            }

            public static byte[] Null()
            {
                return new byte[] { 0x05, 0x00 };
            }

            public static byte[] ObjectIdentifier(byte[] encoded)
            {
                return Tagged(0x06, encoded);
            }

            public static byte[] BitString(byte[] data)
            {
                return BitString(data, 0);
            }

            public static byte[] BitString(byte[] data, int unusedBits)
            {
                byte[] value = new byte[data.Length + 1];
                value[0] = (byte)unusedBits;
                Buffer.BlockCopy(data, 0, value, 1, data.Length);
                return Tagged(0x03, value);
            }

            public static byte[] OctetString(byte[] data)
            {
                return Tagged(0x04, data);
            }

            public static byte[] UtcTime(DateTime time)
            {
                return Tagged(0x17, Encoding.ASCII.GetBytes(time.ToUniversalTime().ToString("yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z"));
            }

            public static byte[] ContextExplicit(int number, byte[] content)
            {
                return Tagged((byte)(0xA0 | number), content);
            }

            public static byte[] Tagged(byte tag, byte[] content)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(tag);
                    int length = content.Length;
                    if (length < 0x80)
                    {
                        ms.WriteByte((byte)length);
                    }
                    else
                    {
                        List<byte> lengthBytes = new List<byte>();
                        while (length > 0)
                        {
                            lengthBytes.Insert(0, (byte)(length & 0xFF));
                            length >>= 8;
                        }
                        ms.WriteByte((byte)(0x80 | lengthBytes.Count));
                        ms.Write(lengthBytes.ToArray(), 0, lengthBytes.Count);
                    }
                    ms.Write(content, 0, content.Length);
                    return ms.ToArray();
                }
            }

            public static byte[] Concat(byte[][] items)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    foreach (byte[] item in items)
                    {
                        ms.Write(item, 0, item.Length);
                    }
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// The value without leading zero bytes.
            /// </summary>
            public static byte[] TrimInteger(byte[] value)
            {
                int start = 0;
                while (start < value.Length - 1 && value[start] == 0)
                {
                    start++;
                }
                byte[] result = new byte[value.Length - start];
                Buffer.BlockCopy(value, start, result, 0, result.Length);
                return result;
            }

            /// <summary>
            /// The unsigned value right-aligned in exactly size bytes.
            /// </summary>
            public static byte[] FitInteger(byte[] value, int size)
            {
                byte[] trimmed = TrimInteger(value);
                if (trimmed.Length > size)
                {
                    throw new CryptographicException("Integer too large for the key size.");
                }
                byte[] result = new byte[size];
                Buffer.BlockCopy(trimmed, 0, result, size - trimmed.Length, trimmed.Length);
                return result;
            }

            /// <summary>
            /// Reads the elements of DER data one after another.
            /// </summary>
            public class Reader
            {
                private readonly byte[] data;
                private int position;
                private readonly int end;

                public Reader(byte[] data)
                    : this(data, 0, data.Length)
                {
                }

                private Reader(byte[] data, int offset, int count)
                {
                    this.data = data;
                    this.position = offset;
                    this.end = offset + count;
                }

                public Reader ReadSequence()
                {
                    int offset, length;
                    this.ReadElement(0x30, out offset, out length);
                    return new Reader(this.data, offset, length);
                }

                public byte[] ReadInteger()
                {
                    int offset, length;
                    this.ReadElement(0x02, out offset, out length);
                    byte[] value = new byte[length];
                    Buffer.BlockCopy(this.data, offset, value, 0, length);
                    return value;
                }

                private void ReadElement(byte expectedTag, out int offset, out int length)
                {
                    if (this.position + 2 > this.end || this.data[this.position] != expectedTag)
                    {
                        throw new CryptographicException("Unexpected DER element.");
                    }
                    this.position++;
                    int first = this.data[this.position++];
                    if (first < 0x80)
                    {
                        length = first;
                    }
                    else
                    {
                        int count = first & 0x7F;
                        length = 0;
                        for (int i = 0; i < count; i++)
                        {
                            length = (length << 8) | this.data[this.position++];
                        }
                    }
                    if (this.position + length > this.end)
                    {
                        throw new CryptographicException("Truncated DER element.");
                    }
                    offset = this.position;
                    this.position += length;
                }
            }
        }
    }
}
