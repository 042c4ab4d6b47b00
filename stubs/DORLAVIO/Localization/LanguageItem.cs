// Stand-in for DORLAVIO.Localization.LanguageItem: a language the program can show its texts in.
namespace DORLAVIO.Localization
{
	public class LanguageItem
	{
		private readonly string id;
		private readonly string localeName;
		private readonly int codePage;
		private readonly string name;

		public LanguageItem(string id, string localeName, string name, int codePage)
		{
			this.id = id;
			this.localeName = localeName;
			this.name = name;
			this.codePage = codePage;
		}

		/// <summary>
		/// The language id, e.g. "ENG".
		/// </summary>
		public string Id
		{
			get { return this.id; }
		}

		/// <summary>
		/// The language's name in that language.
		/// </summary>
		public string LocaleName
		{
			get { return this.localeName; }
		}

		/// <summary>
		/// The language's name in English.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// The code page of the language's texts.
		/// </summary>
		public int CodePage
		{
			get { return this.codePage; }
		}
	}
}
