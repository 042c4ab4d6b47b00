// Stand-in phone (see iPhone.csproj): the backup service (com.apple.mobilebackup2) over the
// phone's backup store. DeviceLink messages are binary property-list arrays whose first item
// names the message, behind a 4-byte big-endian length. The phone opens with the version
// exchange and DLMessageDeviceReady, answers the host's Hello, then runs the host's request:
//  Backup:  asks the host for the previous backup's Status.plist, Manifest.plist and
//           Manifest.db (DLMessageDownloadFiles), sends every file that backup lacks or holds
//           in another version (DLMessageCreateDirectory, DLMessageUploadFiles), then its
//           manifest and plists.
//  Restore: asks the host for the backup's plists and Manifest.db, then for each file the
//           manifest lists, and takes them into the store (the phone's content); with
//           RemoveItemsNotRestored the entries the backup does not list are removed.
// File contents go raw: name lengths and names, then blocks of a 4-byte big-endian length, a
// one-byte code (0x0C data, 0x00 done, 0x06/0x0B error) and the data. The result goes to the
// host as DLMessageProcessMessage {ErrorCode, ErrorDescription}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Claunia.PropertyList;

namespace StandIn.Phone
{
	internal class MobileBackup2
	{
		private const byte CodeSuccess = 0x00;
		private const byte CodeErrorLocal = 0x06;
		private const byte CodeErrorRemote = 0x0B;
		private const byte CodeFileData = 0x0C;
		private const int BlockSize = 0x10000;
		private const int DownloadBatch = 32;

		private const int ErrorNone = 0;
		private const int ErrorNoSuchFile = 4;
		private const int ErrorNotSupported = 45;
		private const int ErrorWrongTarget = -2;
		private const int ErrorFileNotInBackup = 205;

		private readonly Phone phone;
		private PlistStream packets;

		public MobileBackup2(Phone phone)
		{
			this.phone = phone;
		}

		public void Serve(Stream stream)
		{
			this.packets = new PlistStream(stream);
			this.Send(new NSArray(new NSString("DLMessageVersionExchange"), new NSNumber(300), new NSNumber(0)));
			NSArray message = this.Receive();
			if (Name(message) != "DLMessageVersionExchange" || message.Count < 2 || (message[1] as NSString) == null || ((NSString)message[1]).Content != "DLVersionsOk")
			{
				return;
			}
			this.Send(new NSArray(new NSString("DLMessageDeviceReady")));
			while (true)
			{
				message = this.Receive();
				string name = Name(message);
				if (name == null || name == "DLMessageDisconnect")
				{
					return;
				}
				if (name != "DLMessageProcessMessage" || message.Count < 2)
				{
					continue;
				}
				NSDictionary request = message[1] as NSDictionary;
				string requestName = Plist.GetString(request, "MessageName");
				switch (requestName)
				{
					case "Hello":
						{
							NSDictionary response = new NSDictionary();
							response["MessageName"] = new NSString("Response");
							response["ErrorCode"] = new NSNumber(0);
							response["ProtocolVersion"] = new NSNumber(2.1);
							this.Send(new NSArray(new NSString("DLMessageProcessMessage"), response));
							break;
						}
					case "Backup":
						this.Finish(this.Backup(request));
						break;
					case "Restore":
						this.Finish(this.Restore(request));
						break;
					default:
						this.Finish(new Result(ErrorNotSupported, "The phone does not run " + requestName + " requests."));
						break;
				}
			}
		}

		private class Result
		{
			public readonly int Code;
			public readonly string Description;

			public Result(int code, string description)
			{
				this.Code = code;
				this.Description = description;
			}
		}

		private void Finish(Result result)
		{
			NSDictionary response = new NSDictionary();
			response["ErrorCode"] = new NSNumber(result.Code);
			if (!string.IsNullOrEmpty(result.Description))
			{
				response["ErrorDescription"] = new NSString(result.Description);
			}
			Console.WriteLine("mobilebackup2: result {0} {1}", result.Code, result.Description);
			this.Send(new NSArray(new NSString("DLMessageProcessMessage"), response));
		}

		#region backup

