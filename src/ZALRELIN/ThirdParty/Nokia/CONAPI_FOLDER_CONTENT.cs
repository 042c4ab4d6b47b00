using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Content of a folder as returned by CONAGetFolderInfo; free with
    /// CONAFreeFolderContentStructure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_FOLDER_CONTENT
    {
        public int iSize;                       // Set this to sizeof(CONAPI_FOLDER_CONTENT).
        public IntPtr pFolderInfo;              // CONAPI_FOLDER_INFO2 of the folder itself.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrPath;                 // Full path of the folder.

        public int iNumberOfFileInfo;           // Number of entries in pFileInfo.
        public IntPtr pFileInfo;                // Array of CONAPI_FILE_INFO.
        public int iNumberOfSubFolderContent;   // Number of entries in pSubFolderContent.
        public IntPtr pSubFolderContent;        // Array of CONAPI_FOLDER_CONTENT.
        public IntPtr pParent;                  // Parent folder content, or null.
    }
}
