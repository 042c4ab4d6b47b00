using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Content access functions of the connectivity library (DAContentAccess.dll): sessions on
    /// one content store of a device (contacts, messages, ...), its folder tree and item ids, and
    /// reading, writing and deleting items inside an operation. All functions return 0 or a
    /// positive value on success and a negative error code (CAErrorStatus) on failure.
    /// </summary>
    internal static class DAContentAccess
    {
        private const string DllName = "DAContentAccess.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAGetAPIVersion();

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAAPI_Initialize(int iAPIVersion, int iParam);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAAPI_Terminate(int iParam);

        #region Session

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int DAOpenCA([MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, ref int iMedia, int iTarget, out IntPtr hCAHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int DACloseCA(IntPtr hCAHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CARegisterNotifyCallback(IntPtr hCAHandle, int iState, CANotifyCallback pfnNotify);

        #endregion

        #region Folders and ids

        /// <summary>
        /// Fills the folder tree of the store; free it with CAFreeFolderInfoStructure.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAGetFolderInfo(IntPtr hCAHandle, ref CA_FOLDER_INFO2 pFolderInfo);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAFreeFolderInfoStructure(ref CA_FOLDER_INFO2 pFolderInfo);

        /// <summary>
        /// Fills the item ids of one folder; free them with CAFreeIdListStructure.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAGetIDList(IntPtr hCAHandle, int iFolderId, int iOptions, ref CA_ID_LIST pIDList);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAFreeIdListStructure(ref CA_ID_LIST pIDList);

        #endregion

        #region Operations

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CABeginOperation(IntPtr hCAHandle, int iOptions, out IntPtr hOperHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CACommitOperations(IntPtr hOperHandle, IntPtr pfnCallback);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAEndOperation(IntPtr hOperHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CACreateFolder(IntPtr hOperHandle, ref CA_ITEM_ID pFolderId, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CARenameFolder(IntPtr hOperHandle, ref CA_ITEM_ID pFolderId, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CADeleteFolder(IntPtr hOperHandle, ref CA_ITEM_ID pFolderId);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CADeleteItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions);

        #endregion

        #region Items

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAReadItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions, int iDataType, ref CA_DATA_CONTACT pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAReadItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions, int iDataType, ref CA_DATA_MSG pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAReadItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions, int iDataType, ref CA_RENVATEC_DATA pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAWriteItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions, int iDataType, ref CA_DATA_CONTACT pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAWriteItem(IntPtr hOperHandle, ref CA_ITEM_ID pItemId, int iOptions, int iDataType, IntPtr pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAFreeItemData(IntPtr hCAHandle, int iDataType, ref CA_DATA_CONTACT pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAFreeItemData(IntPtr hCAHandle, int iDataType, ref CA_DATA_MSG pItemData);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CAFreeItemData(IntPtr hCAHandle, int iDataType, ref CA_RENVATEC_DATA pItemData);

        #endregion
    }
}
