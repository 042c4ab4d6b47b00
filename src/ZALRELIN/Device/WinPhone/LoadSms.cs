/*
 * Parses one SMS record from a byte buffer into an InnerSMSRecord wrapping a MsgItemRecord. Fixed
 * offsets from the start of the record body give the timestamp, the send state and the text
 * encoding. The remaining bytes are a sequence of children, each a 2-byte length, a 1-byte type
 * and a payload, from which numbers, the session id and the message text are taken. The record
 * instance created in the constructor is filled by ParseBlock and exposed through Data.
 */
using System;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;
using System.Diagnostics;

namespace ZALRELIN.Device.WinPhone
{
    class SMSLoadBlock<T> : BaseLoadBlock<T>
        where T : class
    {
        private InnerSMSRecord record;
        public SMSLoadBlock(string dbName)
            : base(dbName)
        {
            this.record = new InnerSMSRecord();
        }

        public override int ParseBlock(byte[] datas, int start)
        {
            try
            {
                start = base.ParseBlock(datas, start);
                // Stops early when the base header gives no record length or the buffer is too
                // short for the fixed fields.
                if (TotalRecordLength <= 0 || start + 16 > datas.Length)
                    return start;
                int recordlength = 7;
                int subIndex = 0;
                int recordStart = start;
                // Milliseconds since 1970-01-01 are applied only when positive and no greater than
                // MaxTimeSpan; otherwise the time stays at the epoch. Because the DateTime has
                // unspecified kind, ToLocalTime treats it as UTC.
                Int64 milliSecond = BitConverter.ToInt64(datas, recordStart + 16);
                DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
                if (MaxTimeSpan >= milliSecond && milliSecond > 0)
                {
                    date = date.AddMilliseconds(milliSecond);
                }
                record.Record.Time = date.ToLocalTime();
                Int16 childLength = 0;
                byte smsType = datas[recordStart + 4];
                // The byte at offset 4 selects the send state; for 0x60, 0x70 and 0x78 the byte at
                // offset 11 decides, 1 meaning Sent and 0x7f Failed, and any other value leaves
                // the state unchanged.
                switch (smsType)
                {
                    case 0:
                    case 0x10:
                    case 0x18:
                    case 0x20:
                    case 0x30:
                    case 0x38:
                    case 0xE0:
                    case 0xF8:
                        this.record.Record.SendState = SmsSendState.Sent;
                        break;
                    case 0x60:
                    case 0x70:
                    case 0x78:
                        if (datas[recordStart + 11] == 1)
                        {
                            this.record.Record.SendState = SmsSendState.Sent;
                        }
                        else if (datas[recordStart + 11] == 0x7f)
                        {
                            this.record.Record.SendState = SmsSendState.Failed;
                        }
                        break;
                    default:
                        this.record.Record.SendState = SmsSendState.Sent;
                        break;
                }
                // Checked after the switch so a 1 at offset 3 marks the message Pending whatever
                // the type byte said.
                if (datas[recordStart + 3] == 1)
                {
                    this.record.Record.SendState = SmsSendState.Pending;
                }
                // The condition stays true because recordlength only grows from 7; the loop exits
                // through the breaks, once the children reach TotalRecordLength or a child would
                // run past the buffer.
                while (recordlength > 0)
                {
                    subIndex += 1;
                    childLength = BitConverter.ToInt16(datas, start);
                    start += 2;
                    byte propertyType = datas[start];
                    start++;
                    if (start + childLength <= datas.Length)
                    {
                        if (childLength > 0)
                        {
                            if (propertyType == 2)
                            {
                                byte[] numbers = new byte[childLength];
                                Array.Copy(datas, start, numbers, 0, childLength);
                                string nb = Encoding.UTF8.GetString(numbers).Trim('\0');
                                // Keeps only the text after the last inner null, so
                                // "\0abc\0+123\0" trims to "abc\0+123" and yields "+123"; each
                                // number gets a trailing comma, and the last comma is trimmed
                                // after the loop.
                                int lastStart = nb.LastIndexOf('\0');
                                if (lastStart > 0)
                                {
                                    if (lastStart + 1 < nb.Length)
                                    {
                                        nb = nb.Substring(lastStart + 1);
                                    }
                                }
                                record.Record.Number += (nb.Trim() + ",");
                            }
                            if (propertyType == 0x11)
                            {
                                this.record.SessionId = BitConverter.ToInt64(datas, start);
                            }
                            // A 2 at offset 0x20 marks the text as two bytes per character, high
                            // byte first: the pair 0x00 0x41 becomes 'A', with i stepping twice
                            // per pass; otherwise the text is decoded as UTF-8.
                            bool isUnicode = datas[recordStart + 0x20] == 2;
                            if (propertyType == 4)
                            {
                                byte[] content = new byte[childLength];
                                Array.Copy(datas, start, content, 0, childLength);
                                if (isUnicode)
                                {
                                    for (int i = 0; i < childLength; i++)
                                    {
                                        Int64 unicode = content[i++] * 0x100 + content[i];
                                        this.record.Record.Content += (char)unicode;
                                    }
                                }
                                else
                                {
                                    this.record.Record.Content = Encoding.UTF8.GetString(content);
                                }
                                this.record.Record.Content = this.record.Record.Content.Trim('\0');
                            }
                            start += childLength;
                            recordlength += 3 + childLength;
                            if (recordlength >= this.TotalRecordLength)
                            {
                                subIndex = 0;
                                break;
                            }
                        }
                        else
                        {
                            // A zero-length child only adds its 3 header bytes, as start is
                            // already past that header.
                            recordlength += 3;
                            if (recordlength >= this.TotalRecordLength)
                            {
                                subIndex = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                record.Record.Number = record.Record.Number.TrimEnd(new char[] { ',' });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("wp Parse BBB SMS error:" + ex.Message);
            }
            return start;
        }

        internal override T Data
        {
            get { return this.record as T; }
        }
    }

    /// <summary>
    /// Holds the parsed message together with the session id read from child type 0x11.
    /// </summary>
    class InnerSMSRecord
    {
        private MsgItemRecord msgItemRecord;

        public InnerSMSRecord()
        { }

        public MsgItemRecord Record
        {
            get
            {
                // The message is created on first access with the default SmsType and marked as
                // read, so every parsed message starts out read.
                if (this.msgItemRecord == null)
                {
                    this.msgItemRecord = new MsgItemRecord();
                    this.msgItemRecord.SmsType = default(SmsType);
                    this.msgItemRecord.Read = true;
                }
                return this.msgItemRecord;
            }
        }

        public long SessionId { get; set; }
    }
}
