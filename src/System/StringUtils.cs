using System.Globalization;
using System.Text.RegularExpressions;

namespace System
{
	/// <summary>
	/// String helpers that take null without throwing.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>Lower-cases with the invariant culture; null stays null.</summary>
		public static string SafeToLower(this string value)
		{
			return value == null ? null : value.ToLower(CultureInfo.InvariantCulture);
		}

		/// <summary>Upper-cases with the invariant culture; null stays null.</summary>
		public static string SafeToUpper(this string value)
		{
			return value == null ? null : value.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>The text without the prefix when it starts with it (ordinal); null stays null.</summary>
		public static string RemoveStart(this string value, string prefix)
		{
			if (value == null || string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, StringComparison.Ordinal))
				return value;
			return value.Substring(prefix.Length);
		}

		/// <summary>The bytes written as hex digits in the text ("0a1B" gives 0x0A, 0x1B); null for null.</summary>
		public static byte[] ToBinHex(this string hex)
		{
			if (hex == null)
				return null;
			if (hex.Length % 2 != 0)
				throw new FormatException("A hex string has an even number of digits.");
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return bytes;
		}

		/// <summary>Replaces every literal occurrence of each of <paramref name="oldValues"/>; null stays null.</summary>
		public static string SafeReplace(string value, string[] oldValues, string newValue)
		{
			if (string.IsNullOrEmpty(value) || oldValues == null)
				return value;
			foreach (string oldValue in oldValues)
			{
				if (!string.IsNullOrEmpty(oldValue))
					value = value.Replace(oldValue, newValue ?? string.Empty);
			}
			return value;
		}

		/// <summary>Replaces what the regular expression <paramref name="pattern"/> matches, e.g. " +" for runs of spaces; null stays null.</summary>
		public static string SafeReplace(string value, string pattern, string replacement)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(pattern))
				return value;
			return Regex.Replace(value, pattern, replacement ?? string.Empty);
		}

		public static bool IsNullOrWhiteSpace(string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		/// <summary>The string with its first character upper-cased (invariant culture).</summary>
		public static string UpperFirstChar(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			return char.ToUpper(value[0], CultureInfo.InvariantCulture) + value.Substring(1);
		}

		/// <summary>
		/// Cuts the string to at most <paramref name="length"/> characters, adding "..." after a cut
		/// when <paramref name="ellipsis"/> is set; null stays null.
		/// </summary>
		public static string TrimLength(string value, int length, bool ellipsis)
		{
			if (value == null || value.Length <= length)
				return value;
			string head = value.Substring(0, Math.Max(0, length));
			return ellipsis ? head + "..." : head;
		}

		/// <summary>The same cut as <see cref="TrimLength"/>; the name callers use for phone serial numbers in the log.</summary>
		public static string AndroidTrimLength(this string value, int length, bool ellipsis)
		{
			return TrimLength(value, length, ellipsis);
		}

		/// <summary>True when both are null, or both hold the same strings in the same order.</summary>
		public static bool StringArrayEquals(string[] a, string[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (!string.Equals(a[i], b[i], StringComparison.Ordinal))
					return false;
			}
			return true;
		}

		/// <summary>The string's characters followed by a terminating '\0', as native wide-char fields take them; null gives a lone '\0'.</summary>
		public static void ToWCharArray(string value, out char[] chars)
		{
			if (value == null)
				value = string.Empty;
			chars = new char[value.Length + 1];
			value.CopyTo(0, chars, 0, value.Length);
		}
	}
}
