using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// A connected device as listed by CONAGetDevices / CONAGetDevice.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_DEVICE
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrSerialNumber;     // Serial number (IMEI) of the device.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrFriendlyName;     // Name the user gave the device.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrModel;            // Model name.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrManufacturer;     // Manufacturer name.

        public int iNumberOfItems;          // Number of entries in pItems.
        public IntPtr pItems;               // Array of CONAPI_CONNECTION_INFO.
    }
}
