using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using ZALRELIN.Device;
using ZALRELIN.MobileSync;
using DORLAVIO.Localization;
#if UNITY2017
using Unity.Devicemanagement;
using Unity.MobileDevice;
#else
using MobileTrans.UW;
#endif

namespace MobileTrans
{
    [DesignerCategory("Code")]
    public class TransferContactListItem : TransferListItem
    {
        /// <summary>
        /// 当前正在转移的联系人。
        /// </summary>
        private TransferDetailItem curItem;

        private Dictionary<string, bool> dictAccountContacts;
        private Dictionary<int, bool> dictGroupIDContacts;
        private Dictionary<string, bool> dictAccountGroups;
        private Dictionary<string, IContactAccount> dictSourceAccounts;

        /// <summary>
        /// 目标手机联系人可用的功能。
        /// </summary>
        private ContactCapacitabilities destCapacitabibities;

        /// <summary>
        /// 默认联系人账号名称。
        /// </summary>
        private string defaultAccountName;

        /// <summary>
        /// 默认联系人账号类型。
        /// </summary>
        private string defaultAccountType;

        /// <summary>
        /// 标识当前是否正在事务状态中。
        /// </summary>
        private bool inTransaction;

        /// <summary>
        /// 转移联系人成功的数量。
        /// </summary>
        private int successCount;

        private bool isTrialLimit;
        
        public TransferContactListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice,
            IRootTransferTask rootTask, int nTransCount, bool isTrial = false)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            destCapacitabibities = destDevice.ContactManager.Capacitabibities;

            this.inTransaction = false;
            this.listType = MobileTrans.UI.TransferContent.Contact;
            Init(nTransCount);

