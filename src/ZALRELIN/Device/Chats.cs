using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IWeChatManager : IMobileResManager, IMobilePrepareSaveSync
	{
		IWeChatAccount Account { get; }
		IAppDocumentDomainList AppFiles { get; }
		SmsCapacitabilities Capacitabilities { get; }
		IWeChatContactItemList Contacts { get; }
		IWeChatThreadList Threads { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}

	public interface IWeChatAccount
	{
		string Id { get; set; }
		string Name { get; set; }
		string PhoneNumber { get; set; }
	}

	public interface IWeChatThread : IDataItem
	{
		byte[] ByteRes { get; set; }
		string ChatId { get; set; }
		string[] ChatImage { get; }
		string ChatName { get; }
		DateTime ChatTime { get; set; }
		bool IsDeleted { get; }
		string StrRes { get; set; }
		WeChatThreadType ThreadType { get; }
		IWeChatMsgItemList WeChatMsgItems { get; }
	}

	public interface IWeChatThreadList : IList<IWeChatThread>, IMobileListSync
	{
		void RejectChanges();
		IWeChatThread Add(string chatid, DateTime modifytime, string strres, byte[] byres);
		IWeChatThread Find(string chatid);
	}

	public interface IWeChatMsgItem : IDataItem
	{
		WeChatAttachmentType AttachmentType { get; set; }
		IAttachmentList Attachments { get; }
		string Body { get; set; }
		string ChatId { get; set; }
		string ContactId { get; set; }
		int Des { get; set; }
		int LocalId { get; set; }
		bool Locked { get; set; }
		string Msg { get; set; }
		DateTime MsgTime { get; set; }
		string Number { get; set; }
		bool Read { get; set; }
		SmsSendState SendState { get; set; }
		string Sender { get; set; }
		long ServerId { get; set; }
		SmsType SmsType { get; set; }
		int Status { get; set; }
		string Subject { get; set; }
		int TableId { get; set; }
		int ThreadId { get; }
		DateTime Time { get; set; }
		int Type { get; set; }
		IWeChatAttachmentList WeChatAttachments { get; }
	}

	public interface IWeChatMsgItemList : IList<IWeChatMsgItem>
	{
		IWeChatMsgItem Add(string chatid,int tableid, int localid, Int64 servierid, DateTime modifytime, string msg, int status, int type, int des, string sender);
		IWeChatMsgItem Find(Int64 servierid);
	}

	public interface IWeChatAttachment : IDataItem, IObjectIdKeyDataItem, IFileMedia
	{
		string Extension { get; set; }
		string FileName { get; set; }
		bool IsFile { get; }
		long LocalFileSize { get; }
		string LocalPath { get; set; }
		string Thumbpath { get; set; }
		string Path { get; }
	}

	public interface IWeChatAttachmentList : IList<IWeChatAttachment>
	{
		IWeChatAttachment Add(string filePath, string thumbpath, WeChatAttachmentType msgType);
		IWeChatAttachment Find(object thumbname);
	}

	/// <summary>
	/// The raw database fields a WeChat contact is copied with.
	/// </summary>
	public interface IWeChatContactItemProperty
	{
		byte[] DBContactLocal { get; }
		byte[] DBContactOther { get; }
		byte[] DBContactRemark { get; }
		byte[] DBContactHeadImage { get; }
		byte[] DBContactProfile { get; }
		byte[] DBContactSocial { get; }
		byte[] DBContactChatRoom { get; }
		byte[] DBContactBrand { get; }
	}

	public interface IWeChatContactItem : IDataItem, IWeChatContactItemProperty
	{
		string Alias { get; }
		int CertificationFlag { get; set; }
		string[] ContactHeadImage { get; }
		byte[] DBContactBrand { get; set; }
		byte[] DBContactChatRoom { get; set; }
		byte[] DBContactHeadImage { get; set; }
		byte[] DBContactLocal { get; set; }
		byte[] DBContactOther { get; set; }
		byte[] DBContactProfile { get; set; }
		byte[] DBContactRemark { get; set; }
		byte[] DBContactSocial { get; set; }
		string Description { get; }
		string EncodeUserName { get; set; }
		bool IsDeleted { get; }
		int Type { get; set; }
		string UserName { get; set; }
		string WeChatAccount { get; }
		string WeChatId { get; set; }
		WechatContactType type { get; }
	}

	public interface IWeChatContactItemList : IList<IWeChatContactItem>
	{
		IWeChatContactItem Add(string wechatid, string userName, int type, int flag, string encodename, byte[] contactlocal, byte[] contactother, byte[] contactremark, byte[] headimage, byte[] profile, byte[] social, byte[] chatroom, byte[] brand);
		IWeChatContactItem Find(string userName);
	}

	public interface IWhatsappManager : IMobileReadSync
	{
	}

	public interface IWhatsappThread : ISmsThread
	{
		IWhatsappMsgItemList WhatsappMsgItems { get; }
	}

	public interface IWhatsappMsgItemList : IList<ISmsItem>
	{
	}

	public interface IWhatsappAttachment : IDataItem
	{
	}

	public interface IWhatsappContactItem : IDataItem
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
		IContactAddressPropertyList Addresses { get; }
		DateTime CreateTime { get; set; }
		IContactDatePropertyList Dates { get; }
		IContactNormalPropertyList Emails { get; }
		string FamilyName { get; set; }
		string FamilyPronunciation { get; set; }
		bool Favorited { get; set; }
		string FormalName { get; set; }
		string FullName { get; set; }
		string GivenName { get; set; }
		string GivenPronunciation { get; set; }
		IContactGroupPropertyList Groups { get; }
		IContactIMPropertyList IMAddresses { get; }
		string MaidenName { get; set; }
		string MiddleName { get; set; }
		string MiddlePronunciation { get; set; }
		DateTime ModifiedTime { get; set; }
		IContactStringPropertyList NickNames { get; }
		IContactStringPropertyList Notes { get; }
		IContactOrganizationPropertyList Organizations { get; }
		string PhoneNumber { get; set; }
		IContactNormalPropertyList PhoneNumbers { get; }
		string Picture { get; set; }
		string Prefix { get; set; }
		IContactNormalPropertyList RelatedNames { get; }
		string RingTone { get; set; }
		IContactNormalPropertyList Sips { get; }
		IContactIMPropertyList SocialProfiles { get; }
		string Suffix { get; set; }
		string UID { get; set; }
		IContactNormalPropertyList Websites { get; }
	}
}