		private Result Backup(NSDictionary request)
		{
			string target = Plist.GetString(request, "TargetIdentifier");
			if (!string.Equals(target, this.phone.Udid, StringComparison.OrdinalIgnoreCase))
			{
				return new Result(ErrorWrongTarget, "Only this phone's identifier is supported.");
			}
			string udid = this.phone.Udid;
			bool full = Plist.GetBool(Plist.GetDict(request, "Options"), "ForceFullBackup", false);
			string temp = Path.Combine(Path.GetTempPath(), "phone-backup-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			try
			{
				// The previous backup tells which files the host already holds.
				Dictionary<string, string> previous = this.Download(new[] { udid + "/Status.plist", udid + "/Manifest.plist", udid + "/Manifest.db" }, temp, 5);
				Dictionary<string, BackupRecord> held = new Dictionary<string, BackupRecord>(StringComparer.Ordinal);
				string previousManifest;
				if (!full && previous != null && previous.TryGetValue(udid + "/Manifest.db", out previousManifest))
				{
					try
					{
						foreach (BackupRecord record in BackupStore.ReadRecords(previousManifest))
						{
							held[record.FileId] = record;
						}
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("mobilebackup2: the host's manifest is unreadable, sending all: " + ex.Message);
					}
				}

				lock (this.phone.Store.SyncRoot)
				{
					this.phone.Store.WritePlists(this.phone);
					List<BackupRecord> send = new List<BackupRecord>();
					HashSet<string> dirs = new HashSet<string>(StringComparer.Ordinal);
					foreach (BackupRecord record in this.phone.Store.Records())
					{
						if (record.Flags != BackupRecord.FlagFile)
						{
							continue;
						}
						BackupRecord old;
						if (held.TryGetValue(record.FileId, out old) && old.Size == record.Size && old.LastModified == record.LastModified)
						{
							continue;
						}
						send.Add(record);
						dirs.Add(record.FileId.Substring(0, 2));
					}
					foreach (string dir in dirs)
					{
						if (!this.CreateDirectory(udid + "/" + dir))
						{
							return new Result(ErrorNoSuchFile, "The host could not make the folder " + dir + ".");
						}
					}
					Console.WriteLine("mobilebackup2: backup sends {0} files", send.Count);
					List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
					foreach (BackupRecord record in send)
					{
						files.Add(new KeyValuePair<string, string>(udid + "/" + record.FileId.Substring(0, 2) + "/" + record.FileId, this.phone.Store.FilePath(record.FileId)));
					}
					if (!this.Upload(files, BackupStoreNames(record => BackupStore.DevicePath(record.Domain, record.RelativePath), send), 50.0))
					{
						return new Result(ErrorNoSuchFile, "The host did not take the files.");
					}
					List<KeyValuePair<string, string>> manifests = new List<KeyValuePair<string, string>>();
					foreach (string name in new[] { "Manifest.db", "Manifest.plist", "Status.plist" })
					{
						manifests.Add(new KeyValuePair<string, string>(udid + "/" + name, Path.Combine(this.phone.Store.Dir, name)));
					}
					if (!this.Upload(manifests, null, 100.0))
					{
						return new Result(ErrorNoSuchFile, "The host did not take the manifest.");
					}
				}
				return new Result(ErrorNone, null);
			}
			finally
			{
				Directory.Delete(temp, true);
			}
		}

		private static List<string> BackupStoreNames(Func<BackupRecord, string> name, List<BackupRecord> records)
		{
			List<string> names = new List<string>();
			foreach (BackupRecord record in records)
			{
				names.Add(name(record));
			}
			return names;
		}

		private bool CreateDirectory(string path)
		{
			this.Send(new NSArray(new NSString("DLMessageCreateDirectory"), new NSString(path), new NSNumber(0.0)));
			return this.ReceiveStatus() == 0;
		}

		/// <summary>
		/// Sends files to the host: each under its backup name (Key) from the local file (Value),
		/// with the device path the host is told of.
		/// </summary>
		private bool Upload(List<KeyValuePair<string, string>> files, List<string> devicePaths, double progress)
		{
			if (files.Count == 0)
			{
				return true;
			}
			this.Send(new NSArray(new NSString("DLMessageUploadFiles"), new NSDictionary(), new NSNumber(progress)));
			byte[] buffer = new byte[BlockSize];
			for (int i = 0; i < files.Count; i++)
			{
				string backupName = files[i].Key;
				string devicePath = devicePaths != null ? devicePaths[i] : backupName.Substring(backupName.IndexOf('/') + 1);
				this.WriteName(backupName);
				this.WriteName(devicePath);
				using (FileStream input = File.OpenRead(files[i].Value))
				{
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						this.WriteBlock(CodeFileData, buffer, read);
					}
				}
				this.WriteBlock(CodeSuccess, null, 0);
			}
			this.packets.WriteUInt32(0);
			this.packets.Flush();
			return this.ReceiveStatus() == 0;
		}

