using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// Codes start at 1, so a default value of 0 matches no member.
	/// </summary>
	[Serializable]
	public enum BatteryStatusCode
	{
        Unknown = 1, 
        Charging = 2, 
        DisCharging = 3, 
        NotCharging = 4, 
        Full = 5
	}

	/// <summary>
	/// With no XmlEnum, the XML text is the lowercase member name.
	/// </summary>
	[Serializable]
	public enum BatteryNotifyCode {
        low,
        normal,
        ok
	}
}
