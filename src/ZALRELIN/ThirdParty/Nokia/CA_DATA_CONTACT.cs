using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Contact structure.
    /// </summary>
    /// <remarks>
    /// Looking at the individual pointers and data values can give a good view of what
    /// a device supports with its contacts API.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_CONTACT
    {
        /// <summary>
        /// Set this to sizeof(CA_DATA_CONTACT).
        /// </summary>
        public int iSize;

        /// <summary>
        /// Number of items in the personal information fields array.
        /// </summary>
        public byte bPICount;

        /// <summary>
        /// CA_DATA_ITEM arrays.
        /// </summary>
        public IntPtr pPIFields;

        /// <summary>
        /// Number of items in the phone number fields array.
        /// </summary>
        public byte bNumberCount;

        /// <summary>
        /// Item array of phone numbers.
        /// </summary>
        public IntPtr pNumberFields;

        /// <summary>
        /// Number of items in the address fields array.
        /// </summary>
        public byte bAddressCount;

        /// <summary>
        /// Item array of address lines.
        /// </summary>
        public IntPtr pAddressFields;

        /// <summary>
        /// Number of items in the general fields array.
        /// </summary>
        public byte bGeneralCount;

        /// <summary>
        /// Item array of general custom fields.
        /// </summary>
        /// <remarks>
        /// Contains custom fields such as Note, ImageFields, etc that are strings.
        /// </remarks>
        public IntPtr pGeneralFields;


    };
}
