using System;
using System.Collections;
using ZALRELIN.Common;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies the source's contacts to the destination, one ContactItemTransferTask a contact:
    /// each is merged into the same contact on the destination (Merge), left out when the
    /// destination already has it (SkipDuplicate) or added. The writes go into a destination
    /// transaction when there is one; a destination that saves its contacts as a whole list is
    /// saved once at the end; on failure its changes are rejected. "Clear destination first"
    /// empties the destination's contacts in PrepareSave.
    /// </summary>
    public class ContactsTransferTask : ContentTransferTask, IContentTransferTask
    {
        public ContactsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Contacts, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_CONTACTS", "Contacts");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.ContactManager;
                this.sourceStatSync = sourceDevice.ContactManager as IMobileStatistics;
            }
        }

        public ContactsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            this.contentCount = this.sourceDevice.ContactManager.Contacts.Count;
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            this.destExitCount = this.destDevice.ContactManager.Contacts.Count;
            base.OnPrepareSave(sender, e);
        }

        public override bool CanSave()
        {
            return base.CanSave() && this.destDevice.ContactManager.Contacts != null;
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            if (this.transferItems == null)
            {
                this.transferItems = this.sourceDevice.ContactManager.Contacts as ICollection;
            }
            this.Tasks.Clear();
            foreach (object item in this.transferItems)
            {
                IContact contact = item as IContact;
                if (contact != null && contact.ItemState != DataItemState.Deleted)
                {
                    this.Tasks.Add(new ContactItemTransferTask(this.sourceDevice, this.destDevice, contact, this.options));
                }
            }
            this.transferCount = this.Tasks.Count;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IContactManager destManager = this.destDevice.ContactManager;
            IContactList destContacts = destManager.Contacts;
            IMobileSync destSync = destContacts as IMobileSync;
            MobileSyncMethods methods = destSync == null ? MobileSyncMethods.Save : destSync.SupportSyncMethods;
            ContactsTransferArgs transferArgs = new ContactsTransferArgs(this.sourceDevice, this.destDevice);

            Transaction trans = BeginTransaction(destManager);
            try
            {
                foreach (ContactItemTransferTask task in this.Tasks)
                {
                    if (this.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    result &= task.Transfer(this.inTransaction, transferArgs);
                }

                // A destination that does not save contacts one by one saves its whole list once,
                // and the contacts complete with that save.
                if (!this.IsCancelled && !this.inTransaction && (methods & MobileSyncMethods.Sync) != MobileSyncMethods.Sync)
                {
                    IMobileWriteSync writeSync = destContacts as IMobileWriteSync;
                    if (writeSync == null)
                    {
                        writeSync = destManager as IMobileWriteSync;
                    }
                    if (writeSync != null)
                    {
                        this.curTask = writeSync.Save(null, null);
                        if (this.curTask != null)
                        {
                            result &= ExecuteTask(this.curTask, 0);
                            this.curTask = null;
                        }
                    }
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                this.duplicatedCount = transferArgs.DuplicatedCount;
                result &= Commit(trans, AutoRemainWeight);
                if (!result)
                {
                    IDataItemList list = destContacts as IDataItemList;
                    if (list != null)
                    {
                        list.RejectChanges();
                    }
                }
            }
            return result;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.ContactManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.ContactManager; }
        }
    }
}
