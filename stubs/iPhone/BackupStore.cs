// Stand-in phone (see iPhone.csproj): the phone's content, kept in the backup layout of iOS 10
// and later: Manifest.db (table Files: fileID, domain, relativePath, flags, file) with each file
// under <first two characters of its id>/<id>, the id being the SHA-1 of "domain-relativePath";
// beside them Manifest.plist, Status.plist and Info.plist. The backup service sends these files
// and takes restored files into them; the databases in it are the phone's.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Claunia.PropertyList;
using Mono.Data.Sqlite;

namespace StandIn.Phone
{
	internal class BackupRecord
	{
		public const int FlagFile = 1;
		public const int FlagDirectory = 2;

		public string FileId;
		public string Domain;
		public string RelativePath;
		public int Flags;
		public byte[] Blob;

		/// <summary>
		/// Size and modification time (seconds since 1970) the record's file properties give.
		/// </summary>
		public long Size;
		public long LastModified;
	}

	internal class BackupStore
	{
		private static readonly Dictionary<string, string> domainRoots = new Dictionary<string, string>(StringComparer.Ordinal)
		{
			{ "HomeDomain", "/var/mobile" },
			{ "MediaDomain", "/var/mobile" },
			{ "CameraRollDomain", "/var/mobile" },
			{ "TonesDomain", "/var/mobile" },
			{ "KeyboardDomain", "/var/mobile" },
			{ "HomeKitDomain", "/var/mobile" },
			{ "HealthDomain", "/var/mobile/Library" },
			{ "BooksDomain", "/var/mobile/Media/Books" },
			{ "RootDomain", "/var/root" },
			{ "KeychainDomain", "/var/Keychains" },
			{ "WirelessDomain", "/var/wireless" },
			{ "SystemPreferencesDomain", "/var/preferences" },
			{ "ManagedPreferencesDomain", "/var/Managed Preferences" },
			{ "MobileDeviceDomain", "/var/MobileDevice" },
			{ "DatabaseDomain", "/var/db" },
			{ "InstallDomain", "/var/installd" },
			{ "NetworkDomain", "/var/networkd" },
			{ "ProtectedDomain", "/var/protected" },
		};

		private static readonly string[][] domainPrefixRoots =
		{
			new[] { "AppDomainGroup-", "/var/mobile/Containers/Shared/AppGroup/" },
			new[] { "AppDomainPlugin-", "/var/mobile/Containers/Data/PluginKitPlugin/" },
			new[] { "AppDomain-", "/var/mobile/Containers/Data/Application/" },
			new[] { "SysSharedContainerDomain-", "/var/containers/Shared/SystemGroup/" },
			new[] { "SysContainerDomain-", "/var/containers/Data/System/" },
		};

		private static long lastInode = 0x10000;
		private readonly string dir;
		private readonly object syncObject = new object();

		public BackupStore(string dir)
		{
			this.dir = dir;
		}

		public string Dir
		{
			get { return this.dir; }
		}

		public string ManifestPath
		{
			get { return Path.Combine(this.dir, "Manifest.db"); }
		}

		public object SyncRoot
		{
			get { return this.syncObject; }
		}

