using System;
using System.IO;
using System.Security.Cryptography;

namespace ZALRELIN.Device
{
	/// <summary>
	/// File system operations written once over the file contracts, for phone and local entries
	/// alike.
	/// </summary>
	public static class FileSystemInfoExtensions
	{
		/// <summary>
		/// Whether the folder holds a file of that name.
		/// </summary>
		public static bool FileExists(this IDirectoryInfo directory, string fileName)
		{
			return directory.GetItemType(fileName) == FileSystemType.File;
		}

		/// <summary>
		/// Deletes the folder's file of that name; false when there was none.
		/// </summary>
		public static bool DeleteFile(this IMutableDirectoryInfo directory, string fileName)
		{
			IMutableFileInfo file = directory.GetFile(fileName);
			if (!file.Exists)
			{
				return false;
			}
			file.Delete();
			return true;
		}

		/// <summary>
		/// Copies the file's content to destination (which is created), keeping its write time;
		/// an existing destination is kept unless overwrite is set.
		/// </summary>
		public static void CopyTo(this IFileInfo source, IMutableFileInfo destination, bool overwrite)
		{
			if (!overwrite && destination.Exists)
			{
				throw new IOException(string.Format("The file '{0}' already exists.", destination.FullName));
			}
			using (Stream input = source.OpenRead(FileOptions.SequentialScan))
			using (Stream output = destination.Create(FileOptions.SequentialScan))
			{
				input.CopyTo(output, 64 * 1024);
			}
			destination.Refresh();
			DateTime time = source.LastWriteTime;
			if (time > DateTime.MinValue)
			{
				destination.LastWriteTime = time;
			}
		}

		/// <summary>
		/// Copies the folder with everything under it into destination, creating it.
		/// </summary>
		public static void CopyTo(this IDirectoryInfo source, IMutableDirectoryInfo destination, bool overwrite)
		{
			if (!destination.Exists)
			{
				destination.Create();
			}
			foreach (IFileSystemInfo item in source.GetContents(SearchContentOptions.All))
			{
				IDirectoryInfo dir = item as IDirectoryInfo;
				if (dir != null)
				{
					dir.CopyTo(destination.GetDirectory(item.Name), overwrite);
					continue;
				}
				IFileInfo file = item as IFileInfo;
				if (file == null)
				{
					continue;
				}
				IMutableFileInfo target = destination.GetFile(item.Name);
				if (overwrite || !target.Exists)
				{
					file.CopyTo(target, true);
				}
			}
		}

		/// <summary>
		/// The file as a provider to read from.
		/// </summary>
		public static IFileProvider GetProvider(this IFileInfo file)
		{
			IFileProvider provider = file as IFileProvider;
			if (provider != null)
			{
				return provider;
			}
			if (file.IsHosted)
			{
				return new FileProvider(file.FullName);
			}
			return new StreamProvider(file.OpenRead(FileOptions.SequentialScan), file.Name, true);
		}

		/// <summary>
		/// The SHA-1 digest of the content.
		/// </summary>
		public static byte[] ComputeSHA1(this IFileProvider source)
		{
			using (Stream input = source.OpenRead(FileOptions.SequentialScan))
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(input);
			}
		}

		/// <summary>
		/// The length of a file, 0 for other entries.
		/// </summary>
		public static long GetLength(this IFileSystemInfo item)
		{
			IFileSystemInfoLength withLength = item as IFileSystemInfoLength;
			return withLength != null && item.Exists ? withLength.Length : 0;
		}

		/// <summary>
		/// The path with every character a file name may not hold replaced, its separators kept.
		/// </summary>
		public static string ReplacePathInvalidChars(this IPathService pathUtils, string path, char replacement)
		{
			if (string.IsNullOrEmpty(path))
			{
				return path;
			}
			char[] chars = path.ToCharArray();
			char[] invalid = Path.GetInvalidFileNameChars();
			for (int i = 0; i < chars.Length; i++)
			{
				char c = chars[i];
				if (c != pathUtils.DirectorySeparatorChar && (c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || Array.IndexOf(invalid, c) >= 0))
				{
					chars[i] = replacement;
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// Creates (or truncates) the file for sequential writing.
		/// </summary>
		public static Stream Create(this IMutableFileInfo file)
		{
			return file.Create(FileOptions.SequentialScan);
		}
	}
}
