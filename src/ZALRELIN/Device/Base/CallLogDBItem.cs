using System.Reflection;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// One row of the call table as the call history query selects it: flags comes in as
	/// calltype (bit 0 set for incoming calls), duration in seconds and date in seconds since
	/// 1970. read is there only from system version 6 on.
	/// </summary>
	internal class CallLogDBItem
	{
		[Obfuscation]
		public int id;
		[Obfuscation]
		public string address;
		[Obfuscation]
		public int calltype;
		[Obfuscation]
		public long duration;
		[Obfuscation]
		public long date;
		[Obfuscation]
		public bool read;
	}
}
