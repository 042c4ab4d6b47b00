using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// The phone has not enough free space for the file.
	/// </summary>
	public class MobileNotEnoughSpaceException : MobileIOException
	{
		public MobileNotEnoughSpaceException()
			: base("Not enough space on the device.")
		{
		}
	}

	/// <summary>
	/// The file is larger than the phone's file system takes.
	/// </summary>
	public class MobileFileTooLargeException : MobileIOException
	{
		public MobileFileTooLargeException()
			: base("The file is too large for the device.")
		{
		}
	}

	/// <summary>
	/// The phone could not create the file.
	/// </summary>
	public class MobileFileCreateException : MobileIOException
	{
		public MobileFileCreateException(string message, int errorCode)
			: base(message, errorCode)
		{
		}
	}
}
