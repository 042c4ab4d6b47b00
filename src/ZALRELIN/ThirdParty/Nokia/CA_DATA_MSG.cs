using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// bAddressCount is a byte, at most 255. pAddress may come from GetSMSAddressBufferFromNumbers,
    /// with the count equal to numbers.Length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_MSG
    {
        public int iSize;            // Sizeof(CA_DATA_MSG). Must be set in SetData operations.
        public int iInfoField;       // Source: CA_FIELD_ID_MSG_
        public int iDataLength;      // Length of the binary data.
        public IntPtr pbData;        // Actual message contents.
        public byte bAddressCount;   // Number of address items.
        public IntPtr pAddress;      // See CA_DATA_ADDRESS for explanation.
        public CA_DATA_DATE messageDate; // Message date in UTC.
    }
}
