/*
 * Parses binary call records into CalllogRecord objects. BaseLoadBlock.ParseBlock reads a fixed
 * record header at an offset and returns the offset after it; each derived block calls it first,
 * then reads tagged fields, each a 2-byte length, a 1-byte tag and that many bytes, until a bad
 * length, the end of the array or the record's total length. The two derived blocks map different
 * tags to call type, duration, time, name and number, and Data hands back the resulting record as
 * T.
 */
using System;
using System.Text;
using ZALRELIN.Device.WinPhone.Serialization;
using System.Diagnostics;

namespace ZALRELIN.Device.WinPhone
{
     class DataBlock
     {
         public DataBlock()
         {
         }
     }

     class BaseLoadBlock<T>
     {
         protected virtual short DatabaseID
         {
             get
             {
                 return dataBaseID;
             }
         }
         protected virtual int TotalRecordLength
         {
             get
             {
                 return totalRecordLength;
             }
         }
         protected virtual byte DatabaseVersionrecode
         {
             get
             {
                 return databaseVersionrecode;
             }
         }
         protected virtual short DatabaseRecordHandle
         {
             get
             {
                 return databaseRecordHandle;
             }
         }
         protected virtual int DatabaseRecordUniqueID
         {
             get
             {
                 return databaseRecordUniqueID;
             }
         }
         public String DatabaseName
         {
             get
             {
                 return databaseName;
             }
         }
         /// <summary>
         /// Milliseconds from 1970-01-01 to 9999-12-12, used as an upper bound so adding a
         /// timestamp to the 1970 start date stays inside DateTime's range.
         /// </summary>
         public long MaxTimeSpan
         {
             get
             {
                 return (long) (new DateTime(9999, 12, 12) - new DateTime(1970, 1, 1)).TotalMilliseconds;
             }
         }

         public BaseLoadBlock(string databaseName)
         {
             this.databaseName = databaseName;
         }

         /// <summary>
         /// Reads the header with BitConverter in the machine's byte order: a 2-byte database id,
         /// six more bytes skipped when that id is negative, a 4-byte total length, one version
         /// byte, a 2-byte handle and a 4-byte unique id. From start 0 it returns 13, or 19 for a
         /// negative id; input too short makes BitConverter throw.
         /// </summary>
         public virtual int ParseBlock(byte[] datas, int start)
         {
             dataBaseID = BitConverter.ToInt16(datas, start);
             start += 2;
             if (dataBaseID < 0)
             {
                 start += 6;
             }
             totalRecordLength = BitConverter.ToInt32(datas, start);
             start += 4;
             databaseVersionrecode = datas[start];
             start++;
             databaseRecordHandle = BitConverter.ToInt16(datas, start);
             start += 2;
             databaseRecordUniqueID = BitConverter.ToInt32(datas, start);
             start += 4;
             return start;
         }

         internal virtual T Data
         {
             get
             {
                 return default(T);
             }
         }

         private short dataBaseID;
         private int totalRecordLength;
         private byte databaseVersionrecode;
         private short databaseRecordHandle;
         private int databaseRecordUniqueID;
         private string databaseName;
     }

     /// <summary>
     /// Reads call-log records for a named database; the call type field is only read when that
     /// name is exactly Phone Call Logs.
     /// </summary>
     class LoadCallLogBlock<T> : BaseLoadBlock<T> where T : class
     {
         public LoadCallLogBlock(string dbName)
             : base(dbName)
         {
         }

         public override int ParseBlock(byte[] datas, int start)
         {
             try
             {
                 start = base.ParseBlock(datas, start);
                 short len = 0;
                 // index counts bytes from 7 and grows by 3 plus len per field, and parsing ends
                 // once it reaches TotalRecordLength. With TotalRecordLength 30 and four fields of
                 // len 4, index goes 7, 14, 21, 28, 35 and the loop stops after the fourth field.
                 int index = 7;
                 string name = "";
                 string number = "";
                 int duration = 0;
                 CallType callType = CallType.Unknown;
                 DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
                 while (index > 0)
                 {
                     len = BitConverter.ToInt16(datas, start);
                     start += 2;
                     byte field = datas[start];
                     start++;

                     // A zero or negative length, or one running past the array, ends the fields;
                     // that field's three header bytes are already consumed, so start points past
                     // them.
                     if (start + len > datas.Length || len <= 0)
                     {
                         break;
                     }

                     switch (field)
                     {
                         case 2:
                             if (DatabaseName == "Phone Call Logs")
                             {
                                 // Byte 0 maps to In, 1 and 2 both to Out, 3 to Rejected; any
                                 // other value leaves Unknown.
                                 switch (datas[start])
                                 {
                                     case 0:
                                         callType = (CallType.In);
                                         break;
                                     case 1:
                                         callType = (CallType.Out);
                                         break;
                                     case 2:
                                         callType = (CallType.Out);
                                         break;
                                     case 3:
                                         callType = (CallType.Rejected);
                                         break;
                                 }
                             }
                             break;

                         case 3:
                             duration = BitConverter.ToInt32(datas, start);
                             break;

                         case 4:
                             long time = BitConverter.ToInt64(datas, start);
                             // Timestamps at or above MaxTimeSpan are ignored and the date stays
                             // at 1970-01-01. The date has Unspecified kind, so ToLocalTime treats
                             // it as UTC.
                             if (MaxTimeSpan > time)
                             {
                                 date = date.AddMilliseconds(time).ToLocalTime();
                             }
                             break;
                         case 12:
                             name = Encoding.UTF8.GetString(datas, start, len);
                             break;
                         case 31:
                         case 159:
                             number = Encoding.UTF8.GetString(datas, start, len);
                             break;
                     }

                     start += len;
                     index += 3 + len;

                     if (index >= TotalRecordLength)
                     {
                         break;
                     }
                 }

                 // The record is built from whatever fields were found; absent ones keep their
                 // defaults of empty strings, zero or Unknown, and trailing NUL characters are
                 // trimmed from the number.
                 callLog = new InnerCallLog(callType, number.Trim('\0'), duration, date, name);
                 return start;
             }
             catch (Exception ex)
             {
                 // Any exception, such as reading past the array, is traced and the offset reached
                 // so far is returned.
                 Trace.WriteLine("wp Parse BBB CallLog error:" + ex.Message);
                 return start;
             }
         }

