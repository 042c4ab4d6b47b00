// Stand-in phone (see iPhone.csproj): the phone's own state, kept in its data folder:
//   lockdown/device.plist   the values lockdown reports (root values and domains)
//   lockdown/device_key.xml the phone's RSA key (its public half is DevicePublicKey)
//   lockdown/hosts/*.plist  the hosts the phone trusts (their pair records and escrow bags)
//   usbmuxd/                the multiplexer's pair records and system BUID
//   Backup/                 the phone's content in the backup layout (BackupStore)
//   Media/                  the media folder AFC serves
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	internal class Phone
	{
		/// <summary>
		/// Root values lockdown gives before a session is started.
		/// </summary>
		private static readonly HashSet<string> publicKeys = new HashSet<string>(StringComparer.Ordinal)
		{
			"BuildVersion", "DeviceClass", "DeviceColor", "DeviceName", "DevicePublicKey", "ProductType",
			"ProductVersion", "UniqueDeviceID", "WiFiAddress", "UntrustedHostBUID", "ProductName",
			"HardwareModel", "CPUArchitecture", "ActivationState",
		};

		private readonly string dataDir;
		private readonly object syncObject = new object();
		private readonly Dictionary<int, string> servicePorts = new Dictionary<int, string>();
		private readonly Random random = new Random();
		private NSDictionary device;
		private RSACryptoServiceProvider key;

		public Phone(string dataDir, int deviceId)
		{
			this.DeviceId = deviceId;
			this.dataDir = Path.GetFullPath(dataDir);
			this.Store = new BackupStore(Path.Combine(this.dataDir, "Backup"));
			this.MediaDir = Path.Combine(this.dataDir, "Media");
		}

		public string DataDir
		{
			get { return this.dataDir; }
		}

		/// <summary>
		/// The phone's number on the multiplexer.
		/// </summary>
		public int DeviceId { get; private set; }

		public string Udid
		{
			get { return Plist.GetString(this.RootValues, "UniqueDeviceID"); }
		}

		public string SerialNumber
		{
			get { return Plist.GetString(this.RootValues, "SerialNumber"); }
		}

		public BackupStore Store { get; private set; }

		/// <summary>
		/// Whether the phone shows "Trust this computer?" without an answer yet: a host it does
		/// not trust is answered PairingDialogResponsePending until the phone is told to trust.
		/// </summary>
		public volatile bool HoldTrust;

		public string MediaDir { get; private set; }

		private string DevicePlistPath
		{
			get { return Path.Combine(this.dataDir, "lockdown", "device.plist"); }
		}

		private string HostsDir
		{
			get { return Path.Combine(this.dataDir, "lockdown", "hosts"); }
		}

		private NSDictionary RootValues
		{
			get { return Plist.GetDict(this.device, "Values"); }
		}

		/// <summary>
		/// Loads the phone's state; at first start it is made from the seed (values, key, the
		/// databases and media folders).
		/// </summary>
		public void Open(string seedPath, string systemBuid)
		{
			Directory.CreateDirectory(this.dataDir);
			string keyPath = Path.Combine(this.dataDir, "lockdown", "device_key.xml");
			this.device = Plist.Load(this.DevicePlistPath);
			if (this.device == null || !File.Exists(keyPath))
			{
				Seed seed = Seed.Load(seedPath);
				this.key = new RSACryptoServiceProvider(2048);
				Directory.CreateDirectory(Path.GetDirectoryName(keyPath));
				File.WriteAllText(keyPath, this.key.ToXmlString(true));
				this.device = seed.MakeDeviceValues(Der.PublicKeyPem(this.key), systemBuid);
				Plist.SaveXml(this.device, this.DevicePlistPath);
				Directory.CreateDirectory(this.MediaDir);
				seed.BuildMedia(this.MediaDir);
				seed.BuildApps(this.AppsPath);
				this.Store.Create();
				seed.BuildContent(this.Store);
				this.Store.WritePlists(this);
			}
			else
			{
				this.key = new RSACryptoServiceProvider();
				this.key.FromXmlString(File.ReadAllText(keyPath));
				this.Store.Create();
			}
			Directory.CreateDirectory(this.HostsDir);
		}

		#region values

		/// <summary>
		/// A value of a domain ("" the root values); key null gives the whole domain. Without a
		/// session only the public root values are given.
		/// </summary>
		public NSObject GetValue(string domain, string key, bool inSession, out string error)
		{
			error = null;
			lock (this.syncObject)
			{
				NSDictionary values = this.GetDomain(domain, false);
				if (values == null)
				{
					error = "MissingValue";
					return null;
				}
				if (!inSession)
				{
					if (!string.IsNullOrEmpty(domain))
					{
						error = "MissingSessionID";
						return null;
					}
					if (key == null)
					{
						NSDictionary visible = new NSDictionary();
						foreach (var pair in values)
						{
							if (publicKeys.Contains(pair.Key))
							{
								visible[pair.Key] = Plist.Copy(pair.Value);
							}
						}
						return visible;
					}
					if (!publicKeys.Contains(key))
					{
						error = "MissingSessionID";
						return null;
					}
				}
				if (key == null)
				{
					return Plist.Copy(values);
				}
				NSObject value;
				if (!values.TryGetValue(key, out value))
				{
					error = "MissingValue";
					return null;
				}
				return Plist.Copy(value);
			}
		}

		public string SetValue(string domain, string key, NSObject value)
		{
			if (string.IsNullOrEmpty(key) || value == null)
			{
				return "MissingValue";
			}
			if (string.IsNullOrEmpty(domain) && (key == "UniqueDeviceID" || key == "DevicePublicKey" || key == "ProductVersion" || key == "ProductType"))
			{
				return "ImmutableValue";
			}
			lock (this.syncObject)
			{
				this.GetDomain(domain, true)[key] = value;
				Plist.SaveXml(this.device, this.DevicePlistPath);
			}
			return null;
		}

		public string RemoveValue(string domain, string key)
		{
			lock (this.syncObject)
			{
				NSDictionary values = this.GetDomain(domain, false);
				if (values == null || string.IsNullOrEmpty(key) || !values.ContainsKey(key))
				{
					return "MissingValue";
				}
				if (string.IsNullOrEmpty(domain))
				{
					return "RemoveProhibited";
				}
				values.Remove(key);
				Plist.SaveXml(this.device, this.DevicePlistPath);
			}
			return null;
		}

		private NSDictionary GetDomain(string domain, bool create)
		{
			if (string.IsNullOrEmpty(domain))
			{
				return this.RootValues;
			}
			NSDictionary domains = Plist.GetDict(this.device, "Domains");
			if (domains == null)
			{
				domains = new NSDictionary();
				this.device["Domains"] = domains;
			}
			NSDictionary values = Plist.GetDict(domains, domain);
			if (values == null && create)
			{
				values = new NSDictionary();
				domains[domain] = values;
			}
			return values;
		}

		#endregion

		#region pairing

		private string HostPath(string hostId)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in hostId)
			{
				sb.Append(char.IsLetterOrDigit(c) || c == '-' ? c : '_');
			}
			return Path.Combine(this.HostsDir, sb + ".plist");
		}

		/// <summary>
		/// Takes a host's pair record: it must carry the host's id and certificates, and its device
		/// certificate must hold this phone's public key. Gives the escrow bag the host keeps.
		/// </summary>
		public string Pair(NSDictionary record, out byte[] escrowBag)
		{
			escrowBag = null;
			if (record == null)
			{
				return "InvalidPairRecord";
			}
			string hostId = Plist.GetString(record, "HostID");
			byte[] deviceCert = Der.DecodePem(Plist.GetData(record, "DeviceCertificate"));
			byte[] hostCert = Der.DecodePem(Plist.GetData(record, "HostCertificate"));
			byte[] rootCert = Der.DecodePem(Plist.GetData(record, "RootCertificate"));
			if (string.IsNullOrEmpty(hostId))
			{
				return "MissingHostID";
			}
			if (deviceCert == null || hostCert == null || rootCert == null)
			{
				return "InvalidPairRecord";
			}
			if (!Der.Contains(deviceCert, Der.PublicKeyDer(this.key)))
			{
				// The device certificate was made for another phone's key.
				return "InvalidPairRecord";
			}
			lock (this.syncObject)
			{
				NSDictionary host = Plist.Load(this.HostPath(hostId));
				if (host == null && this.HoldTrust)
				{
					return "PairingDialogResponsePending";
				}
				escrowBag = host != null ? Plist.GetData(host, "EscrowBag") : null;
				if (escrowBag == null)
				{
					escrowBag = new byte[32];
					using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
					{
						rng.GetBytes(escrowBag);
					}
				}
				NSDictionary stored = (NSDictionary)Plist.Copy(record);
				stored["EscrowBag"] = new NSData(escrowBag);
				stored["PairingDate"] = new NSDate(DateTime.UtcNow);
				Plist.SaveXml(stored, this.HostPath(hostId));
			}
			return null;
		}

		/// <summary>
		/// The stored record of a trusted host; null when the phone does not know it.
		/// </summary>
		public NSDictionary FindHost(string hostId)
		{
			if (string.IsNullOrEmpty(hostId))
			{
				return null;
			}
			lock (this.syncObject)
			{
				return Plist.Load(this.HostPath(hostId));
			}
		}

		public bool Unpair(string hostId)
		{
			lock (this.syncObject)
			{
				string path = string.IsNullOrEmpty(hostId) ? null : this.HostPath(hostId);
				if (path == null || !File.Exists(path))
				{
					return false;
				}
				File.Delete(path);
				return true;
			}
		}

		#endregion

		#region services

		/// <summary>
		/// A port for a started service; the first connection to it takes it.
		/// </summary>
		public int OpenServicePort(string serviceName)
		{
			lock (this.syncObject)
			{
				int port;
				do
				{
					port = this.random.Next(49152, 65000);
				}
				while (port == Lockdown.Port || this.servicePorts.ContainsKey(port));
				this.servicePorts[port] = serviceName;
				return port;
			}
		}

		public string TakeServicePort(int port)
		{
			lock (this.syncObject)
			{
				string name;
				if (this.servicePorts.TryGetValue(port, out name))
				{
					this.servicePorts.Remove(port);
					return name;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// The phone's apps as the app installer lists them (lockdown/apps.plist).
		/// </summary>
		public NSArray LoadApps()
		{
			string path = Path.Combine(this.dataDir, "lockdown", "apps.plist");
			return File.Exists(path) ? PropertyListParser.Parse(File.ReadAllBytes(path)) as NSArray : new NSArray();
		}

		public string AppsPath
		{
			get { return Path.Combine(this.dataDir, "lockdown", "apps.plist"); }
		}

		public void SaveApps(NSArray apps)
		{
			lock (this.syncObject)
			{
				Plist.SaveXml(apps, this.AppsPath);
			}
		}
	}
}
