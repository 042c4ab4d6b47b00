using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Path rules of a phone's file manager.
	/// </summary>
	public interface IDevicePath
	{
		char DirectorySeparatorChar { get; }

		string Combine(string path1, string path2);
	}

	/// <summary>
	/// An entry listed by a phone's file manager.
	/// </summary>
	public interface IDeviceFileInfo
	{
		string Name { get; }

		string Path { get; }

		string ShortCutPath { get; }

		long Length { get; }

		bool IsFolder { get; }

		bool HasChildFolder { get; }

		DateTime CreationTime { get; }

		DateTime LastWriteTime { get; }

		FileSystemType FileType { get; }

		FileAttribute FileAttributes { get; }
	}

	/// <summary>
	/// A phone's files by path.
	/// </summary>
	public interface IFileManager
	{
		IDevicePath Path { get; }

		Stream Open(string deviceFile, FileStreamAccess access, FileOptions options);

		IAsyncTask GetFile(string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState);

		IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState);
	}
}
