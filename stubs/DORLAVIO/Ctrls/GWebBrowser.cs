// Stand-in for DORLAVIO.Ctrls.GWebBrowser (the embedded web page). The stand-in has no web
// engine and loads nothing from the network: it shows the address it was asked to show as a link;
// clicking the link raises NewWindow2 (as a page opening a new window would).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	public class WebBrowserNewWindow2EventArgs : CancelEventArgs
	{
		private readonly Uri url;

		public WebBrowserNewWindow2EventArgs(Uri url)
		{
			this.url = url;
		}

		/// <summary>
		/// The address the new window would open.
		/// </summary>
		public Uri Url
		{
			get { return this.url; }
		}
	}

	public delegate void WebBrowserNewWindow2EventHandler(object sender, WebBrowserNewWindow2EventArgs e);

	public class GWebBrowser : GPanel
	{
		private readonly LinkLabel link;
		private Uri url;

		public event WebBrowserNewWindow2EventHandler NewWindow2;

		public GWebBrowser()
		{
			this.BackColor = SystemColors.Window;
			this.link = new LinkLabel();
			this.link.Dock = DockStyle.Fill;
			this.link.TextAlign = ContentAlignment.MiddleCenter;
			this.link.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
			this.Controls.Add(this.link);
		}

		/// <summary>
		/// Whether a page may show its context menu (the stand-in shows no pages).
		/// </summary>
		[DefaultValue(false)]
		public bool IsWebBrowserContextMenuEnabled { get; set; }

		/// <summary>
		/// Whether script errors of a page are kept quiet (the stand-in runs no scripts).
		/// </summary>
		[DefaultValue(false)]
		public bool ScriptErrorsSuppressed { get; set; }

		[DefaultValue(true)]
		public bool ScrollBarsEnabled
		{
			get { return this.AutoScroll; }
			set { this.AutoScroll = value; }
		}

		/// <summary>
		/// Shows the address; an empty or malformed one shows nothing.
		/// </summary>
		public void Navigate(string urlString)
		{
			Uri target;
			if (!string.IsNullOrEmpty(urlString) && Uri.TryCreate(urlString, UriKind.Absolute, out target))
			{
				this.url = target;
				this.link.Text = target.AbsoluteUri;
			}
			else
			{
				this.url = null;
				this.link.Text = string.Empty;
			}
		}

		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (this.url == null)
				return;
			WebBrowserNewWindow2EventArgs args = new WebBrowserNewWindow2EventArgs(this.url);
			WebBrowserNewWindow2EventHandler handler = this.NewWindow2;
			if (handler != null)
				handler(this, args);
		}
	}
}
