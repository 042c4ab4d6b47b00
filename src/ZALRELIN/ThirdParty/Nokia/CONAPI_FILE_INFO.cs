using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// A file on the device's file system.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_FILE_INFO
    {
        public int iSize;                   // Set this to sizeof(CONAPI_FILE_INFO).
        public int iAttributes;             // File attributes.
        public System.Runtime.InteropServices.ComTypes.FILETIME tFileTime;          // Last write time.
        public uint iFileSize;              // File size in bytes.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrName;             // File name.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrMIMEType;         // MIME type of the file.
    }
}
