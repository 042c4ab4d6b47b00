using System;
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// Each XML code equals its member name, so "remove" is written without a "d", unlike "added".
	/// </summary>
	[Serializable]
	public enum CallInAction {
		[System.Reflection.Obfuscation()]
		[XmlEnum("added")]
		added,
		[System.Reflection.Obfuscation()]
		[XmlEnum("remove")]
		remove,
		[System.Reflection.Obfuscation()]
		[XmlEnum("answering")]
		answering,
	}
};
