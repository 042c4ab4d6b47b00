using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Comparisons and file-name helpers the transfer tasks share.
    /// </summary>
    public static class TransferUtils
    {
        /// <summary>
        /// The same text ignoring case; null and empty count as the same.
        /// </summary>
        public static bool SameText(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1))
            {
                return string.IsNullOrEmpty(text2);
            }
            return string.Equals(text1, text2, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// One text starts with the other, ignoring case (so "1 Main St" matches "1 Main St,
        /// Apt 2"); null and empty count as the same.
        /// </summary>
        public static bool SameTextStart(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1) || string.IsNullOrEmpty(text2))
            {
                return string.IsNullOrEmpty(text1) && string.IsNullOrEmpty(text2);
            }
            return text1.StartsWith(text2, StringComparison.CurrentCultureIgnoreCase)
                || text2.StartsWith(text1, StringComparison.CurrentCultureIgnoreCase);
        }

        private static readonly Regex NumberedName = new Regex(@"^(?<name>.*)\((?<number>\d+)\)$");

        /// <summary>
        /// The next free-looking name for a file whose name is taken: "a.jpg" gives "a(1).jpg",
        /// "a(1).jpg" gives "a(2).jpg".
        /// </summary>
        public static string AutoIncreaceFileName(string fileName)
        {
            if (fileName == null)
            {
                fileName = string.Empty;
            }
            string extension = Path.GetExtension(fileName);
            string name = fileName.Substring(0, fileName.Length - extension.Length);
            int number = 1;
            Match match = NumberedName.Match(name);
            if (match.Success)
            {
                int current;
                if (int.TryParse(match.Groups["number"].Value, out current) && current < int.MaxValue)
                {
                    name = match.Groups["name"].Value;
                    number = current + 1;
                }
            }
            return string.Format("{0}({1}){2}", name, number, extension);
        }

        /// <summary>
        /// Whether the file's extension is one of supportExtensions (without dots, any case); a
        /// destination that lists none, or lists "*", takes every file.
        /// </summary>
        public static bool IsSupportFile(string[] supportExtensions, string fileName)
        {
            if (supportExtensions == null || supportExtensions.Length == 0)
            {
                return true;
            }
            string extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            foreach (string supported in supportExtensions)
            {
                if (supported == "*" || string.Equals((supported ?? string.Empty).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
