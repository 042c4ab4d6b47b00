using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// XML writes this as "false" or "true", so System is read whenever the flag text is "true".
	/// </summary>
	[Serializable]
	public enum AppInstallType {
		[XmlEnum("false")]
        None,
		[XmlEnum("true")]
        System
	}

	/// <summary>
	/// These members have no XmlEnum, so XML uses the names auto, inter and sd exactly as spelled.
	/// </summary>
	[Serializable]
	public enum AppInstallLocation {
		[System.Reflection.Obfuscation()]
        auto,
		[System.Reflection.Obfuscation()]
        inter,
		[System.Reflection.Obfuscation()]
	    sd
	}

}
