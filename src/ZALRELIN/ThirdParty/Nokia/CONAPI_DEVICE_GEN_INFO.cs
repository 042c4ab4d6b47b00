using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// General device information (CONAGetDeviceInfo with the general info type).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CONAPI_DEVICE_GEN_INFO
    {
        public int iSize;                   // Set this to sizeof(CONAPI_DEVICE_GEN_INFO).
        public int iType;                   // Model type of the device.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrTypeName;         // Type name of the device.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrSWVersion;        // Software (firmware) version.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrUsedLanguage;     // Language in use, e.g. "en_GB".

        public int iSyncSupport;            // Supported synchronisation.
        public int iFileSystemSupport;      // Supported file system features.
    }
}
