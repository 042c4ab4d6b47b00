/*
 * Builds the byte body of a serialized mutable attributed string that holds one text run, headed
 * by the "streamtyped" marker. Strings queued through Add supply the text. SaveAttributeBody
 * writes a fixed sequence of class-name strings with constant byte runs between them, and
 * GetAttributeBody runs it against a memory stream to return the bytes. Every string goes through
 * WriteString, which puts its UTF-8 byte count in front using one of WriteLength's one-, three- or
 * five-byte forms. Only the first queued string is written, so Add must be called at least once
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRELIN.Device.IOS
{
    public class NSArchiver
    {
        /// <summary>
        /// BinaryWriter writes little-endian, which is why this value comes out as the byte order
        /// noted beside it.
        /// </summary>
        const ushort magic = 0x0B04; // [0x04,0x0b]
        /// <summary>
        /// Two-byte footer that SaveAttributeBody writes last.
        /// </summary>
        const ushort lead = 0x8686;
        const string streamtyped = "streamtyped";

        /// <summary>
        /// Byte runs written verbatim between the class-name strings, each named by its length;
        /// SaveAttributeBody depends on both their contents and their order.
        /// </summary>
        static readonly byte[] space9 = new byte[] { 0x81, 0xE8, 0x03, 0x84, 0x01, 0x40, 0x84, 0x84, 0x84 };
        static readonly byte[] space3 = new byte[] { 0x00, 0x84, 0x84 };
        static readonly byte[] space6 = new byte[] { 0x00, 0x85, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space5 = new byte[] { 0x01, 0x95, 0x84, 0x01, 0x2B };
        static readonly byte[] space5_2 = new byte[] { 0x86, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space6_2 = new byte[] { 0x86, 0x84, 0x02, 0x69, 0x49, 0x01 };
        static readonly byte[] space4 = new byte[] { 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space10 = new byte[] { 0x00, 0x85, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space10_2 = new byte[] { 0x00, 0x95, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x98, 0x98 };
        static readonly byte[] space10_3 = new byte[] { 0x00, 0x95, 0x84, 0x01, 0x2A, 0x84, 0x9B, 0x9B, 0x00, 0x86 };


        /// <summary>
        /// Text runs queued by Add. SaveAttributeBody reads only index 0, so an empty list makes it
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        List<string> strings = new List<string>();

        public NSArchiver()
        {

        }
        public void Add(string value)
        {
            this.strings.Add(value);
        }
        public void SaveAttributeBody(System.IO.Stream stream)
        {
            // The writer is never disposed here, so the caller's stream is left open after saving.
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream, new System.Text.UTF8Encoding(false));
            writer.Write(magic);//[0x04,0x0b] 
            writer.Write(System.Text.Encoding.UTF8.GetBytes(streamtyped));
            writer.Write(NSArchiver.space9);
            WriteString(writer, "NSMutableAttributedString");
            writer.Write(NSArchiver.space3);
            WriteString(writer, "NSAttributedString");
            writer.Write(NSArchiver.space3);//00 84 84
            WriteString(writer, "NSObject");
            writer.Write(NSArchiver.space6);
            WriteString(writer, "NSMutableString");
            writer.Write(NSArchiver.space3);
            WriteString(writer, "NSString");
            writer.Write(NSArchiver.space5);
            // The text run is written as length-prefixed UTF-8, like the class names around it.
            WriteString(writer, strings[0]);
            writer.Write(NSArchiver.space6_2);
            // This length is the string's UTF-16 character count, not the UTF-8 byte count written
            // for it above: "é" is prefixed with 2 at the line above but gives 1 here.
            WriteLength(writer, this.strings[0].Length);
            writer.Write(NSArchiver.space4);
            WriteString(writer, "NSDictionary");
            writer.Write(NSArchiver.space10_2);
            WriteString(writer, "__kIMMessagePartAttributeName");
            writer.Write(NSArchiver.space5_2);
            WriteString(writer, "NSNumber");
            writer.Write(NSArchiver.space3);
            WriteString(writer, "NSValue");
            writer.Write(NSArchiver.space10_3);
            // The footer closes the body; nothing follows it.
            writer.Write(lead);
        }

        /// <summary>
        /// The length of the string does not follow convention. Use longer approach for now
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        void WriteLength(System.IO.BinaryWriter writer, int value)
        {
            // Example: 100 is written as the single byte 0x64, 300 as 0x81 then 0x2C 0x01, and
            // 40000 as 0x82 then four little-endian bytes. The single-byte form only covers 0 to
            // 127, so it never produces the 0x81 or 0x82 markers.
            if (value > 32767)
            {
                writer.Write((byte)0x82);
                writer.Write((UInt32)value);
            }
            else if (value > 127)
            {
                writer.Write((byte)0x81);
                writer.Write((UInt16)value);
            }
            else
            {
               writer.Write((byte)value);
            }
        }
        /// <summary>
        /// Append a string in a specific format which length info is prepend in the string body.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public void WriteString(System.IO.BinaryWriter writer, string value)
        {
            // The prefix is the encoded byte count, so multibyte characters lengthen it.
            byte[] content = System.Text.Encoding.UTF8.GetBytes(value);
            this.WriteLength(writer, content.Length);
            writer.Write(content);
        }

        public byte[] GetAttributeBody
        {
            get
            {
                // Each read of the property serializes again from scratch, and ToArray returns a
                // new copy of the written bytes.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    this.SaveAttributeBody(stream);
                    return stream.ToArray();
                }
            }
        }

    }
}
