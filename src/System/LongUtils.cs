using System.Globalization;

namespace System
{
	public static class LongUtils
	{
		private static readonly string[] BinaryUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

		/// <summary>
		/// A byte count in binary units (1 KB = 1024 B) for logs: "512 B", "1.50 MB"; negative
		/// values (unknown sizes) are shown as they are.
		/// </summary>
		public static string ToBinaryBytesString(this long bytes)
		{
			if (bytes < 1024)
			{
				return bytes.ToString(CultureInfo.InvariantCulture) + " B";
			}
			double value = bytes;
			int unit = 0;
			while (value >= 1024 && unit < BinaryUnits.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return value.ToString("0.00", CultureInfo.InvariantCulture) + " " + BinaryUnits[unit];
		}

		/// <summary>
		/// The name the program's UI uses for ToBinaryBytesString.
		/// </summary>
		public static string ToBytesString(this long bytes)
		{
			return ToBinaryBytesString(bytes);
		}
	}
}
