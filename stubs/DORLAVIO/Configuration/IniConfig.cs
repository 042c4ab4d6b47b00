// Stand-in for DORLAVIO.Configuration.IniConfig: a plain ini file reader and writer
// ([section] lines and key=value lines), kept in memory and written back on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DORLAVIO.Configuration
{
	public class IniConfig
	{
		private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

		private readonly string fileName;
		private readonly object syncRoot = new object();
		// Sections and keys keep the order they were read or added in; names ignore case.
		private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

		public IniConfig(string fileName)
		{
			this.fileName = fileName;
			Load();
		}

		/// <summary>
		/// Rewrites the file as UTF-16 with a byte order mark, unless it already is; a missing
		/// file is left missing.
		/// </summary>
		public static void ConvertToUnicode(string fileName)
		{
			if (!File.Exists(fileName))
			{
				return;
			}
			byte[] bytes = File.ReadAllBytes(fileName);
			if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
			{
				return;
			}
			string text;
			using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.Default, true))
			{
				text = reader.ReadToEnd();
			}
			File.WriteAllText(fileName, text, Encoding.Unicode);
		}

		private void Load()
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return;
			}
			List<KeyValuePair<string, string>> current = null;
			foreach (string raw in File.ReadAllLines(fileName, Encoding.Default))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
				{
					continue;
				}
				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					current = GetSection(line.Substring(1, line.Length - 2).Trim(), true);
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0 || current == null)
				{
					continue;
				}
				Set(current, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
			}
		}

		private void Save()
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> section in sections)
			{
				sb.Append('[').Append(section.Key).Append(']').AppendLine();
				foreach (KeyValuePair<string, string> pair in section.Value)
				{
					sb.Append(pair.Key).Append('=').Append(pair.Value).AppendLine();
				}
				sb.AppendLine();
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			File.WriteAllText(fileName, sb.ToString(), Encoding.Unicode);
		}

		private List<KeyValuePair<string, string>> GetSection(string section, bool create)
		{
			foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> s in sections)
			{
				if (string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase))
				{
					return s.Value;
				}
			}
			if (!create)
			{
				return null;
			}
			List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
			sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, keys));
			return keys;
		}

		private static void Set(List<KeyValuePair<string, string>> keys, string key, string value)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				if (string.Equals(keys[i].Key, key, StringComparison.OrdinalIgnoreCase))
				{
					keys[i] = new KeyValuePair<string, string>(keys[i].Key, value);
					return;
				}
			}
			keys.Add(new KeyValuePair<string, string>(key, value));
		}

		/// <summary>
		/// The value of the key, or defaultValue when the section or key is missing.
		/// </summary>
		public string ReadValue(string section, string key, string defaultValue)
		{
			lock (syncRoot)
			{
				List<KeyValuePair<string, string>> keys = GetSection(section, false);
				if (keys != null)
				{
					foreach (KeyValuePair<string, string> pair in keys)
					{
						if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
						{
							return pair.Value;
						}
					}
				}
				return defaultValue;
			}
		}

		public void WriteValue(string section, string key, string value)
		{
			lock (syncRoot)
			{
				Set(GetSection(section, true), key, value ?? string.Empty);
				Save();
			}
		}

		/// <summary>
		/// true/false, yes/no or a number (non-zero is true); anything else gives defaultValue.
		/// </summary>
		public bool ReadBool(string section, string key, bool defaultValue)
		{
			string value = ReadValue(section, key, null);
			if (string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}
			bool b;
			if (bool.TryParse(value, out b))
			{
				return b;
			}
			int n;
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
			{
				return n != 0;
			}
			if (string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			if (string.Equals(value, "no", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return defaultValue;
		}

		public void WriteBool(string section, string key, bool value)
		{
			WriteValue(section, key, value ? "1" : "0");
		}

		public int ReadInt(string section, string key, int defaultValue)
		{
			int n;
			if (int.TryParse(ReadValue(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
			{
				return n;
			}
			return defaultValue;
		}

		public void WriteInt(string section, string key, int value)
		{
			WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
		}

		public DateTime ReadDateTime(string section, string key, DateTime defaultValue)
		{
			DateTime d;
			if (DateTime.TryParse(ReadValue(section, key, null), CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
			{
				return d;
			}
			return defaultValue;
		}

		/// <summary>
		/// Stored to the second as yyyy-MM-dd HH:mm:ss.
		/// </summary>
		public void WriteDateTime(string section, string key, DateTime value)
		{
			WriteValue(section, key, value.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
		}
	}
}
