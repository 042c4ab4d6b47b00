using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// pstrAddress is an IntPtr so the caller owns the CoTaskMem string and must free it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_ADDRESS
    {
        public int iSize;            // Set this to sizeof(CA_DATA_ADDRESS).
        public int iAddressInfo;     // CA_ADDR_ constants. Only used for SetData.
        public IntPtr pstrAddress;   // Pointer to an address string (only used for SetData).
    };

}
