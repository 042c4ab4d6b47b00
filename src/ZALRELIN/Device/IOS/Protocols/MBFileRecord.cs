/*
 * Holds one iOS-style backup manifest entry and can turn it into the keyed-archive property list
 * stored for each file. Records come from the parser or from the CreateFile, CreateDir and
 * CreateCameraPhoto factories. The factories fill the fields and draw a new inode from the static
 * maxinode counter, which the parser raises to the largest inode it has read. GetProperties
 * returns a cached blob when one was set; otherwise it builds one through GetPropertiesDict and
 * GetPropObjects, whose object array order must match the UIDs they use. The camera factory builds
 * and caches its own blob, which carries an extended-attribute payload.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

using ZALRELIN.Serialization;
using ZALRELIN.VirtualFS;
using ZALRELIN.Data;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
	public class MBFileRecord
	{
		/// <summary>
		/// Shared by all records and parsers: readers raise it to the highest inode seen and each
		/// factory pre-increments it, so created records get inodes above those already loaded.
		/// </summary>
		internal static uint maxinode = 0;
		public int Recordlen = 0;
		public string Key = null;
		public string Domain;
		public string Path;
		public string LinkTarget;
		/// <summary>
		/// Raw digest bytes; DataHash is empty when this is null, and several branches below test
		/// DataHash instead of this field.
		/// </summary>
		public byte[] hashData = null;
		public string alwaysNull = null;
		public ushort Mode;
		public MbdbFileType FileType;
		public int alwaysZero;
		public uint inode;
		public uint UserId;
		public uint GroupId;
		public DateTime TimeModified;
		public DateTime TimeAccess;
		public DateTime TimeCreated;

		public long FileLength;
		public MbdbProtectionClass ProtectionClass;
		public byte PropertyCount;
		/// <summary>
		/// For files with a digest, chooses between archiving the digest inside an NSMutableData
		/// object and storing it as plain bytes; see GetPropObjects.
		/// </summary>
		internal bool NeedNSData = false;
		/// <summary>
		/// Set by the Manifest.db reader when the row had no file blob, which makes GetProperties
		/// return null.
		/// </summary>
		internal bool propertiesIsNull = false;
		/// <summary>
		/// Cached archive that GetProperties returns as is; set by CreateCameraPhoto and cleared by
		/// UpdateFileInfo.
		/// </summary>
		private byte[] properties = null;

		public struct Property
		{
			public string Name;
			public byte[] Value;
		}

		public Property[] Properties;

		public string FullName
		{
			get
			{
				return BaseBackupTask.GetDomainFullPath(Domain, Path);
			}
		}
		/// <summary>
		/// Hex string
		/// </summary>
		public string DataHash
		{
			// Returns an empty string rather than null when there is no digest, so callers can
			// test it with IsNullOrEmpty.
			get { if (hashData != null) return hashData.ToHexString(); return string.Empty; }
		}

		public void UpdateFileInfo(IFileInfo fileInfo, bool needHash)
		{
			// Dropping the cached blob makes GetProperties rebuild it from the refreshed fields.
			this.properties = null;
			// When the file is missing, size, times and digest keep their earlier values.
			if (fileInfo.Exists)
			{
				this.FileLength = fileInfo.Length;
				this.TimeCreated = fileInfo.CreationTime;
				this.TimeAccess = fileInfo.LastAccessTime;
				this.TimeModified = fileInfo.LastWriteTime;
				// Rehashes when a digest already exists, so it follows the current content, or
				// when the caller asks for one; a record that never had a digest gets none unless
				// needHash is true.
				if (!string.IsNullOrEmpty(this.DataHash)
					| needHash)
				{
					this.hashData = fileInfo.GetProvider().ComputeSHA1();
				}
			}
		}

		public override string ToString()
		{
			return Domain + " " + Path;
		}

		public string FileId
		{
			get { return this.Key; }
		}

		public FileSystemType Type
		{
			get
			{
				return MbdbFileTypeHelper.ToFileType(this.FileType);
			}
		}

		#region for backup.mddata

		/// <summary>
		/// With no cache, returns null when the row had no blob or Domain is empty; otherwise a
		/// binary plist is built anew on each call, because the result is not stored here.
		/// </summary>
		public byte[] GetProperties()
		{
			if (properties != null)
			{
				return properties;
			}
			byte[] plist = null;
			if (!propertiesIsNull && !string.IsNullOrEmpty(Domain))
			{
				plist = GetPropertiesDict().GetBytes(NSPropertyListFormat.Binary);
			}
			return plist;
		}

		public NSDictionary GetPropertiesDict()
		{
			// $top.root is UID 1, which points to the metadata dictionary at index 1 of $objects.
			var root = new NSDictionary();
			root.Add("root", new NSUID(1));

			var top = new NSDictionary();
			top.Add("$archiver", "NSKeyedArchiver");
			top.Add("$objects", GetPropObjects());
			top.Add("$top", root);
			top.Add("$version", 100000);

			return top;
		}

		private NSArray GetPropObjects()
		{
			// nClass is the index of the MBFile class entry, which is added last: a folder or
			// hashless file has $null, meta, path, class (3); a symlink or plain digest adds one
			// item (4); an NSData digest adds a data object and its class (5).
			int nClass = 4;
			switch(FileType)
			{
			case MbdbFileType.Symlink:
				nClass = 4;
				break;
			case MbdbFileType.File:
				if (!string.IsNullOrEmpty(this.DataHash))
				{
					nClass = NeedNSData ? 5 : 4;
				}
				else
				{
					nClass = 3;
				}
				break;
			case MbdbFileType.Folder:
				nClass = 3;
				break;
			}
			NSUID uidClass = new NSUID(nClass);

			// UID 3 is the fourth object, which holds the digest, its NSData wrapper or the link
			// target, depending on the branch below.
			NSUID uidDevOrTarget = new NSUID(3);
			NSUID uidPath = new NSUID(2);

			var metaData = new NSDictionary();
			metaData.Add("$class", uidClass);
			// Times are written as whole seconds since 1970 in a uint; LastStatusChange is filled
			// from TimeAccess, matching how the parser reads it back.
			metaData.Add("Birth", (uint)DateTimeUtils.ToEpoch1970(this.TimeCreated));
			if (!string.IsNullOrEmpty(this.DataHash))
			{
				if (this.FileType == MbdbFileType.File)
				{
					metaData.Add("Digest", uidDevOrTarget);
				}
				else if (this.FileType == MbdbFileType.Symlink)
				{
					metaData.Add("Target", uidDevOrTarget);
				}
			}
			metaData.Add("GroupID", this.GroupId);
			metaData.Add("InodeNumber", this.inode);
			metaData.Add("LastModified", (uint)DateTimeUtils.ToEpoch1970(this.TimeModified));
			metaData.Add("LastStatusChange", (uint)DateTimeUtils.ToEpoch1970(this.TimeAccess));
			metaData.Add("Mode", this.Mode);
			metaData.Add("ProtectionClass", (int)this.ProtectionClass);
			metaData.Add("RelativePath", uidPath);
			metaData.Add("Size", this.FileLength);
			metaData.Add("UserID", this.UserId);

			var keys = new NSArray();
			keys.Add("MBFile");
			keys.Add("NSObject");
			var classNameAndKey = new NSDictionary();
			classNameAndKey.Add("$classes", keys);
			classNameAndKey.Add("$classname", "MBFile");

			var objects = new NSArray();
			objects.Add("$null");
			objects.Add(metaData);
			objects.Add(this.Path);
			switch (this.FileType)
			{
			case MbdbFileType.File:
				if (!string.IsNullOrEmpty(this.DataHash))
				{
					if (NeedNSData)
					{
						var NSDataClass = new NSDictionary();
						// UID 4 refers to the NSMutableData class entry added right after this
						// object.
						NSDataClass.Add("$class", new NSUID(4));
						NSDataClass.Add("NS.data", DataHash.ToBinHex());
						objects.Add(NSDataClass);

						var NSMuteData = new NSDictionary();
						var NSDataKeys = new NSArray();
						NSDataKeys.Add("NSMutableData");
						NSDataKeys.Add("NSData");
						NSDataKeys.Add("NSObject");
						NSMuteData.Add("$classes", NSDataKeys);
						NSMuteData.Add("$classname", "NSMutableData");
						objects.Add(NSMuteData);
					}
					else
					{
						// Without NSData, the digest bytes sit directly at index 3.
						objects.Add(DataHash.ToBinHex());
					}
				}
				break;
			case MbdbFileType.Symlink:
				objects.Add(LinkTarget);
				break;
			}
			// The class entry goes last so that nClass above points to it.
			objects.Add(classNameAndKey);
			return objects;
		}
		#endregion

		#region creat camera record
		internal static MBFileRecord CreateCameraPhoto(string domain, string path, CameraDB.PhotoInfo photo, string dbRebuildUuid)
		{
			var record = new MBFileRecord
			{
				Key = MbdbFileParser.ComputeKey(domain, path),
				FileLength = photo.filesize,
				TimeCreated = photo.TimeCreated,
				TimeAccess = photo.TimeAccess,
				TimeModified = photo.TimeModified,
				UserId = 501,
				GroupId = 501,
				FileType = MbdbFileType.File,
				Domain = domain,
				Path = path,
				Mode = 33188,//0100644	flags
				ProtectionClass = MbdbProtectionClass.AccessAfterFirstUserAuth,
			};
			// Pre-increment gives one above the largest inode read or created so far; for example,
			// maxinode 120 gives this record 121.
			record.inode = ++MBFileRecord.maxinode;
			// Caching the photo archive here makes GetProperties return it instead of the generic
			// MBFile archive.
			record.properties = record.GetCameraRollPhotoProperties(photo, dbRebuildUuid).ToPlist();
			return record;
		}

		private NSDictionary GetCameraRollPhotoProperties(CameraDB.PhotoInfo photoInfo, string dbRebuildUuid)
		{
			var root = new NSDictionary();
			root.Add("root", new NSUID(1));

			var top = new NSDictionary();
			top.Add("$archiver", "NSKeyedArchiver");
			top.Add("$objects", GetCameraRollPhotoObjects(photoInfo, dbRebuildUuid));
			top.Add("$top", root);
			top.Add("$version", 100000);

			return top;
		}

		/// <summary>
		/// Layout: index 0 $null, 1 metadata, 2 path, 3 photo data object, 4 NSMutableData class, 5
		/// MBFile class; the UIDs 5, 3 and 2 in the metadata and UID 4 in the data object depend on
		/// this order.
		/// </summary>
		private NSArray GetCameraRollPhotoObjects(CameraDB.PhotoInfo photoInfo, string dbRebuildUuid)
		{
			var metaData = new NSDictionary();
			metaData.Add("$class", new NSUID(5));
			metaData.Add("Birth", (uint)DateTimeUtils.ToEpoch1970(this.TimeCreated));
			metaData.Add("ExtendedAttributes", new NSUID(3));
			metaData.Add("GroupID", this.GroupId);
			metaData.Add("InodeNumber", this.inode);
			metaData.Add("LastModified", (uint)DateTimeUtils.ToEpoch1970(this.TimeModified));
			metaData.Add("LastStatusChange", (uint)DateTimeUtils.ToEpoch1970(this.TimeAccess));
			metaData.Add("Mode", this.Mode);
			metaData.Add("ProtectionClass", (int)this.ProtectionClass);
			metaData.Add("RelativePath", new NSUID(2));
			metaData.Add("Size", this.FileLength);
			metaData.Add("UserID", this.UserId);

			var keys = new NSArray();
			keys.Add("NSMutableData");
			keys.Add("NSData");
			keys.Add("NSObject");
			var NSDataClass = new NSDictionary();
			NSDataClass.Add("$classes", keys);
			NSDataClass.Add("$classname", "NSMutableData");

			var keys2 = new NSArray();
			keys2.Add("MBFile");
			keys2.Add("NSObject");
			var classNameAndKey = new NSDictionary();
			classNameAndKey.Add("$classes", keys2);
			classNameAndKey.Add("$classname", "MBFile");

			var objects = new NSArray();
			objects.Add("$null");
			objects.Add(metaData);
			objects.Add(this.Path);
			objects.Add(GetCameraRollPhotoData(photoInfo, dbRebuildUuid));
			objects.Add(NSDataClass);
			objects.Add(classNameAndKey);
			return objects;
		}

		private NSDictionary GetCameraRollPhotoData(CameraDB.PhotoInfo photoInfo, string dbRebuildUuid)
		{
			var NSDataClass = new NSDictionary();
			NSDataClass.Add("$class", new NSUID(4));
			NSDataClass.Add("NS.data", GetPhotoPropertyData(photoInfo, dbRebuildUuid));
			return NSDataClass;
		}

		private byte[] GetPhotoPropertyData(CameraDB.PhotoInfo photo, string dbRebuildUuid)
		{
			var plist = new NSDictionary();
			// Most values are raw byte arrays, except trashed and the location data; the rebuild
			// UUID, original filename and location keys are left out when their source is empty or
			// null.
			plist.Add("com.apple.assetsd.assetType", LEBitConverter.GetBytes((ushort)photo.assetype));
			plist.Add("com.apple.assetsd.avalanche.type", LEBitConverter.GetBytes((ushort)0));
			plist.Add("com.apple.assetsd.UUID", GuidHelper.GetBytes(CameraDB.GuidFrom(photo.uid)));
			if (!string.IsNullOrEmpty(dbRebuildUuid))
			{
				plist.Add("com.apple.assetsd.dbRebuildUuid", Encoding.UTF8.GetBytes(dbRebuildUuid));
			}
			if (!string.IsNullOrEmpty(photo.originfilename))
			{
				plist.Add("com.apple.assetsd.originalFilename", Encoding.UTF8.GetBytes(photo.originfilename));
			}
			plist.Add("com.apple.assetsd.addedDate", new NSPropertyList(photo.TimeAdded).ToPlist()); //time when media added
			plist.Add("com.apple.assetsd.customCreationDate", new NSPropertyList(photo.TimeCreated).ToPlist());	//time from get this picture
			plist.Add("com.apple.assetsd.trashed", (ushort)photo.trashed);
			if (photo.locationdata != null)
			{
				plist.Add("com.apple.assetsd.customLocation", photo.locationdata);
			}
			return plist.ToPlist();
		}
		#endregion

		#region create local file record
		public static MBFileRecord CreateFile(IFileInfo fileInfo, string key, string domain, string path, bool needDataHash)
		{
			var record = new MBFileRecord();
			// Runs first, so a missing source file leaves length, times and digest at their
			// defaults.
			record.UpdateFileInfo(fileInfo, needDataHash);

			// An empty key is derived from domain and path by the same ComputeKey used when
			// reading Manifest.mbdb.
			if (string.IsNullOrEmpty(key))
			{ key = MbdbFileParser.ComputeKey(domain, path); }

			record.Key = key;
			record.UserId = 501;
			record.GroupId = 501;
			record.FileType = MbdbFileType.File;
			record.Domain = domain;
			record.Path = path;
			record.Mode = 33188;//0100644	flags
			record.ProtectionClass = MbdbProtectionClass.AccessAfterFirstUserAuth;
			record.inode = ++MBFileRecord.maxinode;

			return record;
		}


		public static MBFileRecord CreateFile(string domain, string path,
			DateTime accessTime, DateTime modifyTime, DateTime createTime,
			ulong fileSize, MbdbProtectionClass protectionClass,
			int propertyCount)
		{
			// Builds a file record from explicit metadata with no digest; the ulong size is cast
			// to long.
			var record = new MBFileRecord
			{
				FileLength = (long)fileSize,
				TimeCreated = createTime,
				TimeAccess = accessTime,
				TimeModified = modifyTime,
				Key = MbdbFileParser.ComputeKey(domain, path),
				UserId = 501,
				GroupId = 501,
				FileType = MbdbFileType.File,
				Domain = domain,
				Path = path,
				Mode = 33188,//0100644	flags
				ProtectionClass = protectionClass,
			};
			record.inode = ++MBFileRecord.maxinode;
			return record;
		}
		#endregion

		public static MBFileRecord CreateDir(IDirectoryInfo dirInfo, string key, string domain, string path)
		{
			var record = new MBFileRecord();
			record.FileLength = 0;
			if (dirInfo != null)
			{
				record.TimeCreated = dirInfo.CreationTime;
				record.TimeAccess = dirInfo.LastAccessTime;
				record.TimeModified = dirInfo.LastWriteTime;
			}
			else
			{
				// Without directory info, all three times take the current local time.
				var dir = DateTime.Now;
				record.TimeModified = dir;
				record.TimeAccess = dir;
				record.TimeCreated = dir;
			}

			if (string.IsNullOrEmpty(key))
			{ key = MbdbFileParser.ComputeKey(domain, path); }
			record.Key = key;
			record.UserId = 501;
			record.GroupId = 501;
			record.FileType = MbdbFileType.Folder;
			record.Domain = domain;
			record.Path = path;
			record.Mode = 16877;//040755
			record.ProtectionClass = MbdbProtectionClass.Normal;
			record.inode = ++MBFileRecord.maxinode;
			return record;
		}
	}
}
