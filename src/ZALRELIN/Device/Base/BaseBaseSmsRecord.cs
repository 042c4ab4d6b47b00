/*
 * Plain field holder for one text message: ids, subject, body, number, type, time, send state and
 * flags.
 */
using System;

namespace ZALRELIN.Device.Base
{
	public class BaseBaseSmsRecord : DataRecord
	{
		public int id;
		public int contactid;
		public string subject;
		public string text;
		public string number;
		public SmsType smstype;
		public DateTime time;
		public SmsSendState sendstate;
		public bool locked;
		public bool read;
	}
}
