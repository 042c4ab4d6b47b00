using System;
using System.Net;
using System.Text.RegularExpressions;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Text of notes kept as HTML (the body format of older phones).
	/// </summary>
	public static class NoteHelper
	{
		private static readonly Regex LineBreakTags = new Regex(@"<\s*br\s*/?\s*>|<\s*/\s*(div|p|li|h[1-6])\s*>", RegexOptions.IgnoreCase);
		private static readonly Regex Tags = new Regex(@"<[^>]*>");

		/// <summary>
		/// Turns an HTML body into plain text: line breaks and the ends of blocks (div, p, li,
		/// headings) become new lines, every other tag goes, entities are decoded and trailing
		/// white space is cut. "&lt;div&gt;Milk&lt;/div&gt;&lt;div&gt;Eggs &amp;amp; ham&lt;/div&gt;"
		/// gives "Milk\nEggs &amp; ham". Null is left as it is.
		/// </summary>
		public static void CutHTMLLables(ref string content)
		{
			if (content == null)
			{
				return;
			}
			string text = LineBreakTags.Replace(content, "\n");
			text = Tags.Replace(text, string.Empty);
			text = WebUtility.HtmlDecode(text);
			content = text.TrimEnd();
		}
	}
}
