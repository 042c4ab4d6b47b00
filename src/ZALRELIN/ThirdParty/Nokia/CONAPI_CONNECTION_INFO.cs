using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// One connection (USB, Bluetooth, ...) of a device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_CONNECTION_INFO
    {
        public int iDeviceID;               // Id of the connection.
        public int iMedia;                  // Media of the connection, see API_MEDIA.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrDeviceName;       // Name of the device on this media.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrAddress;          // Address on this media, e.g. "0\38-AA-3C-C8-08-0F".

        public int iState;                  // State of the connection.
    }
}
