using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// One folder of a content store and its subfolders. Blittable (strings are raw pointers), so
    /// the pSubFolders array can be walked by pointer; free the tree with
    /// CAFreeFolderInfoStructure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CA_FOLDER_INFO2
    {
        public int iSize;           // Set this to sizeof(CA_FOLDER_INFO2).
        public int iFolderId;       // Id of the folder.
        public int iOptions;        // Read/write access of the folder.
        public IntPtr pstrName;     // Unicode name of the folder.
        public IntPtr pstrPath;     // Unicode full path of the folder.
        public int iSubFolderCount; // Number of entries in pSubFolders.
        public IntPtr pSubFolders;  // Array of CA_FOLDER_INFO2.
        public IntPtr pParent;      // Parent folder, or null for the root.
    }
}
