using System;
using System.Text;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Phone number comparison in the way phones match callers to contacts: separators are ignored and,
	/// unless strict, two numbers match when their last digits agree (so "+1 555-123-4567" matches
	/// "5551234567").
	/// </summary>
	public static class PhoneNumberUtils
	{
		/// <summary>The fewest trailing digits that must agree for a loose match.</summary>
		const int MinMatch = 7;

		static bool IsNonSeparator(char c)
		{
			return (c >= '0' && c <= '9') || c == '*' || c == '#' || c == '+' || c == 'N' || c == ';' || c == ',';
		}

		/// <summary>The number without separators (spaces, dashes, brackets, dots), e.g. "(555) 123-4567" gives "5551234567".</summary>
		public static string stripSeparators(string phoneNumber)
		{
			if (phoneNumber == null)
				return null;
			StringBuilder sb = new StringBuilder(phoneNumber.Length);
			foreach (char c in phoneNumber)
			{
				if (IsNonSeparator(c))
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Whether two numbers are the same. Strict: equal once separators are gone. Loose: the trailing
		/// digits agree over at least seven digits, or over the whole of both numbers.
		/// </summary>
		public static bool compare(string a, string b, bool strict)
		{
			if (a == null || b == null)
				return false;
			string x = stripSeparators(a);
			string y = stripSeparators(b);
			if (x.Length == 0 || y.Length == 0)
				return false;
			if (strict)
				return x == y;
			x = x.TrimStart('+');
			y = y.TrimStart('+');
			int i = x.Length - 1, j = y.Length - 1, matched = 0;
			while (i >= 0 && j >= 0 && x[i] == y[j])
			{
				i--;
				j--;
				matched++;
			}
			if (matched >= MinMatch)
				return true;
			return i < 0 && j < 0;
		}
	}
}
