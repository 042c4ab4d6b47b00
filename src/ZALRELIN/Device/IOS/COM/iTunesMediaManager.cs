namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// The iTunesMediaManager Interface.
	/// </summary>
	internal interface iTunesMediaManager
	{
		/// <summary>
		/// Not a COM import; it is a plain managed interface.
		/// </summary>
		int AddMedia(string title); 
	}
}