            this.isTrialLimit = isTrial;
        }

        protected virtual void Init(int nTransCount)
        {
            int nTrans = nTransCount;

            int tot = sourceDevice.ContactManager == null ? 0 : sourceDevice.ContactManager.Contacts.Count;
            int num = Math.Min(tot, nTrans);

            this.GroupName = ML.GetText("INF_BACKUP_CONTACT", "Contacts");
            this.TotalCount = num;

            int detailID = groupID + 1;

            if (sourceDevice.ContactManager == null)
            {
                return;
            }

            int i = 0;
            foreach (IContact contact in sourceDevice.ContactManager.Contacts)
            {
                if (i >= num)
                {
                    break;
                }

                string displayName = contact.FullName;
                if (string.IsNullOrEmpty(displayName))
                {
                    if (contact.PhoneNumbers.Count > 0)
                    {
                        displayName = contact.PhoneNumbers[0].Value;
                    }
                    else if (contact.Emails.Count > 0)
                    {
                        displayName = contact.Emails[0].Value;
                    }
                }

                TransferDetailItem detailItem = new TransferDetailItem(this, detailID, displayName, groupID, contact);
                SubItems.Add(detailItem);

                detailID++;
                i++;
            }
        }
        public override void PrepareTransfer()
        {
            this.StepState = StepStates.Loading;
            IMobilePrepareSaveSync prepareSave = destDevice.ContactManager as IMobilePrepareSaveSync;
            if (prepareSave != null)
            {
                PurposeOfPrepareSave purpose;
                if (this.rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Restore;
                }
                else if (this.isTrialLimit)
                {
                    purpose = PurposeOfPrepareSave.Trial;
                }
                else
                {
                    purpose = PurposeOfPrepareSave.Normal;
                }

                curTask = prepareSave.CheckSave(purpose, null, null);
                if (curTask != null)
                {
                    ((IAsyncTaskEvents)curTask).StepChanged += OnCheckSaveStepChanged;
                    curTask.WaitDone();
                    curTask = null;
                }
            }

            base.PrepareTransfer();
        }
        public override bool Transfer()
        {
            this.StepState = StepStates.Loading;

            IMobilePrepareSaveSync prepareSave = destDevice.ContactManager as IMobilePrepareSaveSync;
            if (prepareSave != null)
            {
                PurposeOfPrepareSave purpose;
                if (this.rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Restore;
                }
                else if (this.isTrialLimit)
                {
                    purpose = PurposeOfPrepareSave.Trial;
                }
                else
                {
                    purpose = PurposeOfPrepareSave.Normal;
                }
                curTask = prepareSave.PrepareSave(purpose, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }

                curTask = null;
            }

            this.StepState = StepStates.Loaded;

            if (this.rootTask.IsCanceled)
            {
                return false;
            }

            this.TransferLabels();

            if (this.rootTask.IsCanceled)
            {
                return false;
            }

            this.TransferAccounts();

            if (this.rootTask.IsCanceled)
            {
                return false;
            }

            this.InitSourceAccounts();

            this.InitDefaultAccount();

            return this.TransferContact();
        }

        /// <summary>
        /// 转移联系人Label。
        /// </summary>
        private void TransferLabels()
        {
            IMobileSync dContactLabels = destDevice.ContactManager.Labels as IMobileSync;
            if (dContactLabels != null)
            {
                foreach (IContactPropertyLabel label in sourceDevice.ContactManager.Labels)
                {
                    IMobileAssignable dest = destDevice.ContactManager.Labels.Add(label.Id, label.LabelName, label.Name, label.LabelType, label.Kind) as IMobileAssignable;
                    if (dest != null)
                    {
                        dest.Assign(label);
                    }
                }

                IAsyncTask task = ((IMobileWriteSync)dContactLabels).Save(null, null);
                curTask = task;
                if (task != null)
                {
                    task.WaitDone();
                }
                curTask = null;
            }
        }

        /// <summary>
        /// 转移联系人账号。
        /// </summary>
        private void TransferAccounts()
        {
            IMobileSync dContactAccounts = destDevice.ContactManager.Accounts as IMobileSync;
            if (dContactAccounts != null)
            {
                foreach (IContactAccount sAccount in sourceDevice.ContactManager.Accounts)
                {
                    IMobileAssignable dest = destDevice.ContactManager.Accounts.Add() as IMobileAssignable;
                    if (dest != null)
                    {
                        dest.Assign(sAccount);
                    }
                }

                IAsyncTask task = ((IMobileWriteSync)dContactAccounts).Save(null, null);
                curTask = task;
                if (task != null)
                {
                    task.WaitDone();
                }
                curTask = null;
            }
        }

        /// <summary>
        /// 初始化源手机的联系人账户信息。
        /// </summary>
        private void InitSourceAccounts()
        {
            dictSourceAccounts = new Dictionary<string, IContactAccount>();
            foreach (IContactAccount account in sourceDevice.ContactManager.Accounts)
            {
                if (!dictSourceAccounts.ContainsKey(account.Name))
                {
                    dictSourceAccounts.Add(account.Name, account);
                }
            }
        }

        /// <summary>
        /// 初始化目标手机联系人的默认账户信息。
        /// </summary>
        private void InitDefaultAccount()
        {
            if (this.destDevice.Connection.Mode != DeviceConnectionMode.VirtualBackup)
            {
                var cs = this.destDevice.ContactManager;
                foreach (IContactAccount account in this.destDevice.ContactManager.Accounts)
                {
                    if (string.IsNullOrEmpty(this.defaultAccountName) && account.CanAdd)
                    {
                        this.defaultAccountName = account.Name;
                        this.defaultAccountType = account.Type;
                    }
                }

                if (string.IsNullOrEmpty(this.defaultAccountName)
                    && this.destDevice.ContactManager.Accounts.Count > 0)
                {
                    IContactAccount account = cs.Accounts[0];
                    this.defaultAccountName = account.Name;
                    this.defaultAccountType = account.Type;
                }
            }
        }

        /// <summary>
        /// 转移联系人分组。
        /// </summary>
        private void TransferContactGroups()
        {
            var sDataM = this.sourceDevice.ContactManager;
            var dContactM = this.destDevice.ContactManager;
            var dGroupLC = dContactM.Groups;
            var sGroupLC = sDataM.Groups;
            if ((sDataM.Capacitabibities & ContactCapacitabilities.Groups) == ContactCapacitabilities.Groups
                && (dContactM.Capacitabibities & ContactCapacitabilities.Groups) == ContactCapacitabilities.Groups)
            {
                if (this.destDevice.Connection.Mode == DeviceConnectionMode.VirtualBackup)
                {
                    foreach (IContactGroup sGroup in sGroupLC)
                    {
                        if (this.rootTask.IsCanceled)
                        {
                            return;
                        }

                        bool find = dGroupLC.Find(sGroup.Name) != null;
                        
                        if (!find)
                        {
                            IContactGroup newdGroup = dContactM.Groups.Add(sGroup.Name);
                            newdGroup.AccountName = sGroup.AccountName;
                            newdGroup.AccountType = sGroup.AccountType;
                        }
                    }

                    PhoneTransferTrace.Log("[PT] TransferContacts: dContactM.Groups.Save");
                    curTask = dContactM.Groups.Save(null, null);
                    if (curTask != null)
                    {
                        curTask.WaitDone();
                        curTask = null;
                    }
                }
                else
                {
                    this.TransferAndroidOrIOSGroupToOther();
                }
            }
        }

        /// <summary>
        /// 组名附加分组名字。
        /// </summary>
        /// <param name="groupName">组名。</param>
        /// <param name="accountName">账户名。</param>
        /// <param name="accountType">账户类型。</param>
        /// <returns>组名附加分组名字。</returns>
        private string GroupNameConcatAccount(string groupName, string accountName, string accountType)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return accountType;
            }

            if (!string.IsNullOrEmpty(accountType) && !groupName.EndsWith("_" + accountType, StringComparison.CurrentCultureIgnoreCase))
            {
                return groupName = groupName + "_" + accountType;
            }

            return groupName;
        }

        /// <summary>
        /// 通过联系人账户名获得账户类型。
        /// </summary>
        /// <param name="accountName">账户名。</param>
        /// <returns>账户类型。</returns>
        private AccountKind GetSourceAccountType(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                return AccountKind.Other;
            }

            IContactAccount account;
            if (dictSourceAccounts.TryGetValue(accountName, out account))
            {
                return account.Kind;
            }

            return AccountKind.Other;
        }

        /// <summary>
        /// 按照指定的账户名和分组名查找目标分组。
        /// </summary>
        /// <param name="accountName">账户名。</param>
        /// <param name="groupName">组名。</param>
        /// <returns>返回目标分组。</returns>
        private IContactGroup FindDestGroup(string accountName, string groupName)
        {
            foreach (IContactGroup group in this.destDevice.ContactManager.Groups)
            {
                if (TransferUtils.SameText(groupName, group.Name)
                    && !string.IsNullOrEmpty(accountName) && TransferUtils.SameText(group.AccountName, accountName))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// 转移联系人分组。
        /// </summary>
        private void TransferAndroidOrIOSGroupToOther()
        {
            this.CreateSpecialGroupOnDestDevice();
            
            foreach (IContactGroup srcGroup in sourceDevice.ContactManager.Groups)
            {
                if (IsSourceGroupContainsContact(srcGroup.Id))
                {
                    // 非sim卡账户名作为分组名称加前缀，sim卡账户名直接取分组名称。
                    string newGroupName = srcGroup.Name;
                    if (this.GetSourceAccountType(srcGroup.AccountName) != AccountKind.Sim)
                    {
                        newGroupName = this.GroupNameConcatAccount(newGroupName, srcGroup.AccountName, srcGroup.AccountType);
                    }

                    this.AddNewGroup(newGroupName);
                }
            }

            this.curTask = this.destDevice.ContactManager.Groups.Save(null, null);
            if (!this.inTransaction && this.curTask != null)
            {
                this.curTask.WaitDone();
            }

            this.curTask = null;
        }

        /// <summary>
        /// 添加分组。
        /// </summary>
        /// <param name="newGroupName">分组名称。</param>
        private void AddNewGroup(string newGroupName)
        {
            bool find = this.FindDestGroup(this.defaultAccountName, newGroupName) != null;

            if (!find)
            {
                IContactGroup group = this.destDevice.ContactManager.Groups.Add(newGroupName);
                group.AccountName = defaultAccountName;
                group.AccountType = defaultAccountType;
            }
        }

        /// <summary>
        /// 在目标手机创建分组。
        /// </summary>
        private void CreateSpecialGroupOnDestDevice()
        {
            foreach (IContactAccount account in this.sourceDevice.ContactManager.Accounts)
            {
                if (this.IsSourceAccountContainsContact(account.Name))
                {
                    if (this.IsAnyAccountGroupContainsContacts(account.Name))
                    {
                        if (this.IsAccountContainsUngroupedContact(account))
                        {
                            if (account.Kind != AccountKind.Sim)
                            {
                                string newGroupName = "Ungrouped";
                                newGroupName = this.GroupNameConcatAccount(newGroupName, account.Name, account.Type);

                                this.AddNewGroup(newGroupName);
                            }
                        }
                    }
                    else
                    {
                        if (account.Kind != AccountKind.Sim)
                        {
                            this.AddNewGroup(account.Type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断账户是否包含未分组联系人。
        /// </summary>
        /// <param name="account">账户。</param>
        /// <returns>如果包含，返回true，否则返回false。</returns>
        private bool IsAccountContainsUngroupedContact(IContactAccount account)
        {
            foreach (IContact contact in this.sourceDevice.ContactManager.Contacts)
            {
                if (TransferUtils.SameText(contact.AccountName, account.Name)
                    && contact.Groups.Count == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断账户是否包含分组。
        /// </summary>
        /// <param name="account">账户。</param>
        /// <returns>如果包含，返回true，否则返回false。</returns>
        private bool IsSourceAccountContainsGroup(IContactAccount account)
        {
            foreach (IContactGroup group in this.sourceDevice.ContactManager.Groups)
            {
                if (TransferUtils.SameText(group.AccountName, account.Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断联系人账户中的群组是否有数据。
        /// </summary>
        /// <param name="accountName">账户名。</param>
        /// <returns>如果存在-返回true，否则-返回false。</returns>
        private bool IsAnyAccountGroupContainsContacts(string accountName)
        {
            if (accountName == null)
            {
                return false;
            }

            if (this.dictAccountGroups == null)
            {
                this.dictAccountGroups = new Dictionary<string, bool>();
            }

            if (this.dictAccountGroups.ContainsKey(accountName))
            {
                return this.dictAccountGroups[accountName];
            }

            foreach (IContactGroup group in this.sourceDevice.ContactManager.Groups)
            {
                if (!string.IsNullOrEmpty(accountName) && TransferUtils.SameText(group.AccountName, accountName)
                    && IsSourceGroupContainsContact(group.Id))
                {
                    this.dictAccountGroups.Add(accountName, true);
                    return true;
                }
            }

            this.dictAccountGroups.Add(accountName, false);
            return false;
        }

        /// <summary>
        /// 判断账户中是否有联系人。
        /// </summary>
        /// <param name="accountName">账户名。</param>
        /// <returns>如果存在-返回true，否则-返回false。</returns>
        private bool IsSourceAccountContainsContact(string accountName)
        {
            if (this.dictAccountContacts == null)
            {
                this.dictAccountContacts = new Dictionary<string, bool>();
            }

            if (this.dictAccountContacts.ContainsKey(accountName))
            {
                return this.dictAccountContacts[accountName];
            }

            foreach (IContact contact in this.sourceDevice.ContactManager.Contacts)
            {
                if (!string.IsNullOrEmpty(accountName) && TransferUtils.SameText(contact.AccountName, accountName))
                {
                    this.dictAccountContacts.Add(accountName, true);
                    return true;
                }
            }

            this.dictAccountContacts.Add(accountName, false);
            return false;
        }

        /// <summary>
        /// 分组中是否存在联系人词典。
        /// </summary>
        /// <param name="groupID">分组ID。</param>
        /// <returns>如果存在-返回true，否则-返回false。</returns>
        private bool IsSourceGroupContainsContact(int groupID)
        {
            if (this.dictGroupIDContacts == null)
            {
                this.dictGroupIDContacts = new Dictionary<int, bool>();
            }

            if (this.dictGroupIDContacts.ContainsKey(groupID))
            {
                return this.dictGroupIDContacts[groupID];
            }

            foreach (IContact contact in this.sourceDevice.ContactManager.Contacts)
            {
                // 判断该联系人是否属于该组
                if (contact.Groups.Contains(groupID))
                {
                    this.dictGroupIDContacts.Add(groupID, true);
                    return true;
                }
            }

            this.dictGroupIDContacts.Add(groupID, false);
            return false;
        }

        /// <summary>
        /// 判断源联系人的姓名和目标联系人的姓名是否相同。
        /// </summary>
        /// <param name="contact1">被比较的联系人。</param>
        /// <param name="contact2">比较的联系人。</param>
        /// <returns>如果相同-返回true，否则-返回false。</returns>
        private bool ContactNameEquals(IContact contact1, IContact contact2)
        {
            bool nameEqual = false;

            string fullName1 = Regex.Replace(!string.IsNullOrEmpty(contact1.FullName) ? contact1.FullName : string.Empty, " +", string.Empty);
            string fullName2 = Regex.Replace(!string.IsNullOrEmpty(contact2.FullName) ? contact2.FullName : string.Empty, " +", string.Empty);
            string familyName1 = Regex.Replace(!string.IsNullOrEmpty(contact1.FamilyName) ? contact1.FamilyName : string.Empty, " +", string.Empty);
            string familyName2 = Regex.Replace(!string.IsNullOrEmpty(contact2.FamilyName) ? contact2.FamilyName : string.Empty, " +", string.Empty);
            string middleName1 = Regex.Replace(!string.IsNullOrEmpty(contact1.MiddleName) ? contact1.MiddleName : string.Empty, " +", string.Empty);
            string middleName2 = Regex.Replace(!string.IsNullOrEmpty(contact2.MiddleName) ? contact2.MiddleName : string.Empty, " +", string.Empty);
            string givenName1 = Regex.Replace(!string.IsNullOrEmpty(contact1.GivenName) ? contact1.GivenName : string.Empty, " +", string.Empty);
            string givenName2 = Regex.Replace(!string.IsNullOrEmpty(contact2.GivenName) ? contact2.GivenName : string.Empty, " +", string.Empty);

            if (fullName1 == fullName2)
            {
                nameEqual = true;
            }
            else if ((familyName1 == familyName2)
                && (middleName1 == middleName2)
                && (givenName1 == givenName2))
            {
                nameEqual = true;
            }
            else if ((familyName1 == givenName2)
                && (middleName1 == middleName2)
                && (givenName1 == familyName2))
            {
                nameEqual = true;
            }
            else if (givenName1 + middleName1 + familyName1 == givenName2 + middleName2 + familyName2)
            {
                nameEqual = true;
            }
            else if (givenName1 + middleName1 + familyName1 == familyName2 + middleName2 + givenName2)
            {
                nameEqual = true;
            }
            else if (familyName1 + middleName1 + givenName1 == familyName2 + middleName2 + givenName2)
            {
                nameEqual = true;
            }
            else if (familyName1 + middleName1 + givenName1 == givenName2 + middleName2 + familyName2)
            {
                nameEqual = true;
            }

            return nameEqual;
        }

        /// <summary>
        /// 判断源联系人和目标联系人是否有相同的电话号码。
        /// </summary>
        /// <param name="sContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        /// <returns>如果相同-返回true，否则-返回false。</returns>
        private bool IsSameNumbers(IContact sContact, IContact destContact)
        {
            if (sContact.PhoneNumbers.Count == 0 && destContact.PhoneNumbers.Count == 0)
            {
                return true;
            }

            foreach (IContactNormalProperty sphone in sContact.PhoneNumbers)
            {
                string phone1 = !string.IsNullOrEmpty(sphone.Value) ? Regex.Replace(sphone.Value, "[ -]", string.Empty) : string.Empty;

                foreach (IContactNormalProperty destPhone in destContact.PhoneNumbers)
                {
                    string phone2 = !string.IsNullOrEmpty(destPhone.Value) ? Regex.Replace(destPhone.Value, "[ -]", string.Empty) : string.Empty;

                    if (TransferUtils.SameText(phone1, phone2))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 判断源联系人和目标联系人是否有相同的邮箱地址。
        /// </summary>
        /// <param name="sContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        /// <returns>如果相同-返回true，否则-返回false。</returns>
        private bool IsSameEmails(IContact sContact, IContact destContact)
        {
            if (sContact.Emails.Count == 0 && destContact.Emails.Count == 0)
            {
                return true;
            }

            foreach (IContactNormalProperty sEmail in sContact.Emails)
            {
                foreach (IContactNormalProperty destEmail in destContact.Emails)
                {
                    if (TransferUtils.SameText(sEmail.Value, destEmail.Value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 查找跟被比较的联系人相同的联系人。
        /// </summary>
        /// <param name="sContact">被比较的联系人。</param>
        /// <param name="tContactData">存放目标联系人的容器。</param>
        /// <param name="targetContact">指定如果两个联系人相同，储存目标联系人的容器。</param>
        /// <returns>如果两个联系人相同-返回true，否则-返回false。</returns>
        private bool FindSameContact(IContact sContact, IContactList tContactData, out IContact targetContact)
        {
            foreach (IContact destContact in tContactData)
            {
                /// compare if source contact and target contact have same names
                bool nameEqual = this.ContactNameEquals(sContact, destContact);

                if (nameEqual)
                {
                    /// judje if source contact and target contact have same phone numbers
                    bool numberEqual = IsSameNumbers(sContact, destContact);

                    /// judje if source contact and target contact have same emails
                    bool emailEqual = IsSameEmails(sContact, destContact);

                    if (nameEqual)
                    {
                        if (numberEqual)
                        {
                            if (emailEqual)
                            {
                                targetContact = destContact;
                                return true;
                            }
                        }
                    }
                }
            }

            targetContact = null;
            return false;
        }

        /// <summary>
        /// 转移联系人。
        /// </summary>
        private bool TransferContact()
        {
            StepState = StepStates.Start;

            IContactList sContactData = sourceDevice.ContactManager.Contacts;
            IContactList tContactData = destDevice.ContactManager.Contacts;

            IContactGroupList destGroups = destDevice.ContactManager.Groups;

            MobileSyncMethods methods = ((IMobileSync)tContactData).SupportSyncMethods;
            bool isTransactionSupported = ((methods & MobileSyncMethods.Transaction) == MobileSyncMethods.Transaction);
            IMobileTransaction trans = destDevice.ContactManager as IMobileTransaction;
            isTransactionSupported = isTransactionSupported && trans != null;

            int batchcount = 50;
            int curCount = 0;
            if (isTransactionSupported)
            {
                batchcount = trans.BatchCount;

                this.inTransaction = trans.BeginTransaction();
            }

            try
            {
                this.TransferContactGroups();
                if (this.rootTask.IsCanceled)
                {
                    return false;
                }

                foreach (TransferDetailItem detailItem in SubItems)
                {
                    if (this.rootTask.IsCanceled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        StepState = StepStates.Failed;
                        return false;
                    }

                    IContact sContact = (IContact)detailItem.TransferObject;

                    this.curItem = detailItem;
                    this.curItem.IsBatch = this.inTransaction;
                    this.curItem.Step = DetialStepStates.Start;

                    IContact targetContact = null;
                    try
                    {
                        if (this.FindSameContact(sContact, tContactData, out targetContact))
                        {
                            targetContact.BeginEdit();

                            // Add the source contact's group info to scanned target and judge whether to transfer.
                            this.ProcessContactGroup(sContact, targetContact);

                            this.MergeContacts(targetContact, sContact);

                            targetContact.EndEdit();
                        }
                        else
                        {
                            targetContact = tContactData.Add(sContact.GivenName, sContact.MiddleName, sContact.FamilyName);

                            this.ProcessContactGroup(sContact, targetContact);

                            TransferRowToContact(sContact, targetContact);
                            TransferRowToPhoneNumbers(sContact.PhoneNumbers, targetContact);
                            TransferRowToAddress(sContact.Addresses, targetContact);
                            TransferRowToOrg(sContact.Organizations, targetContact);
                            TransferRowToIM(sContact.IMAddresses, targetContact);
                            TransferRowToEmails(sContact.Emails, targetContact);
                            TransferRowToWeb(sContact.Websites, targetContact);
                            TransferRowToDate(sContact.Dates, targetContact);
                            TransferRowToNickName(sContact.NickNames, targetContact);
                            TransferRowToNote(sContact.Notes, targetContact);
                            TransferRowToSip(sContact.Sips, targetContact);
                        }

                        PhoneTransferTrace.Log("[PT] TransferContact: tContact.Save");
                        bool saved = true;
                        if ((methods & MobileSyncMethods.ItemSync) == MobileSyncMethods.ItemSync
                            && targetContact.ItemState != DataItemState.Created)
                        {
                            this.curTask = targetContact.Save(OnSaveContact, detailItem);
                            if (!this.inTransaction && this.curTask != null)
                            {
                                this.curTask.ProgressChanged += this.OnSaveProgress;

                                saved = this.curTask.WaitDone();

                                this.curTask = null;
                            }
                        }

                        if (!this.inTransaction)
                        {
                            if (saved)
                            {
                                this.ShowProgressStep(1, true);
                            }
                        }

                        if (saved)
                        {
                            if (!this.inTransaction)
                            {
                                this.curItem.Step = DetialStepStates.Finish;
                            }
                        }
                        else
                        {
                            this.curItem.Step = DetialStepStates.Failed;
                        }

                        if (this.inTransaction)
                        {
                            curCount++;
                        }

                        if (this.inTransaction && curCount >= batchcount)
                        {
                            this.curTask = IMobileTransactionHelper.Commit(trans, null, null);
                            this.curTask.WaitDone();
                            this.curTask = null;

                            curCount = 0;
                            this.inTransaction = trans.BeginTransaction();
                        }
                    }
                    catch (Exception)
                    {
                        this.curItem.Step = DetialStepStates.Failed;
                    }
                }

                if (!this.inTransaction
                    && (((IMobileSync)tContactData).SupportSyncMethods & MobileSyncMethods.ListSync) == MobileSyncMethods.ListSync)
                {
                    this.curTask = ((IMobileListSync)tContactData).Save(this.OnBatchSave, null, null);
                    if (this.curTask != null)
                    {
                        this.curTask.WaitDone();
                    }

                    this.curTask = null;
                }

                StepState = StepStates.Finish;
                return true;
            }
            finally
            {
                this.curItem = null;

                if (this.inTransaction)
                {
                    if (this.rootTask.IsCanceled)
                    {
                        trans.Rollback();
                    }
                    else
                    {
                        StepState = StepStates.Synchron;
                        this.curTask = IMobileTransactionHelper.Commit(trans, this.OnCommitComplete, null);
                        this.curTask.WaitDone();
                        this.curTask = null;
                    }
                }
            }
        }

        private void OnCommitComplete(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                StepState = StepStates.Finish;
            }
        }

        private void OnSaveProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            base.OnSaveProgress(this, new System.ComponentModel.ProgressChangedEventArgs(e.ProgressPercentage, this.curItem));
        }

        private void OnSaveContact(object sender, SyncCompletedEventArgs e)
        {
            this.SafeBeginInvoke(new SyncCompletedHandler(this.SaveSyncItemCompleted), sender, e);
        }

        private void SaveSyncItemCompleted(object sender, SyncCompletedEventArgs e)
        {
            TransferDetailItem userObj = e.UserState as TransferDetailItem;
            if (userObj != null)
            {
                switch (e.Result)
                {
                    case SyncResult.Success:
                        userObj.Step = DetialStepStates.Finish;
                        break;
                    case SyncResult.Cancelled:
                        userObj.Step = DetialStepStates.Cancelled;
                        break;
                    default:
                        userObj.Step = DetialStepStates.Failed;
                        break;
                }
            }

            if (this.inTransaction && e.Result == SyncResult.Success)
            {
                this.ShowProgressStep(1, true);

                this.successCount++;
                if (this.successCount == this.SubItems.Count)
                {
                    StepState = StepStates.Finish;
                }
            }
        }

        /// <summary>
        /// 更新联系人。
        /// </summary>
        /// <param name="destContact">目标联系人。</param>
        /// <param name="srcContact">源联系人。</param>
        private void MergeContacts(IContact destContact, IContact srcContact)
        {
            this.MergePhoneNumber(srcContact, destContact);

            this.MergeEmail(srcContact, destContact);

            this.MergeIM(srcContact, destContact);

            this.MergeDate(srcContact, destContact);

            this.MergeAddress(srcContact, destContact);

            this.MergeOrganization(srcContact, destContact);

            this.MergeWebSite(srcContact, destContact);

            this.MergeSip(srcContact, destContact);

            this.MergeNote(srcContact, destContact);
            
            this.MergePicture(srcContact, destContact);

            this.MergeNickName(srcContact, destContact);

            this.MergeName(srcContact, destContact);
        }

        /// <summary>
        /// 合并联系人名字。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeName(IContact srcContact, IContact destContact)
        {
            destContact.CreateTime = srcContact.CreateTime;
            destContact.ModifiedTime = srcContact.ModifiedTime;
            if (!string.IsNullOrEmpty(srcContact.FamilyPronunciation))
            {
                destContact.FamilyPronunciation = srcContact.FamilyPronunciation;
            }

            destContact.Favorited = srcContact.Favorited;
            if (!string.IsNullOrEmpty(srcContact.GivenPronunciation))
            {
                destContact.GivenPronunciation = srcContact.GivenPronunciation;
            }

            if (!string.IsNullOrEmpty(srcContact.MiddlePronunciation))
            {
                destContact.MiddlePronunciation = srcContact.MiddlePronunciation;
            }

            if (!string.IsNullOrEmpty(srcContact.MiddleName))
            {
                destContact.MiddleName = srcContact.MiddleName;
            }

            if (!string.IsNullOrEmpty(srcContact.RingTone))
            {
                destContact.RingTone = srcContact.RingTone;
            }

            if (!string.IsNullOrEmpty(srcContact.Suffix))
            {
                destContact.Suffix = srcContact.Suffix;
            }

            if (!string.IsNullOrEmpty(srcContact.Prefix))
            {
                destContact.Prefix = srcContact.Prefix;
            }
        }

        /// <summary>
        /// 联系人集合中是否存在指定的联系人信息。
        /// </summary>
        /// <param name="list">联系人集合。</param>
        /// <param name="value">被寻找的联系人信息。</param>
        /// <returns>如果存在-返回true，否则-返回false。</returns>
        private bool PropExists(IContactStringPropertyList list, string value)
        {
            foreach (var p in list)
            {
                if (string.Equals(p.Value, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 查找相同的备忘录属性。
        /// </summary>
        /// <param name="list">联系人备忘录集合。</param>
        /// <param name="note">被寻找的备忘录信息。</param>
        /// <param name="prop">储存被寻找的备忘录信息。</param>
        /// <returns>已找到-返回true，否则-返回false。</returns>
        private bool FindProp(IContactStringPropertyList list, string note, out IContactStringProperty prop)
        {
            prop = null;
            foreach (var p in list)
            {
                string val = p.Value;
                prop = p;
                return !string.IsNullOrEmpty(val) && val.EndsWith(note);
            }
            return false;
        }

        /// <summary>
        /// 合并联系人昵称。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeNickName(IContact srcContact, IContact destContact)
        {
            foreach (var sNick in srcContact.NickNames)
            {
                if (sNick.ItemState != DataItemState.Removed && !string.IsNullOrEmpty(sNick.Value))
                {
                    if ((this.destCapacitabibities & ContactCapacitabilities.NickNames) == ContactCapacitabilities.NickNames)
                    {
                        if (!this.PropExists(destContact.NickNames, sNick.Value))
                        {
                            destContact.NickNames.Add(sNick.Value);
                        }
                    }
                    else
                    {
                        IContactStringProperty prop;
                        if (!this.FindProp(destContact.NickNames, sNick.Value, out prop))
                        {
                            if (prop != null)
                            {
                                prop.BeginEdit();
                                prop.Value += Environment.NewLine + sNick.Value;
                                prop.EndEdit();
                            }
                            else
                            {
                                destContact.NickNames.Add(sNick.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人头像。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergePicture(IContact srcContact, IContact destContact)
        {
            if (!string.IsNullOrEmpty(srcContact.Picture))
            {
                destContact.Picture = srcContact.Picture;
            }

            if (srcContact.PictureData != null && srcContact.PictureData.Length > 0)
            {
                if (destContact.PictureData == null || destContact.PictureData.Length == 0)
                {
                    destContact.PictureData = srcContact.PictureData;
                }
            }
        }

        /// <summary>
        /// 合并联系人电话号码。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergePhoneNumber(IContact srcContact, IContact destContact)
        {
            foreach (var sPhone in srcContact.PhoneNumbers)
            {
                if (sPhone.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, sPhone.Name, this.destDevice, PropertyLabelType.Phone);

                    if (!string.IsNullOrEmpty(sPhone.Value))
                    {
                        string phone1 = Regex.Replace(sPhone.Value, "[ -]", string.Empty);
                        foreach (var destPhone in destContact.PhoneNumbers)
                        {
                            string phone2 = !string.IsNullOrEmpty(destPhone.Value) ?
                                Regex.Replace(destPhone.Value, "[ -]", string.Empty) : string.Empty;
                            if (TransferUtils.SameText(phone1, phone2))
                            {
                                find = true;

                                if (!TransferUtils.SameText(name, destPhone.Name))
                                {
                                    destPhone.BeginEdit();

                                    destPhone.Name = name;

                                    destPhone.EndEdit();
                                }

                                break;
                            }
                        }

                        if (!find)
                        {
                            destContact.PhoneNumbers.Add(name, sPhone.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人SIP地址。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeSip(IContact srcContact, IContact destContact)
        {
            foreach (var sSip in srcContact.Sips)
            {
                if (sSip.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, sSip.Name, this.destDevice, PropertyLabelType.Phone);

                    if (!string.IsNullOrEmpty(sSip.Value))
                    {
                        string phone1 = Regex.Replace(sSip.Value, "[ -]", string.Empty);
                        foreach (var destSip in destContact.Sips)
                        {
                            string phone2 = !string.IsNullOrEmpty(destSip.Value) ?
                                Regex.Replace(destSip.Value, "[ -]", string.Empty) : string.Empty;
                            if (TransferUtils.SameText(phone1, phone2))
                            {
                                find = true;

                                if (!TransferUtils.SameText(name, destSip.Name))
                                {
                                    destSip.BeginEdit();

                                    destSip.Name = name;

                                    destSip.EndEdit();
                                }

                                break;
                            }
                        }

                        if (!find)
                        {
                            destContact.Sips.Add(name, sSip.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人E-mail。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeEmail(IContact srcContact, IContact destContact)
        {
            foreach (var sEmail in srcContact.Emails)
            {
                if (sEmail.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, sEmail.Name, this.destDevice, PropertyLabelType.Email);

                    if (!string.IsNullOrEmpty(sEmail.Value))
                    {
                        foreach (var destEmail in destContact.Emails)
                        {
                            if (TransferUtils.SameText(sEmail.Value, destEmail.Value))
                            {
                                find = true;
                                if (!TransferUtils.SameText(name, destEmail.Name))
                                {
                                    destEmail.BeginEdit();

                                    destEmail.Name = name;

                                    destEmail.EndEdit();
                                }

                                break;
                            }
                        }

                        if (!find)
                        {
                            destContact.Emails.Add(name, sEmail.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人即时通信地址。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeIM(IContact srcContact, IContact destContact)
        {
            foreach (var sIM in srcContact.IMAddresses)
            {
                if (sIM.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sIM.Name, this.destDevice, PropertyLabelType.IM);

                    if (!string.IsNullOrEmpty(sIM.Value))
                    {
                        foreach (var destIM in destContact.IMAddresses)
                        {
                            if (TransferUtils.SameText(sIM.Value, destIM.Value))
                            {
                                find = true;

                                if (!TransferUtils.SameText(name, destIM.Name))
                                {
                                    destIM.BeginEdit();

                                    destIM.Name = name;

                                    destIM.EndEdit();
                                }

                                break;
                            }
                        }

                        if (!find)
                        {
                            destContact.IMAddresses.Add(name, sIM.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人日期。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeDate(IContact srcContact, IContact destContact)
        {
            foreach (var sDate in srcContact.Dates)
            {
                if (sDate.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string val;
                    string name = this.ConvertLabel(this.sourceDevice, sDate.Name, this.destDevice, PropertyLabelType.Date, out val);

                    foreach (var destDate in destContact.Dates)
                    {
                        string destLabelName, destName;
                        this.GetContactPropertyType(destDate.Name, this.destDevice, PropertyLabelType.Date, out destName, out destLabelName);

                        DateTime sDateVal = sDate.Value;
                        if (sDateVal.Date == destDate.Value.Date)
                        {
                            if (TransferUtils.SameText(name, destDate.Name) ||
                                string.Equals(val, destLabelName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                find = true;

                                if (!TransferUtils.SameText(name, destDate.Name))
                                {
                                    destDate.BeginEdit();

                                    destDate.Name = name;

                                    destDate.EndEdit();
                                }

                                break;
                            }
                        }
                    }

                    if (!find)
                    {
                        destContact.Dates.Add(name, sDate.Value);
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人地址。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeAddress(IContact srcContact, IContact destContact)
        {
            foreach (var sAddress in srcContact.Addresses)
            {
                if (sAddress.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sAddress.Name, this.destDevice, PropertyLabelType.Address);

                    foreach (var destAddress in destContact.Addresses)
                    {
                        if (TransferUtils.SameTextStart(sAddress.Street, destAddress.Street)
                            && TransferUtils.SameText(sAddress.City, destAddress.City)
                            && TransferUtils.SameText(sAddress.Province, destAddress.Province)
                            && TransferUtils.SameText(sAddress.Country, destAddress.Country)
                            && TransferUtils.SameText(sAddress.PostalCode, destAddress.PostalCode)
                            && TransferUtils.SameText(sAddress.POBox, destAddress.POBox))
                        {
                            find = true;

                            if (!TransferUtils.SameText(name, destAddress.Name))
                            {
                                destAddress.BeginEdit();
                                
                                destAddress.Name = name;

                                destAddress.EndEdit();
                            }

                            break;
                        }
                    }

                    if (!find)
                    {
                        IAddressProperty add = destContact.Addresses.Add(name);
                        add.Address = sAddress.Address;
                        add.Country = sAddress.Country;
                        add.Province = sAddress.Province;
                        add.City = sAddress.City;
                        add.Street = sAddress.Street;
                        add.PostalCode = sAddress.PostalCode;
                        add.POBox = sAddress.POBox;
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人组织机构。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeOrganization(IContact srcContact, IContact destContact)
        {
            foreach (var sOrg in srcContact.Organizations)
            {
                if (sOrg.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sOrg.Name, this.destDevice, PropertyLabelType.Organization);

                    foreach (var destOrg in destContact.Organizations)
                    {
                        if (TransferUtils.SameText(sOrg.Company, destOrg.Company)
                            && TransferUtils.SameText(sOrg.Title, destOrg.Title)
                            && TransferUtils.SameText(sOrg.Department, destOrg.Department)
                            && TransferUtils.SameText(sOrg.Job, destOrg.Job)
                            && TransferUtils.SameText(sOrg.OfficeLocation, destOrg.OfficeLocation))
                        {
                            find = true;

                            if (!TransferUtils.SameText(name, destOrg.Name))
                            {
                                destOrg.BeginEdit();

                                destOrg.Name = name;

                                destOrg.EndEdit();
                            }

                            break;
                        }
                    }

                    if (!find)
                    {
                        IOrganizationProperty add = destContact.Organizations.Add(name, sOrg.Company, sOrg.Title);
                        add.Department = sOrg.Department;
                        add.Job = sOrg.Job;
                        add.OfficeLocation = sOrg.OfficeLocation;
                    }
                }
            }
        }

        /// <summary>
        /// 合并联系人网址。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeWebSite(IContact srcContact, IContact destContact)
        {
            foreach (var sWeb in srcContact.Websites)
            {
                if (sWeb.ItemState != DataItemState.Removed)
                {
                    bool find = false;
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sWeb.Name, this.destDevice, PropertyLabelType.Website);

                    if (!string.IsNullOrEmpty(sWeb.Value))
                    {
                        foreach (var destWeb in destContact.Websites)
                        {
                            if (TransferUtils.SameText(sWeb.Value, destWeb.Value))
                            {
                                find = true;

                                if (!TransferUtils.SameText(name, destWeb.Name))
                                {
                                    destWeb.BeginEdit();

                                    destWeb.Name = name;

                                    destWeb.EndEdit();
                                }

                                break;
                            }
                        }

                        if (!find)
                        {
                            destContact.Websites.Add(name, sWeb.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并备忘录。
        /// </summary>
        /// <param name="srcContact">源联系人。</param>
        /// <param name="destContact">目标联系人。</param>
        private void MergeNote(IContact srcContact, IContact destContact)
        {
            foreach (var sNote in srcContact.Notes)
            {
                if (sNote.ItemState != DataItemState.Removed && !string.IsNullOrEmpty(sNote.Value))
                {
                    if ((this.destCapacitabibities & ContactCapacitabilities.Notes) == ContactCapacitabilities.Notes)
                    {
                        if (!this.PropExists(destContact.Notes, sNote.Value))
                        {
                            destContact.Notes.Add(sNote.Value);
                        }
                    }
                    else
                    {
                        IContactStringProperty prop;
                        if (!this.FindProp(destContact.Notes, sNote.Value, out prop))
                        {
                            if (prop != null)
                            {
                                prop.BeginEdit();
                                prop.Value += Environment.NewLine + sNote.Value;
                                prop.EndEdit();
                            }
                            else
                            {
                                destContact.Notes.Add(sNote.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理联系人分组。
        /// </summary>
        private void ProcessContactGroup(IContact sContact, IContact targetContact)
        {
            // source contacts belongs to group(s)
            if (sContact.Groups.Count != 0)
            {
                if (destDevice.Connection.Mode == DeviceConnectionMode.VirtualBackup)
                {
                    foreach (var group in sContact.Groups)
                    {
                        // Find[source contact] 's group id at target[dest] side.
                        IContactGroup destGroup = FindDestGroup(sContact.AccountName, group.Name);

                        if (destGroup != null)
                        {
                            int destGroupId = destGroup.Id;
                            if (!targetContact.Groups.Contains(destGroupId))
                            {
                                targetContact.Groups.Add(destGroupId);
                            }
                        }
                    }
                }
                else
                {
                    foreach (IContactGroupProperty cg in sContact.Groups)
                    {
                        foreach (IContactGroup destGroup in destDevice.ContactManager.Groups)
                        {
                            // 判断是否包含新建的分组
                            if (IsContactBelongsToGroup(sContact, cg, destGroup))
                            {
                                int destGroupId = destGroup.Id;
                                if (!targetContact.Groups.Contains(destGroupId))
                                {
                                    targetContact.Groups.Add(destGroupId);
                                }
                            }
                        }
                    }
                }
            }

            // source contact not in any group
            else
            {
                /// judje if source account is sim account
                if (GetSourceAccountType(sContact.AccountName) != AccountKind.Sim)
                {
                    /// judje if any account in contact group contains contacts
                    if (IsAnyAccountGroupContainsContacts(sContact.AccountName))
                    {
                        int groupIDByName = -1;

                        /// get the account name which is used to create the group name
                        string accountName = "Ungrouped";
                        if (!string.IsNullOrEmpty(sContact.AccountType))
                        {
                            accountName = this.GroupNameConcatAccount(accountName, sContact.AccountName, sContact.AccountType);

                            /// get the group id which is the same as the account name at target side
                            groupIDByName = this.GetGroupIDByName(accountName, this.defaultAccountName);

                            if (groupIDByName > -1)
                            {
                                if (!targetContact.Groups.Contains(groupIDByName))
                                {
                                    targetContact.Groups.Add(groupIDByName);
                                }
                            }
                        }
                    }
                    else
                    {
                        /// get the group id which is the same as the account name at target side
                        int groupIDByName = this.GetGroupIDByName(sContact.AccountType, this.defaultAccountName);

                        if (groupIDByName > -1)
                        {
                            if (!targetContact.Groups.Contains(groupIDByName))
                            {
                                targetContact.Groups.Add(groupIDByName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断源联系人的分组信息和目标联系人分组是否相符。
        /// </summary>
        /// <param name="sourceContact">源联系人。</param>
        /// <param name="contactGroup">源联系人分组。</param>
        /// <param name="targetGroup">目标联系人分组。</param>
        /// <returns>如果相符-返回true，否则-返回false。</returns>
        private bool IsContactBelongsToGroup(IContact sourceContact, IContactGroupProperty contactGroup, IContactGroup targetGroup)
        {
            if (TransferUtils.SameText(targetGroup.AccountName, defaultAccountName))
            {
                string name;
                // 如来源源为SIM卡账户，判断名称是否相同
                if (GetSourceAccountType(sourceContact.AccountName) == AccountKind.Sim)
                {
                    if (TransferUtils.SameText(contactGroup.Name, targetGroup.Name))
                    {
                        return true;
                    }
                }

                name = GetGroupNameById(sourceDevice, contactGroup.GroupId);

                if (TransferUtils.SameText(name, targetGroup.Name))
                {
                    return true;
                }

                name = GroupNameConcatAccount(name, sourceContact.AccountName, sourceContact.AccountType);

                if (TransferUtils.SameText(name, targetGroup.Name))
                {
                    return true;
                }

            }
            
            return false;
        }

        /// <summary>
        /// 获得组ID通过组名。
        /// </summary>
        /// <param name="groupName">组名。</param>
        /// <param name="accountName">账户名。</param>
        /// <returns>组ID。</returns>
        private int GetGroupIDByName(string groupName, string accountName)
        {
            foreach (IContactGroup groupData in destDevice.ContactManager.Groups)
            {
                if (TransferUtils.SameText(groupData.Name, groupName)
                    && TransferUtils.SameText(groupData.AccountName, accountName))
                {
                    return groupData.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// 获得组名。
        /// </summary>
        /// <param name="device">设备。</param>
        /// <param name="groupId">组ID。</param>
        /// <returns>组名。</returns>
        private string GetGroupNameById(IMobileDevice device, int groupId)
        {
            foreach (IContactGroup group in device.ContactManager.Groups)
            {
                if (group.Id == groupId)
                {
                    return group.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 转移联系人SIP地址。
        /// </summary>
        /// <param name="sSips">源手机的SIP地址记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToSip(IContactNormalPropertyList sSips, IContact tContact)
        {
            foreach (var sSip in sSips)
            {
                string name = this.ConvertLabel(this.sourceDevice, 
                    sSip.Name, this.destDevice, PropertyLabelType.Sip);

                var add = tContact.Sips.Add(name, sSip.Value);
            }
        }

        /// <summary>
        /// 转移联系人地址。
        /// </summary>
        /// <param name="sAddresses">源手机的地址记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToAddress(IContactAddressPropertyList sAddresses, IContact tContact)
        {
            foreach (var sAddress in sAddresses)
            {
                string name = this.ConvertLabel(this.sourceDevice, 
                    sAddress.Name, this.destDevice, PropertyLabelType.Address);

                var add = tContact.Addresses.Add(name);
                add.City = sAddress.City;
                add.Country = sAddress.Country;
                add.POBox = sAddress.POBox;
                add.PostalCode = sAddress.PostalCode;
                add.Province = sAddress.Province;
                add.ExtendedData = sAddress.ExtendedData;
                add.Address = sAddress.Address;
                add.Street = !string.IsNullOrEmpty(sAddress.Street) ? sAddress.Street : sAddress.Address;
            }
        }

        /// <summary>
        /// 转移联系人电话号码。
        /// </summary>
        /// <param name="sPhones">源手机的电话号码记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToPhoneNumbers(IContactNormalPropertyList sPhones, IContact tContact)
        {
            foreach (var sPhone in sPhones)
            {
                if (sPhone.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sPhone.Name, this.destDevice, PropertyLabelType.Phone);

                    var add = tContact.PhoneNumbers.Add(name, sPhone.Value);
                    add.Primary = sPhone.Primary;
                }
            }
        }

        /// <summary>
        /// 转移联系人组织机构。
        /// </summary>
        /// <param name="sOrgs">源手机的组织机构记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToOrg(IContactOrganizationPropertyList sOrgs, IContact tContact)
        {
            foreach (var sOrg in sOrgs)
            {
                if (sOrg.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sOrg.Name, this.destDevice, PropertyLabelType.Organization);

                    var org = tContact.Organizations.Add(name, sOrg.Company, sOrg.Title);
                    org.Symbol = sOrg.Symbol;
                    org.Job = sOrg.Job;
                    org.Title = sOrg.Title;
                    org.CompanyPronunciation = sOrg.CompanyPronunciation;
                    org.Department = sOrg.Department;
                    org.OfficeLocation = sOrg.OfficeLocation;
                }
            }
        }

        /// <summary>
        /// 转移联系人即时通信地址。
        /// </summary>
        /// <param name="sIMs">源手机的即时通信地址记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToIM(IContactIMPropertyList sIMs, IContact tContact)
        {
            foreach (var sIM in sIMs)
            {
                if (sIM.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sIM.Name, this.destDevice, PropertyLabelType.IM);

                    var im = tContact.IMAddresses.Add(name, sIM.Value);
                    im.ServiceProvider = sIM.ServiceProvider;
                }
            }
        }

        /// <summary>
        /// 转移联系人E-mail。
        /// </summary>
        /// <param name="sEmails">源手机的E-mail记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToEmails(IContactNormalPropertyList sEmails, IContact tContact)
        {
            foreach (var sEmail in sEmails)
            {
                if (sEmail.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sEmail.Name, this.destDevice, PropertyLabelType.Email);

                    var email = tContact.Emails.Add(name, sEmail.Value);
                    email.Primary = sEmail.Primary;
                }
            }
        }

        /// <summary>
        /// 转移联系人网址。
        /// </summary>
        /// <param name="sWebSites">源手机的网址记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToWeb(IContactNormalPropertyList sWebSites, IContact tContact)
        {
            foreach (var sWeb in sWebSites)
            {
                if (sWeb.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sWeb.Name, this.destDevice, PropertyLabelType.Website);

                    var web = tContact.Websites.Add(name, sWeb.Value);
                }
            }
        }

        /// <summary>
        /// 转移联系人日期。
        /// </summary>
        /// <param name="sDates">源手机的日期记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToDate(IContactDatePropertyList sDates, IContact tContact)
        {
            foreach (var sDate in sDates)
            {
                if (sDate.ItemState != DataItemState.Removed)
                {
                    string name = this.ConvertLabel(this.sourceDevice, 
                        sDate.Name, this.destDevice, PropertyLabelType.Date);
                    var date = tContact.Dates.Add(name, Convert.ToDateTime(sDate.Value));
                }
            }
        }

        /// <summary>
        /// 转移联系人昵称。
        /// </summary>
        /// <param name="sNicks">源手机的昵称记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToNickName(IContactStringPropertyList sNicks, IContact tContact)
        {
            //转移昵称
            foreach (var sNick in sNicks)
            {
                if (sNick.ItemState != DataItemState.Removed)
                {
                    var nick = tContact.NickNames.Add(sNick.Value);
                }
            }
        }

        /// <summary>
        /// 转移联系人备忘录。
        /// </summary>
        /// <param name="sNotes">源手机的备忘录记录。</param>
        /// <param name="tContact">目标手机的联系人记录。</param>
        private void TransferRowToNote(IContactStringPropertyList sNotes, IContact tContact)
        {
            foreach (var sNote in sNotes)
            {
                if (sNote.ItemState != DataItemState.Removed)
                {
                    var note = tContact.Notes.Add(sNote.Value);
                }
            }
        }

        /// <summary>
        /// 转移联系人基本信息。
        /// </summary>
        /// <param name="sContact">源手机的联系人记录。</param>
        /// <param name="dContact">目标手机的联系人记录。</param>
        private void TransferRowToContact(IContact sContact, IContact dContact)
        {
            if (!string.IsNullOrEmpty(this.defaultAccountName))
            {
                dContact.AccountName = this.defaultAccountName;

                dContact.AccountType = this.defaultAccountType;
            }
            else
            {
                dContact.AccountName = sContact.AccountName;
                dContact.AccountType = sContact.AccountType;
            }

            dContact.CreateTime = sContact.CreateTime;
            dContact.ModifiedTime = sContact.ModifiedTime;
            dContact.Favorited = sContact.Favorited;
            dContact.FamilyPronunciation = sContact.FamilyPronunciation;
            dContact.GivenPronunciation = sContact.GivenPronunciation;
            dContact.MiddlePronunciation = sContact.MiddlePronunciation;
            dContact.MiddleName = sContact.MiddleName;

            dContact.FullName = sContact.FullName;
            dContact.Picture = sContact.Picture;
            dContact.PictureData = sContact.PictureData;
            dContact.RingTone = sContact.RingTone;
            dContact.Suffix = sContact.Suffix;
            dContact.Prefix = sContact.Prefix;
        }

        /// <summary>
        /// 注意目标设备可用的标签不能重复，否则会导致保存设备失败。
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <param name="value"></param>
        /// <param name="destDevice"></param>
        /// <param name="labelType"></param>
        /// <returns></returns>
        private string ConvertLabel(IMobileDevice sourceDevice, string value,
            IMobileDevice destDevice, PropertyLabelType labelType)
        {
            string labelName, name;
            if (this.GetContactPropertyType(value, this.sourceDevice, labelType, out name, out labelName))
            {
                return this.GetContactLabelTypeID(name, labelName, this.destDevice, labelType);
            }
            else
            {
                return value;
            }
        }

        private string ConvertLabel(IMobileDevice sourceDevice, string value,
            IMobileDevice destDevice, PropertyLabelType labelType, out string labelName)
        {
            string name;
            if (this.GetContactPropertyType(value, this.sourceDevice, labelType, out name, out labelName))
            {
                return this.GetContactLabelTypeID(name, labelName, this.destDevice, labelType);
            }
            else
            {
                return value;
            }
        }

        private bool GetContactPropertyType(string value, IMobileDevice device,
            PropertyLabelType labelType, out string name, out string labelName)
        {
            int phone;
            if (int.TryParse(value, out phone))
            {
                var fLabel = device.ContactManager.Labels.Find(phone, labelType);
                if (fLabel != null)
                {
                    name = fLabel.Name;
                    labelName = fLabel.LabelName;
                    return true;
                }
            }
            else
            {
                var fLabel = device.ContactManager.Labels.Find(value, labelType);
                if (fLabel != null)
                {
                    name = fLabel.Name;
                    labelName = fLabel.LabelName;
                    return true;
                }
            }

            name = string.Empty;
            labelName = string.Empty;
            return false;
        }

        private string GetContactLabelTypeID(string name, string labelName, 
            IMobileDevice device, PropertyLabelType labelType)
        {
            var labels = device.ContactManager.Labels.GetLabels(labelType);
            if (labels != null)
            {
                foreach (var label in labels)
                {
                    if (string.Compare(label.LabelName, labelName, true) == 0
                        || string.Compare(label.Name, name, true) == 0)
                    {
                        if (label.Kind == PropertyLabelKind.Internal)
                        {
                            return label.Id.ToString();
                        }
                        else
                        {
                            if (!string.Equals(label.Name, label.LabelName))
                            {
                                return label.LabelName;
                            }
                        }
                    }
                }
            }

            return string.IsNullOrEmpty(labelName) ? name : labelName;
        }
    }
}