		private void WriteName(string name)
		{
			byte[] data = Encoding.UTF8.GetBytes(name);
			this.packets.WriteUInt32((uint)data.Length);
			this.packets.WriteRaw(data, 0, data.Length);
		}

		private void WriteBlock(byte code, byte[] data, int count)
		{
			this.packets.WriteUInt32((uint)(count + 1));
			this.packets.WriteRaw(new[] { code }, 0, 1);
			if (count > 0)
			{
				this.packets.WriteRaw(data, 0, count);
			}
		}

		#endregion

		#region restore

		private Result Restore(NSDictionary request)
		{
			string target = Plist.GetString(request, "TargetIdentifier");
			if (!string.Equals(target, this.phone.Udid, StringComparison.OrdinalIgnoreCase))
			{
				return new Result(ErrorWrongTarget, "Only this phone's identifier is supported.");
			}
			string source = Plist.GetString(request, "SourceIdentifier") ?? target;
			NSDictionary options = Plist.GetDict(request, "Options");
			bool removeOthers = Plist.GetBool(options, "RemoveItemsNotRestored", false);
			bool systemFiles = Plist.GetBool(options, "RestoreSystemFiles", false);
			string temp = Path.Combine(Path.GetTempPath(), "phone-restore-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			try
			{
				Dictionary<string, string> plists = this.Download(new[] { source + "/Status.plist", source + "/Manifest.plist", source + "/Manifest.db" }, temp, 5);
				if (plists == null)
				{
					return new Result(ErrorNoSuchFile, "The host did not send the backup.");
				}
				string manifestPath;
				if (!plists.TryGetValue(source + "/Manifest.db", out manifestPath) || !plists.ContainsKey(source + "/Manifest.plist"))
				{
					return new Result(ErrorNoSuchFile, "The backup has no Manifest.db or Manifest.plist.");
				}
				List<BackupRecord> records = BackupStore.ReadRecords(manifestPath);
				List<BackupRecord> files = new List<BackupRecord>();
				foreach (BackupRecord record in records)
				{
					if (record.Flags == BackupRecord.FlagFile && (systemFiles || IsUserDomain(record.Domain)))
					{
						files.Add(record);
					}
				}
				Console.WriteLine("mobilebackup2: restore of {0} entries, {1} files, from {2}", records.Count, files.Count, source);

				// The files come in batches, each named as the backup keeps it.
				Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.Ordinal);
				for (int i = 0; i < files.Count; i += DownloadBatch)
				{
					List<string> names = new List<string>();
					for (int j = i; j < files.Count && j < i + DownloadBatch; j++)
					{
						names.Add(source + "/" + files[j].FileId.Substring(0, 2) + "/" + files[j].FileId);
					}
					Dictionary<string, string> batch = this.Download(names.ToArray(), temp, 10 + 80.0 * (i + names.Count) / files.Count);
					if (batch == null)
					{
						return new Result(ErrorNoSuchFile, "The host stopped sending files.");
					}
					foreach (var pair in batch)
					{
						received[pair.Key] = pair.Value;
					}
				}
				foreach (BackupRecord record in files)
				{
					if (!received.ContainsKey(source + "/" + record.FileId.Substring(0, 2) + "/" + record.FileId))
					{
						return new Result(ErrorFileNotInBackup, "The manifest lists " + record.Domain + "-" + record.RelativePath + ", which the backup does not hold.");
					}
				}

				lock (this.phone.Store.SyncRoot)
				{
					HashSet<string> restored = new HashSet<string>(StringComparer.Ordinal);
					foreach (BackupRecord record in records)
					{
						if (record.Flags == BackupRecord.FlagDirectory && (systemFiles || IsUserDomain(record.Domain)))
						{
							this.phone.Store.PutDirectory(record.Domain, record.RelativePath, record.Blob);
							restored.Add(BackupStore.FileId(record.Domain, record.RelativePath));
						}
					}
					foreach (BackupRecord record in files)
					{
						string local = received[source + "/" + record.FileId.Substring(0, 2) + "/" + record.FileId];
						BackupRecord stored = this.phone.Store.PutFile(record.Domain, record.RelativePath, local, record.Blob);
						restored.Add(stored.FileId);
						Console.WriteLine("mobilebackup2: restored {0}", BackupStore.DevicePath(record.Domain, record.RelativePath));
					}
					if (removeOthers)
					{
						foreach (BackupRecord record in this.phone.Store.Records())
						{
							if (!restored.Contains(record.FileId) && (systemFiles || IsUserDomain(record.Domain)))
							{
								this.phone.Store.Remove(record.FileId);
							}
						}
					}
					this.phone.Store.WritePlists(this.phone);
				}
				return new Result(ErrorNone, null);
			}
			finally
			{
				Directory.Delete(temp, true);
			}
		}

