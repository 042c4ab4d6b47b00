using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// With no XmlEnum, XML uses member names such as every2Week. The declared order gives values 0
	/// to 7.
	/// </summary>
	[Serializable]
	public enum EventRepeatType {
		once,
		everyDay,
		everyWorkingDay,
		everyWeek,
		every2Week,
		everyMonthWeek,
		everyMonth,
		everyYear,
	}

	/// <summary>
	/// These are written as "0" to "4". Codes 3 and 4 keep placeholder names.
	/// </summary>
	[Serializable]
	public enum EventStatus {
		[XmlEnum("0")]
		Tentative,
		[XmlEnum("1")]
		Confirmed,
		[XmlEnum("2")]
		Cancelled,
		[XmlEnum("3")]
		Unknown3,
		[XmlEnum("4")]
		Unknown4
	}
};
