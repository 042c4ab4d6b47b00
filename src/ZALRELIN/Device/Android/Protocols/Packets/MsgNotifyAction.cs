using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// unknown is 0, so a value that was never set reads as unknown. The other members are 1 to 3.
	/// </summary>
	[Serializable]
	public enum MsgNotifyAction {
		unknown = 0,
		add,
		remove,
		update
	}
};
