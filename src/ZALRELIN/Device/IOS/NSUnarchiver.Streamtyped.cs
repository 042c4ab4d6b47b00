using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN.Device.IOS
{
    public partial class NSUnarchiver
    {
        /// <summary>
        /// Reads the strings of an archive in the "streamtyped" format (such as the attachment
        /// GUIDs a message keeps in its attachment info). Data that is null, too short or not in
        /// that format gives no strings; a damaged tail keeps the strings read before it.
        /// </summary>
        public unsafe NSUnarchiver(byte[] buffer)
        {
            this.strings = new List<string>();
            int headerSize = sizeof(Header);
            if (buffer == null || buffer.Length < headerSize)
            {
                return;
            }
            if (BitConverter.ToUInt16(buffer, 0) != magic
                || Encoding.ASCII.GetString(buffer, 2, streamtyped.Length) != streamtyped)
            {
                return;
            }
            int index = headerSize;
            try
            {
                this.ReadStrings(buffer, ref index);
            }
            catch (ArgumentException)
            {
            }
        }
    }
}
