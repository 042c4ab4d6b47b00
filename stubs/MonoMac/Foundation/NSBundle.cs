// Stand-in for MonoMac.Foundation.NSBundle: the main bundle is the program's folder. Its
// Info.plist (beside the program, if there is one) is the info dictionary; localized strings
// come from <lang>.lproj/Localizable.strings there, else the key itself is the text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PL = Claunia.PropertyList;

namespace MonoMac.Foundation
{
	public class NSBundle : NSObject
	{
		private static readonly object mainLock = new object();
		private static NSBundle mainBundle;
		private readonly string path;
		private readonly PL.NSDictionary info;
		private Dictionary<string, string> strings;

		private NSBundle(string path)
		{
			this.path = path;
			string infoFile = Path.Combine(path, "Info.plist");
			if (File.Exists(infoFile))
				info = PL.PropertyListParser.Parse(infoFile) as PL.NSDictionary;
		}

		public static NSBundle MainBundle
		{
			get
			{
				lock (mainLock)
				{
					if (mainBundle == null)
						mainBundle = new NSBundle(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
					return mainBundle;
				}
			}
		}

		public string ResourcePath
		{
			get { return path; }
		}

		/// <summary>
		/// The Info.plist value: a string as NSString, a number or boolean as NSNumber; null when
		/// the key is not there.
		/// </summary>
		public NSObject ObjectForInfoDictionary(string key)
		{
			PL.NSObject value;
			if (info == null || key == null || !info.TryGetValue(key, out value))
				return null;
			PL.NSString str = value as PL.NSString;
			if (str != null)
				return new NSString(str.Content);
			PL.NSNumber number = value as PL.NSNumber;
			if (number != null)
			{
				if (number.isBoolean())
					return new NSNumber(number.ToBool());
				if (number.isInteger())
					return new NSNumber(number.ToLong());
				return new NSNumber(number.ToDouble());
			}
			return null;
		}

		public string LocalizedString(string key, string comment)
		{
			if (key == null)
				return null;
			string text;
			if (Strings.TryGetValue(key, out text))
				return text;
			return key;
		}

		/// <summary>
		/// The identifier named in Info.plist, else the program's file name.
		/// </summary>
		internal string BundleIdentifier
		{
			get
			{
				NSObject id = ObjectForInfoDictionary("CFBundleIdentifier");
				if (id != null)
					return id.ToString();
				return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
			}
		}

		private Dictionary<string, string> Strings
		{
			get
			{
				if (strings == null)
					strings = LoadStrings();
				return strings;
			}
		}

		private Dictionary<string, string> LoadStrings()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			foreach (string lang in new[] { culture.Name, culture.TwoLetterISOLanguageName, "en", "Base" })
			{
				if (string.IsNullOrEmpty(lang))
					continue;
				string file = Path.Combine(path, lang + ".lproj", "Localizable.strings");
				if (File.Exists(file))
					return ParseStrings(File.ReadAllText(file, Encoding.UTF8));
			}
			return new Dictionary<string, string>();
		}

		/// <summary>
		/// Reads the "key" = "value"; pairs of a .strings file; comments and other text are skipped.
		/// </summary>
		private static Dictionary<string, string> ParseStrings(string text)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			int pos = 0;
			while (true)
			{
				string key = ReadQuoted(text, ref pos);
				if (key == null)
					break;
				int eq = text.IndexOf('=', pos);
				if (eq < 0)
					break;
				pos = eq + 1;
				string value = ReadQuoted(text, ref pos);
				if (value == null)
					break;
				result[key] = value;
				int semi = text.IndexOf(';', pos);
				pos = semi < 0 ? text.Length : semi + 1;
			}
			return result;
		}

		private static string ReadQuoted(string text, ref int pos)
		{
			while (pos < text.Length)
			{
				if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
				{
					int end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
					pos = end < 0 ? text.Length : end + 2;
				}
				else if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
				{
					int end = text.IndexOf('\n', pos);
					pos = end < 0 ? text.Length : end + 1;
				}
				else if (text[pos] == '"')
				{
					break;
				}
				else
				{
					pos++;
				}
			}
			if (pos >= text.Length)
				return null;
			StringBuilder sb = new StringBuilder();
			for (pos++; pos < text.Length; pos++)
			{
				char c = text[pos];
				if (c == '"')
				{
					pos++;
					return sb.ToString();
				}
				if (c == '\\' && pos + 1 < text.Length)
				{
					pos++;
					char e = text[pos];
					sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
				}
				else
				{
					sb.Append(c);
				}
			}
			return null;
		}
	}
}