         /// <summary>
         /// Returns the inner CalllogRecord as T, which is null when that record cannot be cast to
         /// T.
         /// </summary>
         internal override T Data
         {
             get
             {
                 return callLog.Record as T;
             }
         }

         private InnerCallLog callLog;
     }


     /// <summary>
     /// Reads call-history records with its own tag layout: 4 call type, 2 duration, 3 time, 5
     /// name, 10 or 138 number, with tags 6 to 9 skipped.
     /// </summary>
     class LoadCallHistoryBlock<T> : BaseLoadBlock<T> where T : class
     {
         public LoadCallHistoryBlock(string databaseName)
             : base(databaseName)
         {
         }

         public override int ParseBlock(byte[] datas, int start)
         {
             try
             {
                 start = base.ParseBlock(datas, start);
                 short len = 0;
                 int index = 7;
                 int fieldNumber = 0;
                 string name = "";
                 string number = "";
                 int duration = 0;
                 CallType callType = CallType.Unknown;
                 DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
                 while (index > 0)
                 {
                     fieldNumber++;
                     len = BitConverter.ToInt16(datas, start);
                     start += 2;
                     byte field = datas[start];
                     start++;
                     if (start + len > datas.Length || len <= 0)
                     {
                         break;
                     }

                     switch (field)
                     {
                         case 4:
                             // Here 0 is In, 1 Out and 2 Rejected; other values leave Unknown.
                             switch (datas[start])
                             {
                                 case 0:
                                     callType = (CallType.In);
                                     break;
                                 case 1:
                                     callType = (CallType.Out);
                                     break;
                                 case 2:
                                     callType = (CallType.Rejected);
                                     break;
                             }
                             break;
                         case 2:
                             duration = BitConverter.ToInt32(datas, start);
                             break;
                         case 3:
                             //时间的单位是ms
                             long time = BitConverter.ToInt64(datas, start);
                             // Unlike the call-log block, the time is not checked against
                             // MaxTimeSpan, so an out-of-range value throws and lands in the
                             // catch.
                             date = date.AddMilliseconds(time).ToLocalTime();
                             break;
                         case 5:
                             name = Encoding.UTF8.GetString(datas, start, len);
                             break;
                         case 10:
                             // Tag 10 builds the number one byte per character, while tag 138
                             // decodes the bytes as UTF-8.
                             for (int i = 0; i < len; i++)
                             {
                                 number += ((char)datas[start + i]).ToString();
                             }
                             break;
                         case 138:
                             number = Encoding.UTF8.GetString(datas, start, len);
                             break;
                         case 6:   //not use                         
                             break;
                         case 7:   //not use
                             break;
                         case 8:   //not use
                             break;
                         case 9:   //not use
                             break;
                     }
                     start += len;
                     index += 3 + len;

                     if (index >= TotalRecordLength)
                     {
                         fieldNumber = 0;
                         break;
                     }
                 }
                 callLog = new InnerCallLog(callType, number.Trim('\0'), duration, date, name);
                 return start;
             }
             catch (Exception ex)
             {
                 Trace.WriteLine("wp Parse BBB Contact error:" + ex.Message);
                 return start;
             }
         }

         internal override T Data
         {
             get
             {
                 return callLog.Record as T;
             }
         }

         private InnerCallLog callLog;
     }

     /// <summary>
     /// Takes the parsed values and stores them in a separate CalllogRecord exposed as Record; the
     /// blocks hand out that inner record, not this object.
     /// </summary>
     class InnerCallLog : CalllogRecord
     {
         private CalllogRecord record;

         public InnerCallLog(CallType status, String number, int duration, DateTime date, String name)
         {
             this.record = new CalllogRecord();
             this.record.Time = date;
             this.record.Number = number.Trim('\0');
             this.record.ContactName = name;
             this.record.Duration = duration;
             this.record.CallType = status;
         }
         public CalllogRecord Record { get { return record;} }
     }
}
