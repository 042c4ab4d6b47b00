using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface ICallItem : IDataItem, IIntIdKeyDataItem, IRWIntIdKeyDataItem, IMobileItemSync
	{
		string Number { get; }
		DateTime Time { get; }
		TimeSpan Duration { get; }
		CallType CallType { get; }
		ExtCallType ExtCallType { get; }
		int ContactId { get; }
		string ContactName { get; }
		string Location { get; }
		string ServiceProvider { get; }
		string UID { get; }
		bool Read { get; }
	}

	public interface ICallItemList : IList<ICallItem>, IMobileSync
	{
		ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype);
		ICallItem Find(int id);
	}

	public interface ICallManager : IMobileResManager
	{
		ICallItemList CallLog { get; }
		CallCapacitabilities Capacitabilities { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
		IAsyncTask Hangup(SyncCompletedHandler completed);
	}

	public interface IBlockedCallItem : IDataItem, IIntIdKeyDataItem
	{
		string Number { get; set; }
		string UnCanonNumber { get; set; }
	}

	public interface IBlockedCallList : IList<IBlockedCallItem>
	{
		IBlockedCallItem Add(string number, string unCanonNumber);
		IBlockedCallItem Find(int id);
	}

	public interface IBlockedListManager : IMobileResManager, IMobilePrepareSaveSync
	{
		IBlockedCallList BlockedList { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}
}
