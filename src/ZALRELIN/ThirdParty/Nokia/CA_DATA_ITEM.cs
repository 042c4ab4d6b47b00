using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// PIM item field.
    /// </summary>
    /// <remarks>
    /// To know which fields a device supports in an item, you can provide a CA_DATA_ITEM struct
    /// with the dataField set to INVALID with a data type, such as IMAGE, and a sub-type, such as 
    /// RINGING_TONE, and all other fields set to NULL and call CA_GetFieldMatches.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_ITEM
    {
        /// <summary>
        /// Set this to sizeof(CA_DATA_ITEM).
        /// </summary>
        public int iSize;

        /// <summary>
        /// The data field the content of this structure represents. See
        /// CA_FIELD_ID_ values for valid fieldIDs.
        /// </summary>
        public int iFieldId;

        /// <summary>
        /// The data type to get or set. See CA_FIELD_TYPE_ values in CAConfiguration.cs for valid values.
        /// </summary>
        public int iFieldType;

        /// <summary>
        /// The sub data type to get or set. See CA_FIELD_TYPE_ define for
        /// valid sub types.
        /// </summary>
        public int iFieldSubType;

        /// <summary>
        /// Pointer to item data. Use CA_FreeDataItems to free this pointer.
        /// </summary>
        public IntPtr pCustomData;

    }
}
