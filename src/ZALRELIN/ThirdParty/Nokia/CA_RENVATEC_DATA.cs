using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// A multimedia message: the raw message bytes with its addresses and date. Same layout as
    /// CA_DATA_MSG.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_RENVATEC_DATA
    {
        public int iSize;                // Set this to sizeof(CA_RENVATEC_DATA).
        public int iInfoField;           // Format, coding, status and type, see CADataDefinitions.
        public int iDataLength;          // Length of pbData in bytes.
        public IntPtr pbData;            // Message bytes.
        public byte bAddressCount;       // Number of entries in pAddress.
        public IntPtr pAddress;          // Array of CA_DATA_ADDRESS.
        public CA_DATA_DATE messageDate; // Message date in UTC.
    }
}
