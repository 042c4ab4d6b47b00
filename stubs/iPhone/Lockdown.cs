// Stand-in phone (see iPhone.csproj): lockdown on port 62078. Requests and replies are property
// lists behind a 4-byte big-endian length; each reply names its request ("Request") and either
// succeeds or carries "Error". The phone runs lockdown without SSL: StartSession answers
// EnableSessionSSL false and services start with EnableServiceSSL false. A session needs a host
// the phone trusts (one that paired); pairing is granted at once (the trust dialog answered yes),
// or, while the phone holds its trust dialog (Phone.HoldTrust), answered PairingDialogResponsePending.
using System;
using System.IO;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	internal class Lockdown
	{
		public const int Port = 62078;

		private static readonly string[] services =
		{
			Services.Afc, Services.Backup2, Services.InstallationProxy, Services.NotificationProxy,
		};

		private readonly Phone phone;
		private string sessionId;
		private string sessionHostId;

		public Lockdown(Phone phone)
		{
			this.phone = phone;
		}

		public void Serve(Stream stream)
		{
			PlistStream packets = new PlistStream(stream);
			while (true)
			{
				NSDictionary request;
				try
				{
					request = packets.Receive() as NSDictionary;
				}
				catch (EndOfStreamException)
				{
					return;
				}
				catch (IOException)
				{
					return;
				}
				if (request == null)
				{
					return;
				}
				string name = Plist.GetString(request, "Request");
				NSDictionary reply = new NSDictionary();
				reply["Request"] = new NSString(name ?? string.Empty);
				string error = this.Handle(name, request, reply);
				if (error != null)
				{
					reply["Error"] = new NSString(error);
				}
				packets.SendXml(reply);
				if (name == "Goodbye")
				{
					return;
				}
			}
		}

		private bool InSession
		{
			get { return this.sessionId != null && this.phone.FindHost(this.sessionHostId) != null; }
		}

		/// <summary>
		/// Fills the reply; gives the error text, or null on success.
		/// </summary>
		private string Handle(string name, NSDictionary request, NSDictionary reply)
		{
			switch (name)
			{
				case "QueryType":
					reply["Type"] = new NSString("com.apple.mobile.lockdown");
					return null;
				case "GetValue":
					{
						string domain = Plist.GetString(request, "Domain");
						string key = Plist.GetString(request, "Key");
						string error;
						NSObject value = this.phone.GetValue(domain, key, this.InSession, out error);
						if (error != null)
						{
							return error;
						}
						if (domain != null)
						{
							reply["Domain"] = new NSString(domain);
						}
						if (key != null)
						{
							reply["Key"] = new NSString(key);
						}
						reply["Value"] = value;
						return null;
					}
				case "SetValue":
					{
						if (!this.InSession)
						{
							return "SessionInactive";
						}
						NSObject value;
						request.TryGetValue("Value", out value);
						return this.phone.SetValue(Plist.GetString(request, "Domain"), Plist.GetString(request, "Key"), value);
					}
				case "RemoveValue":
					if (!this.InSession)
					{
						return "SessionInactive";
					}
					return this.phone.RemoveValue(Plist.GetString(request, "Domain"), Plist.GetString(request, "Key"));
				case "Pair":
					{
						byte[] escrowBag;
						string error = this.phone.Pair(Plist.GetDict(request, "PairRecord"), out escrowBag);
						if (error == null)
						{
							reply["EscrowBag"] = new NSData(escrowBag);
						}
						return error;
					}
				case "ValidatePair":
					{
						NSDictionary record = Plist.GetDict(request, "PairRecord");
						string hostId = Plist.GetString(record, "HostID");
						if (string.IsNullOrEmpty(hostId))
						{
							return "MissingHostID";
						}
						NSDictionary host = this.phone.FindHost(hostId);
						if (host == null)
						{
							return "InvalidHostID";
						}
						if (!SameData(Plist.GetData(host, "HostCertificate"), Plist.GetData(record, "HostCertificate")))
						{
							return "InvalidPairRecord";
						}
						return null;
					}
				case "Unpair":
					{
						NSDictionary record = Plist.GetDict(request, "PairRecord");
						string hostId = Plist.GetString(record, "HostID") ?? this.sessionHostId;
						if (!this.phone.Unpair(hostId))
						{
							return "InvalidHostID";
						}
						if (hostId == this.sessionHostId)
						{
							this.sessionId = null;
							this.sessionHostId = null;
						}
						return null;
					}
				case "StartSession":
					{
						string hostId = Plist.GetString(request, "HostID");
						if (string.IsNullOrEmpty(hostId))
						{
							return "MissingHostID";
						}
						if (this.phone.FindHost(hostId) == null)
						{
							return "InvalidHostID";
						}
						this.sessionHostId = hostId;
						this.sessionId = Guid.NewGuid().ToString().ToUpperInvariant();
						reply["SessionID"] = new NSString(this.sessionId);
						reply["EnableSessionSSL"] = new NSNumber(false);
						return null;
					}
				case "StopSession":
					{
						string id = Plist.GetString(request, "SessionID");
						if (this.sessionId == null)
						{
							return "SessionInactive";
						}
						if (id != this.sessionId)
						{
							return "InvalidSessionID";
						}
						this.sessionId = null;
						this.sessionHostId = null;
						return null;
					}
				case "StartService":
					{
						string service = Plist.GetString(request, "Service");
						if (string.IsNullOrEmpty(service))
						{
							return "MissingService";
						}
						if (!this.InSession)
						{
							return "SessionInactive";
						}
						if (Array.IndexOf(services, service) < 0)
						{
							return "InvalidService";
						}
						byte[] escrowBag = Plist.GetData(request, "EscrowBag");
						if (escrowBag != null && !SameData(escrowBag, Plist.GetData(this.phone.FindHost(this.sessionHostId), "EscrowBag")))
						{
							return "EscrowFailure";
						}
						reply["Service"] = new NSString(service);
						reply["Port"] = new NSNumber(this.phone.OpenServicePort(service));
						reply["EnableServiceSSL"] = new NSNumber(false);
						return null;
					}
				case "Goodbye":
					return null;
				default:
					return "UnknownCommand";
			}
		}

		private static bool SameData(byte[] a, byte[] b)
		{
			if (a == null || b == null || a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
