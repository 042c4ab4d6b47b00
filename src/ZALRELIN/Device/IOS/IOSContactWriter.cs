using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Writes contacts and groups into the device's address book (AddressBook.sqlitedb, the
    /// images in AddressBookImages.sqlitedb), in the tables ContactDB reads: a contact is an
    /// ABPerson row (names, organization, note, nickname, birthday) with its multi-values in
    /// ABMultiValue (phones, e-mails, web sites, dates, related names; addresses, instant
    /// messaging and social profiles with their parts in ABMultiValueEntry), its labels in
    /// ABMultiValueLabel and its group memberships in ABGroupMembers. New contacts go into the
    /// local store. All writes of one save run in one transaction.
    /// </summary>
    internal sealed class IOSContactWriter : IDisposable
    {
        private const int PhoneProperty = 3;
        private const int EmailProperty = 4;
        private const int AddressProperty = 5;
        private const int DateProperty = 12;
        private const int IMProperty = 13;
        private const int UrlProperty = 22;
        private const int RelatedNameProperty = 23;
        private const int SocialProperty = 46;
        private const string BirthdayLabel = "Birthday";

        /// <summary>
        /// The device's own labels, stored as "_$!&lt;Name&gt;!$_"; any other label is the user's
        /// and stored as it is.
        /// </summary>
        private static readonly string[] systemLabels =
        {
            "Mobile", "iPhone", "Home", "Work", "Main", "HomeFAX", "WorkFAX", "OtherFAX", "Pager", "Other",
            "HomePage", "Anniversary", "Father", "Mother", "Parent", "Brother", "Sister", "Child", "Friend",
            "Spouse", "Partner", "Assistant", "Manager", "School",
        };

        private readonly SqliteHelper db;
        private readonly SqliteHelper images;
        private readonly HashSet<string> personColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, long> labelIds = new Dictionary<string, long>(StringComparer.Ordinal);
        private readonly Dictionary<string, long> entryKeyIds = new Dictionary<string, long>(StringComparer.Ordinal);
        private SQLiteTransaction transaction;
        private SQLiteTransaction imageTransaction;
        private bool imagesChanged;
        private int localStoreId;

        public IOSContactWriter(string addressBookPath, string imagesPath)
        {
            this.db = new SqliteHelper(addressBookPath);
            if (!string.IsNullOrEmpty(imagesPath))
            {
                this.images = new SqliteHelper(imagesPath);
            }
            foreach (DataRow row in this.db.ExecuteDataTable("PRAGMA table_info(ABPerson)").Rows)
            {
                this.personColumns.Add(Convert.ToString(row["name"], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Whether a contact picture was written (the images database changed).
        /// </summary>
        public bool ImagesChanged
        {
            get { return this.imagesChanged; }
        }

        public void Begin()
        {
            this.db.Open();
            this.transaction = this.db.Connection.BeginTransaction();
            if (this.images != null)
            {
                this.images.Open();
                this.imageTransaction = this.images.Connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            this.transaction.Commit();
            this.transaction = null;
            if (this.imageTransaction != null)
            {
                this.imageTransaction.Commit();
                this.imageTransaction = null;
            }
        }

        public void Dispose()
        {
            if (this.transaction != null)
            {
                this.transaction.Rollback();
                this.transaction = null;
            }
            if (this.imageTransaction != null)
            {
                this.imageTransaction.Rollback();
                this.imageTransaction = null;
            }
            this.db.Dispose();
            if (this.images != null)
            {
                this.images.Dispose();
            }
        }

        #region groups

        public void InsertGroup(IOSContactManager.Group group)
        {
            this.db.ExecuteNonQuery("INSERT INTO ABGroup (Name, StoreID) VALUES (@name, @store)",
                new SQLiteParameter("@name", group.Name ?? string.Empty), new SQLiteParameter("@store", this.LocalStoreId()));
            group.Record.id = (int)this.db.GetLastInsertRowId();
        }

        public void UpdateGroup(IOSContactManager.Group group)
        {
            this.db.ExecuteNonQuery("UPDATE ABGroup SET Name = @name WHERE ROWID = @id",
                new SQLiteParameter("@name", group.Name ?? string.Empty), new SQLiteParameter("@id", group.Id));
        }

        public void DeleteGroup(IOSContactManager.Group group)
        {
            this.db.ExecuteNonQuery("DELETE FROM ABGroupMembers WHERE group_id = @id", new SQLiteParameter("@id", group.Id));
            this.db.ExecuteNonQuery("DELETE FROM ABGroup WHERE ROWID = @id", new SQLiteParameter("@id", group.Id));
        }

        #endregion

        #region contacts

        /// <summary>
        /// Adds the contact to the local store; its Id becomes the new row's.
        /// </summary>
        public void InsertContact(IOSContactManager.Contact contact)
        {
            Dictionary<string, object> values = this.PersonValues(contact);
            long now = (long)DateTime.Now.ToEpoch2001();
            values["CreationDate"] = contact.CreateTime > DateTime.MinValue ? (long)contact.CreateTime.ToEpoch2001() : now;
            values["ModificationDate"] = now;
            values["Kind"] = 0;
            values["StoreID"] = this.LocalStoreId();
            values["guid"] = Guid.NewGuid().ToString().ToUpperInvariant() + ":ABPerson";
            this.InsertRow("ABPerson", values);
            contact.Record.id = (int)this.db.GetLastInsertRowId();
            this.WriteValues(contact, true);
            this.WritePicture(contact);
        }

        /// <summary>
        /// Writes the contact's fields and its changed values.
        /// </summary>
        public void UpdateContact(IOSContactManager.Contact contact)
        {
            Dictionary<string, object> values = this.PersonValues(contact);
            values["ModificationDate"] = (long)DateTime.Now.ToEpoch2001();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            List<string> sets = new List<string>();
            foreach (KeyValuePair<string, object> value in values)
            {
                if (this.personColumns.Contains(value.Key))
                {
                    sets.Add(value.Key + " = @" + value.Key);
                    parameters.Add(new SQLiteParameter("@" + value.Key, value.Value ?? DBNull.Value));
                }
            }
            parameters.Add(new SQLiteParameter("@__id", contact.Id));
            this.db.ExecuteNonQuery("UPDATE ABPerson SET " + string.Join(", ", sets.ToArray()) + " WHERE ROWID = @__id", parameters.ToArray());
            this.WriteValues(contact, false);
            this.WritePicture(contact);
        }

        public void DeleteContact(IOSContactManager.Contact contact)
        {
            SQLiteParameter id = new SQLiteParameter("@id", contact.Id);
            this.db.ExecuteNonQuery("DELETE FROM ABMultiValueEntry WHERE parent_id IN (SELECT UID FROM ABMultiValue WHERE record_id = @id)", id);
            this.db.ExecuteNonQuery("DELETE FROM ABMultiValue WHERE record_id = @id", new SQLiteParameter("@id", contact.Id));
            this.db.ExecuteNonQuery("DELETE FROM ABGroupMembers WHERE member_id = @id", new SQLiteParameter("@id", contact.Id));
            this.db.ExecuteNonQuery("DELETE FROM ABPerson WHERE ROWID = @id", new SQLiteParameter("@id", contact.Id));
            if (this.images != null && this.images.TableExists("ABThumbnailImage"))
            {
                this.images.ExecuteNonQuery("DELETE FROM ABThumbnailImage WHERE record_id = @id", new SQLiteParameter("@id", contact.Id));
                this.images.ExecuteNonQuery("DELETE FROM ABFullSizeImage WHERE record_id = @id", new SQLiteParameter("@id", contact.Id));
                this.imagesChanged = true;
            }
        }

        /// <summary>
        /// The ABPerson columns of a contact: the names, and the first organization, nickname,
        /// note and birthday of its lists.
        /// </summary>
        private Dictionary<string, object> PersonValues(IOSContactManager.Contact contact)
        {
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            values["First"] = contact.GivenName;
            values["Last"] = contact.FamilyName;
            values["Middle"] = contact.MiddleName;
            values["FirstPhonetic"] = contact.GivenPronunciation;
            values["MiddlePhonetic"] = contact.MiddlePronunciation;
            values["LastPhonetic"] = contact.FamilyPronunciation;
            values["Prefix"] = contact.Prefix;
            values["Suffix"] = contact.Suffix;
            values["PreviousFamilyName"] = contact.MaidenName;
            values["FirstSort"] = SortKey(contact.GivenName, contact.FamilyName);
            values["LastSort"] = SortKey(contact.FamilyName, contact.GivenName);

            IOrganizationProperty organization = First<IOrganizationProperty>(contact.Organizations);
            values["Organization"] = organization != null ? organization.Company : null;
            values["Department"] = organization != null ? organization.Department : null;
            values["JobTitle"] = organization != null ? (organization.Title ?? organization.Job) : null;
            IContactStringProperty nickname = First<IContactStringProperty>(contact.NickNames);
            values["Nickname"] = nickname != null ? nickname.Value : null;
            IContactStringProperty note = First<IContactStringProperty>(contact.Notes);
            values["Note"] = note != null ? note.Value : null;
            object birthday = null;
            foreach (IContactDateProperty date in contact.Dates)
            {
                if (string.Equals(date.Name, BirthdayLabel, StringComparison.OrdinalIgnoreCase))
                {
                    birthday = date.Value.ToEpoch2001().ToString(CultureInfo.InvariantCulture);
                    break;
                }
            }
            values["Birthday"] = birthday;
            return values;
        }

        private static string SortKey(string first, string second)
        {
            return ((first ?? string.Empty) + " " + (second ?? string.Empty)).Trim().ToUpperInvariant();
        }

        private static T First<T>(IEnumerable<T> items) where T : class
        {
            foreach (T item in items)
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem == null || dataItem.ItemState != DataItemState.Deleted)
                {
                    return item;
                }
            }
            return null;
        }

        private void InsertRow(string table, Dictionary<string, object> values)
        {
            List<string> columns = new List<string>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (KeyValuePair<string, object> value in values)
            {
                if (this.personColumns.Contains(value.Key))
                {
                    columns.Add(value.Key);
                    parameters.Add(new SQLiteParameter("@" + value.Key, value.Value ?? DBNull.Value));
                }
            }
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES (@{2})", table, string.Join(", ", columns.ToArray()), string.Join(", @", columns.ToArray()));
            this.db.ExecuteNonQuery(sql, parameters.ToArray());
        }

        private int LocalStoreId()
        {
            if (this.localStoreId == 0)
            {
                object id = this.db.ExecuteScalar("SELECT ROWID FROM ABStore WHERE Type = 0 ORDER BY ROWID LIMIT 1");
                if (id == null || id == DBNull.Value)
                {
                    this.db.ExecuteNonQuery("INSERT INTO ABStore (Type) VALUES (0)");
                    id = this.db.GetLastInsertRowId();
                }
                this.localStoreId = Convert.ToInt32(id, CultureInfo.InvariantCulture);
            }
            return this.localStoreId;
        }

        #endregion

        #region multi-values

        /// <summary>
        /// Writes the contact's values: all of them for a new contact, the added, changed and
        /// removed ones otherwise. Birthdays are a field of the contact, not a value.
        /// </summary>
        private void WriteValues(IOSContactManager.Contact contact, bool isNew)
        {
            this.WriteNormal(contact, contact.PhoneNumbers, PhoneProperty, isNew);
            this.WriteNormal(contact, contact.Emails, EmailProperty, isNew);
            this.WriteNormal(contact, contact.Websites, UrlProperty, isNew);
            this.WriteNormal(contact, contact.RelatedNames, RelatedNameProperty, isNew);
            foreach (IOSContactManager.DateProperty date in Changes((IOSContactManager.DateList)contact.Dates, isNew))
            {
                if (string.Equals(date.Name, BirthdayLabel, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                this.WriteValue(contact, date, DateProperty, date.Value.ToEpoch2001().ToString(CultureInfo.InvariantCulture), null);
            }
            foreach (IOSContactManager.NormalProperty im in Changes((IOSContactManager.IMList)contact.IMAddresses, isNew))
            {
                this.WriteValue(contact, im, IMProperty, null, new[] { "service", im.ServiceProvider, "username", im.Value });
            }
            foreach (IOSContactManager.NormalProperty profile in Changes((IOSContactManager.IMList)contact.SocialProfiles, isNew))
            {
                this.WriteValue(contact, profile, SocialProperty, null, new[] { "service", profile.ServiceProvider, "username", profile.Value });
            }
            foreach (IOSContactManager.AddressProperty address in Changes((IOSContactManager.AddressList)contact.Addresses, isNew))
            {
                this.WriteValue(contact, address, AddressProperty, null, new[]
                {
                    "Street", address.Street ?? address.Address, "City", address.City, "State", address.Province,
                    "ZIP", address.PostalCode, "Country", address.Country, "CountryCode", address.CountryCode,
                    "SubLocality", address.SubLocality,
                });
            }
            foreach (IOSContactManager.GroupProperty group in Changes((IOSContactManager.GroupPropertyList)contact.Groups, isNew))
            {
                if (group.ItemState == DataItemState.Deleted)
                {
                    this.db.ExecuteNonQuery("DELETE FROM ABGroupMembers WHERE group_id = @group AND member_id = @member",
                        new SQLiteParameter("@group", group.GroupId), new SQLiteParameter("@member", contact.Id));
                }
                else if (group.GroupId > 0 && Convert.ToInt64(this.db.ExecuteScalar("SELECT count(*) FROM ABGroupMembers WHERE group_id = @group AND member_id = @member",
                    new SQLiteParameter("@group", group.GroupId), new SQLiteParameter("@member", contact.Id)), CultureInfo.InvariantCulture) == 0)
                {
                    this.db.ExecuteNonQuery("INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (@group, 0, @member)",
                        new SQLiteParameter("@group", group.GroupId), new SQLiteParameter("@member", contact.Id));
                }
            }
        }

        private void WriteNormal(IOSContactManager.Contact contact, IContactNormalPropertyList list, int property, bool isNew)
        {
            foreach (IOSContactManager.NormalProperty item in Changes((IOSContactManager.NormalList)list, isNew))
            {
                this.WriteValue(contact, item, property, item.Value, null);
            }
        }

        /// <summary>
        /// The items of a value list to write: all for a new contact, else the changes.
        /// </summary>
        private static IEnumerable<T> Changes<T, TI>(DataItemList<T, TI> list, bool isNew) where T : class, TI
        {
            if (!isNew)
            {
                return list.GetChanges();
            }
            List<T> result = new List<T>();
            foreach (TI item in list)
            {
                result.Add((T)item);
            }
            return result;
        }

        /// <summary>
        /// Inserts, updates or deletes one multi-value by the item's state; parts (name, value
        /// pairs) go into ABMultiValueEntry.
        /// </summary>
        private void WriteValue(IOSContactManager.Contact contact, IOSContactManager.Property item, int property, string value, string[] parts)
        {
            DataItemState state = item.ItemState;
            if (state == DataItemState.Deleted)
            {
                this.db.ExecuteNonQuery("DELETE FROM ABMultiValueEntry WHERE parent_id = @uid", new SQLiteParameter("@uid", item.Id));
                this.db.ExecuteNonQuery("DELETE FROM ABMultiValue WHERE UID = @uid", new SQLiteParameter("@uid", item.Id));
                return;
            }
            object label = this.LabelId(item.Name);
            if (state == DataItemState.New || item.Id <= 0)
            {
                object identifier = this.db.ExecuteScalar("SELECT ifnull(max(identifier), -1) + 1 FROM ABMultiValue WHERE record_id = @record AND property = @property",
                    new SQLiteParameter("@record", contact.Id), new SQLiteParameter("@property", property));
                this.db.ExecuteNonQuery("INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (@record, @property, @identifier, @label, @value)",
                    new SQLiteParameter("@record", contact.Id), new SQLiteParameter("@property", property),
                    new SQLiteParameter("@identifier", identifier), new SQLiteParameter("@label", label ?? DBNull.Value),
                    new SQLiteParameter("@value", (object)value ?? DBNull.Value));
                item.Id = (int)this.db.GetLastInsertRowId();
            }
            else
            {
                this.db.ExecuteNonQuery("UPDATE ABMultiValue SET label = @label, value = @value WHERE UID = @uid",
                    new SQLiteParameter("@label", label ?? DBNull.Value), new SQLiteParameter("@value", (object)value ?? DBNull.Value),
                    new SQLiteParameter("@uid", item.Id));
                this.db.ExecuteNonQuery("DELETE FROM ABMultiValueEntry WHERE parent_id = @uid", new SQLiteParameter("@uid", item.Id));
            }
            if (parts != null)
            {
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    if (string.IsNullOrEmpty(parts[i + 1]))
                    {
                        continue;
                    }
                    this.db.ExecuteNonQuery("INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (@parent, @key, @value)",
                        new SQLiteParameter("@parent", item.Id), new SQLiteParameter("@key", this.EntryKeyId(parts[i])),
                        new SQLiteParameter("@value", parts[i + 1]));
                }
            }
        }

        /// <summary>
        /// The row of a label in ABMultiValueLabel (added when new); a label named like one of the
        /// device's own is stored in the device's form.
        /// </summary>
        private object LabelId(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string label = name;
            if (!name.StartsWith("_$!<", StringComparison.Ordinal))
            {
                foreach (string system in systemLabels)
                {
                    if (string.Equals(system, name, StringComparison.OrdinalIgnoreCase))
                    {
                        label = "_$!<" + system + ">!$_";
                        break;
                    }
                }
            }
            long id;
            if (!this.labelIds.TryGetValue(label, out id))
            {
                object row = this.db.ExecuteScalar("SELECT rowid FROM ABMultiValueLabel WHERE value = @value", new SQLiteParameter("@value", label));
                if (row == null || row == DBNull.Value)
                {
                    this.db.ExecuteNonQuery("INSERT INTO ABMultiValueLabel (value) VALUES (@value)", new SQLiteParameter("@value", label));
                    id = this.db.GetLastInsertRowId();
                }
                else
                {
                    id = Convert.ToInt64(row, CultureInfo.InvariantCulture);
                }
                this.labelIds[label] = id;
            }
            return id;
        }

        private long EntryKeyId(string key)
        {
            long id;
            if (!this.entryKeyIds.TryGetValue(key, out id))
            {
                object row = this.db.ExecuteScalar("SELECT rowid FROM ABMultiValueEntryKey WHERE value = @value", new SQLiteParameter("@value", key));
                if (row == null || row == DBNull.Value)
                {
                    this.db.ExecuteNonQuery("INSERT INTO ABMultiValueEntryKey (value) VALUES (@value)", new SQLiteParameter("@value", key));
                    id = this.db.GetLastInsertRowId();
                }
                else
                {
                    id = Convert.ToInt64(row, CultureInfo.InvariantCulture);
                }
                this.entryKeyIds[key] = id;
            }
            return id;
        }

        /// <summary>
        /// The contact's picture as its full-size image (the device makes the thumbnails).
        /// </summary>
        private void WritePicture(IOSContactManager.Contact contact)
        {
            if (this.images == null || contact.PictureData == null || contact.PictureData.Length == 0 || !this.images.TableExists("ABFullSizeImage"))
            {
                return;
            }
            this.images.ExecuteNonQuery("DELETE FROM ABThumbnailImage WHERE record_id = @id", new SQLiteParameter("@id", contact.Id));
            this.images.ExecuteNonQuery("INSERT OR REPLACE INTO ABFullSizeImage (record_id, data) VALUES (@id, @data)",
                new SQLiteParameter("@id", contact.Id), new SQLiteParameter("@data", contact.PictureData));
            this.imagesChanged = true;
        }

        #endregion
    }
}
