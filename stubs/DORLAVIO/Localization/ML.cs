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
		/// The built-in texts of the ids the program asks for without giving a text.
		/// </summary>
		private static readonly Dictionary<string, string> builtInTexts = new Dictionary<string, string>(StringComparer.Ordinal)
		{
			{ "INF_OK", "OK" },
			{ "INF_Cancel", "Cancel" },
			{ "INF_Error", "Error" },
			{ "INF_Information", "Information" },
			{ "INF_CopyFinish", "Copy finished: {0} succeeded, {1} failed." },
			{ "INF_iTunesRemovePasswordError", "The backup password could not be removed. Please turn off backup encryption in iTunes and try again." },
			{ "INF_FeedbackPlaceHolderText", "Describe your problem here" },
			{ "INF_SuggestionPlaceHolderText", "Type your questions and suggestions here" }
		};

		/// <summary>
		/// The languages whose texts can be had: the built-in one.
		/// </summary>
		public static List<LanguageItem> Languages
		{
			get { return new List<LanguageItem> { new LanguageItem(BuiltInLanguageId, "English", "English", 1252) }; }
		}

		/// <summary>
		/// The built-in text for id, or an empty string when there is none.
		/// </summary>
		public static string GetText(string id)
		{
			string text;
			if (id != null && builtInTexts.TryGetValue(id, out text))
				return text;
			return string.Empty;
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
		/// Loads a window's or control's texts in the active language. The built-in texts are the
		/// ones in the code, so this lets the container set them again.
		/// </summary>
		public static void LoadFormLangRes(ILocalizationContainer container)
		{
			if (container != null)
				container.ApplyLanguage();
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
