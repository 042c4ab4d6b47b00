using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// A folder on the device's file system, with its memory figures and content counts. Starts
    /// with the fields of CONAPI_FOLDER_INFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_FOLDER_INFO2
    {
        public int iSize;                   // Set this to sizeof(CONAPI_FOLDER_INFO2).
        public int iAttributes;             // Folder attributes.
        public System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;        // Last write time.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrName;             // Folder name.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrLabel;            // Label of a memory root folder.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrMemoryType;       // Memory of the folder, e.g. "DEV" or "MMC".

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrID;               // Id of the memory.

        public long lFreeMemory;            // Free bytes of the memory.
        public long lTotalMemory;           // Total bytes of the memory.
        public long lUsedMemory;            // Used bytes of the memory.
        public int iContainFiles;           // Number of files in the folder.
        public int iContainFolders;         // Number of subfolders.
        public long lTotalSize;             // Size of the folder's content in bytes.
    }
}
