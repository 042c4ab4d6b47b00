using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets{
    #region queries

    [Serializable]
    public class CalendarResponse : IQResponse {
        [XmlElement("calendar")]
        public CalendarNode[] items;
    }

	[Serializable]
	public class CalendarNode{
		[XmlAttribute]
		public int id;

		[XmlAttribute]
		[DefaultValue(0)]
		public int oldid;

		public string calendarname;
		public string accountname;
		public string accounttype;
		public string ca__name;
		public string owner__account;
		/// <summary>
		/// The defaults below are sent unless a caller overrides them; their meaning is defined by
		/// the phone side.
		/// </summary>
		public string visible = "1";
		public string calendar__access__level = "700";
		public string can__modify__timezone= "1";
		public string can__organizer__respond= "1";
		public string sync__events= "1";
	}

	[Serializable]
	public class CalendarQuery : IQQuery {
		public MediaAction action;

		[XmlElement("calendar")]
		public CalendarNode item;

		/// <summary>
		/// Sent under the "calendar" namespace with no paging parameters.
		/// </summary>
		public CalendarQuery( MediaAction action,CalendarNode node ) : base("calendar") {
			this.action = action;
			this.item = node;
		}
	}

    #endregion

}
