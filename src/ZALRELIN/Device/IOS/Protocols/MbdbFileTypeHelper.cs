/*
 * Maps each backup-record file type to its virtual file-system type: symlinks become real links
 * and unlisted values become None.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
	public static class MbdbFileTypeHelper
	{
		public static FileSystemType ToFileType(this MbdbFileType This)
		{
			switch (This)
			{
				case MbdbFileType.File:
					return FileSystemType.File;
				case MbdbFileType.Folder:
					return FileSystemType.Folder;
				case MbdbFileType.Symlink:
					return FileSystemType.RealLink;
				default:
					return FileSystemType.None;
			}
		}
	}
}
