using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// With no XmlEnum, the XML text is the member name.
	/// </summary>
	[Serializable]
	public enum NotifyAction {
		isrunning,
		appjump
	}
};
