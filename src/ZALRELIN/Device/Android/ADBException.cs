/*
 * Exception types for ADB failures, all derived through ADBException from MobileException. Each
 * subclass fixes its own message, so callers can tell the failure apart by catching a specific
 * type. Only ADBException itself accepts a caller-supplied message and an optional error code.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// Base for every ADB-specific exception here; both constructors pass their arguments straight
	/// to MobileException.
	/// </summary>
	public class ADBException : MobileException
	{
		public ADBException(string err, int errorCode)
			: base(err, errorCode)
		{
		}
		public ADBException(string err)
			: base(err)
		{
		}
	}

	public class AdbDeviceOfflineException : ADBException
	{
		public AdbDeviceOfflineException()
			: base("adb device offline")
		{
		}
	}

	public class ADBNotExistException : ADBException
	{
		public ADBNotExistException()
			: base("error:adb.exe can not be found")
		{
		}
	}

	/// <summary>
	/// Declared without an access modifier, so it is internal to the assembly, unlike the other
	/// exception types.
	/// </summary>
	class ADBProblemException : ADBException
	{
		public ADBProblemException()
			: base("error:adb.exe wrote more than 100 lines")
		{
		}
	}

	public class ADBTimeOutException : ADBException
	{
		public ADBTimeOutException()
			: base("error:adb.exe time out")
		{
		}
	}

	public class BadADBCommandException : ADBException
	{
		/// <summary>
		/// The rejected command text is appended after the colon, so the message carries the exact
		/// command that failed.
		/// </summary>
		public BadADBCommandException(string cmd)
			: base("error:the command can not be executed:" + cmd)
		{
		}
	}

	public class DeviceOffLineException : ADBException
	{
		public DeviceOffLineException()
			: base("error:the device is offline")
		{
		}
	}

	public class DeviceNotFoundException : ADBException
	{
		public DeviceNotFoundException()
			: base("error: device not found")
		{
		}
	}

	public class ADBServerNoAckException : ADBException
	{
		public ADBServerNoAckException()
			: base("error: ADB server didn't ACK")
		{
		}
	}

	public class DeviceNeedAuthException : ADBException
	{
		public DeviceNeedAuthException()
			: base("error: device need auth")
		{
		}
	}

	public class ADBErrorClosedException : ADBException
	{
		public ADBErrorClosedException()
			: base("error:closed")
		{
		}
	}

	public class DaemonNotExistsException : ADBException
	{
		public DaemonNotExistsException()
			: base("Daemon does not exist")
		{
		}
	}


	public class UnknownCommandException : ADBException
	{
		public UnknownCommandException()
			: base("error: unknown command")
		{
		}
	}

	public class ADBProtocolFaultException : ADBException
	{
		public ADBProtocolFaultException()
			: base("error: protocol fault (status FAIL!)")
		{
		}
	}
}
