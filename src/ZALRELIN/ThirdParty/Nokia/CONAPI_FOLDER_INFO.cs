using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// A folder on the device's file system.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_FOLDER_INFO
    {
        public int iSize;                   // Set this to sizeof(CONAPI_FOLDER_INFO).
        public int iAttributes;             // Folder attributes.
        public System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;        // Last write time.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrName;             // Folder name.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrLabel;            // Label of a memory root folder.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrMemoryType;       // Memory of the folder, e.g. "DEV" or "MMC".
    }
}
