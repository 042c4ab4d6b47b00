using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Kinds of phone failures carried by MobileException codes.
	/// </summary>
	public enum ExceptionCode
	{
		None = 0,
		/// <summary>
		/// The operation cannot be done in the phone's present state.
		/// </summary>
		InvalidOperate = 1,
	}

	/// <summary>
	/// An operation the phone cannot do in its present state (for example a shutdown of a phone
	/// in DFU mode).
	/// </summary>
	public class MobileInvalidOperationException : MobileException
	{
		public MobileInvalidOperationException(string message, ExceptionCode code)
			: base(message, (int)code)
		{
		}
	}
}
