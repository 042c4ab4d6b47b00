using System;
using System.Data;
using System.Globalization;

namespace ZALRELIN.Common.Data
{
	/// <summary>
	/// Reading columns of a data reader that may be NULL.
	/// </summary>
	public static class DbDataReaderHelper
	{
		/// <summary>
		/// The column as text, or defaultValue when it is NULL. A number or other value is given
		/// as its invariant text; a blob is read as UTF-8.
		/// </summary>
		public static string GetString(this IDataRecord reader, int ordinal, string defaultValue)
		{
			if (reader.IsDBNull(ordinal))
			{
				return defaultValue;
			}
			object value = reader.GetValue(ordinal);
			byte[] bytes = value as byte[];
			if (bytes != null)
			{
				return System.Text.Encoding.UTF8.GetString(bytes);
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The column as a 32-bit number, or defaultValue when it is NULL or no number.
		/// </summary>
		public static int GetInt32(this IDataRecord reader, int ordinal, int defaultValue)
		{
			if (reader.IsDBNull(ordinal))
			{
				return defaultValue;
			}
			object value = reader.GetValue(ordinal);
			try
			{
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (InvalidCastException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// The column's value, or defaultValue when it is NULL.
		/// </summary>
		public static object GetValue(this IDataRecord reader, int ordinal, object defaultValue)
		{
			return reader.IsDBNull(ordinal) ? defaultValue : reader.GetValue(ordinal);
		}
	}
}
