/*
 * Exposes a serialized call-log record as an ICallItem for the backup device, with every property
 * reading or writing the wrapped Record, so the record is the only state the item holds. Times are
 * kept in the record as UTC and shown as local time, and durations are kept as a number of
 * seconds. Assign first runs the base copy, then copies each call-log property from any other
 * ICallItem.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Utility;


namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// Summary description for CallItem.
	/// </summary>
	internal class CallItem: DeviceObject<CalllogRecord> ,ZALRELIN.Device.ICallItem
	{
		/// <summary>
		/// The CalllogManager passed to either constructor.
		/// </summary>
		CalllogManager owner;
		public CallItem( CalllogManager owner, Serialization.CalllogRecord callLog ): base( callLog )
		{
            this.owner = owner;
        }

        /// <summary>
        /// Make a Calllog item with given parameters.
        /// </summary>
        public CallItem( CalllogManager owner, String number, DateTime time, TimeSpan duration, CallType calltype)
        {
            Debug.Assert( owner != null );

            this.owner = owner;
            Record.Number = number;
            // Stored as UTC so that the Time getter, which converts back with UtcToLocal, returns
            // the local time given here.
            Record.Time = DateTimeUtility.LocalToUtc( time );
            // TotalSeconds keeps fractions, so a duration of 1 minute 30.5 seconds is stored as
            // 90.5.
            Record.Duration= duration.TotalSeconds;
            Record.CallType = calltype;
        }

        public override void Assign(object source)
        {
            // The base copy always runs; the property copy below runs only when source implements
            // ICallItem, otherwise the call-log fields are left as they were.
            base.Assign(source);
            ICallItem sicall = source as ICallItem;
            if (sicall != null)
            {
                this.ContactId = sicall.ContactId;
                this.Number = sicall.Number;
                // Goes through the Time setter, so the source's local time is turned back into UTC
                // for this record.
                this.Time = sicall.Time;
                this.CallType = sicall.CallType;
                this.Duration = sicall.Duration;
                this.ContactName = sicall.ContactName;
                this.Location = sicall.Location;
                this.ServiceProvider = sicall.ServiceProvider;
                this.ExtCallType = sicall.ExtCallType;
                this.Read = sicall.Read;
                // Id is not copied, so the target keeps its own Id while taking the source's UID.
                this.UID = sicall.UID;
            }
        }

		#region IDeviceCallItem Members
        public string Number
		{
			get {				
                return Record.Number;
			}
			set { Record.Number=value;}
		}

        public DateTime Time
		{
			get {						
                return DateTimeUtility.UtcToLocal(Record.Time);
			}
			set {
                Record.Time=DateTimeUtility.LocalToUtc(value);
			}
		}

		public TimeSpan Duration
		{
			get {
                // Rebuilds the TimeSpan from the stored seconds, so 90.5 gives 1 minute 30.5
                // seconds.
                return TimeSpan.FromSeconds(Record.Duration);
			}
			set {					
                Record.Duration=value.TotalSeconds;
			}
		}

        public CallType CallType
		{
			get {					
                return Record.CallType;
			}
			set {					
                Record.CallType = value;
			}
		}

		#endregion

		#region IMobileCallItem Members

		public int ContactId { 
			get {
                return Record.ContactId;
			}
			set {
                Record.ContactId=value;
			}
		}

        public string ContactName
		{
			get {
                return Record.ContactName;
			}
			set {
                Record.ContactName=value;
			}
		}

        public string Location
		{
			get {				
                return Record.Location;
			}
			set {
                Record.Location=value;
			}
		}

		public string ServiceProvider
		{
			get {
			    return Record.ServiceProvider;
			}
			set {
                Record.ServiceProvider=value;
			}
		}

        public ExtCallType ExtCallType
		{
			get {							
                return Record.ExtCallType;
			}
			set {
				Record.ExtCallType = value;
			}
		}

		#endregion

		#region IDataItem Members

		public int Id { 
            get {
                return Record.Id;
			}
			set {
                Record.Id=value;
			}
		}

		public string UID {
			get {
                return Record.UID;
			}
			set {
                Record.UID=value;
			}
		}
		#endregion

		#region IDeviceCallItem Members

		public bool Read { 
			get {
                return Record.Read;
			}
			set {
                Record.Read=value;
			}
		}

		#endregion
	}
}
