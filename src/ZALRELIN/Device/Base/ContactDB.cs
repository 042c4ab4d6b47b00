/*
 * Reads an address-book SQLite database, a separate image database and an optional account
 * database, and turns their rows into plain item objects for contacts, groups, stores and
 * per-contact multi-value properties. The constructor opens one SqliteHelper per database and then
 * builds the version-dependent query texts in InitSql, so every Get method depends on that having
 * run. Most reads go through addressHelper.ExecuteDataReader with a callback that adds to each
 * item as it is read. Contacts get picture bytes from the image database, groups get their member
 * ids, accounts get a display name from the account database, and address or IM properties get
 * their sub-entries. Stores of Type 0 count as local in each kind filter, and Dispose closes all
 * three helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Functional;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 联系人数据库访问类
    /// </summary>
    public class ContactDB : IContactDB, IDisposable
    {
        #region SQL Statements
        
        /// <summary>
        /// Set by InitSql to the field list, the optional maiden-name column and the FROM clause;
        /// the two filtered contact queries at 31 and 32 are built from it.
        /// </summary>
        private string GetBaseInfo_ABPerson;
        /// <summary>
        /// Column aliases such as Id, FirstPro, org, depart and createTime match field names of
        /// DBContactItem, so renaming either side changes which fields get filled.
        /// </summary>
        private const string GetBaseInfo_ABPersonFields = @"SELECT a.ROWID as Id, First, Last, Middle, FirstPhonetic as FirstPro, MiddlePhonetic as MiddlePro, LastPhonetic as LastPro, Organization as org, Department as depart, Note as note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate as createTime, ModificationDate as modifyTime, a.ExternalIdentifier as exIdentify, StoreID as accountId, DisplayName as displayName, a.ExternalModificationTag as exModifyTag, a.ExternalUUID as uuid, FirstSortSection as firstSec, LastSortSection as lastSec, FirstSortLanguageIndex as firstIndex, LastSortLanguageIndex as lastIndex, PersonLink, ImageURI as uri, IsPreferredName, b.Name as storeName, b.Type as storeType ";

        /// <summary>
        /// Appended only when the major version is 9 or higher; with an 8.x version the Maiden
        /// field of each contact stays unset.
        /// </summary>
        private const string GetBaseInfo_ABPerson9Fields = ", a.PreviousFamilyName as Maiden ";

        /// <summary>
        /// The LEFT JOIN keeps contacts without a matching store; for them b.Type is NULL, so both
        /// the "!= 0" and "= 0" filters drop them and only the unfiltered query returns them.
        /// </summary>
        private const string GetBaseInfo_ABPersonFrom = " FROM ABPerson a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";

        private string GetInfoExpLocal_ABPerson;
        private string GetLocalInfo_ABPerson;

        /// <summary>
        /// The count queries reuse the same FROM clause and filters, so GetContactCount(kind)
        /// matches the number of rows GetContacts(kind) yields.
        /// </summary>
        private const string GetAllPersonCount = @"select count(*) " + GetBaseInfo_ABPersonFrom;

        private const string GetExpLocalPersonCount = @"select count(*) " + GetBaseInfo_ABPersonFrom + " WHERE b.Type != 0";

        private const string GetLocalPersonCount = @"select count(*) " + GetBaseInfo_ABPersonFrom + " WHERE b.Type = 0";

        private string SelectAccounts;
        /// <summary>
        /// This initializer is always replaced, because InitSql assigns SelectAccountsEx in both of
        /// its version branches.
        /// </summary>
        private string SelectAccountsEx = "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag, ABAccount.AccountIdentifier as AccountIdentifier FROM ABStore left join ABAccount on ABStore.AccountID=ABAccount.ROWID WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
        private string SelectLocalAccount;
        private string SelectLocalAccountEx;
        private string SelectOtherAccount;
        private string SelectOtherAccountEx;
        private string SelectAllAccount;
        private string SelectAllAccountEx;

        /// <summary>
        /// Group rows carry storeType from the joined store; the two derived queries below filter
        /// on it with the same Type 0 rule used for contacts.
        /// </summary>
        private static string GetGroups_ABGroup = @"SELECT a.ROWID as Id, a.Name, a.ExternalIdentifier as exIdentify, StoreID, ExternalUUID as uuid, a.ExternalModificationTag as tag, b.Name as storeName, b.Type as storeType FROM ABGroup a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
        private static string SelectLocalGroups = GetGroups_ABGroup + " WHERE b.Type = 0";
        private static string SelectExpLocGroups = GetGroups_ABGroup + "WHERE b.Type != 0";

        /// <summary>
        /// Returns each member id of one group; GetGroups runs it once for every group it reads.
        /// </summary>
        private static string GetMembersByGroupId_ABGroupMembers = @"SELECT member_id as id FROM ABGroupMembers WHERE group_id = @group_id";

        private static string GetGroupsByMemberId_ABGroupMembers = @"SELECT UID, group_id as id FROM ABGroupMembers WHERE member_id = @member_id";

        /// <summary>
        /// Shared by all multi-value property reads, not only dates: record_id selects the contact,
        /// property selects the PropertyKind, and the label join supplies the text that the item's
        /// Name is mapped from.
        /// </summary>
        private static string GetDates_ABMultiValue = @"SELECT a.UID, a.value as Value, a.identifier as identifier, b.value as label FROM ABMultiValue a LEFT JOIN ABMultiValueLabel b ON a.label = b.rowid WHERE a.record_id = @recordId AND a.property = @property ";

        private static string GetALLSubProperties_ABMultiValueEntry = @"SELECT b.value as name, a.value as Value FROM ABMultiValueEntry a LEFT JOIN ABMultiValueEntryKey b ON a.key = b.rowid ";

        /// <summary>
        /// Restricted to the sub-entries of one multi-value row, whose UID the address and IM
        /// callbacks pass as parent_id.
        /// </summary>
        private static string GetSubPropertiesByUID_ABMultiValueEntry = GetALLSubProperties_ABMultiValueEntry + " WHERE a.parent_id = @parent_id";

        /// <summary>
        /// GetImageData tries this thumbnail query first and falls back to the full-size query
        /// below when it yields null.
        /// </summary>
        private static string GetThumbImg = @"SELECT data FROM ABThumbnailImage WHERE record_id = @record_id";
        private static string GetSrcImg = @"SELECT data FROM ABFullSizeImage WHERE record_id = @record_id";

        #endregion

        private string accountDBPath;
        private string addressBookDBPath;
        private string imageDBPath;
        private Version version;

        private SqliteHelper accountHelper;
        private SqliteHelper addressHelper;
        private SqliteHelper imageHelper;

        /// <summary>
        /// Set once the image database reports corruption; from then on this instance skips every
        /// picture lookup.
        /// </summary>
        private bool imageDBMalformed;

        #region constructor

        /// <summary>
        /// The account database is optional and gets a helper only when its path names an existing
        /// file, while the address-book and image helpers are always created. InitSql runs last
        /// because the query fields are empty until it does.
        /// </summary>
        public ContactDB(string accountDBPath, string addressBookDBPath, string imageDBPath, Version version)
        {
            this.accountDBPath = accountDBPath;
            if (!String.IsNullOrEmpty(accountDBPath) && File.Exists(accountDBPath))
            {
                accountHelper = new SqliteHelper(accountDBPath);
            }
            this.addressBookDBPath = addressBookDBPath;
            this.imageDBPath = imageDBPath;
            this.version = version;

            addressHelper = new SqliteHelper(addressBookDBPath);
            imageHelper = new SqliteHelper(imageDBPath);

            InitSql(version);
        }

        #endregion

        #region IContactDB Members

        /// <summary>
        /// Each helper is closed at most once and then set to null, so a second Dispose does
        /// nothing; afterwards AccountExists returns false.
        /// </summary>
        public void Dispose()
        {
            if (accountHelper != null)
            {
                accountHelper.Close();
                accountHelper = null;
            }

            if (addressHelper != null)
            {
                addressHelper.Close();
                addressHelper = null;
            }

            if (imageHelper != null)
            {
                imageHelper.Close();
                imageHelper = null;
            }
        }

        public bool Exists
        {
            // Checks the file on disk rather than the helper, so it still answers after Dispose.
            get { return File.Exists(addressBookDBPath); }
        }

        public bool AccountExists
        {
            get
            {
                // Needs both the account database and an ABAccount table inside the address-book
                // database; GetAccounts repeats this test to choose its query set.
                return accountHelper != null && accountHelper.DataBaseExists && addressHelper.TableExists("ABAccount");
            }
        }

        /// <summary>
        /// Picks the count query for the kind; a kind outside the three listed cases leaves SQL
        /// empty.
        /// </summary>
        public int GetContactCount(SelectDataKind kind)
        {
            string SQL = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    SQL = GetAllPersonCount;
                    break;
                case SelectDataKind.ExcludeLocal:
                    SQL = GetExpLocalPersonCount;
                    break;
                case SelectDataKind.OnlyLocal:
                    SQL = GetLocalPersonCount;
                    break;
            }

            return addressHelper.ExecuteIntScalar(SQL);
        }

		public IEnumerable<DBContactAccount> GetAccounts(SelectDataKind kind)
		{
            string SQL = string.Empty;

		    // Evaluated once and captured by the callback below, so every row of one call is
		    // handled the same way.
		    bool accountExists = accountHelper != null && accountHelper.DataBaseExists && addressHelper.TableExists("ABAccount");
		    if (accountExists)
		    {
                switch (kind)
                {
                    case SelectDataKind.All:
                        SQL = SelectAllAccountEx;
                        break;
                    case SelectDataKind.ExcludeLocal:
                        SQL = SelectOtherAccountEx;
                        break;
                    case SelectDataKind.OnlyLocal:
                        SQL = SelectLocalAccountEx;
                        break;
                }
		    }
		    else
		    {
                switch (kind)
                {
                    case SelectDataKind.All:
                        SQL = SelectAllAccount;
                        break;
                    case SelectDataKind.ExcludeLocal:
                        SQL = SelectOtherAccount;
                        break;
                    case SelectDataKind.OnlyLocal:
                        SQL = SelectLocalAccount;
                        break;
                }
		    }
            
			// The Ex queries include AccountIdentifier; the callback copies it into UUID and, when
			// it is non-empty, resolves a display name. Without the account database no lookup
			// runs and AccountName stays unset.
			DeserializationCallback<DBContactAccount> callback = delegate(DBContactAccount item)
			{
			    if (accountExists)
			    {
			        var uuid = item.UUID = item.AccountIdentifier;
			        if (!string.IsNullOrEmpty(uuid))
			        {
			            item.AccountName = GetAccountNameByUUID(uuid);
			        }
			    }
			};
			return addressHelper.ExecuteDataReader<DBContactAccount>(callback, SQL);
		}

	    /// <summary>
	    /// Reads only the first matching ZACCOUNT row. If that row has a ZPARENTACCOUNT value, the
	    /// name is replaced by the description of the row whose Z_PK equals it. On any exception
	    /// the error is logged and the name found so far, possibly empty, is returned.
	    /// </summary>
	    private string GetAccountNameByUUID(string accountUUID)
	    {
            string name = string.Empty;
            string parentUUID = string.Empty;
	        try
	        {
                using (SQLiteDataReader reader = accountHelper.ExecuteReader("select ZPARENTACCOUNT,ZACCOUNTDESCRIPTION as accountdesc from ZACCOUNT WHERE ZIDENTIFIER=@UUID", new SQLiteParameter("@UUID", accountUUID)))
                {
                    while (reader.Read())
                    {
                        name = DbDataReaderHelper.GetString(reader, 1, string.Empty);
                        parentUUID = DbDataReaderHelper.GetString(reader, 0, string.Empty);
                        // Stopping after the first row means later rows with the same identifier
                        // are ignored.
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(parentUUID))
                {
                    // Overwrites the child's own description, so an account that has a parent
                    // reports the parent's description.
                    name = accountHelper.ExecuteStringScalar("select ZACCOUNTDESCRIPTION as accountdesc from ZACCOUNT WHERE Z_PK=@pk", new SQLiteParameter("@pk", parentUUID));
                }

                return name;
	        }
	        catch (Exception e)
	        {
	            Loger.Write(e);
                return name;
	        }
	    }

		public IEnumerable<DBContactGroupItem> GetGroups(SelectDataKind kind)
		{
			string SQL = string.Empty;

			switch (kind)
			{
				case SelectDataKind.All:
					SQL = GetGroups_ABGroup;
					break;
				case SelectDataKind.ExcludeLocal:
					SQL = SelectExpLocGroups;
					break;
				case SelectDataKind.OnlyLocal:
					SQL = SelectLocalGroups;
					break;
			}

			// Each group costs one extra query, and its member list is filled while that group is
			// being read.
			DeserializationCallback<DBContactGroupItem> callback = delegate(DBContactGroupItem item)
			{
				item.members = addressHelper.ExecuteStringList(GetMembersByGroupId_ABGroupMembers, new SQLiteParameter("@group_id", item.Id));
			};
			return addressHelper.ExecuteDataReader<DBContactGroupItem>(callback, SQL);
		}

        public IEnumerable<DBContactItem> GetContacts(SelectDataKind kind)
        {
			string SQL = string.Empty;

			switch (kind)
			{
				case SelectDataKind.All:
					SQL = GetBaseInfo_ABPerson;
					break;
				case SelectDataKind.ExcludeLocal:
					SQL = GetInfoExpLocal_ABPerson;
					break;
				case SelectDataKind.OnlyLocal:
					SQL = GetLocalInfo_ABPerson;
					break;
			}

			// Picture bytes are attached to each contact as it is read; GetImageData catches its
			// own exceptions, so image-database errors never stop the contact enumeration.
			DeserializationCallback<DBContactItem> callback = delegate(DBContactItem item)
			{
				GetImageData(item);
			};
			return addressHelper.ExecuteDataReader<DBContactItem>(callback, SQL);
        }

		public IEnumerable<DBContactGroupPropertyItem> GetGroupProperties(DBContactItem contactItem)
		{
			// Yields one item per ABGroupMembers row in which this contact is the member, with the
			// group id aliased to id.
			return addressHelper.ExecuteDataReader<DBContactGroupPropertyItem>(GetGroupsByMemberId_ABGroupMembers, new SQLiteParameter("@member_id", contactItem.Id));
		}

		/// <summary>
		/// Chains the key-building step after any caller callback; adding a handler to a null
		/// delegate yields just that handler, which is why the normal and date readers can pass
		/// null.
		/// </summary>
		private IEnumerable<T> GetContactProperties<T>(DBContactItem contactItem, PropertyKind kind, DeserializationCallback<T> callback) where T : DBContactBasePropertyItem, new()
		{
			callback += delegate(T item)
			{
				// Joins kind, contact id and identifier with slashes, e.g. kind 3, contact 12,
				// identifier 0 gives "3/12/0"; InvariantCulture keeps the number formatting
				// independent of the current locale.
				item.Key = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}/{1}/{2}", (int)kind, contactItem.Id, item.identifier);
			};
			return addressHelper.ExecuteDataReader<T>(callback, GetDates_ABMultiValue, new SQLiteParameter("@recordId", contactItem.Id), new SQLiteParameter("@property", (int)kind));
		}

		public IEnumerable<DBContactNormalPropertyItem> GetNormalProperties(DBContactItem contactItem, PropertyKind kind)
		{
			// Plain values have no sub-entries, so only the key step runs for each row.
			return GetContactProperties<DBContactNormalPropertyItem>(contactItem, kind, null);
		}

		public IEnumerable<DBContactDatePropertyItem> GetDateProperties(DBContactItem contactItem, PropertyKind kind)
		{
			return GetContactProperties<DBContactDatePropertyItem>(contactItem, kind, null);
		}

		public IEnumerable<DBContactAddressPropertyItem> GetAddressProperties(DBContactItem contactItem, PropertyKind kind)
		{
			// For each address row, loads its sub-entries by UID and copies the recognised ones
			// into fields, mapping State to Province and ZIP to PostalCode; keys not listed in
			// SubPropertyName are ignored.
			DeserializationCallback<DBContactAddressPropertyItem> callback = delegate(DBContactAddressPropertyItem item)
			{
				foreach (DBSubPropertyItem subItem in addressHelper.ExecuteDataReader<DBSubPropertyItem>(GetSubPropertiesByUID_ABMultiValueEntry, new SQLiteParameter("@parent_id", item.UID)))
				{
					switch (subItem.Name)
					{
						case SubPropertyName.Country:
							item.Country = subItem.Value;
							break;
						case SubPropertyName.State:
							item.Province = subItem.Value;
							break;
						case SubPropertyName.City:
							item.City = subItem.Value;
							break;
                        case SubPropertyName.SubLocality:
                            item.SubLocality = subItem.Value;
                            break;
						case SubPropertyName.Street:
							item.Street = subItem.Value;
							break;
						case SubPropertyName.ZIP:
							item.PostalCode = subItem.Value;
							break;
						case SubPropertyName.CountryCode:
							item.CountryCode = subItem.Value;
							break;
					}
				}
			};
			return GetContactProperties<DBContactAddressPropertyItem>(contactItem, kind, callback);
		}

		public IEnumerable<DBContactIMPropertyItem> GetIMProperties(DBContactItem contactItem, PropertyKind kind)
		{
			// Both username and url write Value, so when a row has both, whichever sub-entry the
			// reader returns later wins.
			DeserializationCallback<DBContactIMPropertyItem> callback = delegate(DBContactIMPropertyItem item)
			{
				foreach (DBSubPropertyItem subItem in addressHelper.ExecuteDataReader<DBSubPropertyItem>(GetSubPropertiesByUID_ABMultiValueEntry, new SQLiteParameter("@parent_id", item.UID)))
				{
					switch (subItem.Name)
					{
						case SubPropertyName.service:
							item.ServiceProvider = subItem.Value;
							break;
						case SubPropertyName.username:
							item.Value = subItem.Value;
							break;
						case SubPropertyName.url:
							item.Value = subItem.Value;
							break;
					}
				}
			};
			return GetContactProperties<DBContactIMPropertyItem>(contactItem, kind, callback);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Does nothing once imageDBMalformed is set.
		/// </summary>
		private void GetImageData(DBContactItem item)
		{			
			if (!imageDBMalformed)
			{
			    try
			    {
                    object obj = imageHelper.ExecuteScalar(GetThumbImg, new SQLiteParameter("@record_id", item.Id));
                    // A null thumbnail result falls back to the full-size image of the same
                    // record.
                    if (obj == null)
                    {
                        obj = imageHelper.ExecuteScalar(GetSrcImg, new SQLiteParameter("@record_id", item.Id));
                    }
                    if (obj != null)
                    {
                        item.PictureData = (byte[])obj;
                    }
			    }
			    catch (SQLiteException sqle)
			    {
			        // Only a Corrupt result code disables later lookups; other SQLite errors are
			        // logged and the next contact tries again.
			        if (sqle.ResultCode == SQLiteErrorCode.Corrupt)
			        {
			            imageDBMalformed = true;
			        }
			        Loger.Write(sqle);
			    }
			    catch (Exception e)
			    {
			        Loger.Write(e);
			    }
			}
		}

        /// <summary>
        /// Builds the version-dependent SQL texts. The constructor calls this before any query
        /// runs, and every Get method reads the strings it sets for its own instance.
        /// </summary>
        private void InitSql(Version version)
        {
            // Version 9 and above add the maiden-name column; e.g. version 9.0 gives fields +
            // Maiden + FROM, while 8.4 gives fields + FROM.
            if (version.Major >= 9)
            {
                GetBaseInfo_ABPerson = GetBaseInfo_ABPersonFields + GetBaseInfo_ABPerson9Fields + GetBaseInfo_ABPersonFrom;
            }
            else
            {
                GetBaseInfo_ABPerson = GetBaseInfo_ABPersonFields + GetBaseInfo_ABPersonFrom;
            }

            // The base text ends with the FROM clause and has no WHERE of its own, so each filter
            // can be appended directly.
            GetInfoExpLocal_ABPerson = GetBaseInfo_ABPerson + @" WHERE b.Type != 0";

            GetLocalInfo_ABPerson = GetBaseInfo_ABPerson + @" WHERE b.Type = 0";
			
            // Major version 5 and above also select ExternalSyncTag as syncTag; for earlier
            // versions syncTag stays unset.
            if (version.Major >= 5)
            {
                SelectAccounts = @"SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag FROM ABStore WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }
            else
            {
                SelectAccounts = @"SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag FROM ABStore WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }
            
            // The base text ends in a parenthesised WHERE condition, so these suffixes extend it
            // with AND or OR.
            SelectLocalAccount = SelectAccounts + " AND Type = 0";
            SelectOtherAccount = SelectAccounts + " AND Type != 0";
            // Because of the OR, the all-accounts query also returns Type 0 stores that own no
            // contacts or groups, sorted ascending by Type.
            SelectAllAccount = SelectAccounts + " OR Type = 0 ORDER BY Type";

            // Same version split as above, with the ABAccount join added to supply
            // AccountIdentifier.
            if (version.Major >= 5)
            {
                SelectAccountsEx = "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag, ABAccount.AccountIdentifier as AccountIdentifier FROM ABStore left join ABAccount on ABStore.AccountID=ABAccount.ROWID WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }
            else
            {
                SelectAccountsEx = "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ABAccount.AccountIdentifier as AccountIdentifier FROM ABStore left join ABAccount on ABStore.AccountID=ABAccount.ROWID WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }

            SelectLocalAccountEx = SelectAccountsEx + " AND Type = 0";
            SelectOtherAccountEx = SelectAccountsEx + " AND Type != 0";
            SelectAllAccountEx = SelectAccountsEx + " OR Type = 0 ORDER BY Type";
        }

		/// <summary>
		/// Holds one row of the sub-property query: the entry key text and its value.
		/// </summary>
		private class DBSubPropertyItem
		{
			[Obfuscation]
			public string Name;
			[Obfuscation]
			public string Value;
		}

		/// <summary>
		/// String switches compare exactly and case-sensitively, so a sub-entry key must match one
		/// of these texts to be copied.
		/// </summary>
		private static class SubPropertyName
		{
			public const string username = "username";
			public const string service = "service";
			public const string url = "url";
			public const string Country = "Country";
			public const string Street = "Street";
			public const string ZIP = "ZIP";
			public const string State = "State";
			public const string City = "City";
			public const string CountryCode = "CountryCode";
            public const string SubLocality = "SubLocality";
		}

		#endregion
	}

	/// <summary>
	/// Filled from an account-store row; UUID and AccountName are set only by the GetAccounts
	/// callback when the account database is present.
	/// </summary>
	public class DBContactAccount
	{
		[Obfuscation]
		public int Id;
		[Obfuscation]
		public string Name;
		[Obfuscation]
		public string exIdentify;
		[Obfuscation]
		public string AccountIdentifier;
		[Obfuscation]
		public int Type;
		[Obfuscation]
		public string syncTag;
        [Obfuscation]
        public string UUID;
        [Obfuscation]
        public string AccountName;
	}
    
	/// <summary>
	/// Filled from an ABGroup row; members holds the ids that GetGroups loads for each group.
	/// </summary>
	public class DBContactGroupItem
	{
		[Obfuscation]
		public int Id;
		[Obfuscation]
		public string Name;
		[Obfuscation]
		public int StoreID;
        [Obfuscation]
        public int storeType;
        [Obfuscation]
        public List<string> members;

        /// <summary>
        /// Prefixes the id, e.g. Id 5 gives "Group/5", which keeps it apart from contact keys,
        /// which are the bare id.
        /// </summary>
        [XmlIgnore]
        public string Key
        {
            get { return string.Format("Group/{0}", Id); }
        }
	}


	/// <summary>
	/// Fields receive the aliased columns of the contact query; PictureData is set afterwards from
	/// the image database, and Maiden only with version 9 and above.
	/// </summary>
	public class DBContactItem
	{
		[Obfuscation]
		public int Id;
		[Obfuscation]
		public int accountId;
        [Obfuscation]
        public int storeType;
		[Obfuscation]
		public string First;
		[Obfuscation]
		public string Last;
		[Obfuscation]
		public string Middle;
		[Obfuscation]
		public string FirstPro;
		[Obfuscation]
		public string LastPro;
		[Obfuscation]
		public string MiddlePro;
		[Obfuscation]
		public string Prefix;
		[Obfuscation]
		public string Suffix;
		[Obfuscation]
		public string Maiden;
		[Obfuscation]
		public string Nickname;
		[Obfuscation]
		public string note;
		[Obfuscation]
		public byte[] PictureData;
		[Obfuscation]
		public double createTime;
		[Obfuscation]
		public double modifyTime;
		[Obfuscation]
		public double Birthday;
		[Obfuscation]
		public string org;
		[Obfuscation]
		public string depart;
		[Obfuscation]
		public string JobTitle;

	    /// <summary>
	    /// The row id as text, e.g. Id 12 gives "12".
	    /// </summary>
	    public string Key
	    {
            get { return Id.ToString(); }
	    }
	}

	public class DBContactGroupPropertyItem
	{
		[Obfuscation]
		public int Id;
	}


	/// <summary>
	/// Common to all multi-value property items: UID links the row to its sub-entries, identifier
	/// feeds Key, and label is the raw label text.
	/// </summary>
	public class DBContactBasePropertyItem
	{
		[Obfuscation]
		public int UID;
		[Obfuscation]
		public int identifier;
		[Obfuscation]
		public string label;

		[XmlIgnore]
		private string name;
        /// <summary>
        /// Set by GetContactProperties to the kind/contact/identifier form while the row is read.
        /// </summary>
        [XmlIgnore]
		public string Key;

		[XmlIgnore]
		public string Name
		{
			get
			{
				// Maps the label once and caches it; an empty label, or a mapping that returns
				// null, leaves name null, so the lookup runs again on the next read.
				if (name == null && !string.IsNullOrEmpty(label))
				{
					name = DBPropertyLabelMapping.GetLabelName(label);
				}
				return name;
			}
		}
	}

	public class DBContactNormalPropertyItem : DBContactBasePropertyItem
	{
		[Obfuscation]
		public string Value;
	}


	/// <summary>
	/// Value is read as a double from the shared multi-value query.
	/// </summary>
	public class DBContactDatePropertyItem : DBContactBasePropertyItem
	{
		[Obfuscation]
		public double Value;
	}


	/// <summary>
	/// Filled partly from the multi-value row and partly from sub-entries by GetAddressProperties.
	/// </summary>
	public class DBContactAddressPropertyItem : DBContactBasePropertyItem
	{
		[Obfuscation]
		public string Country;
		[Obfuscation]
		public string Province;
        [Obfuscation]
        public string City;
        [Obfuscation]
        public string SubLocality;
        [Obfuscation]
        public string Street;
		[Obfuscation]
		public string Address;
		[Obfuscation]
		public string PostalCode;
		[Obfuscation]
		public string POBox;
        [Obfuscation]
        public string ExtendedData;
        [Obfuscation]
        public string CountryCode;
	}


	/// <summary>
	/// ServiceProvider comes from the service sub-entry, and Value from the username or url
	/// sub-entry.
	/// </summary>
	public class DBContactIMPropertyItem : DBContactBasePropertyItem
	{
		[Obfuscation]
		public string ServiceProvider;
		[Obfuscation]
		public string Value;
	}

}
