using System;
using System.Xml.Serialization;
using System.Drawing.Imaging;


namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// Members are not declared in numeric order. The XML code is the angle in degrees, so Right is
	/// "270".
	/// </summary>
	[Serializable]
	public enum ImageOrientation {
		[XmlEnum("0")]
		Up = 0,
		[XmlEnum("90")]
		Left = 90,
		[XmlEnum("270")]
		Right = 270,
		[XmlEnum("180")]
		Down = 180
	};

}
