using System;
using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A storage volume of a phone (internal memory, a card, an MTP storage).
	/// </summary>
	public interface IDriveInfo
	{
		IDirectoryInfo RootDirectory { get; }

		string Name { get; }

		string VolumeLabel { get; }

		DriveType DriveType { get; }

		string DriveFormat { get; }

		long TotalSize { get; }

		long TotalFreeSpace { get; }

		long AvailableFreeSpace { get; }

		bool IsReady { get; }
	}

	/// <summary>
	/// A volume whose files can be changed.
	/// </summary>
	public interface IMutableDriveInfo : IDriveInfo
	{
		new IMutableDirectoryInfo RootDirectory { get; }
	}

	/// <summary>
	/// A phone's file system by path.
	/// </summary>
	public interface IFileService
	{
		IMutableFileInfo GetFileInfo(string path);

		IMutableDirectoryInfo GetDirectoryInfo(string path);

		bool Copy(string sourceFileName, string destFileName, bool overwrite);

		bool Move(string sourceFileName, string destFileName);

		bool Rename(string path, string name);
	}
}
