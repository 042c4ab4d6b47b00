// Stand-in for MonoMac.Foundation.NSData: a block of bytes, read from a URL (file, http, https)
// and written to a file.
using System;
using System.IO;
using System.Net;

namespace MonoMac.Foundation
{
	public class NSData : NSObject
	{
		private readonly byte[] bytes;

		internal NSData(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public uint Length
		{
			get { return (uint)bytes.Length; }
		}

		/// <summary>
		/// The contents at the URL, or null when they can't be read.
		/// </summary>
		public static NSData FromUrl(NSUrl url)
		{
			if (url == null)
				throw new ArgumentNullException("url");
			try
			{
				Uri uri = new Uri(url.AbsoluteString);
				if (uri.IsFile)
					return new NSData(File.ReadAllBytes(uri.LocalPath));
				using (WebClient client = new WebClient())
				{
					return new NSData(client.DownloadData(uri));
				}
			}
			catch (Exception ex) when (ex is IOException || ex is WebException || ex is UriFormatException
			                            || ex is UnauthorizedAccessException || ex is NotSupportedException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes the bytes to the file; with auxiliaryFile they go to a temporary file first that
		/// then replaces the target.
		/// </summary>
		public bool Save(string file, bool auxiliaryFile, out NSError error)
		{
			error = null;
			try
			{
				if (auxiliaryFile)
				{
					string temp = file + ".tmp" + Guid.NewGuid().ToString("N");
					File.WriteAllBytes(temp, bytes);
					if (File.Exists(file))
						File.Delete(file);
					File.Move(temp, file);
				}
				else
				{
					File.WriteAllBytes(file, bytes);
				}
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				error = new NSError("NSCocoaErrorDomain", 512, ex.Message);
				return false;
			}
		}
	}
}
