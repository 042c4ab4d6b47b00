using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The pairing of this host with one device: a root certificate and key (the host's CA), the
    /// host certificate and key, the device certificate signed by the root for the device's public
    /// key, the host id and system BUID, and the escrow bag the device gave at pairing. Kept as a
    /// property list with the keys lockdown and the multiplexer use.
    /// </summary>
    public class PairRecordData
    {
        private const int KeySize = 2048;
        private const int ValidYears = 10;

        private byte[] deviceCertificate;
        private byte[] hostCertificate;
        private byte[] rootCertificate;
        private byte[] hostPrivateKey;
        private byte[] rootPrivateKey;
        private byte[] escrowBag;
        private string hostId;
        private string systemBuid;
        private string wifiMacAddress;
        private bool hasPaired;
        private bool invalid;
        private X509CertificateCollection certificates;

        public PairRecordData()
        {
        }

        /// <summary>
        /// Reads a stored record (binary or XML plist). hasPaired tells whether the device is
        /// known to accept it; a stored record is confirmed again by the next pairing.
        /// </summary>
        public PairRecordData(byte[] plistData, bool hasPaired)
        {
            NSDictionary dict = NSPropertyList.FromData(plistData).ContentDict;
            if (dict != null)
            {
                this.deviceCertificate = dict.TryGetValue("DeviceCertificate", (byte[])null);
                this.hostCertificate = dict.TryGetValue("HostCertificate", (byte[])null);
                this.rootCertificate = dict.TryGetValue("RootCertificate", (byte[])null);
                this.hostPrivateKey = dict.TryGetValue("HostPrivateKey", (byte[])null);
                this.rootPrivateKey = dict.TryGetValue("RootPrivateKey", (byte[])null);
                this.escrowBag = dict.TryGetValue("EscrowBag", (byte[])null);
                this.hostId = dict.TryGetString("HostID", null);
                this.systemBuid = dict.TryGetString("SystemBUID", null);
                this.wifiMacAddress = dict.TryGetString("WiFiMACAddress", null);
            }
            this.hasPaired = hasPaired;
        }

        public string HostID
        {
            get { return this.hostId; }
            set { this.hostId = value; }
        }

        public string SystemBUID
        {
            get { return this.systemBuid; }
            set { this.systemBuid = value; }
        }

        public string WiFiMACAddress
        {
            get { return this.wifiMacAddress; }
            set { this.wifiMacAddress = value; }
        }

        public byte[] EscrowBag
        {
            get { return this.escrowBag; }
            set { this.escrowBag = value; }
        }

        public bool HasPaired
        {
            get { return this.hasPaired; }
            set { this.hasPaired = value; }
        }

        /// <summary>
        /// PEM of the device certificate.
        /// </summary>
        public byte[] DeviceCertificate
        {
            get { return this.deviceCertificate; }
        }

        /// <summary>
        /// PEM of the host certificate.
        /// </summary>
        public byte[] HostCertificate
        {
            get { return this.hostCertificate; }
        }

        /// <summary>
        /// PEM of the root certificate, the client certificate of SSL sessions.
        /// </summary>
        public byte[] RootCertificate
        {
            get { return this.rootCertificate; }
        }

        /// <summary>
        /// PEM (PKCS#1) of the root key.
        /// </summary>
        public byte[] RootPrivateKey
        {
            get { return this.rootPrivateKey; }
        }

        public byte[] HostPrivateKey
        {
            get { return this.hostPrivateKey; }
        }

        /// <summary>
        /// The client certificates for SSL: the root certificate with its private key.
        /// </summary>
        public X509CertificateCollection Certificates
        {
            get
            {
                if (this.certificates == null)
                {
                    X509Certificate2 root = new X509Certificate2(CertificateUtils.DecodePEM(this.rootCertificate));
                    RSACryptoServiceProvider key = CertificateUtils.PrivateKeyFromPEM(this.rootPrivateKey);
                    try
                    {
                        root.PrivateKey = key;
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Runtimes without the setter attach the key by copying the certificate.
                        root = root.CopyWithPrivateKey(key);
                    }
                    this.certificates = new X509CertificateCollection(new X509Certificate[] { root });
                }
                return this.certificates;
            }
        }

        /// <summary>
        /// Makes new root and host keys and the three certificates; the device certificate is
        /// made for devicePublicKey (the PEM PKCS#1 key lockdown reports as DevicePublicKey).
        /// </summary>
        public void Generate(byte[] devicePublicKey)
        {
            byte[] devicePublicDer = CertificateUtils.DecodePEM(devicePublicKey);
            if (devicePublicDer == null)
            {
                throw new ArgumentException("The device public key is no PEM key.", "devicePublicKey");
            }
            DateTime notBefore = DateTime.UtcNow.AddMinutes(-1);
            using (RSACryptoServiceProvider rootKey = new RSACryptoServiceProvider(KeySize))
            using (RSACryptoServiceProvider hostKey = new RSACryptoServiceProvider(KeySize))
            {
                byte[] rootCert = CertificateUtils.CreateCertificate(CertificateUtils.PublicKeyDer(rootKey), rootKey, true, notBefore, ValidYears);
                byte[] hostCert = CertificateUtils.CreateCertificate(CertificateUtils.PublicKeyDer(hostKey), rootKey, false, notBefore, ValidYears);
                byte[] deviceCert = CertificateUtils.CreateCertificate(devicePublicDer, rootKey, false, notBefore, ValidYears);

                this.rootCertificate = CertificateUtils.MakeCertificatePEM(rootCert);
                this.hostCertificate = CertificateUtils.MakeCertificatePEM(hostCert);
                this.deviceCertificate = CertificateUtils.MakeCertificatePEM(deviceCert);
                this.rootPrivateKey = CertificateUtils.MakePrivateKeyPEM(rootKey);
                this.hostPrivateKey = CertificateUtils.MakePrivateKeyPEM(hostKey);
            }
            this.certificates = null;
            this.invalid = false;
            this.hasPaired = false;
            if (string.IsNullOrEmpty(this.hostId))
            {
                this.hostId = GuidHelper.ToUUIDString(Guid.NewGuid());
            }
        }

        /// <summary>
        /// The record as a plist dictionary; includeEscrowBag adds the escrow bag and the WiFi
        /// address, which only the stored record holds.
        /// </summary>
        public NSDictionary ToPList(bool includeEscrowBag)
        {
            NSDictionary dict = new NSDictionary();
            AddData(dict, "DeviceCertificate", this.deviceCertificate);
            AddData(dict, "HostCertificate", this.hostCertificate);
            AddData(dict, "HostPrivateKey", this.hostPrivateKey);
            AddData(dict, "RootCertificate", this.rootCertificate);
            AddData(dict, "RootPrivateKey", this.rootPrivateKey);
            if (!string.IsNullOrEmpty(this.hostId))
            {
                dict["HostID"] = this.hostId;
            }
            if (!string.IsNullOrEmpty(this.systemBuid))
            {
                dict["SystemBUID"] = this.systemBuid;
            }
            if (includeEscrowBag)
            {
                AddData(dict, "EscrowBag", this.escrowBag);
                if (!string.IsNullOrEmpty(this.wifiMacAddress))
                {
                    dict["WiFiMACAddress"] = this.wifiMacAddress;
                }
            }
            return dict;
        }

        private static void AddData(NSDictionary dict, string key, byte[] data)
        {
            if (data != null)
            {
                dict[key] = data;
            }
        }

        /// <summary>
        /// Whether the record can be used: not marked invalid, with a host id, the certificates,
        /// and a root certificate and key that can be read.
        /// </summary>
        public bool CheckValidate()
        {
            if (this.invalid || string.IsNullOrEmpty(this.hostId)
                || this.deviceCertificate == null || this.hostCertificate == null
                || this.rootCertificate == null || this.rootPrivateKey == null)
            {
                return false;
            }
            return CertificateUtils.DecodePEM(this.rootCertificate) != null
                && CertificateUtils.DecodePEM(this.rootPrivateKey) != null
                && CertificateUtils.DecodePEM(this.deviceCertificate) != null;
        }

        /// <summary>
        /// Marks the record unusable (the device refused it); the next Pair makes a new one.
        /// </summary>
        public void Invalid()
        {
            this.invalid = true;
            this.hasPaired = false;
        }
    }
}
