// Stand-in for Syromex.CBS.CustomizeClient (per-product customisation: product id, web pages,
// languages). It reads a Customization.xml if there is one, else answers the defaults (empty pages,
// so the program falls back to its own addresses). It makes no network call.
//
// The file read: every element that holds only text is a value named after the element; the
// values inside <Language id="XXX"> override the others while that language is active, e.g.
//   <Customization>
//     <PID>3360</PID>
//     <TipsEnable>true</TipsEnable>
//     <SupportLanguage>ENG,JPN</SupportLanguage>
//     <OrderPage>http://...</OrderPage>
//     <Language id="JPN"><OrderPage>http://...</OrderPage></Language>
//   </Customization>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Syromex.CBS
{
	public static class CustomizeClient
	{
		private static readonly object sync = new object();
		private static readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, Dictionary<string, string>> languageValues = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
		private static string language;

		/// <summary>
		/// Reads the customisation file (a missing or unreadable file leaves the defaults) and
		/// makes the given language active.
		/// </summary>
		public static void Init(string fileName, string activeLanguage)
		{
			lock (sync)
			{
				values.Clear();
				languageValues.Clear();
				language = activeLanguage;
				if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
					return;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fileName);
				if (doc.DocumentElement != null)
					ReadValues(doc.DocumentElement, values);
			}
		}

		private static void ReadValues(XmlElement parent, Dictionary<string, string> target)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
					continue;
				if (element.Name == "Language" && element.HasAttribute("id"))
				{
					Dictionary<string, string> langTarget;
					string id = element.GetAttribute("id");
					if (!languageValues.TryGetValue(id, out langTarget))
					{
						langTarget = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						languageValues[id] = langTarget;
					}
					ReadValues(element, langTarget);
				}
				else if (element.HasChildNodes && element.FirstChild is XmlElement)
				{
					ReadValues(element, target);
				}
				else
				{
					target[element.Name] = element.InnerText.Trim();
				}
			}
		}

		/// <summary>
		/// The customised value of a key in the active language, or an empty string.
		/// </summary>
		public static string StringInfo(string key)
		{
			if (string.IsNullOrEmpty(key))
				return string.Empty;
			lock (sync)
			{
				string value;
				Dictionary<string, string> langTarget;
				if (language != null && languageValues.TryGetValue(language, out langTarget) && langTarget.TryGetValue(key, out value))
					return value;
				if (values.TryGetValue(key, out value))
					return value;
				return string.Empty;
			}
		}

		/// <summary>
		/// The active language id (e.g. "ENG").
		/// </summary>
		public static string Language
		{
			get { return language; }
			set { language = value; }
		}

		/// <summary>
		/// The customised product id; without one, the product id the product client was started
		/// with.
		/// </summary>
		public static string PID
		{
			get
			{
				string pid = StringInfo("PID");
				if (string.IsNullOrEmpty(pid) && ProductClient.ProductId != 0)
					pid = ProductClient.ProductId.ToString(CultureInfo.InvariantCulture);
				return pid;
			}
		}

		public static bool TipsEnable
		{
			get
			{
				bool enable;
				return bool.TryParse(StringInfo("TipsEnable"), out enable) && enable;
			}
		}

		/// <summary>
		/// The language ids the customisation offers; empty when it names none.
		/// </summary>
		public static List<string> SupportLanguage
		{
			get
			{
				List<string> result = new List<string>();
				foreach (string id in StringInfo("SupportLanguage").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
					result.Add(id.Trim());
				return result;
			}
		}

		/// <summary>
		/// The system's language id (three letters, upper case) when the customisation offers it or
		/// names no languages; otherwise the given default.
		/// </summary>
		public static string GetSystemLanguage(string defaultLanguage)
		{
			string system = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName.ToUpperInvariant();
			List<string> supported = SupportLanguage;
			if (supported.Count == 0 || supported.Exists(id => string.Equals(id, system, StringComparison.OrdinalIgnoreCase)))
				return system;
			return defaultLanguage;
		}

		public static string ProductPage
		{
			get { return StringInfo("ProductPage"); }
		}

		public static string HomePage
		{
			get { return StringInfo("HomePage"); }
		}

		public static string OrderPage
		{
			get { return StringInfo("OrderPage"); }
		}

		public static string SupportPage
		{
			get { return StringInfo("SupportPage"); }
		}

		public static string HelpOnlinePage
		{
			get { return StringInfo("HelpOnlinePage"); }
		}

		public static string PersonalLicence
		{
			get { return StringInfo("PersonalLicence"); }
		}

		public static string YearlyUnlimitedLicense
		{
			get { return StringInfo("YearlyUnlimitedLicense"); }
		}

		public static string BuyBusinessMobileTransPage
		{
			get { return StringInfo("BuyBusinessMobileTransPage"); }
		}
	}
}
