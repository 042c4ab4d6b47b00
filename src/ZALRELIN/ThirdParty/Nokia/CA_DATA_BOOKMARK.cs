using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Strings marshal as LPWStr pointers; field order must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_BOOKMARK
    {
        public int iSize;                    // Set this to sizeof(CA_DATA_BOOKMARK).

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrTitle;             // Obsolete. Use the custom data.

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrBookMarkUrl;       // Obsolete. Use the custom data.

        [MarshalAs(UnmanagedType.LPWStr)]

        public string pstrUrlShortcut;       // Obsolete. Use the custom data.

    }
}
