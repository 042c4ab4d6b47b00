/*
 * Holds the constants and header layout for reading back the typedstream body that NSArchiver
 * writes, along with a reader that pulls length-prefixed strings out of a byte buffer into a list
 * exposed through Strings. ReadStrings advances a shared index by reference, so a caller can
 * continue parsing from where it stopped.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS
{
    public partial class NSUnarchiver
    {
        const ushort magic = 0x0B04; // [0x04,0x0b] document attribute dictionary
        const ushort lead = 0x8686;// document attribute dictionary footer
        const string streamtyped = "streamtyped";//document attribute dictionary streamtyped
        List<string> strings;

        /// <summary>
        /// Pack = 1 makes the 22 bytes of this struct line up exactly with the start of the body:
        /// two magic bytes, the 11-byte name, then nine bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal unsafe struct Header
        {
            public ushort magic;
            public fixed byte name[11];
            public fixed byte unknown1[9]; 
        }

        void ReadStrings(byte[] buffer, ref int index)
        {
            // Each record is five skipped bytes, one length byte, then that many UTF-8 bytes, so
            // this reader handles only the one-byte length form. The loop keeps going while at
            // least six bytes remain.
            while (index <= buffer.Length - 6)
            {
                index += 5; // skip 0x01 8X 01 2B 
                int len = buffer[index];
                index += 1;
                string str = System.Text.Encoding.UTF8.GetString(buffer, index, len);
                index += len;
                this.strings.Add(str);
            }
            // After the loop the index moves past two more bytes.
            index += 2; // 00 84
        }

        void ReadDictionary(byte[] buffer, ref int index)
        {

        }

        public IList<string> Strings
        {
            get
            {
                return this.strings;
            }
        }
    }
}
