using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IContact : IDataItem, IIntIdKeyDataItem, IAccount, IMobileDataItem, IMobileItemSync
	{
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
		string MiddleName { get; set; }
		string MiddlePronunciation { get; set; }
		DateTime ModifiedTime { get; set; }
		IContactStringPropertyList NickNames { get; }
		IContactStringPropertyList Notes { get; }
		IContactOrganizationPropertyList Organizations { get; }
		IContactNormalPropertyList PhoneNumbers { get; }
		string Picture { get; set; }
		byte[] PictureData { get; set; }
		string Prefix { get; set; }
		string RingTone { get; set; }
		IContactNormalPropertyList Sips { get; }
		string Suffix { get; set; }
		IContactNormalPropertyList Websites { get; }
	}

	public interface IContact2 : IContact
	{
		string MaidenName { get; set; }
		IContactNormalPropertyList RelatedNames { get; }
		IContactIMPropertyList SocialProfiles { get; }
	}

	public interface IAccount
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
	}

	public interface IContactList : IList<IContact>, IMobileListSync
	{
		object SyncRoot { get; }
		IContact Add(string givenName, string middleName, string familyName);
		IContact Add();
		IContact Find(int id);
		IContact FindByNumber(string number);
	}

	public interface IContactManager : IMobileReadSync, IMobilePrepareSaveSync, IMobileResManager
	{
		IContactAccountList Accounts { get; }
		ContactCapacitabilities Capacitabibities { get; }
		IContactList Contacts { get; }
		IContactGroupList Groups { get; }
		IContactPropertyLabelList Labels { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
	}

	public interface IContactGroup : IIntIdKeyDataItem
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
		int MemberCount { get; set; }
		string Name { get; set; }
		string Note { get; set; }
	}

	public interface IContactGroupList : IList<IContactGroup>, IMobileWriteSync
	{
		object SyncRoot { get; }
		IContactGroup Add();
		IContactGroup Add(string name);
		IContactGroup Find(string name);
		IContactGroup Find(int id);
	}

	public interface IContactAccount
	{
		bool CanAdd { get; set; }
		AccountKind Kind { get; }
		string Name { get; set; }
		int Sync { get; }
		string Type { get; set; }
	}

	public interface IContactAccountList : IList<IContactAccount>
	{
		IContactAccount Add(string name);
		IContactAccount Add();
		IContactAccount Find(string accountName);
	}

	public interface IContactPropertyLabel : IIntIdKeyDataItem
	{
		PropertyLabelKind Kind { get; }
		string LabelName { get; }
		PropertyLabelType LabelType { get; }
		string Name { get; }
	}

	public interface IContactPropertyLabelList : IList<IContactPropertyLabel>
	{
		IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind);
		IContactPropertyLabel Find(int id, PropertyLabelType type);
		IContactPropertyLabel Find(string idName, PropertyLabelType type);
	}

	public interface IContactProperty : ICloneable, IRWIntIdKeyDataItem, IDataItem
	{
	}

	public interface INamedProperty : IContactProperty
	{
		string Name { get; set; }
	}

	public interface IContactNormalProperty : INamedProperty
	{
		int Primary { get; set; }
		string Value { get; set; }
	}

	public interface IContactStringProperty : IContactProperty
	{
		string Value { get; set; }
	}

	public interface IContactGroupProperty : IContactProperty
	{
		int GroupId { get; set; }
		string Name { get; }
	}

	public interface IContactDateProperty : INamedProperty
	{
		DateTime Value { get; set; }
	}

	public interface IContactIMProperty : IContactNormalProperty
	{
		string ServiceProvider { get; set; }
	}

	public interface IAddressProperty : INamedProperty
	{
		string Address { get; set; }
		string City { get; set; }
		string Country { get; set; }
		string CountryCode { get; set; }
		string ExtendedData { get; set; }
		string POBox { get; set; }
		string PostalCode { get; set; }
		string Province { get; set; }
		string Street { get; set; }
		string SubLocality { get; set; }
	}

	public interface IOrganizationProperty : INamedProperty
	{
		string Company { get; set; }
		string CompanyPronunciation { get; set; }
		string Department { get; set; }
		string Job { get; set; }
		string OfficeLocation { get; set; }
		string Symbol { get; set; }
		string Title { get; set; }
	}

	public interface IContactPropertyList<T> : IList<T>
	{
		T Add();
		T Find(int id);
	}

	public interface INamedPropertyList<T> : IContactPropertyList<T>
	{
		/// <summary>
		/// Adds a property with the given label name.
		/// </summary>
		T Add(string name);
		/// <summary>
		/// Adds a property whose label name is the id written in decimal.
		/// </summary>
		T Add(int labelId);
	}

	public interface IContactNormalPropertyList<T> : INamedPropertyList<T>
	{
		/// <summary>
		/// Adds a property with the label name and the value.
		/// </summary>
		T Add(string name, string value);
	}

	public interface IContactNormalPropertyList : IContactNormalPropertyList<IContactNormalProperty>
	{
	}

	public interface IContactStringPropertyList : IContactPropertyList<IContactStringProperty>
	{
		IContactStringProperty Add(string value);
		void UpdateId(int oldid, int newid);
	}

	public interface IContactGroupPropertyList : IContactPropertyList<IContactGroupProperty>
	{
		IContactGroupProperty Add(int groupid);
		bool Contains(int groupid);
	}

	public interface IContactDatePropertyList : INamedPropertyList<IContactDateProperty>
	{
		IContactDateProperty Add(string name, DateTime value);
		void UpdateId(int oldid, int newid);
	}

	public interface IContactIMPropertyList : IContactNormalPropertyList<IContactIMProperty>
	{
		void UpdateId(int oldid, int newid);
	}

	public interface IContactAddressPropertyList : INamedPropertyList<IAddressProperty>
	{
		void UpdateId(int oldid, int newid);
	}

	public interface IContactOrganizationPropertyList : INamedPropertyList<IOrganizationProperty>
	{
		IOrganizationProperty Add(int labelId, string company, string title);
		IOrganizationProperty Add(string name, string company, string title);
		void UpdateId(int oldid, int newid);
	}
}
