// Stand-in for DORLAVIO.Ctrls.Html.GHtmlLabel (the label showing simple HTML text) and the small
// markup reader the skinned labels share. Understood: <b>, <i>, <u>, <font color="...">, <br>,
// <p> and the entities &amp; &lt; &gt; &quot; &#39; &nbsp;; other tags are left out.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	/// <summary>
	/// A piece of text with one look.
	/// </summary>
	internal struct HtmlRun
	{
		public string Text;
		public FontStyle Style;
		public Color Color;
		public bool LineBreak;
	}

	internal static class HtmlText
	{
		private static readonly Regex tagPattern = new Regex(@"<(/?)([a-zA-Z]+)([^>]*)>", RegexOptions.Compiled);
		private static readonly Regex colorPattern = new Regex(@"color\s*=\s*[""']?([#\w]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public static bool HasMarkup(string text)
		{
			return !string.IsNullOrEmpty(text) && (tagPattern.IsMatch(text) || text.IndexOf('&') >= 0);
		}

		/// <summary>
		/// The text without markup (line breaks become new lines).
		/// </summary>
		public static string Strip(string text)
		{
			if (!HasMarkup(text))
				return text;
			StringBuilder sb = new StringBuilder();
			foreach (HtmlRun run in Parse(text, Color.Empty))
				sb.Append(run.LineBreak ? Environment.NewLine : run.Text);
			return sb.ToString();
		}

		public static List<HtmlRun> Parse(string text, Color defaultColor)
		{
			List<HtmlRun> runs = new List<HtmlRun>();
			Stack<Color> colors = new Stack<Color>();
			FontStyle style = FontStyle.Regular;
			Color color = defaultColor;
			int pos = 0;
			text = text ?? string.Empty;
			foreach (Match m in tagPattern.Matches(text))
			{
				AddText(runs, text.Substring(pos, m.Index - pos), style, color);
				pos = m.Index + m.Length;
				bool closing = m.Groups[1].Value == "/";
				string tag = m.Groups[2].Value.ToLowerInvariant();
				switch (tag)
				{
					case "b":
					case "strong":
						style = closing ? style & ~FontStyle.Bold : style | FontStyle.Bold;
						break;
					case "i":
					case "em":
						style = closing ? style & ~FontStyle.Italic : style | FontStyle.Italic;
						break;
					case "u":
						style = closing ? style & ~FontStyle.Underline : style | FontStyle.Underline;
						break;
					case "font":
						if (closing)
						{
							color = colors.Count > 0 ? colors.Pop() : defaultColor;
						}
						else
						{
							colors.Push(color);
							Match c = colorPattern.Match(m.Groups[3].Value);
							if (c.Success)
								color = ParseColor(c.Groups[1].Value, color);
						}
						break;
					case "br":
						runs.Add(new HtmlRun { LineBreak = true });
						break;
					case "p":
						if (closing)
							runs.Add(new HtmlRun { LineBreak = true });
						break;
				}
			}
			AddText(runs, text.Substring(pos), style, color);
			return runs;
		}

		private static void AddText(List<HtmlRun> runs, string raw, FontStyle style, Color color)
		{
			if (raw.Length == 0)
				return;
			string[] lines = raw.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (i > 0)
					runs.Add(new HtmlRun { LineBreak = true });
				if (lines[i].Length > 0)
					runs.Add(new HtmlRun { Text = Decode(lines[i]), Style = style, Color = color });
			}
		}

		private static string Decode(string s)
		{
			return s.Replace("&nbsp;", "\u00A0").Replace("&lt;", "<").Replace("&gt;", ">")
				.Replace("&quot;", "\"").Replace("&#39;", "'").Replace("&amp;", "&");
		}

		private static Color ParseColor(string value, Color fallback)
		{
			try
			{
				return ColorTranslator.FromHtml(value);
			}
			catch (Exception)
			{
				return fallback;
			}
		}
	}
}

namespace DORLAVIO.Ctrls.Html
{
	/// <summary>
	/// A label that shows simple HTML text, wrapped at its width.
	/// </summary>
	public class GHtmlLabel : GPanel
	{
		public GHtmlLabel()
		{
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle area = LayoutUtils.Deflate(this.ClientRectangle, this.Padding);
			int x = area.Left;
			int y = area.Top;
			int lineHeight = this.Font.Height;
			TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
			foreach (HtmlRun run in HtmlText.Parse(this.Text, this.ForeColor))
			{
				if (run.LineBreak)
				{
					x = area.Left;
					y += lineHeight;
					continue;
				}
				using (Font font = new Font(this.Font, run.Style))
				{
					lineHeight = Math.Max(lineHeight, font.Height);
					foreach (string word in SplitWords(run.Text))
					{
						Size size = TextRenderer.MeasureText(e.Graphics, word, font, new Size(int.MaxValue, int.MaxValue), flags);
						if (x + size.Width > area.Right && x > area.Left && word.Trim().Length > 0)
						{
							x = area.Left;
							y += lineHeight;
						}
						if (x == area.Left && word.Trim().Length == 0)
							continue;
						TextRenderer.DrawText(e.Graphics, word, font, new Point(x, y), run.Color, flags);
						x += size.Width;
					}
				}
				if (y > area.Bottom)
					break;
			}
		}

		/// <summary>
		/// Splits text into words and the spaces after them; text without spaces (e.g. Chinese)
		/// is split into characters so it can wrap anywhere.
		/// </summary>
		private static IEnumerable<string> SplitWords(string text)
		{
			if (text.IndexOf(' ') < 0)
			{
				foreach (char c in text)
					yield return c.ToString();
				yield break;
			}
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == ' ')
				{
					yield return text.Substring(start, i + 1 - start);
					start = i + 1;
				}
			}
			if (start < text.Length)
				yield return text.Substring(start);
		}
	}
}
