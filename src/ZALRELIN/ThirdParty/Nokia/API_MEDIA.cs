using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Sequential Unicode layout mirroring the native struct; field order and types must not
    /// change, or every later field shifts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct API_MEDIA
    {
        // Media struct size in bytes.
        public int iSize;
        // Type of media. See PCAPI media value constants for valid values.
        public int iMedia;
        // Description of the media in Unicode format.
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrDescription;
        // State of the media. See PCAPI media state constants for valid values
        public int iState;
        // Options for media
        public int iOptions;
        // Additional data for a media.
        public int iMediaData;
        // Unique identifier for a media or NULL if the device doesn't support media
        // with uinque identifier
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pstrID;
    }
}