		public static string FileId(string domain, string relativePath)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + relativePath));
				StringBuilder sb = new StringBuilder();
				foreach (byte b in hash)
				{
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Where the file of an entry lives on the phone ("HomeDomain", "Library/SMS/sms.db" is
		/// "/var/mobile/Library/SMS/sms.db").
		/// </summary>
		public static string DevicePath(string domain, string relativePath)
		{
			string root;
			if (!domainRoots.TryGetValue(domain ?? string.Empty, out root))
			{
				root = "/var/mobile";
				foreach (string[] prefix in domainPrefixRoots)
				{
					if (domain != null && domain.StartsWith(prefix[0], StringComparison.Ordinal))
					{
						root = prefix[1] + domain.Substring(prefix[0].Length);
						break;
					}
				}
			}
			return string.IsNullOrEmpty(relativePath) ? root : root.TrimEnd('/') + "/" + relativePath.TrimStart('/');
		}

		public string FilePath(string fileId)
		{
			return Path.Combine(this.dir, fileId.Substring(0, 2), fileId);
		}

		private SqliteConnection OpenManifest()
		{
			SqliteConnection connection = new SqliteConnection("Data Source=" + this.ManifestPath);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Makes the folder and an empty manifest when there is none.
		/// </summary>
		public void Create()
		{
			lock (this.syncObject)
			{
				Directory.CreateDirectory(this.dir);
				if (File.Exists(this.ManifestPath))
				{
					return;
				}
				using (SqliteConnection connection = this.OpenManifest())
				{
					Execute(connection, "CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)");
					Execute(connection, "CREATE INDEX FilesDomainIdx ON Files(domain)");
					Execute(connection, "CREATE INDEX FilesRelativePathIdx ON Files(relativePath)");
					Execute(connection, "CREATE INDEX FilesFlagsIdx ON Files(flags)");
					Execute(connection, "CREATE TABLE Properties (key TEXT PRIMARY KEY, value BLOB)");
				}
			}
		}

		private static void Execute(SqliteConnection connection, string sql)
		{
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Every entry of a manifest database (this store's or one a host sent).
		/// </summary>
		public static List<BackupRecord> ReadRecords(string manifestPath)
		{
			List<BackupRecord> records = new List<BackupRecord>();
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + manifestPath))
			{
				connection.Open();
				using (SqliteCommand command = new SqliteCommand("SELECT fileID, domain, relativePath, flags, file FROM Files", connection))
				using (IDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						BackupRecord record = new BackupRecord();
						record.FileId = reader.IsDBNull(0) ? null : reader.GetString(0);
						record.Domain = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
						record.RelativePath = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
						record.Flags = reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader.GetValue(3));
						record.Blob = reader.IsDBNull(4) ? null : (byte[])reader.GetValue(4);
						if (string.IsNullOrEmpty(record.FileId))
						{
							continue;
						}
						ReadFileProperties(record);
						records.Add(record);
					}
				}
			}
			return records;
		}

		public List<BackupRecord> Records()
		{
			lock (this.syncObject)
			{
				return ReadRecords(this.ManifestPath);
			}
		}

		/// <summary>
		/// Puts a file into the store under its domain and path (copied from sourcePath), with the
		/// file properties of the given blob or, without one, made from the file.
		/// </summary>
		public BackupRecord PutFile(string domain, string relativePath, string sourcePath, byte[] blob)
		{
			lock (this.syncObject)
			{
				BackupRecord record = new BackupRecord();
				record.Domain = domain;
				record.RelativePath = relativePath;
				record.FileId = FileId(domain, relativePath);
				record.Flags = BackupRecord.FlagFile;
				string target = this.FilePath(record.FileId);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(sourcePath, target, true);
				FileInfo info = new FileInfo(target);
				long mtime = ToUnix(info.LastWriteTimeUtc);
				if (blob != null)
				{
					record.Blob = blob;
					ReadFileProperties(record);
					if (record.Size != info.Length)
					{
						// The properties must tell the size of the file now held.
						record.Blob = MakeFileBlob(relativePath, info.Length, record.LastModified > 0 ? record.LastModified : mtime, false);
					}
				}
				else
				{
					record.Blob = MakeFileBlob(relativePath, info.Length, mtime, false);
				}
				ReadFileProperties(record);
				this.PutRecord(record);
				this.EnsureParents(domain, relativePath);
				return record;
			}
		}

		public void PutDirectory(string domain, string relativePath, byte[] blob)
		{
			lock (this.syncObject)
			{
				BackupRecord record = new BackupRecord();
				record.Domain = domain;
				record.RelativePath = relativePath;
				record.FileId = FileId(domain, relativePath);
				record.Flags = BackupRecord.FlagDirectory;
				record.Blob = blob ?? MakeFileBlob(relativePath, 0, ToUnix(DateTime.UtcNow), true);
				this.PutRecord(record);
			}
		}

		/// <summary>
		/// Directory entries for the folders above a path that the manifest does not list yet.
		/// </summary>
		private void EnsureParents(string domain, string relativePath)
		{
			List<string> parents = new List<string>();
			string path = relativePath;
			int slash;
			while ((slash = path.LastIndexOf('/')) > 0)
			{
				path = path.Substring(0, slash);
				parents.Insert(0, path);
			}
			parents.Insert(0, string.Empty);
			using (SqliteConnection connection = this.OpenManifest())
			{
				foreach (string parent in parents)
				{
					using (SqliteCommand command = new SqliteCommand("SELECT count(*) FROM Files WHERE fileID = @id", connection))
					{
						command.Parameters.Add(new SqliteParameter("@id", FileId(domain, parent)));
						if (Convert.ToInt64(command.ExecuteScalar()) > 0)
						{
							continue;
						}
					}
					BackupRecord record = new BackupRecord();
					record.Domain = domain;
					record.RelativePath = parent;
					record.FileId = FileId(domain, parent);
					record.Flags = BackupRecord.FlagDirectory;
					record.Blob = MakeFileBlob(parent, 0, ToUnix(DateTime.UtcNow), true);
					Upsert(connection, record);
				}
			}
		}

		private void PutRecord(BackupRecord record)
		{
			using (SqliteConnection connection = this.OpenManifest())
			{
				Upsert(connection, record);
			}
		}

		private static void Upsert(SqliteConnection connection, BackupRecord record)
		{
			using (SqliteCommand command = new SqliteCommand("INSERT OR REPLACE INTO Files (fileID, domain, relativePath, flags, file) VALUES (@id, @domain, @path, @flags, @file)", connection))
			{
				command.Parameters.Add(new SqliteParameter("@id", record.FileId));
				command.Parameters.Add(new SqliteParameter("@domain", record.Domain));
				command.Parameters.Add(new SqliteParameter("@path", record.RelativePath ?? string.Empty));
				command.Parameters.Add(new SqliteParameter("@flags", record.Flags));
				command.Parameters.Add(new SqliteParameter("@file", (object)record.Blob ?? DBNull.Value));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Takes an entry and its file out of the store.
		/// </summary>
		public void Remove(string fileId)
		{
			lock (this.syncObject)
			{
				using (SqliteConnection connection = this.OpenManifest())
				using (SqliteCommand command = new SqliteCommand("DELETE FROM Files WHERE fileID = @id", connection))
				{
					command.Parameters.Add(new SqliteParameter("@id", fileId));
					command.ExecuteNonQuery();
				}
				string path = this.FilePath(fileId);
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
		}

		/// <summary>
		/// Manifest.plist, Status.plist and Info.plist for the phone's current state.
		/// </summary>
		public void WritePlists(Phone phone)
		{
			lock (this.syncObject)
			{
				NSDictionary lockdown = new NSDictionary();
				foreach (string key in new[] { "ProductType", "ProductVersion", "BuildVersion", "UniqueDeviceID", "SerialNumber", "DeviceName" })
				{
					string error;
					NSObject value = phone.GetValue(string.Empty, key, true, out error);
					if (value != null)
					{
						lockdown[key] = value;
					}
				}
				NSDictionary manifest = new NSDictionary();
				manifest["Applications"] = new NSDictionary();
				manifest["Date"] = new NSDate(DateTime.UtcNow);
				manifest["IsEncrypted"] = new NSNumber(false);
				manifest["Lockdown"] = lockdown;
				manifest["SystemDomainsVersion"] = new NSString("24.0");
				manifest["Version"] = new NSString("10.0");
				manifest["WasPasscodeSet"] = new NSNumber(false);
				Plist.SaveXml(manifest, Path.Combine(this.dir, "Manifest.plist"));

				NSDictionary status = new NSDictionary();
				status["BackupState"] = new NSString("new");
				status["Date"] = new NSDate(DateTime.UtcNow);
				status["IsFullBackup"] = new NSNumber(false);
				status["SnapshotState"] = new NSString("finished");
				status["UUID"] = new NSString(Guid.NewGuid().ToString().ToUpperInvariant());
				status["Version"] = new NSString("3.3");
				Plist.SaveXml(status, Path.Combine(this.dir, "Status.plist"));

				NSDictionary info = new NSDictionary();
				info["Device Name"] = lockdown.ContainsKey("DeviceName") ? lockdown["DeviceName"] : new NSString(string.Empty);
				info["Last Backup Date"] = new NSDate(DateTime.UtcNow);
				info["Product Type"] = lockdown.ContainsKey("ProductType") ? lockdown["ProductType"] : new NSString(string.Empty);
				info["Product Version"] = lockdown.ContainsKey("ProductVersion") ? lockdown["ProductVersion"] : new NSString(string.Empty);
				info["Target Identifier"] = new NSString(phone.Udid);
				info["Target Type"] = new NSString("Device");
				info["Unique Identifier"] = new NSString(phone.Udid.ToUpperInvariant());
				Plist.SaveXml(info, Path.Combine(this.dir, "Info.plist"));
			}
		}

		#region file properties (MBFile archives)

		public static long ToUnix(DateTime utc)
		{
			return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		/// <summary>
		/// The keyed archive of an MBFile: the file's size, times, owner and mode.
		/// </summary>
		public static byte[] MakeFileBlob(string relativePath, long size, long lastModified, bool directory)
		{
			NSDictionary file = new NSDictionary();
			file["$class"] = new UID(3UL);
			file["Birth"] = new NSNumber(lastModified);
			file["Flags"] = new NSNumber(0);
			file["GroupID"] = new NSNumber(501);
			file["InodeNumber"] = new NSNumber(System.Threading.Interlocked.Increment(ref lastInode));
			file["LastModified"] = new NSNumber(lastModified);
			file["LastStatusChange"] = new NSNumber(lastModified);
			file["Mode"] = new NSNumber(directory ? 0x41ED : 0x81A4);
			file["ProtectionClass"] = new NSNumber(directory ? 0 : 3);
			file["RelativePath"] = new UID(2UL);
			file["Size"] = new NSNumber(size);
			file["UserID"] = new NSNumber(501);

			NSDictionary classInfo = new NSDictionary();
			classInfo["$classname"] = new NSString("MBFile");
			classInfo["$classes"] = new NSArray(new NSString("MBFile"), new NSString("NSObject"));

			NSDictionary top = new NSDictionary();
			top["root"] = new UID(1UL);

			NSDictionary archive = new NSDictionary();
			archive["$archiver"] = new NSString("NSKeyedArchiver");
			archive["$version"] = new NSNumber(100000);
			archive["$top"] = top;
			archive["$objects"] = new NSArray(new NSString("$null"), file, new NSString(relativePath ?? string.Empty), classInfo);
			return BinaryPropertyListWriter.WriteToArray(archive);
		}

		/// <summary>
		/// Size and LastModified of the archived MBFile; zero when the blob gives none.
		/// </summary>
		public static void ReadFileProperties(BackupRecord record)
		{
			record.Size = 0;
			record.LastModified = 0;
			if (record.Blob == null || record.Blob.Length == 0)
			{
				return;
			}
			try
			{
				NSDictionary archive = PropertyListParser.Parse(record.Blob) as NSDictionary;
				NSObject objects;
				if (archive == null || !archive.TryGetValue("$objects", out objects) || !(objects is NSArray))
				{
					return;
				}
				foreach (NSObject item in (NSArray)objects)
				{
					NSDictionary dict = item as NSDictionary;
					if (dict != null && dict.ContainsKey("Size"))
					{
						record.Size = Plist.GetLong(dict, "Size", 0);
						record.LastModified = Plist.GetLong(dict, "LastModified", 0);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Bad file properties of {0}: {1}", record.FileId, ex.Message);
			}
		}

		#endregion
	}
}
