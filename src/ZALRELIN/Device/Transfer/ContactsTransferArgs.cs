using System;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// What the contact item tasks of one contacts transfer share: the source's accounts and
    /// groups, the destination account new contacts go into, the index of the contacts the
    /// destination had before the transfer (for SkipDuplicate), and the duplicate count.
    /// </summary>
    internal class ContactsTransferArgs
    {
        /// <summary>
        /// The destination account new contacts are put into; empty keeps the source contact's
        /// account.
        /// </summary>
        internal string defaultAccountName = string.Empty;
        internal string defaultAccountType = string.Empty;

        private readonly IMobileDevice sourceDevice;
        private readonly IMobileDevice destDevice;
        private readonly Dictionary<string, AccountKind> sourceAccountKinds = new Dictionary<string, AccountKind>(StringComparer.CurrentCultureIgnoreCase);
        private readonly object duplicateLock = new object();
        private Dictionary<string, List<IContact>> destIndex;
        private int duplicatedCount;

        public ContactsTransferArgs(IMobileDevice sourceDevice, IMobileDevice destDevice)
        {
            this.sourceDevice = sourceDevice;
            this.destDevice = destDevice;

            foreach (IContactAccount account in sourceDevice.ContactManager.Accounts)
            {
                if (!string.IsNullOrEmpty(account.Name))
                {
                    this.sourceAccountKinds[account.Name] = account.Kind;
                }
            }

            IContactAccount destAccount = FindDefaultAccount(destDevice.ContactManager.Accounts);
            if (destAccount != null)
            {
                this.defaultAccountName = destAccount.Name ?? string.Empty;
                this.defaultAccountType = destAccount.Type ?? string.Empty;
            }
        }

        /// <summary>
        /// The destination's own account that takes new contacts: a phone account first, then a
        /// local one; null when it has neither.
        /// </summary>
        private static IContactAccount FindDefaultAccount(IContactAccountList accounts)
        {
            IContactAccount local = null;
            foreach (IContactAccount account in accounts)
            {
                if (!account.CanAdd || string.IsNullOrEmpty(account.Name))
                {
                    continue;
                }
                if (account.Kind == AccountKind.Phone)
                {
                    return account;
                }
                if (account.Kind == AccountKind.Local && local == null)
                {
                    local = account;
                }
            }
            return local;
        }

        public int DuplicatedCount
        {
            get { return this.duplicatedCount; }
        }

        public void IncDuplicatedCount()
        {
            Interlocked.Increment(ref this.duplicatedCount);
        }

        /// <summary>
        /// The kind of the source account of that name; contacts without a known account are the
        /// phone's own.
        /// </summary>
        public AccountKind GetSourceAccountType(string accountName)
        {
            AccountKind kind;
            if (!string.IsNullOrEmpty(accountName) && this.sourceAccountKinds.TryGetValue(accountName, out kind))
            {
                return kind;
            }
            return AccountKind.Phone;
        }

        /// <summary>
        /// Whether some source group of that account has members.
        /// </summary>
        public bool IsAnyAccountGroupContainsContacts(string accountName)
        {
            foreach (IContactGroup group in this.sourceDevice.ContactManager.Groups)
            {
                if (TransferUtils.SameText(group.AccountName, accountName) && group.MemberCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A contact the destination had before the transfer with the same name, numbers and
        /// emails.
        /// </summary>
        public bool FindDuplicateItem(IContact contact, out IContact destContact)
        {
            destContact = null;
            List<IContact> candidates;
            lock (this.duplicateLock)
            {
                if (this.destIndex == null)
                {
                    this.destIndex = BuildIndex(this.destDevice.ContactManager.Contacts);
                }
                if (!this.destIndex.TryGetValue(GetNameKey(contact), out candidates))
                {
                    return false;
                }
            }
            string numbers = GetValuesKey(contact.PhoneNumbers, true);
            string emails = GetValuesKey(contact.Emails, false);
            foreach (IContact candidate in candidates)
            {
                if (GetValuesKey(candidate.PhoneNumbers, true) == numbers && GetValuesKey(candidate.Emails, false) == emails)
                {
                    destContact = candidate;
                    return true;
                }
            }
            return false;
        }

        private static Dictionary<string, List<IContact>> BuildIndex(IContactList contacts)
        {
            Dictionary<string, List<IContact>> index = new Dictionary<string, List<IContact>>();
            foreach (IContact contact in contacts)
            {
                string key = GetNameKey(contact);
                List<IContact> list;
                if (!index.TryGetValue(key, out list))
                {
                    list = new List<IContact>();
                    index[key] = list;
                }
                list.Add(contact);
            }
            return index;
        }

        private static string GetNameKey(IContact contact)
        {
            return StringUtils.SafeReplace(IContactHelper.GetFullNameForCompare(contact), " +", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The values of a property list, sorted and lowered (numbers without spaces and dashes),
        /// as one key.
        /// </summary>
        private static string GetValuesKey(IContactNormalPropertyList list, bool isNumber)
        {
            List<string> values = new List<string>();
            foreach (IContactNormalProperty property in list)
            {
                string value = property.Value ?? string.Empty;
                if (isNumber)
                {
                    value = StringUtils.SafeReplace(value, new string[] { " ", "-" }, string.Empty);
                }
                if (value.Length > 0)
                {
                    values.Add(value.ToLowerInvariant());
                }
            }
            values.Sort(StringComparer.Ordinal);
            return string.Join("\n", values.ToArray());
        }
    }
}
