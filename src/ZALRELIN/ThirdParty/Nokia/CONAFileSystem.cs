using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Progress callback of CONAGetFolderInfo.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int CONAFSCallbackDelegate(int iFSFunction, int iState, int iTransferredBytes, int iAllBytes);

    /// <summary>
    /// Block callback of CONAReadFileInBlocks: receives each block of the file. Return 0 to go on,
    /// or a cancel code to stop the read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate int CONABlockDataCallbackDelegate(int iFSFunction, ref int iState, int iSizeOfFileDataBlockBuffer, ref int iFileDataBlockLength, IntPtr pFileDataBlock);

    /// <summary>
    /// File system functions of the connectivity library (ConnAPI.dll): sessions on a device's
    /// file system, listing, copying, reading and writing files and folders, memory figures.
    /// Paths on the device use backslashes; file functions take the file name and its folder
    /// separately. All functions return 0 or a positive value on success and a negative error
    /// code on failure.
    /// </summary>
    internal static class CONAFileSystem
    {
        private const string DllName = "ConnAPI.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int FSAPI_GetAPIVersion();

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int FSAPI_Initialize(int iAPIVersion, IntPtr pParam);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int FSAPI_Terminate(IntPtr pParam);

        #region Session

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAOpenFS([MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, ref int iMedia, out IntPtr hFSHandle, ref int iDeviceID);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONACloseFS(IntPtr hFSHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONARefreshDeviceMemoryValues(IntPtr hFSHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetMemoryValues(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrMemory, out long lTotalMemory, out long lFreeMemory, out long lUsedMemory);

        #endregion

        #region Listing

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFindBegin(IntPtr hFSHandle, int iFindOptions, ref IntPtr hFindHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        /// <summary>
        /// Fills pFileInfo (a CONAPI_FILE_INFO buffer); free its contents with
        /// CONAFreeFileInfoStructure before the next call.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFindNextFile(int hFindHandle, IntPtr pFileInfo);

        /// <summary>
        /// Fills pFolderInfo (a CONAPI_FOLDER_INFO buffer); free its contents with
        /// CONAFreeFolderInfoStructure before the next call.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFindNextFolder(IntPtr hFindHandle, IntPtr pFolderInfo);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFindEnd(IntPtr hFindHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetFileInfo(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, IntPtr pFileInfo, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeFileInfoStructure(IntPtr pFileInfo);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeFolderInfoStructure(IntPtr pFolderInfo);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetFolderInfo(IntPtr hFSHandle, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath, ref CONAPI_FOLDER_CONTENT pFolderContent, CONAFSCallbackDelegate pfnCallback);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetFolderInfo(IntPtr hFSHandle, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath, IntPtr pFolderContent, CONAFSCallbackDelegate pfnCallback);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeFolderContentStructure(ref CONAPI_FOLDER_CONTENT pFolderContent);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeFolderContentStructure(IntPtr pFolderContent);

        #endregion

        #region Files and folders

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONADeleteFile(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONARenameFile(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrNewFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONACopyFile(IntPtr hFSHandle, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAMoveFile(IntPtr hFSHandle, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONACreateFolder(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONADeleteFolder(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        #endregion

        #region File data

        /// <summary>
        /// Reads the whole file into native memory returned in pFileData; free it with
        /// CONAFreeFileDataMemory.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAReadFile(IntPtr hFSHandle, ref CONAPI_FILE_INFO pFileInfo, out IntPtr pFileData, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAReadFileInBlocks(IntPtr hFSHandle, ref CONAPI_FILE_INFO pFileInfo, int iBlockSize, CONABlockDataCallbackDelegate pfnBlockCallback, int iOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAWriteFile(IntPtr hFSHandle, ref CONAPI_FILE_INFO pFileInfo, IntPtr pFileData, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeFileDataMemory(IntPtr pFileData);

        #endregion
    }
}
