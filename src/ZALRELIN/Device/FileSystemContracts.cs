using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
	public interface IFileSystemInfoName
	{
		string Name { get; }

		string FullName { get; }

		/// <summary>
		/// The extension without its dot.
		/// </summary>
		string Extension { get; }
	}

	public interface IFileSystemInfoExists
	{
		bool Exists { get; }
	}

	public interface IFileSystemInfoTime
	{
		DateTime CreationTime { get; set; }

		DateTime LastWriteTime { get; set; }

		DateTime LastAccessTime { get; set; }
	}

	public interface IFileSystemInfoLength
	{
		long Length { get; }
	}

	public interface IFileSystemInfoDeletion
	{
		void Delete();
	}

	/// <summary>
	/// Path rules of a file system (a phone's or the computer's).
	/// </summary>
	public interface IPathService
	{
		char DirectorySeparatorChar { get; }

		string Combine(string path1, string path2);

		/// <summary>
		/// The path with text added at the end of its file name.
		/// </summary>
		string AppendFileName(string path, string text);

		bool PathEqual(string path1, string path2);
	}

	/// <summary>
	/// An entry of a file system, on a phone or on the computer.
	/// </summary>
	public interface IFileSystemInfo : IFileSystemInfoExists, IFileSystemInfoName, IFileSystemInfoTime
	{
		FileAttributes Attributes { get; set; }

		/// <summary>
		/// Whether the entry lives on the computer rather than on a phone.
		/// </summary>
		bool IsHosted { get; }

		IDirectoryInfo Parent { get; }

		FileSystemType FileType { get; }

		IPathService PathUtils { get; }

		string LinkTarget { get; }

		void Refresh();
	}

	public interface IFileInfo : IFileSystemInfo, IFileSystemInfoLength
	{
		string MimeType { get; }

		bool IsReadOnly { get; }

		IDirectoryInfo Directory { get; }

		Stream OpenRead(FileOptions options);
	}

	public interface IDirectoryInfo : IFileSystemInfo
	{
		IFileInfo GetFile(string fileName);

		IDirectoryInfo GetDirectory(string directoryName);

		IFileSystemInfo GetItem(string itemName, FileSystemType expectFileType);

		FileSystemType GetItemType(string itemName);

		ICollection<IFileSystemInfo> GetContents(SearchContentOptions searchOptions);
	}

	public interface IMutableFileSystemInfo : IFileSystemInfo, IFileSystemInfoDeletion
	{
		new IMutableDirectoryInfo Parent { get; }
	}

	public interface IMutableFileInfo : IFileInfo, IMutableFileSystemInfo
	{
		Stream Create(FileOptions options);

		Stream Open(FileStreamAccess access, FileOptions options);
	}

	public interface IDirectoryInfoCreation
	{
		void Create();
	}

	public interface IDirectoryInfoDeletion
	{
		void Delete(bool recursive);
	}

	public interface IDirectoryInfoMakeLink
	{
		void MakeLink(string name, string target, FileSystemType fileType, FileLinkType linkType);
	}

	public interface IMutableDirectoryInfo : IDirectoryInfo, IMutableFileSystemInfo, IDirectoryInfoCreation, IDirectoryInfoDeletion
	{
		new IMutableFileInfo GetFile(string fileName);

		new IMutableDirectoryInfo GetDirectory(string directoryName);
	}

	/// <summary>
	/// A file that can be read: a local file, a stream or a file on a phone.
	/// </summary>
	public interface IFileProvider : IFileInfo
	{
	}

	/// <summary>
	/// A file that can be written: a local file, a stream or a file on a phone.
	/// </summary>
	public interface IFileConsumer : IMutableFileInfo
	{
	}

	/// <summary>
	/// A place where a writer creates its output files by name.
	/// </summary>
	public interface IDirectoryConsumer
	{
		IFileConsumer GetFile(string fileName);
	}
}
