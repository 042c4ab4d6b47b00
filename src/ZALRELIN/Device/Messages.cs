using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface ISmsItem : IDataItem, IIntIdKeyDataItem, IMsgItem, IMobileItemSync, IMobileAssignable
	{
		IAttachmentList Attachments { get; }
		string Body { get; set; }
		string ContactId { get; set; }
		bool Locked { get; set; }
		string Number { get; set; }
		bool Read { get; set; }
		new SmsSendState SendState { get; set; }
		SmsType SmsType { get; set; }
		string Subject { get; set; }
		int ThreadId { get; }
		DateTime Time { get; set; }
	}

	public interface ISmsItemList : IList<ISmsItem>, IMobileReadSync
	{
		ISmsItem Add(SmsType smsType, string number, string body);
		ISmsItem Find(int id);
	}

	public interface ISmsThread : IDataItem, IIntIdKeyDataItem, IMobileItemSync, IMobileAssignable
	{
		bool AllRead { get; }
		string DisplayName { get; }
		ISmsItemList Items { get; }
		int MessageCount { get; }
		string[] Numbers { get; }
		string Snippet { get; }
		DateTime Time { get; }
		int UnReadCount { get; }
		IAsyncTask Load(SyncCompletedHandler completed, object userState);
		ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
	}

	public interface ISmsThread2 : ISmsThread
	{
		new bool AllRead { get; set; }
		new string DisplayName { get; set; }
		bool IsAllThread { get; }
		new int MessageCount { get; set; }
		IMsgNumberList NumberInfos { get; }
		new string Snippet { get; set; }
		new DateTime Time { get; set; }
		string UID { get; set; }
		new int UnReadCount { get; set; }
		new ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
	}

	public interface ISmsThreadList : IList<ISmsThread>, IMobileSync
	{
		void RejectChanges();
		object SyncRoot { get; }
		ISmsThread Add(int id);
		ISmsThread Add(int id, string[] numbers, DateTime lastTime);
		ISmsThread Find(string[] numbers);
		ISmsThread Find(int id);
	}

	public interface ISmsManager : IMobileResManager
	{
		ISmsItemList AllSms { get; }
		SmsCapacitabilities Capacitabilities { get; }
		int SMSCount { get; }
		ISmsThreadList Threads { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
		ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
	}

	public interface IAttachment : IDataItem, IObjectIdKeyDataItem, IFileMedia
	{
		string MimeType { get; }
	}

	public interface IAttachmentList : IList<IAttachment>
	{
		IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType);
		IAttachment Find(object id);
	}

	public interface IMsgItem
	{
		SmsSendState SendState { get; }
	}

	/// <summary>
	/// A message attachment as an iPhone keeps it: with its own unique id.
	/// </summary>
	public interface IIOSAttachment : IAttachment
	{
		string UID { get; set; }
	}

	/// <summary>
	/// A message as an iPhone keeps it: with its unique id, and the MIME type and raw payload of
	/// rich messages.
	/// </summary>
	public interface IIOSSmsItem : ISmsItem
	{
		string UID { get; set; }
		string MimeType { get; set; }
		byte[] Payload { get; set; }
	}

	/// <summary>
	/// A number of a message thread: as written, in its raw form, and the country it belongs to.
	/// </summary>
	public interface IMsgNumber
	{
		string Number { get; }
		string UnCanonNumber { get; }
		string Country { get; }
	}

	public interface IMsgNumberList : IEnumerable<IMsgNumber>
	{
	}
}
