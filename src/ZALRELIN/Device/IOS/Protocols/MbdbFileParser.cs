/*
 * Loads a backup manifest into a dictionary of MBFileRecord keyed by file ID, from either the
 * SQLite Manifest.db or the binary Manifest.mbdb format. The constructors pick the reader by file
 * name. The Manifest.db path reads the Files table and decodes each keyed-archive blob, while the
 * .mbdb path walks length-prefixed records with a fixed binary block. Both readers raise the
 * shared MBFileRecord.maxinode to the largest inode seen, so records created afterwards get new
 * inodes. ComputeKey gives the same SHA-1 key that the record factories use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using ZALRELIN.Data;
using ZALRELIN.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using System.Data.SQLite;

namespace ZALRELIN.Device.IOS.Protocols
{
	public class MbdbFileParser
	{
		public const string ManifestmbdbFileName = "Manifest.mbdb";
		public const string ManifestdbFileName = "Manifest.db";

		private IFileProvider source;
		private Dictionary<string, MBFileRecord> files;
		private BEBinaryReader reader;

		public MbdbFileParser(IFileProvider source)
		{
			this.source = source;
			this.files = new Dictionary<string, MBFileRecord>();
			// The name match ignores case; any other name is read as .mbdb, which throws if the
			// header does not match.
			if (string.Equals(source.Name, ManifestdbFileName, StringComparison.OrdinalIgnoreCase))
			{
				this.ReadDB(source);
			}
			else
			{
				this.ReadMBDB(source);
			}
		}

		public MbdbFileParser(string manifestPath)
		{
			this.files = new Dictionary<string, MBFileRecord>();
			// Matching is by case-sensitive substring; a path containing neither name leaves Files
			// empty and source null.
			if (manifestPath.Contains(ManifestdbFileName))
			{
				this.ReadDB(manifestPath);
			}
            else if (manifestPath.Contains(ManifestmbdbFileName))
			{
				this.source = new FileProvider(manifestPath);
				this.ReadMBDB(this.source);
			}
		}
		#region common
		public static IMutableFileInfo GetManifestFileInfo(AMDevice device, IMutableDirectoryInfo dirInfo, bool forCreate)
		{
			IMutableFileInfo file;
			string fileName;
			if (forCreate)
			{
				// Both manifests are removed first so that only the one chosen by iOS major
				// version is left; version 10 and later use Manifest.db.
				dirInfo.DeleteFile(ManifestdbFileName);
				dirInfo.DeleteFile(ManifestmbdbFileName);
				if (device.Info.ProductVersion.Major >= 10)
				{
					fileName = ManifestdbFileName;
				}
				else
				{
					fileName = ManifestmbdbFileName;
				}
				file = dirInfo.GetFile(fileName);
			}
			else
			{
				// Reading prefers Manifest.db and falls back to Manifest.mbdb when that exists or
				// when the device is older than 10; otherwise the missing Manifest.db info is
				// returned, so Exists can be false.
				fileName = ManifestdbFileName;
				file = dirInfo.GetFile(fileName);
				if (!file.Exists)
				{
					fileName = ManifestmbdbFileName;
					var mbdbFile = dirInfo.GetFile(fileName);
					if (mbdbFile.Exists)
					{
						file = mbdbFile;
					}
					else if (device.Info.ProductVersion.Major < 10)
					{
						file = mbdbFile;
					}
				}
			}
			return file;
		}
		#endregion

		#region read manifest.db
		void ReadDB(IFileProvider source)
		{
			// A hosted source has a real path and is opened in place; any other source is copied
			// to a temp file because the string overload opens SQLite by path.
			var sourceFileInfo = source as IFileSystemInfo;
			if (sourceFileInfo != null)
			{
				if (sourceFileInfo.IsHosted)
				{
					this.ReadDB(sourceFileInfo.FullName);
					return;
				}
			}
			var tempFileInfo = new MutableFileInfo(Path.GetTempFileName());
			source.CopyTo(tempFileInfo, true);

			this.ReadDB(tempFileInfo.FullName);

			// The temp copy is removed after reading; read errors are logged inside ReadDB and do
			// not skip this step.
			tempFileInfo.SafeDelete();
		}
		void ReadDB(string manifestPath)
		{
            SqliteHelper helper = null;
			if (File.Exists(manifestPath))
			{
				try
				{
					// Columns are read by index in the select order: key, domain, path, file type
					// flags and the archived properties blob.
					using (helper = new SqliteHelper(manifestPath))
					using (var reader = helper.ExecuteReader("select fileID as key, domain, relativePath as path, flags as filetype, file as properties from Files"))
					{
						while (reader.Read())
						{
							var record = new MBFileRecord();
							record.Key = reader.GetString(0, string.Empty);
							record.Domain = reader.GetString(1, string.Empty);
							record.Path = reader.GetString(2, string.Empty);
							// The flags value is cut to its low byte before it becomes the file
							// type.
							record.FileType = (MbdbFileType)(byte)reader.GetInt32(3, 0);
							var byfile = reader.GetValue(4, null) as byte[];
							record.propertiesIsNull = byfile == null;
							this.ParseFileProperties(record, record.Path, record.FileType, byfile);

							// Rows with an empty key or domain are dropped; a repeated key makes
							// Add throw, which the catch below logs and which ends reading of the
							// remaining rows.
							if (!string.IsNullOrEmpty(record.Key) && !string.IsNullOrEmpty(record.Domain))
							{
								files.Add(record.Key, record);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Loger.WriteLine("ReadManifestDB failed: " + ex, LogLevel.Error);
				}
                
			}
			else
			{
				Loger.WriteLine(manifestPath + " not exist", LogLevel.Error);
			}
		}

		/// <summary>
		/// Walks $objects: the dictionary holding GroupID is the metadata, and for files a 20-byte
		/// value, either inside an NS.data wrapper or as raw bytes, becomes the digest; values of
		/// any other length are ignored.
		/// </summary>
		private void ParseFileProperties(MBFileRecord record, string filePath, MbdbFileType type, byte[] byfile)
		{
			try
			{
				if (byfile != null && byfile.Length > 0)
				{
					NSDictionary top = NSDictionary.FromData(byfile, NSPropertyListFormat.Binary);
					if (top != null)
					{
						var objects = top.TryGetValue("$objects", (NSArray)null);
						if (objects != null)
						{
							foreach (var item in objects)
							{
								var pro = item as NSDictionary;
								if (pro != null && pro.ContainsKey("GroupID"))
								{
									this.ParsePropertiesDic(record, pro);
								}
								else if (type == MbdbFileType.File && !string.IsNullOrEmpty(filePath))
								{
									if (pro != null && pro.ContainsKey("NS.data"))
									{
										// A missing NS.data yields the one-byte default, which
										// fails the length check.
										var data = pro.TryGetValue("NS.data", new byte[1]);
										if (data != null && data.Length == 20)
										{
											record.hashData = data;
										}
									}
									else
									{
										var data = item as byte[];
										if (data != null && data.Length == 20)
										{
											record.hashData = data;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Loger.WriteLine("SetMBFileRecord failed: ", ex);
			}
		}
		void ParsePropertiesDic(MBFileRecord record, NSDictionary dic)
		{
			if (dic != null)
			{
				// Missing keys default to zero.
				record.FileLength = dic.TryGetValue("Size", 0L);
				record.TimeCreated = DateTimeUtils.DateTimeFromEpoch(dic.TryGetValue("Birth", 0L));
				record.TimeModified = DateTimeUtils.DateTimeFromEpoch(dic.TryGetValue("LastModified", 0L));
				record.TimeAccess = DateTimeUtils.DateTimeFromEpoch(dic.TryGetValue("LastStatusChange", 0L));

				record.GroupId = (uint)dic.TryGetValue("GroupID", 0);
				record.Mode = (ushort)dic.TryGetValue("Mode", 0);
				record.UserId = (uint)dic.TryGetValue("UserID", 0);
				record.inode = (uint)dic.TryGetValue("InodeNumber", 0);
				// Only the low byte of the protection class is kept.
				record.ProtectionClass = (MbdbProtectionClass)(byte)dic.TryGetValue("ProtectionClass", 0);

				// Raises the shared counter so that records later made by the factories get a
				// higher inode.
				if (MBFileRecord.maxinode < record.inode)
				{
					MBFileRecord.maxinode = record.inode;
				}
			}
		}
		#endregion

		#region read manifest.mbdb
		void ReadMBDB(IFileProvider source)
		{
			// Buffers for the 6-byte header and the 40-byte fixed part of each record.
			byte[] field = new byte[6];
			byte[] recorddata = new byte[40];

			using (Stream mdbdata = source.OpenRead(FileOptions.SequentialScan))
			{
				reader = new BEBinaryReader(mdbdata, new UTF8Encoding(false));
				mdbdata.Read(field, 0, 6);
				string head = BitConverter.ToString(field, 0);
				// The header is compared as dash-separated hex text, and any mismatch throws.
				if (head != "6D-62-64-62-05-00")		//mbdb	v5
				{
					throw new Exception("bad .mbdb file");
				}
				// Records follow one after another until the stream ends: domain, path, link
				// target, digest and one more length-prefixed field, then 40 fixed bytes, then
				// PropertyCount name and value pairs.
				while (mdbdata.Position < mdbdata.Length)
				{
					MBFileRecord record = new MBFileRecord();
					record.Recordlen = 0;

					int nLen;
					record.Domain = getS(reader, out nLen);
					record.Path = getS(reader, out nLen);
					record.LinkTarget = getS(reader, out nLen);
					record.hashData = getData(reader, out nLen);
					record.alwaysNull = getD(reader, out nLen);

					// Fixed block offsets: mode at 0, a 4-byte field at 2, inode at 6, user at 10,
					// group at 14, modified at 18, access at 22, created at 26, 8-byte length at
					// 30, protection class at 38 and property count at 39.
					mdbdata.Read(recorddata, 0, 40);
					record.Mode = BEBitConverter.ToUInt16(recorddata, 0);
					record.FileType = GetBackupFileType(record.Mode);
					record.alwaysZero = BEBitConverter.ToInt32(recorddata, 2);
					record.inode = BEBitConverter.ToUInt32(recorddata, 6);
					record.UserId = BEBitConverter.ToUInt32(recorddata, 10);
					record.GroupId = BEBitConverter.ToUInt32(recorddata, 14);
					record.TimeModified = DateTimeUtils.DateTimeFrom1970(BEBitConverter.ToUInt32(recorddata, 18));
					record.TimeAccess = DateTimeUtils.DateTimeFrom1970(BEBitConverter.ToUInt32(recorddata, 22));
					record.TimeCreated = DateTimeUtils.DateTimeFrom1970(BEBitConverter.ToUInt32(recorddata, 26));
					record.FileLength = BEBitConverter.ToInt64(recorddata, 30);
					record.ProtectionClass = (MbdbProtectionClass)recorddata[38];
					record.PropertyCount = recorddata[39];

					if (MBFileRecord.maxinode < record.inode)
					{
						MBFileRecord.maxinode = record.inode;
					}

					record.Properties = new MBFileRecord.Property[record.PropertyCount];
					for (int j = 0; j < record.PropertyCount; j++)
					{
						record.Properties[j].Name = getS(reader, out nLen);
						record.Properties[j].Value = getData(reader, out nLen);
					}

					record.Key = ComputeKey(record.Domain, record.Path);
					record.Recordlen = nLen;

					// Indexer assignment lets a later record with the same key replace an earlier
					// one.
					files[record.Key] = record;
				}
			}
		}

		static MbdbFileType GetBackupFileType(ushort mode)
		{
			MbdbFileType type = MbdbFileType.Folder;
			// For example, mode 33188 lies in 32768..36863 and is a file, while 16877 falls in
			// neither range and stays Folder, as does any other mode outside both ranges.
			if (mode >= 32768 && mode < 36864)
			{ //file
				type = MbdbFileType.File;
			}
			else if (mode >= 40960 && mode < 45056)
			{		//40960 symlink
				type = MbdbFileType.Symlink;
			}
			return type;
		}

		public Dictionary<string, MBFileRecord> Files
		{
			get
			{
				return this.files;
			}
		}
		string getS(BEBinaryReader reader, out int nLen)
		{
			// Reads a 2-byte length, then that many UTF-8 bytes normalized to composed form;
			// 0xFFFF means null, and nLen counts the prefix too, so a length of 5 gives nLen 7.
			nLen = 0;
			int tmpLen = reader.ReadUInt16();
			nLen += 2;
			if (tmpLen == 0xffff)
			{
				return null;
			}
			byte[] data = new byte[tmpLen];
			reader.Read(data, 0, tmpLen);
			nLen += tmpLen;

			var str = Encoding.UTF8.GetString(data, 0, tmpLen);
			string normalized = string.Empty;
			try
			{
				normalized = str.Normalize(NormalizationForm.FormC);
			}
			catch
			{
				// Text that cannot be normalized is returned as decoded.
				normalized = str;
			}
			return normalized;
		}

		static byte[] getData(BEBinaryReader reader, out int nLen)
		{
			// Uses the same length prefix as getS but returns the raw bytes; 0xFFFF gives null,
			// while 0 gives an empty array.
			nLen = 0;
			byte[] data = null;
			int tmpLen = reader.ReadUInt16();
			nLen += 2;
			if (tmpLen == 0xffff)
			{
				return null;
			}
			nLen += tmpLen;
			data = new byte[tmpLen];
			reader.Read(data, 0, tmpLen);
			return data;
		}

		static string getD(BEBinaryReader reader, out int nLen)
		{
			nLen = 0;
			int tmpLen = reader.ReadUInt16();
			nLen += 2;
			if (tmpLen == 0xffff)
			{
				return null;
			}
			byte[] data = new byte[tmpLen];
			reader.Read(data, 0, tmpLen);
			nLen += tmpLen;

			// Returns text only when every byte is in 0x20..0x7F, so bytes 61 62 give ab; any
			// control or high byte, as in 00 01, gives hex text instead.
			int i = 0;
			for (; i < tmpLen; i++)
			{
				if (data[i] < 0x20 || data[i] >= 0x80)
				{
					break;
				}
			}
			if (i == tmpLen)
			{
				return Encoding.UTF8.GetString(data, 0, tmpLen);
			}

			return data.ToHexString(0, tmpLen, true);
		}

		public uint MaxNodeId
		{
			get { return MBFileRecord.maxinode; }
		}
		#endregion

		public static string ComputeKey(string domain, string path)
		{
			// The key is the SHA-1 of domain, a dash and path in UTF-8; for example, domain
			// HomeDomain and path Library/a hash the text HomeDomain-Library/a.
			return HashHelper.ComputeSHA1(domain + '-' + path, Encoding.UTF8);
		}
	}
}
