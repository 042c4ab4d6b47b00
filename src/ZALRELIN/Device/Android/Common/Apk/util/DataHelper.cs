/*
 * Reads little-endian binary data from a Stream. ExtDataInput reads 16- and 32-bit values, byte
 * arrays and UTF-16 strings, and checks expected values. It keeps a running count of consumed
 * bytes in m_position and throws IOException when the stream ends early or a checked value
 * differs. Duo is a plain pair of two values. TypedValue turns a type code and its data into text
 * for reference and integer types.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Common.Apk.util
{
    /// <summary>
    /// Mutable pair: the constructor sets the public fields m1 and m2, and callers can change them
    /// afterward.
    /// </summary>
    public class Duo<T1, T2>
    {
        public T1 m1;
        public T2 m2;

        public Duo(T1 t1, T2 t2)
        {
            m1 = t1;
            m2 = t2;
        }
    }


    public class ExtDataInput
    {
        private const int C_Int_Len = 4;
        /// <summary>
        /// Count of bytes consumed by readShort, readInt, skipBytes and readFully; Reset sets it
        /// back to 0.
        /// </summary>
        private int m_position;
        private System.IO.Stream m_stream;

        internal ExtDataInput(System.IO.Stream stream)
        {
            this.Reset(stream);
        }

        internal void Close()
        {
            // An IOException from closing is swallowed and Reset still runs, so afterwards
            // m_stream is null until a later Reset supplies a new stream.
            if (m_stream != null)
            {
                try
                {
                    m_stream.Close();
                }
                catch (System.IO.IOException)
                {
                }
                this.Reset(null);
            }
        }

        public virtual void skipCheckByte(byte expected)
        {
            // The byte is consumed whether or not it matches; a mismatch throws IOException
            // showing both values in hex.
            byte actual = this.readByte();
            if (actual != expected)
            {
                throw new System.IO.IOException(
                    string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}",new object[] {Convert.ToByte(expected), Convert.ToByte(actual)}));
            }
        }

        public void skipCheckShort(short expected)
        {
            short actual = this.readShort();

            if (actual != expected)
            {
                throw new System.IO.IOException(
                    string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}", Convert.ToInt16(expected), Convert.ToInt16(actual)));

            }
        }

        public void skipCheckInt(int expected)
        {
            int actual = this.readInt();

            if (actual != expected)
            {
                throw new System.IO.IOException(
                    string.Format("Expected: 0x{0:x8}, got: 0x{1:x8}", Convert.ToInt32(expected), Convert.ToInt32(actual)));
            }
        }

        internal byte readByte()
        {
            // End of stream (-1 from ReadByte) becomes an IOException.
            int retval = m_stream.ReadByte();

            if (retval == -1)
            {
                throw new System.IO.IOException("read 1L is end.");
            }

            return (byte)retval;
        }

        internal bool readShort(out short rShort)
        {
            int tempValue = 0;
            short rShortTemp = (short)tempValue;

            rShort = (short)tempValue;
            int rShortValue = rShortTemp;
            int rByteShift = 0;
            // Little-endian: the first byte is the low one, so bytes 0x34 then 0x12 give 0x1234.
            // At end of stream the method returns false, rShort stays 0, and m_position still
            // counts any byte already read.
            for (int i = 0; i < 2; ++i)
            {
                int readeTemp = m_stream.ReadByte();
                if (readeTemp == -1)
                {
                    return false;
                }
                m_position++;
                rByteShift = i * 8;

                rShortValue = rShortValue | (readeTemp << rByteShift);
            }
            // The cast keeps the low 16 bits, so bytes 0xFF, 0xFF give -1.
            rShort = (short)rShortValue;
            return true;
        }

        internal short readShort()
        {
            short rShort;
            bool result = readShort(out rShort);
            if (result == false)
            {
                throw new System.IO.IOException("read 2L is end.");
            }
            return rShort;
        }

        internal int readInt()
        {
            int rInt = 0;
            int rByteShift = 0;
            // Same little-endian order over four bytes: 0x78, 0x56, 0x34, 0x12 give 0x12345678,
            // and a fourth byte of 0x80 or above sets the sign bit.
            for (int i = 0; i < 4; ++i)
            {
                int readeTemp = m_stream.ReadByte();
                if (readeTemp == -1)
                {
                    throw new System.IO.IOException("read 4L is end.");
                }
                m_position++;
                rByteShift = i * 8;

                rInt = rInt | (readeTemp << rByteShift);


            }

            return rInt;
        }

        internal int[] readIntArray(int length)
        {
            // A length of 0 returns an empty array; a negative length throws OverflowException
            // from the allocation before anything is read.
            int[] rArray = new int[length];
            for (int i = 0; i < length; ++i)
            {
                rArray[i] = readInt();
            }
            return rArray;
        }

        internal void Reset(System.IO.Stream stream)
        {
            // Does not close the previous stream; the constructor and Close both rely on it only
            // to swap the stream and zero the position.
            m_stream = stream;
            m_position = 0;
        }

        internal void skipInt()
        {
            skipBytes(C_Int_Len);
        }

        internal void skipBytes(int len)
        {
            int total = 0;
            // Reads byte by byte and adds what was actually read to m_position, then throws
            // IOException if the stream ended before len bytes.
            for (int i = 0; i < len; ++i)
            {
                int retval = m_stream.ReadByte();
                if (retval == -1)
                {
                    break;
                }
                total++;
            }
            m_position += total;
            if (len != total)
            {
                throw new System.IO.IOException();
            }
        }

        public void readFully(byte[] arrayOfByte)
        {
            this.readFully(arrayOfByte, 0, arrayOfByte.Length);
        }

        public void readFully(byte[] arrayOfByte, int offset, int count)
        {
            // A negative count throws before anything is read.
            if (count < 0)
            {
                throw new System.IndexOutOfRangeException();
            }
            // Reads repeat until count bytes are filled. A return of 0, including when count is 0,
            // throws.
            int total = 0;
            do
            {
                int TempStream = m_stream.Read(arrayOfByte, offset + total, count - total);
                if (TempStream <= 0)
                {
                    throw new System.IO.IOException();
                }

                total += TempStream;
                m_position += TempStream;
            } while (total < count);
        }

        public string readNulEndedString(int length, bool _fixed)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(16);

            // Reads up to length UTF-16 units and stops at a 0 unit. With _fixed, the rest of the
            // field is skipped: for length 5 and units 'a', 'b', 0, three units are read, length
            // is 2 at the break, and 4 more bytes are skipped, 10 bytes in all. Without a
            // terminator, length ends at -1 and nothing is skipped.
            while (length-- != 0)
            {
                short s = readShort();
                if (s == 0)
                {
                    break;
                }
                sb.Append((char)s);
            }

            if (_fixed && length > 0)
            {
                skipBytes(length * 2);
            }

            return sb.ToString();
        }
    }


    public class TypedValue
    {
        public const int TYPE_REFERENCE = 1;

        public const int TYPE_STRING = 3;

        public const int TYPE_FIRST_INT = 16;

        public const int TYPE_LAST_INT = 31;

        public static string coerceToString(int type, int data)
        {
            // A reference becomes "@" plus the decimal data, so type 1 with data 42 gives "@42".
            // Types 16 through 31 give only the decimal data. Any other type, TYPE_STRING
            // included, gives null.
            if (type == TYPE_REFERENCE)
            {
                return "@" + data;
            }

            if (type >= TYPE_FIRST_INT && type <= TYPE_LAST_INT)
            {
                return data.ToString();
            }

            return null;
        }
    }
}
