using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One entry of the phone's block list: a number (with its country and the form it was typed
    /// in) or an email address. id is the entry's place in the list, from 1.
    /// </summary>
    public class IOSBlockedCallItemRecord : DataRecord
    {
        public int id;
        public string number;
        public string unCanonNumber;
        public string countryCode;
        public BlockedItemType itemType;
        public int itemVersion;
    }

    /// <summary>
    /// The block list of iOS 7 and later, kept in the phone's com.apple.cmfsyncagent.plist: the
    /// entries under __kCMFBlockListStoreArrayKey, each with its kind, version and either a phone
    /// number (number, country code, unformatted form) or an email address. Changes go to the
    /// loaded list; Commit writes the file with the list's revision raised.
    /// </summary>
    internal class BlockedListDB : IBlockedListDB
    {
        private const string ArrayKey = "__kCMFBlockListStoreArrayKey";
        private const string RevisionKey = "__kCMFBlockListStoreRevisionKey";
        private const string TypeKey = "__kCMFItemTypeKey";
        private const string VersionKey = "__kCMFItemVersionKey";
        private const string PhoneNumberKey = "__kCMFItemPhoneNumberKey";
        private const string NumberKey = "__kCMFItemPhoneNumberNumberKey";
        private const string CountryCodeKey = "__kCMFItemPhoneNumberCountryCodeKey";
        private const string UnformattedKey = "__kCMFItemPhoneNumberUnformattedKey";
        private const string EmailKey = "__kCMFItemEmailUnformattedKey";

        private readonly string path;
        private NSDictionary root;
        private NSArray entries;
        private bool changed;

        public BlockedListDB(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return !string.IsNullOrEmpty(this.path) && File.Exists(this.path); }
        }

        /// <summary>
        /// The entries of the file (an empty list for a file without any).
        /// </summary>
        private NSArray Entries
        {
            get
            {
                if (this.entries == null)
                {
                    this.root = this.Exists ? NSDictionary.FromFile(this.path) : null;
                    if (this.root == null)
                    {
                        this.root = new NSDictionary();
                    }
                    this.entries = this.root.TryGetArray(ArrayKey, null);
                    if (this.entries == null)
                    {
                        this.entries = new NSArray();
                        this.root[ArrayKey] = this.entries;
                    }
                }
                return this.entries;
            }
        }

        public int GetCount()
        {
            return this.Entries.Count;
        }

        public long GetDBSize()
        {
            return this.Exists ? new FileInfo(this.path).Length : 0;
        }

        public ICollection<IOSBlockedCallItemRecord> GetItems()
        {
            List<IOSBlockedCallItemRecord> records = new List<IOSBlockedCallItemRecord>();
            foreach (object value in this.Entries)
            {
                NSDictionary entry = value as NSDictionary;
                if (entry == null)
                {
                    continue;
                }
                IOSBlockedCallItemRecord record = new IOSBlockedCallItemRecord();
                record.id = records.Count + 1;
                record.itemType = (BlockedItemType)entry.TryGetValue(TypeKey, 0);
                record.itemVersion = entry.TryGetValue(VersionKey, 1);
                if (record.itemType == BlockedItemType.Email)
                {
                    record.number = entry.TryGetString(EmailKey, null);
                    record.unCanonNumber = record.number;
                }
                else
                {
                    NSDictionary phone = entry.TryGetDict(PhoneNumberKey, NSDictionary.Empty);
                    record.number = phone.TryGetString(NumberKey, null);
                    record.countryCode = phone.TryGetString(CountryCodeKey, null);
                    record.unCanonNumber = phone.TryGetString(UnformattedKey, record.number);
                }
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// The entry holding the number or address, or -1.
        /// </summary>
        private int IndexOf(BlockedItemType type, string value)
        {
            for (int i = 0; i < this.Entries.Count; i++)
            {
                NSDictionary entry = this.Entries[i] as NSDictionary;
                if (entry == null || (BlockedItemType)entry.TryGetValue(TypeKey, 0) != type)
                {
                    continue;
                }
                string entryValue = type == BlockedItemType.Email
                    ? entry.TryGetString(EmailKey, null)
                    : entry.TryGetDict(PhoneNumberKey, NSDictionary.Empty).TryGetString(NumberKey, null);
                if (string.Equals(entryValue, value, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        private static NSDictionary NewEntry(IIOSBlockedCallItem item, string countryCode)
        {
            NSDictionary entry = new NSDictionary();
            entry[TypeKey] = (int)item.ItemType;
            entry[VersionKey] = item.ItemVersion > 0 ? item.ItemVersion : 1;
            if (item.ItemType == BlockedItemType.Email)
            {
                entry[EmailKey] = item.Number;
            }
            else
            {
                NSDictionary phone = new NSDictionary();
                phone[NumberKey] = item.Number;
                phone[CountryCodeKey] = string.IsNullOrEmpty(item.CountryCode) ? countryCode ?? string.Empty : item.CountryCode;
                phone[UnformattedKey] = string.IsNullOrEmpty(item.UnCanonNumber) ? item.Number : item.UnCanonNumber;
                entry[PhoneNumberKey] = phone;
            }
            return entry;
        }

        /// <summary>
        /// Adds, replaces or removes the item's entry (found by the number it was read with);
        /// the number of entries changed.
        /// </summary>
        public int UpdateItem(IIOSBlockedCallItem item, string countryCode)
        {
            IOSBlockedCallItemRecord original = item.OriginalRecord as IOSBlockedCallItemRecord;
            int index = original != null ? this.IndexOf(original.itemType, original.number) : -1;
            switch (item.ItemState)
            {
                case DataItemState.New:
                    if (this.IndexOf(item.ItemType, item.Number) >= 0)
                    {
                        return 0;
                    }
                    this.Entries.Add(NewEntry(item, countryCode));
                    break;
                case DataItemState.Modified:
                    if (index < 0)
                    {
                        return 0;
                    }
                    this.Entries[index] = NewEntry(item, countryCode);
                    break;
                case DataItemState.Deleted:
                    if (index < 0)
                    {
                        return 0;
                    }
                    this.Entries.RemoveAt(index);
                    break;
                default:
                    return 0;
            }
            this.changed = true;
            return 1;
        }

        public int ClearAll()
        {
            int count = this.Entries.Count;
            this.Entries.Clear();
            this.changed = true;
            return count;
        }

        public void Commit()
        {
            if (!this.changed)
            {
                return;
            }
            this.root[RevisionKey] = this.root.TryGetValue(RevisionKey, 0) + 1;
            this.root.Save(this.path, NSPropertyListFormat.Binary);
            this.changed = false;
        }
    }
}
