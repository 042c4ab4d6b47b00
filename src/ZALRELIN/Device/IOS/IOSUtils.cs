/*
 * Produces random names and IDs from one shared generator: four-letter uppercase file names,
 * two-digit folder names prefixed with F, and 32- or 64-bit integers built from random bytes.
 */
using System;
using System.Text;

namespace ZALRELIN.Device.IOS
{
    internal static class IOSUtils
    {
        public static string GetRandomFileName()
        {
            StringBuilder sb = new StringBuilder(4);
            for (int i = 0; i < 4; ++i)
            {
                // The upper bound of Next is exclusive, so each letter is one of 'A' through 'Y'.
                sb.Append((char)(65 + random.Next(0, 25)));
            }
            return sb.ToString();
        }

        public static long GenerateRandomLongId()
        {
            Byte[] buffer = new Byte[8];
            random.NextBytes(buffer);
            return BitConverter.ToInt64(buffer, 0);
        }

        public static int GenerateRandomIntId()
        {
            Byte[] buffer = new Byte[4];
            random.NextBytes(buffer);
            return BitConverter.ToInt32(buffer, 0);
        }

        public static string GetRandomFolderName()
        {
            return string.Format("F{0:d2}", random.Next(0, 99));
        }

        public static string GetRandomMusicName(int rand)
        {
            // The modulo keeps the number below rand, e.g. draw 57 with rand 10 gives 7 and "F07".
            // A rand of zero throws DivideByZeroException.
            int num = random.Next(0, 99) % rand;
            return string.Format("F{0:d2}", num);
        }

        #region Private
        private static readonly Random random = new Random(Guid.NewGuid().GetHashCode());
        #endregion
    }
}
