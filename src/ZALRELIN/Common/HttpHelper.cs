using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Small HTTP reads the program makes (version files, driver lists).
	/// </summary>
	public class HttpHelper
	{
		static readonly HttpHelper instance = new HttpHelper();

		public static HttpHelper Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The body of a GET on <paramref name="url"/> as text (in the charset the server names, else
		/// UTF-8), waiting at most <paramref name="timeout"/> ms. Null when the request fails.
		/// </summary>
		public string Get(string url, int timeout)
		{
			if (string.IsNullOrEmpty(url))
				return null;
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.Timeout = timeout;
				request.ReadWriteTimeout = timeout;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (Stream stream = response.GetResponseStream())
				{
					Encoding encoding = Encoding.UTF8;
					if (!string.IsNullOrEmpty(response.CharacterSet))
					{
						try
						{
							encoding = Encoding.GetEncoding(response.CharacterSet);
						}
						catch (ArgumentException)
						{
						}
					}
					using (StreamReader reader = new StreamReader(stream, encoding))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch (Exception ex)
			{
				Loger.WriteLine(string.Format("HttpHelper.Get({0}): ", url), ex);
				return null;
			}
		}

		/// <summary>The text escaped for a query string value; null gives "".</summary>
		public static string UrlEncode(string text)
		{
			return string.IsNullOrEmpty(text) ? string.Empty : Uri.EscapeDataString(text);
		}
	}
}
