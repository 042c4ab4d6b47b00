using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Path rules of the computer's own file system.
	/// </summary>
	public class LocalPathUtils : IPathService
	{
		public static readonly LocalPathUtils Instance = new LocalPathUtils();

		public char DirectorySeparatorChar
		{
			get { return Path.DirectorySeparatorChar; }
		}

		public string Combine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public string AppendFileName(string path, string text)
		{
			return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + text;
		}

		public bool PathEqual(string path1, string path2)
		{
			if (path1 == null || path2 == null)
			{
				return path1 == path2;
			}
			string a = Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string b = Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return string.Equals(a, b, comparison);
		}
	}

	/// <summary>
	/// Path rules of a phone's file system: '/' separated and case sensitive.
	/// </summary>
	public class UnixPathUtilsBase : IPathService
	{
		public static readonly UnixPathUtilsBase Instance = new UnixPathUtilsBase();

		public char DirectorySeparatorChar
		{
			get { return '/'; }
		}

		public string Combine(string path1, string path2)
		{
			if (string.IsNullOrEmpty(path1))
			{
				return path2;
			}
			if (string.IsNullOrEmpty(path2))
			{
				return path1;
			}
			if (path2.StartsWith("/"))
			{
				return path2;
			}
			return path1.TrimEnd('/') + "/" + path2;
		}

		public string AppendFileName(string path, string text)
		{
			return path.TrimEnd('/') + text;
		}

		public bool PathEqual(string path1, string path2)
		{
			if (path1 == null || path2 == null)
			{
				return path1 == path2;
			}
			return string.Equals(Normalize(path1), Normalize(path2), StringComparison.Ordinal);
		}

		private static string Normalize(string path)
		{
			string ret = path.Replace('\\', '/');
			while (ret.Contains("//"))
			{
				ret = ret.Replace("//", "/");
			}
			if (ret.Length > 1)
			{
				ret = ret.TrimEnd('/');
			}
			return ret;
		}
	}

	/// <summary>
	/// A file on the computer that can be read and written; handed by reference to another
	/// process (the converter writes its output into one).
	/// </summary>
	public class MutableFileInfo : MarshalByRefObject, IMutableFileInfo, IFileProvider, IFileConsumer
	{
		private readonly FileInfo info;

		public MutableFileInfo(string fileName)
		{
			info = new FileInfo(fileName);
		}

		/// <summary>
		/// The file on the computer, for subclasses.
		/// </summary>
		protected FileInfo fileInfo
		{
			get { return info; }
		}

		public string Name
		{
			get { return info.Name; }
		}

		public string FullName
		{
			get { return info.FullName; }
		}

		public string Extension
		{
			get { return info.Extension.TrimStart('.'); }
		}

		public bool Exists
		{
			get { return info.Exists; }
		}

		public long Length
		{
			get { return info.Length; }
		}

		public string MimeType
		{
			get { return MimeTypeOf(info.Extension); }
		}

		public bool IsReadOnly
		{
			get { return info.Exists && info.IsReadOnly; }
		}

		public DateTime CreationTime
		{
			get { return info.CreationTime; }
			set { info.CreationTime = value; }
		}

		public DateTime LastWriteTime
		{
			get { return info.LastWriteTime; }
			set { info.LastWriteTime = value; }
		}

		public DateTime LastAccessTime
		{
			get { return info.LastAccessTime; }
			set { info.LastAccessTime = value; }
		}

		public FileAttributes Attributes
		{
			get { return info.Attributes; }
			set { info.Attributes = value; }
		}

		public bool IsHosted
		{
			get { return true; }
		}

		public FileSystemType FileType
		{
			get { return FileSystemType.File; }
		}

		public IPathService PathUtils
		{
			get { return LocalPathUtils.Instance; }
		}

		public string LinkTarget
		{
			get { return info.FullName; }
		}

		public IMutableDirectoryInfo Parent
		{
			get { return info.Directory == null ? null : new MutableDirectoryInfo(info.DirectoryName); }
		}

		IDirectoryInfo IFileSystemInfo.Parent
		{
			get { return Parent; }
		}

		public IDirectoryInfo Directory
		{
			get { return Parent; }
		}

		public void Refresh()
		{
			info.Refresh();
		}

		public virtual void Delete()
		{
			info.Delete();
			info.Refresh();
		}

		/// <summary>
		/// Deletes the file, trying again a few times when it is in use; false when it could not
		/// be deleted (the errors are logged).
		/// </summary>
		public bool SafeDelete()
		{
			bool ok = ZALRELIN.Common.FileUtils.SafeDeleteFile(info.FullName, 3);
			info.Refresh();
			return ok;
		}

		/// <summary>
		/// Moves the file to the destination's path; this object then stands for the moved file.
		/// </summary>
		public void MoveTo(MutableFileInfo destination)
		{
			info.MoveTo(destination.FullName);
			destination.Refresh();
		}

		public Stream OpenRead(FileOptions options)
		{
			return new FileStream(info.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options);
		}

		/// <summary>
		/// Creates (or truncates) the file, making its folder first where it is missing.
		/// </summary>
		public Stream Create(FileOptions options)
		{
			if (!string.IsNullOrEmpty(info.DirectoryName))
			{
				System.IO.Directory.CreateDirectory(info.DirectoryName);
			}
			Stream ret = new FileStream(info.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, options);
			info.Refresh();
			return ret;
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			switch (access)
			{
				case FileStreamAccess.Read:
					return OpenRead(options);
				case FileStreamAccess.Write:
				case FileStreamAccess.Create:
					return Create(options);
			}
			if (!string.IsNullOrEmpty(info.DirectoryName))
			{
				System.IO.Directory.CreateDirectory(info.DirectoryName);
			}
			FileMode mode = access == FileStreamAccess.Append ? FileMode.Append : FileMode.OpenOrCreate;
			FileAccess fileAccess = access == FileStreamAccess.Append ? FileAccess.Write : FileAccess.ReadWrite;
			return new FileStream(info.FullName, mode, fileAccess, FileShare.Read, 4096, options);
		}

		public override string ToString()
		{
			return info.FullName;
		}

		internal static string MimeTypeOf(string extension)
		{
			switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
			{
				case "jpg":
				case "jpeg":
					return "image/jpeg";
				case "png":
					return "image/png";
				case "gif":
					return "image/gif";
				case "bmp":
					return "image/bmp";
				case "heic":
					return "image/heic";
				case "mp3":
					return "audio/mpeg";
				case "m4a":
					return "audio/mp4";
				case "aac":
					return "audio/aac";
				case "wav":
					return "audio/wav";
				case "amr":
					return "audio/amr";
				case "mp4":
					return "video/mp4";
				case "3gp":
					return "video/3gpp";
				case "mov":
					return "video/quicktime";
				case "avi":
					return "video/x-msvideo";
				case "txt":
				case "log":
					return "text/plain";
				case "vcf":
					return "text/x-vcard";
				case "xml":
					return "text/xml";
				case "zip":
					return "application/zip";
				case "apk":
					return "application/vnd.android.package-archive";
			}
			return "application/octet-stream";
		}
	}

	/// <summary>
	/// A local file given to a reader.
	/// </summary>
	public class FileProvider : MutableFileInfo
	{
		public FileProvider(string fileName)
			: base(fileName)
		{
		}

		public static FileProvider FromFile(string fileName)
		{
			return new FileProvider(fileName);
		}
	}

	/// <summary>
	/// A local file given to a writer.
	/// </summary>
	public class FileConsumer : MutableFileInfo
	{
		public FileConsumer(string fileName)
			: base(fileName)
		{
		}

		public static FileConsumer FromFile(string fileName)
		{
			return new FileConsumer(fileName);
		}
	}

	/// <summary>
	/// A folder on the computer.
	/// </summary>
	public class MutableDirectoryInfo : IMutableDirectoryInfo
	{
		private readonly DirectoryInfo info;

		public MutableDirectoryInfo(string path)
		{
			info = new DirectoryInfo(path);
		}

		public string Name
		{
			get { return info.Name; }
		}

		public string FullName
		{
			get { return info.FullName; }
		}

		public string Extension
		{
			get { return info.Extension.TrimStart('.'); }
		}

		public bool Exists
		{
			get { return info.Exists; }
		}

		public DateTime CreationTime
		{
			get { return info.CreationTime; }
			set { info.CreationTime = value; }
		}

		public DateTime LastWriteTime
		{
			get { return info.LastWriteTime; }
			set { info.LastWriteTime = value; }
		}

		public DateTime LastAccessTime
		{
			get { return info.LastAccessTime; }
			set { info.LastAccessTime = value; }
		}

		public FileAttributes Attributes
		{
			get { return info.Attributes; }
			set { info.Attributes = value; }
		}

		public bool IsHosted
		{
			get { return true; }
		}

		public FileSystemType FileType
		{
			get { return FileSystemType.Directory; }
		}

		public IPathService PathUtils
		{
			get { return LocalPathUtils.Instance; }
		}

		public string LinkTarget
		{
			get { return info.FullName; }
		}

		public IMutableDirectoryInfo Parent
		{
			get { return info.Parent == null ? null : new MutableDirectoryInfo(info.Parent.FullName); }
		}

		IDirectoryInfo IFileSystemInfo.Parent
		{
			get { return Parent; }
		}

		public void Refresh()
		{
			info.Refresh();
		}

		public void Create()
		{
			info.Create();
			info.Refresh();
		}

		public void Delete()
		{
			Delete(false);
		}

		public void Delete(bool recursive)
		{
			info.Delete(recursive);
			info.Refresh();
		}

		public IMutableFileInfo GetFile(string fileName)
		{
			return new MutableFileInfo(Path.Combine(info.FullName, fileName));
		}

		public IMutableDirectoryInfo GetDirectory(string directoryName)
		{
			return new MutableDirectoryInfo(Path.Combine(info.FullName, directoryName));
		}

		IFileInfo IDirectoryInfo.GetFile(string fileName)
		{
			return GetFile(fileName);
		}

		IDirectoryInfo IDirectoryInfo.GetDirectory(string directoryName)
		{
			return GetDirectory(directoryName);
		}

		public FileSystemType GetItemType(string itemName)
		{
			string path = Path.Combine(info.FullName, itemName);
			if (System.IO.Directory.Exists(path))
			{
				return FileSystemType.Directory;
			}
			if (File.Exists(path))
			{
				return FileSystemType.File;
			}
			return FileSystemType.None;
		}

		/// <summary>
		/// The item of that name; where it does not exist, one of the expected kind.
		/// </summary>
		public IFileSystemInfo GetItem(string itemName, FileSystemType expectFileType)
		{
			FileSystemType type = GetItemType(itemName);
			if (type == FileSystemType.None)
			{
				type = expectFileType;
			}
			if (type == FileSystemType.Directory)
			{
				return GetDirectory(itemName);
			}
			return GetFile(itemName);
		}

		public ICollection<IFileSystemInfo> GetContents(SearchContentOptions searchOptions)
		{
			List<IFileSystemInfo> ret = new List<IFileSystemInfo>();
			if (!info.Exists)
			{
				return ret;
			}
			if ((searchOptions & SearchContentOptions.Directories) != 0)
			{
				foreach (DirectoryInfo dir in info.GetDirectories())
				{
					ret.Add(new MutableDirectoryInfo(dir.FullName));
				}
			}
			if ((searchOptions & SearchContentOptions.Files) != 0)
			{
				foreach (FileInfo file in info.GetFiles())
				{
					ret.Add(new MutableFileInfo(file.FullName));
				}
			}
			return ret;
		}

		public override string ToString()
		{
			return info.FullName;
		}
	}

	/// <summary>
	/// A local folder whose files are given to readers.
	/// </summary>
	public class DirectoryInfoProvider : MutableDirectoryInfo
	{
		public DirectoryInfoProvider(string path)
			: base(path)
		{
		}
	}

	public static class IDirectoryInfoHelper
	{
		public static IEnumerable<IFileInfo> GetFiles(IDirectoryInfo directory)
		{
			foreach (IFileSystemInfo item in directory.GetContents(SearchContentOptions.Files))
			{
				IFileInfo file = item as IFileInfo;
				if (file != null)
				{
					yield return file;
				}
			}
		}

		public static bool FileExists(IDirectoryInfo directory, string fileName)
		{
			return directory.GetItemType(fileName) == FileSystemType.File;
		}

		/// <summary>
		/// Copies a local folder with everything under it to another local folder.
		/// </summary>
		public static void Copy(string sourcePath, string destPath, bool overwrite)
		{
			Copy(new MutableDirectoryInfo(sourcePath), destPath, overwrite);
		}

		/// <summary>
		/// Copies a folder with everything under it to a local folder.
		/// </summary>
		public static void Copy(IDirectoryInfo source, string destPath, bool overwrite)
		{
			System.IO.Directory.CreateDirectory(destPath);
			foreach (IFileSystemInfo item in source.GetContents(SearchContentOptions.All))
			{
				string target = Path.Combine(destPath, item.Name);
				IDirectoryInfo dir = item as IDirectoryInfo;
				if (dir != null)
				{
					Copy(dir, target, overwrite);
					continue;
				}
				IFileInfo file = item as IFileInfo;
				if (file == null || (!overwrite && File.Exists(target)))
				{
					continue;
				}
				using (Stream input = file.OpenRead(FileOptions.SequentialScan))
				using (Stream output = new FileStream(target, FileMode.Create, FileAccess.Write))
				{
					input.CopyTo(output);
				}
			}
		}
	}
}
