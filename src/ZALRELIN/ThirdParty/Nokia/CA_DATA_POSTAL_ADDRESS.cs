using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Postal address field of a contact (CA_DATA_ITEM.pCustomData of the postal sub types).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_POSTAL_ADDRESS
    {
        public int iSize;                   // Set this to sizeof(CA_DATA_POSTAL_ADDRESS).

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrPOBox;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrPostalCode;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrStreet;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrCity;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrState;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrCountry;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrExtendedData;
    }
}
