using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// The XML code is each member's numeric value in decimal, from "0" to "5".
	/// </summary>
	[Serializable]
	public enum CallLogType {
		[XmlEnum("0")]
		Unknown = 0,
		[XmlEnum("1")]
		IncomingCall = 1,
		[XmlEnum("2")]
		OutgoingCall = 2,
		[XmlEnum("3")]
		IncomingMissed = 3,
		[XmlEnum("4")]
		VoiceMail = 4,
		[XmlEnum("5")]
		Unsaved = 5
	}

}