		/// <summary>
		/// The domains a restore without RestoreSystemFiles still writes: the user's data and the
		/// apps'.
		/// </summary>
		private static bool IsUserDomain(string domain)
		{
			return domain == "HomeDomain" || domain == "MediaDomain" || domain == "CameraRollDomain"
				|| domain.StartsWith("AppDomain", StringComparison.Ordinal);
		}

		#endregion

		#region downloads

		/// <summary>
		/// Asks the host for files (DLMessageDownloadFiles) and keeps those it sends in temp;
		/// gives their local paths by the asked name (files the host lacks are left out), or null
		/// when the host broke the exchange.
		/// </summary>
		private Dictionary<string, string> Download(string[] names, string temp, double progress)
		{
			NSArray list = new NSArray();
			foreach (string name in names)
			{
				list.Add(new NSString(name));
			}
			this.Send(new NSArray(new NSString("DLMessageDownloadFiles"), list, new NSDictionary(), new NSNumber(progress)));
			Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.Ordinal);
			while (true)
			{
				uint nameLength = this.packets.ReadUInt32();
				if (nameLength == 0)
				{
					break;
				}
				string name = Encoding.UTF8.GetString(this.packets.ReadExactly((int)nameLength));
				string local = Path.Combine(temp, Guid.NewGuid().ToString("N"));
				bool ok = true;
				using (FileStream output = File.Create(local))
				{
					while (true)
					{
						uint length = this.packets.ReadUInt32();
						byte code = this.packets.ReadExactly(1)[0];
						byte[] data = this.packets.ReadExactly((int)length - 1);
						if (code == CodeFileData)
						{
							output.Write(data, 0, data.Length);
							continue;
						}
						if (code != CodeSuccess)
						{
							ok = false;
							Console.WriteLine("mobilebackup2: the host could not send {0}: {1}", name, Encoding.UTF8.GetString(data));
						}
						break;
					}
				}
				if (ok)
				{
					files[name] = local;
				}
				else
				{
					File.Delete(local);
				}
			}
			NSArray status = this.Receive();
			if (Name(status) != "DLMessageStatusResponse")
			{
				return null;
			}
			return files;
		}

		#endregion

		#region messages

		private void Send(NSArray message)
		{
			this.packets.SendBinary(message);
		}

		private NSArray Receive()
		{
			return this.packets.Receive() as NSArray;
		}

		private static string Name(NSArray message)
		{
			return message != null && message.Count > 0 && message[0] is NSString ? ((NSString)message[0]).Content : null;
		}

		/// <summary>
		/// The status code of the host's DLMessageStatusResponse; -1 for any other answer.
		/// </summary>
		private int ReceiveStatus()
		{
			NSArray status = this.Receive();
			if (Name(status) != "DLMessageStatusResponse" || status.Count < 2 || !(status[1] is NSNumber))
			{
				return -1;
			}
			return (int)((NSNumber)status[1]).ToLong();
		}

		#endregion
	}
}
