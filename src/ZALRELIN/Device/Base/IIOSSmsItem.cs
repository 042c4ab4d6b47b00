namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// What a message of an iPhone has beyond the common message: its GUID (UID) and, for a
	/// message sent by an app inside Messages, the app's bundle id (MimeType) and data (Payload).
	/// </summary>
	public interface IIOSSmsItem : ISmsItem
	{
		string UID { get; set; }
		string MimeType { get; set; }
		byte[] Payload { get; set; }
	}

	/// <summary>
	/// A message attachment of an iPhone, known by its GUID (UID).
	/// </summary>
	public interface IIOSAttachment : IAttachment
	{
		string UID { get; set; }
	}
}
