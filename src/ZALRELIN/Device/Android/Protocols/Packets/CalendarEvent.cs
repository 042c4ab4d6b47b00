/*
 * Defines the XML packets for calendar events. A CalendarEventQuery carries one action and a
 * single event node under the "event" namespace. A CalendarEventResponse returns the matching
 * events as an array. Each CalendarEventNode nests its attendees, reminders and alert times as
 * child item lists. The four recurrence fields marked XmlIgnore never reach the wire, so only
 * members without that attribute are exchanged.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [Serializable]
    public class CalendarEventQuery : IQQuery
    {
        public MediaAction action;

        /// <summary>
        /// Holds the single event the action applies to, written as one &lt;event&gt; element.
        /// </summary>
        [XmlElement("event")]
        public CalendarEventNode item;

        public CalendarEventQuery(MediaAction action, CalendarEventNode node)
            : base("event")
        {
            this.action = action;
            this.item = node;
        }
    }

    [Serializable]
    public class CalendarEventResponse : IQResponse
    {
        /// <summary>
        /// Because this is XmlElement on an array rather than XmlArray, each node becomes its own
        /// &lt;event&gt; sibling element with no wrapper around them.
        /// </summary>
        [XmlElement("event")]
        public CalendarEventNode[] items;
    }

    [Serializable]
    [XmlRoot("event")]
    public class CalendarEventNode
    {
        /// <summary>
        /// id and oldid are XML attributes of &lt;event&gt;, while every other plain member is a
        /// child element.
        /// </summary>
        [XmlAttribute]
        public int id;
        public string syncid;
        [XmlAttribute]
        public int oldid;
        public string name;
        public long starttime;
        public long endtime;
        public string place;
        public string desc;
        public string timezone;

        /// <summary>
        /// repeat, interval, repeatcount and repeatuntiltime are XmlIgnore, so XmlSerializer
        /// neither writes nor reads them; they keep whatever local code assigns.
        /// </summary>
        [XmlIgnore]
        public EventRepeatType repeat;
        [XmlIgnore]
        public int interval;
        [XmlIgnore]
        public int repeatcount;
        [XmlIgnore]
        public DateTime repeatuntiltime;
        public string accountname;
        public string accounttype;
        public int calendarid;
        public string calendarname;
        public int allday;
        public int hasalarm;
        public EventStatus status;
        public int visibility;
        public string duration;
        public int transparency;


        /// <summary>
        /// Each list gets a wrapper element, such as &lt;attendees&gt;, holding one &lt;item&gt;
        /// child per entry. Attendee items carry name and email as attributes, reminder items carry
        /// the minutes as text, and alert items carry alarmtime as an attribute.
        /// </summary>
        [XmlArray("attendees")]
        [XmlArrayItem("item")]
        public CalendarAttendeeNode[] attendees;

        [XmlArray("reminder")]
        [XmlArrayItem("item")]
        public CalendarReminderNode[] reminders;

        [XmlArray("alert")]
        [XmlArrayItem("item")]
        public CalendarAlertTimeNode[] alerts;
        public string rrule;
        public string originalid;

    }

    [Serializable]
    public class CalendarAttendeeNode : DataSubNode
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string email;
    }

    [Serializable]
    public class CalendarReminderNode : DataSubNode
    {
        [XmlText]
        public long minutes;
    }

    [Serializable]
    public class CalendarAlertTimeNode : DataSubNode
    {
        [XmlAttribute]
        public long alarmtime;
    }
}
