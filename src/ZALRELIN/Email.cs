using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN
{
	/// <summary>
	/// A mail the program sends to its support service (the feedback form's): the sender, the
	/// addressees, the text and the files that go with it.
	/// </summary>
	public class Email
	{
		private readonly List<string> to = new List<string>();
		private readonly List<IFileProvider> attachments = new List<IFileProvider>();

		public string From { get; set; }

		public List<string> To
		{
			get { return this.to; }
		}

		public string Subject { get; set; }

		public string Body { get; set; }

		public List<IFileProvider> Attachments
		{
			get { return this.attachments; }
		}
	}

	/// <summary>
	/// How a support mail is sent.
	/// </summary>
	[Flags]
	public enum SendMailOptions
	{
		None = 0,

		/// <summary>
		/// The attachments (the program's logs) go with the mail, packed into one archive.
		/// </summary>
		SendLog = 1
	}
}
