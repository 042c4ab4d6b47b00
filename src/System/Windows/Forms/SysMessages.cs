namespace System.Windows.Forms
{
	/// <summary>
	/// Window messages the program's forms handle by number.
	/// </summary>
	public static class SysMessages
	{
		/// <summary>
		/// Power-management events (suspend and standby queries among them).
		/// </summary>
		public const int WM_POWERBROADCAST = 0x0218;
	}
}
