// Stand-in for DORLAVIO.Localization.ML (the program's text lookup). The program's texts in code
// are its English texts; the language .dat files are encrypted and are neither read nor shipped.
using System;
using System.Collections.Generic;
using System.IO;

namespace DORLAVIO.Localization
{
	public static class ML
	{
		/// <summary>
		/// The language whose texts are the ones written in the program's code.
		/// </summary>
		public const string BuiltInLanguageId = "ENG";

		private static readonly object syncRoot = new object();
		private static readonly List<string> languageFiles = new List<string>();
		private static string activeLanguageId = BuiltInLanguageId;

		public static string ActiveLanguageId
		{
			get { return activeLanguageId; }
		}

		/// <summary>
		/// The text for id in the active language. Only the built-in language is ever active,
		/// so this is the text the code gives.
		/// </summary>
		public static string GetText(string id, string text)
		{
			return text;
		}

		/// <summary>
		/// Notes the language files matching the pattern in the program's Language folder (or
		/// its own folder). Their contents are encrypted and are not read, so they only show
		/// which languages the installation came with.
		/// </summary>
		public static void LoadDefaultLanguages(string pattern, string encryptKey)
		{
			lock (syncRoot)
			{
				languageFiles.Clear();
				string baseDir = AppDomain.CurrentDomain.BaseDirectory;
				foreach (string dir in new string[] { Path.Combine(baseDir, "Language"), baseDir })
				{
					if (Directory.Exists(dir))
					{
						languageFiles.AddRange(Directory.GetFiles(dir, pattern));
					}
				}
			}
		}

		/// <summary>
		/// Makes the language active when its texts can be had: true for the built-in language,
		/// false for any other (their files cannot be read), leaving the active one as it was.
		/// </summary>
		public static bool LoadLangResById(string languageId)
		{
			if (string.Equals(languageId, BuiltInLanguageId, StringComparison.OrdinalIgnoreCase))
			{
				activeLanguageId = BuiltInLanguageId;
				return true;
			}
			return false;
		}
	}
}
