using System;
using System.IO;
using System.Threading;
using DORLAVIO.Localization;
using DORLAVIO.Zip;
using Syromex.Common.SupportCenter;
using ZALRELIN;
using ZALRELIN.Device;

namespace Syromex.CBS
{
	/// <summary>
	/// Sends a support mail through the support service's mail path (FeedBackToCBS): the
	/// attachments packed into one archive, the text as the mail's content. The result comes back
	/// through the completed handler, on a worker thread.
	/// </summary>
	public static class CBSSupportHelper
	{
		public static void SendMail(Email mail, SendMailOptions options, SyncCompletedHandler completed, object userState)
		{
			if (mail == null)
				throw new ArgumentNullException("mail");
			ThreadPool.QueueUserWorkItem(delegate { Send(mail, options, completed, userState); });
		}

		private static void Send(Email mail, SendMailOptions options, SyncCompletedHandler completed, object userState)
		{
			string archive = null;
			try
			{
				if ((options & SendMailOptions.SendLog) == SendMailOptions.SendLog && mail.Attachments.Count > 0)
					archive = PackAttachments(mail);
				FeedBackToCBS feedback = new FeedBackToCBS();
				string packed = archive;
				feedback.SendEmailComplete += delegate(bool success)
				{
					DeleteArchive(packed);
					Complete(completed, userState, success, success ? string.Empty :
						ML.GetText("INF_SendMailFailed", "The mail could not be sent. Please check the network and try again."));
				};
				int productId;
				int.TryParse(CustomizeClient.PID, out productId);
				string content = string.IsNullOrEmpty(mail.Subject) ? mail.Body : mail.Subject + Environment.NewLine + mail.Body;
				feedback.SendMailToCBS(mail.From, mail.To.Count > 0 ? mail.To[0] : string.Empty, productId, content,
					archive ?? string.Empty, FeedBackToCBS.FeedbackState.Feedback);
			}
			catch (Exception ex)
			{
				DeleteArchive(archive);
				Complete(completed, userState, false, ex.Message);
			}
		}

		/// <summary>
		/// The attachments in one zip file in the temporary folder, each under its own name.
		/// </summary>
		private static string PackAttachments(Email mail)
		{
			string path = Path.Combine(Path.GetTempPath(), "SupportLogs_" + Guid.NewGuid().ToString("N") + ".zip");
			using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
			using (ZipFile zip = ZipFile.Create(output))
			{
				zip.BeginUpdate();
				foreach (IFileProvider file in mail.Attachments)
				{
					if (file == null || !file.Exists)
						continue;
					using (Stream input = file.OpenRead(FileOptions.None))
						zip.Add(input, file.Name, CompressionMethod.Deflated);
				}
				zip.CommitUpdate();
			}
			return path;
		}

		private static void DeleteArchive(string path)
		{
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch (IOException)
				{
				}
			}
		}

		private static void Complete(SyncCompletedHandler completed, object userState, bool success, string errorText)
		{
			if (completed != null)
				completed(null, new SyncCompletedEventArgs(userState, success ? SyncResult.Success : SyncResult.Failed, 0, errorText));
		}
	}
}
