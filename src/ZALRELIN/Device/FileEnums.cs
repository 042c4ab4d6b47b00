using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// How a device file stream is opened. The short and the long names are the same values.
	/// </summary>
	public enum FileStreamAccess
	{
		Read = 1,
		Write = 2,
		ReadWrite = Read | Write,
		ReadOnly = Read,
		WriteOnly = Write,
		ReadAndWrite = ReadWrite,
		Create = 0x10 | Write,
		OpenOrCreate = 0x20 | ReadWrite,
		Append = 0x40 | Write,
	}

	/// <summary>
	/// The kind of an entry on a file system.
	/// </summary>
	public enum FileSystemType
	{
		None = 0,
		Unknown = None,
		File = 1,
		Regularfile = File,
		Directory = 2,
		Folder = Directory,
		Link = 4,
		RealLink = 8,
		FileShortCut = 16,
	}

	public enum FileLinkType
	{
		Symbol = 0,
		Hard = 1,
	}

	/// <summary>
	/// Attributes of a file on a phone's file system.
	/// </summary>
	[Flags]
	public enum FileAttribute
	{
		/// <summary>
		/// No attribute bits: every file has it, so a test for Normal passes for any file.
		/// </summary>
		Normal = 0,
		NormalR = 0x01,
		NormalW = 0x02,
		ReadOnly = 0x04,
		Hidden = 0x08,
		System = 0x10,
	}

	/// <summary>
	/// What a directory listing returns.
	/// </summary>
	[Flags]
	public enum SearchContentOptions
	{
		Files = 0x01,
		Directories = 0x02,
		All = Files | Directories,
	}
}

namespace ZALRELIN.Device
{
	public static class SearchContentOptionsHelper
	{
		/// <summary>
		/// Whether an entry of the given kind is wanted by a listing with these options.
		/// </summary>
		public static bool Matching(SearchContentOptions options, FileSystemType fileType)
		{
			if ((fileType & FileSystemType.Directory) != 0)
			{
				return (options & SearchContentOptions.Directories) != 0;
			}
			return (options & SearchContentOptions.Files) != 0;
		}
	}
}
