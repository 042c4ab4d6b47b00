namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Reads and writes the parts packed into the iInfoField of a message: data format (bits
    /// 0-3), data coding (bits 4-7), message status (bits 8-15) and message type (bits 16-23).
    /// A set replaces only its own part.
    /// </summary>
    internal static class CADataDefinitions
    {
        private const int FormatMask = 0x0000000F;
        private const int CodingMask = 0x000000F0;
        private const int StatusMask = 0x0000FF00;
        private const int TypeMask = 0x00FF0000;

        public static int CA_GET_DATA_FORMAT(int iInfoField)
        {
            return iInfoField & FormatMask;
        }

        public static void CA_SET_DATA_FORMAT(ref int iInfoField, uint iFormat)
        {
            iInfoField = (iInfoField & ~FormatMask) | ((int)iFormat & FormatMask);
        }

        public static void CA_SET_DATA_CODING(ref int iInfoField, uint iCoding)
        {
            iInfoField = (iInfoField & ~CodingMask) | (((int)iCoding << 4) & CodingMask);
        }

        public static int CA_GET_MESSAGE_STATUS(int iInfoField)
        {
            return (iInfoField & StatusMask) >> 8;
        }

        public static void CA_SET_MESSAGE_STATUS(ref int iInfoField, int iStatus)
        {
            iInfoField = (iInfoField & ~StatusMask) | ((iStatus << 8) & StatusMask);
        }

        public static void CA_SET_MESSAGE_TYPE(ref int iInfoField, int iType)
        {
            iInfoField = (iInfoField & ~TypeMask) | ((iType << 16) & TypeMask);
        }
    }
}
