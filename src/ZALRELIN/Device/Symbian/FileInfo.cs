/*
 * Wraps one file or folder entry from the Nokia connectivity structures as an IDeviceFileInfo.
 * Each constructor copies the entry's name, the caller's full path, its attribute bits and its
 * 64-bit timestamp into private fields, and marks the entry as a file or a folder. The properties
 * only return those fields, so an instance does not change after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ZALRELIN.Common.Compare;
using ZALRELIN.Device;
using ZALRELIN.ThirdParty.Nokia;

using DeviceFileInfo = ZALRELIN.Device.IDeviceFileInfo;

namespace ZALRELIN.Device.Symbian
{
	internal class FileInfo : IDeviceFileInfo
	{
		private string fileName;
		private string filePath;
		private FileAttribute attribute;
		private long fileSize;
		private DateTime lastWriteTime;
		private FileSystemType fileType;
		
		/// <summary>
		/// Builds a file entry: the size comes from iFileSize, and HasChildFolder stays false.
		/// </summary>
		public FileInfo(CONAPI_FILE_INFO fileInfo, string fullPath)
		{
			// Each of the three tested bits in iAttributes adds one FileAttribute flag. The field
			// starts with no flags, so bits that are not set add nothing.
			if ((fileInfo.iAttributes & 0x100) != 0)
			{
				attribute |= FileAttribute.ReadOnly;
			}
			if ((fileInfo.iAttributes & 0x200) != 0)
			{
				attribute |= FileAttribute.Hidden;
			}
			if ((fileInfo.iAttributes & 0x400) != 0)
			{
				attribute |= FileAttribute.System;
			}
			
			this.filePath = fullPath;
			this.fileName = fileInfo.pstrName;
			this.fileSize = fileInfo.iFileSize;
			this.fileType = FileSystemType.File;
			
			// The timestamp arrives as two 32-bit halves: the high half is shifted into the upper
			// 32 bits and the low half is ORed in below it. For example, high 1 and low 5 give
			// 0x100000005, which FromFileTime turns into a local DateTime. Masking the low half to
			// 32 bits stops a sign-extended value from overwriting the high half.
			long fileTime = (long)fileInfo.tFileTime.dwHighDateTime << 32;
			fileTime |= (fileInfo.tFileTime.dwLowDateTime & 0x00000000FFFFFFFF);
			this.lastWriteTime = DateTime.FromFileTime(fileTime);
		}

		/// <summary>
		/// Builds a folder entry with size 0. Whether it has subfolders comes from the caller, not
		/// from the structure.
		/// </summary>
		public FileInfo(CONAPI_FOLDER_INFO fileInfo, string fullPath, bool hasChildFolder)
		{
			if ((fileInfo.iAttributes & 0x100) != 0)
			{
				attribute |= FileAttribute.ReadOnly;
			}
			if ((fileInfo.iAttributes & 0x200) != 0)
			{
				attribute |= FileAttribute.Hidden;
			}
			if ((fileInfo.iAttributes & 0x400) != 0)
			{
				attribute |= FileAttribute.System;
			}
			
			this.filePath = fullPath;
			this.fileName = fileInfo.pstrName;
			this.fileSize = 0;
			this.fileType = FileSystemType.Folder;
			
			long folderTime = (long)fileInfo.tFolderTime.dwHighDateTime << 32;
			folderTime |= (fileInfo.tFolderTime.dwLowDateTime & 0x00000000FFFFFFFF);
			this.lastWriteTime = DateTime.FromFileTime(folderTime);
			
			this.hasChildFolder = hasChildFolder;
		}
		
		/// <summary>
		/// Works like the other folder constructor, except that HasChildFolder comes from the
		/// structure: any iContainFolders count above zero makes it true.
		/// </summary>
		public FileInfo(CONAPI_FOLDER_INFO2 fileInfo, string fullPath)
		{
			if ((fileInfo.iAttributes & 0x100) != 0)
			{
				attribute |= FileAttribute.ReadOnly;
			}
			if ((fileInfo.iAttributes & 0x200) != 0)
			{
				attribute |= FileAttribute.Hidden;
			}
			if ((fileInfo.iAttributes & 0x400) != 0)
			{
				attribute |= FileAttribute.System;
			}
			
			this.filePath = fullPath;
			this.fileName = fileInfo.pstrName;
			this.fileSize = 0;
			this.fileType = FileSystemType.Folder;
			
			long folderTime = (long)fileInfo.tFolderTime.dwHighDateTime << 32;
			folderTime |= (fileInfo.tFolderTime.dwLowDateTime & 0x00000000FFFFFFFF);
			this.lastWriteTime = DateTime.FromFileTime(folderTime);
			
			this.hasChildFolder = fileInfo.iContainFolders > 0;
		}
		
		#region IDeviceFileInfo Members
		
		public FileAttribute FileAttributes
		{
			get { return this.attribute; }
		}

		public string Path
		{
			get { return this.filePath; }
		}

		public string Name
		{
			get { return this.fileName; }
		}

		public long Length
		{
			get { return this.fileSize; }
		}

		public DateTime LastWriteTime
		{
			get { return this.lastWriteTime; }
		}
		
		/// <summary>
		/// No creation time is kept, so this always returns DateTime.MinValue.
		/// </summary>
		public DateTime CreationTime
		{
			get { return DateTime.MinValue; }
		}

		/// <summary>
		/// Returns the same full path as Path.
		/// </summary>
		public string ShortCutPath
		{
			get { return this.filePath; }
		}
		
		public bool IsFolder
		{
			get { return this.fileType == FileSystemType.Folder; }
		}
		
		private bool hasChildFolder;
		
		public bool HasChildFolder
		{
			get { return hasChildFolder; }
		}
		
		public FileSystemType FileType
		{
			get { return this.fileType; }
		}
		#endregion
	}
}
