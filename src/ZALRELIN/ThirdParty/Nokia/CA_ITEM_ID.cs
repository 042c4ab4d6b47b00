using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Identifies one item (or folder) of a content store. Blittable, so arrays of it returned by
    /// CAGetIDList can be walked by pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CA_ITEM_ID
    {
        public int iSize;           // Set this to sizeof(CA_ITEM_ID).
        public int iFolderId;       // Folder of the item.
        public int iTemporaryID;    // Temporary id of the item, valid during the session.
        public int iUidLen;         // Length of the unique id in bytes.
        public IntPtr pbUid;        // Unique id of the item.
        public int iStatus;         // Status of the item after an operation.
    }
}
