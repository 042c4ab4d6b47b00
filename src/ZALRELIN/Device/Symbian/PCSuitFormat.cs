/*
 * Converts between managed values and the unmanaged structures passed to the phone content-access
 * API. Objects are serialized with DataContractSerializer, dates are turned into CA_DATA_DATE and
 * back, and blocks of CA_DATA_ITEM or CA_DATA_ADDRESS records are built in CoTaskMem, with each
 * string payload held in a separate CoTaskMem allocation. Contact item blocks are released with
 * FreeContactWriteBuffers, which frees each non-zero pCustomData and then the block itself. For
 * that reason, the count stored beside each pointer must equal the count used to build it. The
 * read helpers treat an item's pCustomData as a string or a struct, as the caller chooses.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    internal class PCSuitFormat
    {
        /// <summary>
        /// Field type and subtype codes written into the CA_DATA_ITEM records built below, and the
        /// flag stored in each CA_DATA_ADDRESS built for SMS recipients.
        /// </summary>
        private const int FieldTypeGeneral = 4;
        private const int GeneralNote = 512;
        private const int FieldTypeEvent = 16;
        private const int EventNote = 768;
        private const int EventLocation = 769;
        private const int AddressSendRequestNotified = 2;

        #region contact & calendar & sms conversion and marshal routine

        /// <summary>
        /// 序列化对象到字节数组
        /// </summary>
        public static byte[] ObjectToBytes<T>(T obj)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Uses the data contract of T, the declared type, so ObjectToBytes and
                    // BytesToObject must use the same T for the bytes to round-trip.
                    XmlObjectSerializer formatter = new DataContractSerializer(typeof(T));
                    formatter.WriteObject(ms, obj); return ms.ToArray();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 反序列化字节数组到对象
        /// </summary>
        public static T BytesToObject<T>(byte[] arrBytes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(arrBytes))
                {
                    XmlObjectSerializer formatter = new DataContractSerializer(typeof(T));
                    object obj = formatter.ReadObject(ms);
                    T list=(T)obj; return list;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Writes the UTC form of a local time into pimDate, plus two bias fields: lBias is 60 when
        /// daylight saving applies at that local time, else 0, and lTimeZoneBias is the full UTC
        /// offset in minutes minus lBias. Example: a zone at UTC+1 in summer has an offset of 120,
        /// giving lBias 60 and lTimeZoneBias 60; in winter the offset of 60 gives lBias 0 and
        /// lTimeZoneBias 60.
        /// </summary>
        public static void ConvertDateTime2CADataDate(DateTime dateCurrent, ref CA_DATA_DATE pimDate)
        {
            // Keeps the original local value because the daylight-saving and offset lookups below
            // must use local time, not the converted UTC value.
            DateTime dateLocal = dateCurrent;
            dateCurrent = TimeZone.CurrentTimeZone.ToUniversalTime(dateCurrent);

            pimDate.iSize = Marshal.SizeOf(pimDate);
            pimDate.wYear = (ushort)dateCurrent.Year;
            pimDate.bMonth = (byte)dateCurrent.Month;
            pimDate.bDay = (byte)dateCurrent.Day;
            pimDate.bHour = (byte)dateCurrent.Hour;
            pimDate.bMinute = (byte)dateCurrent.Minute;
            pimDate.bSecond = (byte)dateCurrent.Second;

            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(dateLocal))
            {
                pimDate.lBias = 60;
            }
            else
            {
                pimDate.lBias = 0;
            }

            var offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateLocal);
            pimDate.lTimeZoneBias = (int)offset.TotalMinutes - pimDate.lBias;
        }

        /// <summary>
        /// Returns a CoTaskMem array of iCount CA_DATA_ITEM records. When strNote is non-empty, the
        /// first record is a general note whose text is a separate Unicode CoTaskMem copy, and the
        /// remaining records stay zeroed. iCount must be at least 1 when a note is given, and the
        /// same count must later be used when freeing so the string is released.
        /// </summary>
        public unsafe static IntPtr GetContactGeneralBuffer(int iCount, string strNote)
        {
            CA_DATA_ITEM[] dataItems = new CA_DATA_ITEM[iCount];

            int iIndex = 0;
            if (strNote.Length > 0)
            {
                dataItems[iIndex].iSize = Marshal.SizeOf(typeof(CA_DATA_ITEM));
                dataItems[iIndex].iFieldType = FieldTypeGeneral;
                dataItems[iIndex].iFieldSubType = GeneralNote;
                dataItems[iIndex].pCustomData = Marshal.StringToCoTaskMemUni(strNote);
                iIndex++;
            }

            int charLength = iCount * Marshal.SizeOf(typeof(CA_DATA_ITEM));
            CA_DATA_ITEM* ptr = (CA_DATA_ITEM*)Marshal.AllocCoTaskMem(charLength);
            CA_DATA_ITEM* start = ptr;
            // Copies the managed array element by element into the unmanaged block; zeroed slots
            // carry a zero pCustomData, which FreeCADataItems skips.
            for (int i = 0; i < iCount; i++)
            {
                *ptr = dataItems[i];
                ptr++;
            }

            return (IntPtr)start;
        }

        /// <summary>
        /// Frees the payload of each of count items, then the array itself; a zero array pointer
        /// does nothing.
        /// </summary>
        private unsafe static void FreeCADataItems(IntPtr pfields, int count)
        {
            CA_DATA_ITEM* pdata = (CA_DATA_ITEM*)pfields;

            if (pdata != null)
            {
                for (int index = 0; index < count; index++)
                {
                    IntPtr pBuffer = pdata->pCustomData;
                    if (pBuffer != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(pBuffer);
                    }

                    pdata++;
                }

                Marshal.FreeCoTaskMem(pfields);
            }
        }

        /// <summary>
        /// Releases the four item arrays of a contact using its stored counts; each pointer must be
        /// zero or a CoTaskMem block laid out like GetContactGeneralBuffer's result.
        /// </summary>
        public static void FreeContactWriteBuffers(ref CA_DATA_CONTACT dataContact)
        {
            FreeCADataItems(dataContact.pPIFields, dataContact.bPICount);
            FreeCADataItems(dataContact.pAddressFields, dataContact.bAddressCount);
            FreeCADataItems(dataContact.pGeneralFields, dataContact.bGeneralCount);
            FreeCADataItems(dataContact.pNumberFields, dataContact.bNumberCount);
        }

        /// <summary>
        /// Check if the date is empty.
        /// </summary>
        /// <param name="pimDate"></param>
        /// <returns></returns>
        public static bool IsEmptyPIMDate(CA_DATA_DATE pimDate)
        {
            // A date counts as empty when every field except iSize is zero, so a zeroed struct is
            // treated as no date.
            if (pimDate.bDay == 0 &&
                pimDate.lTimeZoneBias == 0 &&
                pimDate.bHour == 0 &&
                pimDate.bMinute == 0 &&
                pimDate.bMonth == 0 &&
                pimDate.bSecond == 0 &&
                pimDate.lBias == 0 &&
                pimDate.wYear == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the fields as a UTC time and returns it in local time. An empty date gives
        /// default(DateTime), and out-of-range fields make the DateTime constructor throw.
        /// </summary>
        public static DateTime ConvertPIMDataDate(CA_DATA_DATE pimDate)
        {
            if (IsEmptyPIMDate(pimDate))
            {
                return new DateTime();
            }

            DateTime dt = new DateTime(Convert.ToInt32(pimDate.wYear), pimDate.bMonth, pimDate.bDay, pimDate.bHour, pimDate.bMinute, pimDate.bSecond, DateTimeKind.Utc);
            dt = dt.ToLocalTime();
            return dt;
        }

        /// <summary>
        /// Unlike ConvertDateTime2CADataDate, this stores the local clock time as is and leaves
        /// lTimeZoneBias and lBias unchanged.
        /// </summary>
        public static void GetCurrentPIMDate(ref CA_DATA_DATE pimDate)
        {
            DateTime dt = DateTime.Now;
            pimDate.iSize = Marshal.SizeOf(pimDate);
            pimDate.wYear = (ushort)dt.Year;
            pimDate.bMonth = (byte)dt.Month;
            pimDate.bDay = (byte)dt.Day;
            pimDate.bHour = (byte)dt.Hour;
            pimDate.bMinute = (byte)dt.Minute;
            pimDate.bSecond = (byte)dt.Second;
        }

        /// <summary>
        /// The caller must know from the item's field type that pCustomData holds a Unicode string.
        /// The structure readers below follow the same rule, copying the pointed-to memory into a
        /// managed struct of the requested type.
        /// </summary>
        public static string GetStringFromPIMData(CA_DATA_ITEM pimData)
        {
            return Marshal.PtrToStringUni(pimData.pCustomData);
        }

        public static CA_DATA_PICTURE GetPictureFromPIMData(CA_DATA_ITEM pimData)
        {
            return (CA_DATA_PICTURE)Marshal.PtrToStructure(pimData.pCustomData, typeof(CA_DATA_PICTURE));
        }

        public static CA_DATA_DATE GetDateFromPIMData(CA_DATA_ITEM pimData)
        {
            return (CA_DATA_DATE)Marshal.PtrToStructure(pimData.pCustomData, typeof(CA_DATA_DATE));
        }

        public static CA_DATA_POSTAL_ADDRESS GetAddressFromPIMData(CA_DATA_ITEM pimData)
        {
            CA_DATA_POSTAL_ADDRESS pimAddr = (CA_DATA_POSTAL_ADDRESS)Marshal.PtrToStructure(pimData.pCustomData, typeof(CA_DATA_POSTAL_ADDRESS));
            return pimAddr;
        }

        /// <summary>
        /// Same layout as GetContactGeneralBuffer but with up to two event items: a non-empty
        /// description takes the first free slot and a non-empty location the next. Example: with
        /// an empty description, a location set and iCount 2, the location lands at index 0 and
        /// index 1 stays zeroed. iCount must be at least the number of non-empty strings.
        /// </summary>
        public unsafe static IntPtr GetMeetingDescriptionLocationBuffer(string strDescription, string strLocation, int iCount)
        {
            CA_DATA_ITEM[] dataItems = new CA_DATA_ITEM[iCount];

            int iIndex = 0;
            if (!string.IsNullOrEmpty(strDescription))
            {
                dataItems[iIndex].iSize = Marshal.SizeOf(typeof(CA_DATA_ITEM));
                dataItems[iIndex].iFieldType = FieldTypeEvent;
                dataItems[iIndex].iFieldSubType = EventNote;
                dataItems[iIndex].pCustomData = Marshal.StringToCoTaskMemUni(strDescription);
                iIndex++;
            }
            if (!string.IsNullOrEmpty(strLocation))
            {
                dataItems[iIndex].iSize = Marshal.SizeOf(typeof(CA_DATA_ITEM));
                dataItems[iIndex].iFieldType = FieldTypeEvent;
                dataItems[iIndex].iFieldSubType = EventLocation;
                dataItems[iIndex].pCustomData = Marshal.StringToCoTaskMemUni(strLocation);
                iIndex++;
            }

            int charLength = iCount * Marshal.SizeOf(typeof(CA_DATA_ITEM));
            CA_DATA_ITEM* ptr = (CA_DATA_ITEM*)Marshal.AllocCoTaskMem(charLength);
            CA_DATA_ITEM* start = ptr;
            for (int i = 0; i < iCount; i++)
            {
                *ptr = dataItems[i];
                ptr++;
            }

            return (IntPtr)start;
        }

        /// <summary>
        /// Builds a contiguous CoTaskMem array with one CA_DATA_ADDRESS per number. Each entry
        /// holds its own Unicode CoTaskMem copy of the number, the struct size and the notify flag.
        /// </summary>
        public unsafe static IntPtr GetSMSAddressBufferFromNumbers(string[] numbers)
        {
            int icaAddressSize = Marshal.SizeOf(typeof(CA_DATA_ADDRESS));
            CA_DATA_ADDRESS* ptr = (CA_DATA_ADDRESS*)Marshal.AllocCoTaskMem(numbers.Length * icaAddressSize);
            CA_DATA_ADDRESS* start = ptr;
            for (int i = 0; i < numbers.Length; i++)
            {
                ptr->iSize = icaAddressSize;
                ptr->iAddressInfo = AddressSendRequestNotified;
                ptr->pstrAddress = Marshal.StringToCoTaskMemUni(numbers[i]);
                ptr++;
            }

            return (IntPtr)start;
        }
        #endregion
    }
}
