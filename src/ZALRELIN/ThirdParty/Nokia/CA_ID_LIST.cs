using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// The item ids of one folder; free with CAFreeIdListStructure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CA_ID_LIST
    {
        public int iSize;           // Set this to sizeof(CA_ID_LIST).
        public int iUIDCount;       // Number of entries in pUIDs.
        public IntPtr pUIDs;        // Array of CA_ITEM_ID.
    }
}
