using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets{
    #region queries

	[Serializable]
    public class AlarmClockQuery : IQQuery {
        public MediaAction action;

        [XmlElement("alarmclock")]
        public AlarmPacket item;

        /// <summary>
        /// The alarm is sent under the "alarmclock" namespace; the action chooses the operation.
        /// </summary>
        public AlarmClockQuery( MediaAction action,AlarmPacket node ) : base("alarmclock") {
            this.action = action;
            this.item = node;
        }

    }

    [Serializable]
    public class AlarmClockResponse : IQResponse {
        [XmlElement("alarmclock")]
        public AlarmPacket[] items;
    }

	[Serializable]
	[XmlRoot("alarm")]
	public class AlarmPacket{
		/// <summary>
		/// Each weekday is written as a repeated "day" element.
		/// </summary>
		[XmlElement("day")]
		public int[] DAYS;
		public string title;
		public int hour;
		public int minutes;
		public String ringtone;
		public bool vibrate;
		public bool ringtonestlent;
	}

    #endregion

}
