using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// 日期结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CA_DATA_DATE
    {
        /// <summary>
        /// Set this to sizeof(CA_DATA_DATE).
        /// </summary>
        public int iSize;                   // Set this to sizeof(CA_DATA_DATE).

        /// <summary>
        /// The year.
        /// </summary>
        public ushort wYear;

        /// <summary>
        /// Month. A number between 1 and 12.
        /// </summary>
        public byte bMonth;

        /// <summary>
        /// Day. A number between 1 and 31.
        /// </summary>
        public byte bDay;

        /// <summary>
        /// Hour (24h). A number between 0 and 23.
        /// </summary>
        public byte bHour;
        
        /// <summary>
        /// Minute. A number between 0 and 59.
        /// </summary>
        public byte bMinute;

        /// <summary>
        /// Second. A number between 0 and 59.
        /// </summary>
        public byte bSecond;

        /// <summary>
        ///  The Time zone bias between GMT (or local) time and UTC time. This seondts and subtracts from the time depending    
        // on how the time will be used. In our case, in SetData(), SetData() will add this value to the  
        // GMT time to arrive at UTC time.
        /// </summary>
        public int lTimeZoneBias;

        /// <summary>
        /// Optional, only used in SetData(). If set, the GMT time will
        /// be further adjusted by the value in this field to bring
        /// the time value into Daylight savings time.
        /// </summary>
        public int lBias;

    };
}
