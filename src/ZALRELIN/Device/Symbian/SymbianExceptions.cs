using System;

namespace ZALRELIN.Device.Symbian
{
	/// <summary>
	/// A call into the connectivity library returned an error code.
	/// </summary>
	internal class NokiaPCSDKException : MobileException
	{
		public NokiaPCSDKException(int errorCode)
			: base(string.Format("Connectivity API error 0x{0:X8}", errorCode), errorCode)
		{
		}
	}

	/// <summary>
	/// The phone to connect to is not among the connected devices.
	/// </summary>
	internal class SymbianConnectDeviceException : MobileException
	{
		public SymbianConnectDeviceException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Reading the phone's information failed.
	/// </summary>
	internal class SymbianGetInfoException : MobileException
	{
		public SymbianGetInfoException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Writing an item to the phone failed.
	/// </summary>
	internal class SymbianSetInfoToDeviceException : MobileException
	{
		public SymbianSetInfoToDeviceException(string message)
			: base(message)
		{
		}
	}
}
