/*
 * Keeps the device's contact groups as tracked data items and syncs them in both directions. Load
 * asks ContactOperator.LoadGroups for the groups, and OnLoadGroups rebuilds the list from the
 * reply. Save gathers the changed groups into one multi-query task, and OnSaveGroups turns its
 * result into the sync state. InitDict and FindByDict build and read an index keyed by id that the
 * contact loader uses to recount members, so InitDict has to run before any FindByDict call.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
    class ContactGroupList : DataItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        private ContactManager owner;
        private AndroidDevice device;
        private SyncState syncState;

        internal ContactGroupList(ContactManager owner)
        {
            this.owner = owner;
            this.device = owner.Device;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Syncing;
            return ContactOperator.LoadGroups(
                device.Session,
                new IQResponseEventHandler(OnLoadGroups),
                callback,
                userState);
        }

        /// <summary>
        /// Fills the list through ListClear and ListAdd, then calls AcceptChanges on each group, so
        /// the groups just read from the device are the baseline that later edits are measured
        /// against. A failed reply leaves the list untouched.
        /// </summary>
        internal void OnLoadGroups(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                this.ListClear();
                ContactGroupResponse response = args.GetResponse<ContactGroupResponse>();
                if (response.items != null)
                {
                    foreach (ContactGroupNode item in response.items)
                    {
                        ContactGroup group = new ContactGroup(owner, item);
                        this.ListAdd(group);
                        group.AcceptChanges();
                    }
                }
                syncState = SyncState.Success;
            }
            else
            {
                syncState = SyncState.Failured;
            }
        }

        #region 增强操作

        /// <summary>
        /// Rebuilds the id index from owner.Groups and resets MemberCount to 0 on each indexed
        /// group. If two groups share an id, the first one seen is indexed and reset and the later
        /// one is skipped. For example, ids 3, 5, 3 give an index with two entries.
        /// </summary>
        public void InitDict()
        {
            groupsDict = new Dictionary<int, ContactGroup>(this.Count);
            foreach (ContactGroup group in owner.Groups)
            {
                if (!groupsDict.ContainsKey(group.Id))
                {
                    groupsDict.Add(group.Id, group);
                    group.MemberCount = 0;
                }
            }
        }

        private Dictionary<int, ContactGroup> groupsDict;
        /// <summary>
        /// Returns null for an unknown id. groupsDict is null until InitDict has run, so calling
        /// this earlier throws.
        /// </summary>
        public ContactGroup FindByDict(int groupId)
        {
            ContactGroup value = null;
            groupsDict.TryGetValue(groupId, out value);
            return value;
        }

        #endregion 增强操作

        #region IContactGroupList 成员

        public IContactGroup Add()
        {
            ContactGroup item = new ContactGroup(owner);
            this.Add(item);
            return item;
        }

        public IContactGroup Add(string name)
        {
            ContactGroup item = new ContactGroup(owner, name);
            this.Add(item);
            return item;
        }

        IContactGroup IContactGroupList.Find(string name)
        {
            return this.Find(name);
        }

        /// <summary>
        /// Compares names without regard to case and stops at the first hit.
        /// </summary>
        public ContactGroup Find(string name)
        {
            foreach (ContactGroup group in this)
            {
                if (string.Compare(group.Name, name, true) == 0)
                    return group;
            }
            return null;
        }

        IContactGroup IContactGroupList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Scans the list in order by Id and returns null when no group matches.
        /// </summary>
        public ContactGroup Find(int id)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Id == id)
                    return group;
            }
            return null;
        }

        #endregion IContactGroupList 成员

        #region IMobileWriteSync 成员

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return this.Save(allCompleted, null, userState);
        }

        /// <summary>
        /// Each changed group adds its own save task to one MultiIQQueryTask. allCompleted fires
        /// once for the whole batch through OnSaveGroups. itemCompleted, which is null when the
        /// shorter overload is used, is handed to every group's task.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            syncState = SyncState.Saving;
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnSaveGroups, allCompleted, userState);
            foreach (ContactGroup group in this.GetChanges())
            {
                task.Add(group.GetSaveTask(itemCompleted, userState));
            }
            task.Start();
            return task;
        }

        /// <summary>
        /// Any result other than Success sets the state to Failured.
        /// </summary>
        private void OnSaveGroups(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                syncState = SyncState.Success;
            }
            else
            {
                syncState = SyncState.Failured;
            }
        }

        #endregion IMobileWriteSync 成员

        #region IMobileListSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            internal set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Csv | MobileSyncSupports.vCard; }
        }

        #endregion
    }
}
