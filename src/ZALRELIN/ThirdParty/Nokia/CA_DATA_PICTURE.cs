using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Picture field of a contact (CA_DATA_ITEM.pCustomData of the picture sub type).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_PICTURE
    {
        public int iSize;                   // Set this to sizeof(CA_DATA_PICTURE).

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrFileName;         // Picture file name, may be null.

        public int iDataLen;                // Length of pbData in bytes.
        public IntPtr pbData;               // Picture bytes.
    }
}
