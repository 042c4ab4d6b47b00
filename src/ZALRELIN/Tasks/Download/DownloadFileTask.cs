using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
	/// <summary>
	/// What a download does with a file already at its destination.
	/// </summary>
	public enum DownloadFileExistBehavior
	{
		/// <summary>
		/// The file is replaced once the download is complete.
		/// </summary>
		Overwrite = 0,
		OverWrite = Overwrite,
		overwrite = Overwrite,
	}

	/// <summary>
	/// A running download of one file.
	/// </summary>
	public interface IDownloadFileTask : IAsyncTask
	{
		/// <summary>
		/// The name of the file written (known once the server has answered when none was given).
		/// </summary>
		string DestFileName { get; }
	}

	/// <summary>
	/// Downloads a URL into a file. The data goes to a ".download" file beside the destination,
	/// which replaces the destination only when all of it has arrived (and, when an MD5 is given,
	/// when it matches). Progress follows the length the server announces; a cancel stops between
	/// two reads.
	/// </summary>
	public class DownloadFileTask : AsyncTask, IDownloadFileTask
	{
		private const string PartSuffix = ".download";
		private readonly string folder;
		private readonly string url;
		private readonly string md5;
		private readonly DownloadFileExistBehavior existBehavior;
		private string destFileName;

		public DownloadFileTask(string destPath, string url)
			: this(destPath, url, string.Empty, DownloadFileExistBehavior.Overwrite)
		{
		}

		public DownloadFileTask(string destPath, string url, string md5, DownloadFileExistBehavior existBehavior)
			: this(destPath, url, md5, existBehavior, null)
		{
		}

		public DownloadFileTask(string destPath, string url, string md5, DownloadFileExistBehavior existBehavior, object userState)
			: this(Path.GetDirectoryName(destPath), Path.GetFileName(destPath), url, md5, existBehavior, userState)
		{
		}

		/// <param name="folder">The folder the file goes to.</param>
		/// <param name="fileName">The file name; empty to take the name the server gives (or the
		/// last part of the URL).</param>
		/// <param name="url">What to download.</param>
		/// <param name="md5">The file's MD5 in hex; empty for no check.</param>
		public DownloadFileTask(string folder, string fileName, string url, string md5, DownloadFileExistBehavior existBehavior, object userState)
			: base(null, userState)
		{
			this.folder = folder ?? string.Empty;
			this.destFileName = fileName ?? string.Empty;
			this.url = url;
			this.md5 = md5 ?? string.Empty;
			this.existBehavior = existBehavior;
		}

		public string DestFileName
		{
			get { return this.destFileName; }
		}

		/// <summary>
		/// The full path of the file written.
		/// </summary>
		public string DestFilePath
		{
			get { return Path.Combine(this.folder, this.destFileName); }
		}

		public string Url
		{
			get { return this.url; }
		}

		protected override bool OnWork(object workUserState)
		{
			if (string.IsNullOrEmpty(this.url))
			{
				this.ErrorText = "No download address.";
				return false;
			}
			string partPath = null;
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.url);
				request.Method = "GET";
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (this.destFileName.Length == 0)
					{
						this.destFileName = NameFromResponse(response, this.url);
					}
					if (this.folder.Length > 0)
					{
						Directory.CreateDirectory(this.folder);
					}
					partPath = this.DestFilePath + PartSuffix;
					long total = response.ContentLength;
					long received = 0;
					using (Stream source = response.GetResponseStream())
					using (FileStream target = new FileStream(partPath, FileMode.Create, FileAccess.Write))
					{
						byte[] buffer = new byte[64 * 1024];
						int read;
						while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
						{
							if (this.IsCancelled)
							{
								return false;
							}
							target.Write(buffer, 0, read);
							received += read;
							if (total > 0)
							{
								this.OnProgress((int)(received * 100 / total));
							}
						}
					}
					if (total > 0 && received != total)
					{
						this.ErrorText = string.Format("Download ended after {0} of {1} bytes.", received, total);
						return false;
					}
				}
				if (this.md5.Length > 0 && !string.Equals(FileMD5(partPath), this.md5, StringComparison.OrdinalIgnoreCase))
				{
					this.ErrorText = "The downloaded file does not match its MD5.";
					return false;
				}
				string destPath = this.DestFilePath;
				if (File.Exists(destPath) && this.existBehavior == DownloadFileExistBehavior.Overwrite)
				{
					File.Delete(destPath);
				}
				File.Move(partPath, destPath);
				partPath = null;
				return true;
			}
			catch (Exception ex)
			{
				Loger.WriteLine(string.Format("Download {0} error: ", this.url), ex);
				this.ErrorText = ex.Message;
				return false;
			}
			finally
			{
				if (partPath != null && File.Exists(partPath))
				{
					FileUtils.SafeDeleteFile(partPath, 1);
				}
			}
		}

		/// <summary>
		/// The file name the server gives in Content-Disposition, else the last part of the
		/// address (after redirects).
		/// </summary>
		private static string NameFromResponse(HttpWebResponse response, string url)
		{
			string disposition = response.Headers["Content-Disposition"];
			if (!string.IsNullOrEmpty(disposition))
			{
				foreach (string part in disposition.Split(';'))
				{
					string item = part.Trim();
					if (item.StartsWith("filename=", StringComparison.OrdinalIgnoreCase))
					{
						string name = Path.GetFileName(item.Substring("filename=".Length).Trim().Trim('"'));
						if (name.Length > 0)
						{
							return name;
						}
					}
				}
			}
			Uri address = response.ResponseUri ?? new Uri(url);
			string last = Path.GetFileName(Uri.UnescapeDataString(address.AbsolutePath));
			return string.IsNullOrEmpty(last) ? "download" : last;
		}

		private static string FileMD5(string path)
		{
			using (MD5 hash = MD5.Create())
			using (FileStream stream = File.OpenRead(path))
			{
				return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", string.Empty);
			}
		}
	}

	/// <summary>
	/// The downloads of the program. A file asked for again while its download still runs gets
	/// the running task instead of a second download.
	/// </summary>
	public class DownloadServices
	{
		private static readonly DownloadServices instance = new DownloadServices();
		private readonly DownloadTaskList tasks = new DownloadTaskList();

		private DownloadServices()
		{
		}

		public static DownloadServices Instance
		{
			get { return instance; }
		}

		public DownloadTaskList Tasks
		{
			get { return this.tasks; }
		}
	}

	/// <summary>
	/// The downloads not yet finished; a task leaves the list when it completes.
	/// </summary>
	public class DownloadTaskList
	{
		private readonly List<DownloadFileTask> list = new List<DownloadFileTask>();

		/// <summary>
		/// A download of url into folder\fileName (see DownloadFileTask): the unfinished task for
		/// the same file and address when there is one, else a new task (not started).
		/// </summary>
		public IDownloadFileTask Add(string folder, string fileName, string url, string md5, DownloadFileExistBehavior existBehavior, object userState)
		{
			lock (this.list)
			{
				if (!string.IsNullOrEmpty(fileName))
				{
					string path = Path.Combine(folder ?? string.Empty, fileName);
					foreach (DownloadFileTask running in this.list)
					{
						if (string.Equals(running.DestFilePath, path, StringComparison.OrdinalIgnoreCase)
							&& string.Equals(running.Url, url, StringComparison.Ordinal))
						{
							return running;
						}
					}
				}
				DownloadFileTask task = new DownloadFileTask(folder, fileName, url, md5, existBehavior, userState);
				task.Completed += this.OnTaskCompleted;
				this.list.Add(task);
				return task;
			}
		}

		private void OnTaskCompleted(object sender, SyncCompletedEventArgs e)
		{
			lock (this.list)
			{
				this.list.Remove((DownloadFileTask)sender);
			}
		}
	}
}
