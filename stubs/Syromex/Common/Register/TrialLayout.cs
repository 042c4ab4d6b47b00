// Stand-in for the trial-layout part of the account framework (Syromex.Common.Register
// TrialLayoutLoader, WafFunctionItem, BenifitItem): the purchasable functions the trial dialog
// lists and its texts. It reads a TrialLayout.xml beside the program if there is one; without it
// there are no functions and the dialog's texts are the built-in English ones. It fetches nothing
// from the network.
//
// The file read:
//   <TrialLayout>
//     <Text id="INF_TrialTitle">...</Text>
//     <Function guid="..." name="..." url="OrderPage">
//       <Introduction>...</Introduction>
//       <SubItemTitle>...</SubItemTitle> (up to three)
//       <Benifit name="..." allowTrial="true" showText="true" trialInfo="..." registerInfo="..."
//                trialSkin="..." registerSkin="..."/>
//       <Child guid="..."/>
//     </Function>
//   </TrialLayout>
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Syromex.Common.Register
{
	/// <summary>
	/// One benefit of a function: what the trial allows and what registering adds.
	/// </summary>
	public class BenifitItem
	{
		public string Name { get; set; }
		public bool AllowTrial { get; set; }
		public bool ShowText { get; set; }
		public string TrialInfo { get; set; }
		public string RegisterInfo { get; set; }
		public string TrialSkinName { get; set; }
		public string RegisterSkinName { get; set; }
	}

	/// <summary>
	/// A purchasable function (or a suite of functions, which has children and no benefits).
	/// </summary>
	public class WafFunctionItem
	{
		private readonly List<BenifitItem> benifits = new List<BenifitItem>();
		private readonly List<string> children = new List<string>();

		public string Guid { get; set; }
		public string Name { get; set; }
		public string Introduction { get; set; }

		/// <summary>
		/// The customisation key of the function's order page.
		/// </summary>
		public string URL { get; set; }

		public string SubItemTitle1 { get; set; }
		public string SubItemTitle2 { get; set; }
		public string SubItemTitle3 { get; set; }

		public List<BenifitItem> Benifits
		{
			get { return this.benifits; }
		}

		/// <summary>
		/// The guids of the functions of a suite.
		/// </summary>
		public List<string> Children
		{
			get { return this.children; }
		}

		/// <summary>
		/// Set by the trial dialog once the function is listed.
		/// </summary>
		public bool IsAdded { get; set; }
	}

	public static class TrialLayoutLoader
	{
		public const string FileName = "TrialLayout.xml";

		private static readonly object sync = new object();
		private static readonly Dictionary<string, string> builtInTexts = new Dictionary<string, string>
		{
			{ "INF_TrialTitle", "You are using the trial version" },
			{ "INF_CancelText", "Cancel" },
			{ "INF_RegisterText", "Register" },
			{ "INF_BuyNowText", "Buy Now" },
			{ "INF_ContinueTrialText", "Continue Trial" }
		};
		private static List<WafFunctionItem> functions;
		private static Dictionary<string, string> texts;

		/// <summary>
		/// The functions of the layout, in file order.
		/// </summary>
		public static List<WafFunctionItem> FunctionList
		{
			get
			{
				Load();
				return functions;
			}
		}

		/// <summary>
		/// The guids of all functions of the layout.
		/// </summary>
		public static List<string> PurchaseGuidList
		{
			get
			{
				List<string> guids = new List<string>();
				foreach (WafFunctionItem item in FunctionList)
				{
					if (!string.IsNullOrEmpty(item.Guid))
						guids.Add(item.Guid);
				}
				return guids;
			}
		}

		public static WafFunctionItem GetFunctionById(string guid)
		{
			if (string.IsNullOrEmpty(guid))
				return null;
			return FunctionList.Find(item => string.Equals(item.Guid, guid, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A text of the trial dialog: the layout's, else the built-in English one, else empty.
		/// </summary>
		public static string GetText(string id)
		{
			Load();
			string text;
			if (id != null && (texts.TryGetValue(id, out text) || builtInTexts.TryGetValue(id, out text)))
				return text;
			return string.Empty;
		}

		private static void Load()
		{
			lock (sync)
			{
				if (functions != null)
					return;
				functions = new List<WafFunctionItem>();
				texts = new Dictionary<string, string>(StringComparer.Ordinal);
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
				if (!File.Exists(path))
					return;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(path);
				if (doc.DocumentElement == null)
					return;
				foreach (XmlElement text in doc.DocumentElement.SelectNodes("Text"))
					texts[text.GetAttribute("id")] = text.InnerText;
				foreach (XmlElement function in doc.DocumentElement.SelectNodes("Function"))
					functions.Add(ReadFunction(function));
			}
		}

		private static WafFunctionItem ReadFunction(XmlElement element)
		{
			WafFunctionItem item = new WafFunctionItem();
			item.Guid = element.GetAttribute("guid");
			item.Name = element.GetAttribute("name");
			item.URL = element.GetAttribute("url");
			XmlNode intro = element.SelectSingleNode("Introduction");
			item.Introduction = intro != null ? intro.InnerText : string.Empty;
			XmlNodeList titles = element.SelectNodes("SubItemTitle");
			item.SubItemTitle1 = titles.Count > 0 ? titles[0].InnerText : string.Empty;
			item.SubItemTitle2 = titles.Count > 1 ? titles[1].InnerText : string.Empty;
			item.SubItemTitle3 = titles.Count > 2 ? titles[2].InnerText : string.Empty;
			foreach (XmlElement b in element.SelectNodes("Benifit"))
			{
				BenifitItem benifit = new BenifitItem();
				benifit.Name = b.GetAttribute("name");
				benifit.AllowTrial = ReadBool(b, "allowTrial");
				benifit.ShowText = ReadBool(b, "showText");
				benifit.TrialInfo = b.GetAttribute("trialInfo");
				benifit.RegisterInfo = b.GetAttribute("registerInfo");
				benifit.TrialSkinName = b.GetAttribute("trialSkin");
				benifit.RegisterSkinName = b.GetAttribute("registerSkin");
				item.Benifits.Add(benifit);
			}
			foreach (XmlElement child in element.SelectNodes("Child"))
				item.Children.Add(child.GetAttribute("guid"));
			return item;
		}

		private static bool ReadBool(XmlElement element, string name)
		{
			bool value;
			return bool.TryParse(element.GetAttribute(name), out value) && value;
		}
	}
}
