using System;
using System.Xml.Serialization;

using ZALRELIN.Device.VirtualFS;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// Each XML code, "0" to "2", equals the member's value.
	/// </summary>
	[Serializable]
	public enum StorageType
	{
		[XmlEnum("0")]
		Memory,
		[XmlEnum("1")]
		SDCard,
		[XmlEnum("2")]
		BuiltinCard
	}

	/// <summary>
	/// XML text is the member name. none has the value 0.
	/// </summary>
	[Serializable]
	public enum ThumbnailType {
		[System.Reflection.Obfuscation()]
		none,
		[System.Reflection.Obfuscation()]
		image,
		[System.Reflection.Obfuscation()]
		audio,
		[System.Reflection.Obfuscation()]
		video
	}

	/// <summary>
	/// With no XmlEnum, the XML text is read or write.
	/// </summary>
	[Serializable]
	public enum TransferWay {
		read,
		write
	}
}
