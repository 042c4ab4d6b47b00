using System;
using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A failure reported by a phone, with the phone side's error code.
	/// </summary>
	public class MobileException : Exception
	{
		private readonly int errorCode;

		public MobileException(string message)
			: base(message)
		{
		}

		public MobileException(string message, int errorCode)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}
	}

	/// <summary>
	/// A failed read or write to a phone, with the phone side's error code.
	/// </summary>
	public class MobileIOException : IOException
	{
		private readonly int errorCode;

		public MobileIOException(string message)
			: base(message)
		{
		}

		public MobileIOException(string message, int errorCode)
			: base(message, errorCode)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}
	}

	/// <summary>
	/// A file that does not exist on the phone (or in a backup).
	/// </summary>
	public class MobileFileNotFoundException : MobileIOException
	{
		private readonly string fileName;

		public MobileFileNotFoundException()
			: base("The file does not exist.")
		{
		}

		public MobileFileNotFoundException(string fileName)
			: base(string.Format("Could not find file '{0}'.", fileName))
		{
			this.fileName = fileName;
		}

		public string FileName
		{
			get { return fileName; }
		}
	}
}
