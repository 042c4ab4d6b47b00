/*
 * Represents a contact group as an editable data item whose values sit in a GroupRecord, and turns
 * its pending change into a device request. GetSaveTask reads ItemState to choose add, remove or
 * update, ToNode copies the record into a ContactGroupNode, and the node is sent in an IQ set
 * packet, which Save also starts on the owner's device session. After an add, OnAddGroup adopts
 * the id from the reply and accepts the changes. Members is rebuilt from the owning
 * ContactManager's contacts on each read.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols.Packets;

using DORLAVIO.Localization;
#endregion

namespace ZALRELIN.Device.Android
{
    class ContactGroup : DataItem<ContactGroup.GroupRecord>, IContactGroup
    {
        public class GroupRecord : DataRecord
        {
            public int id;
            public string systemid;
            public string name;
            public string note;
            public string accountname;
            public string accounttype;
            public string sourceid;
            public int version;
            public bool dirty;

            public GroupRecord()
            {
                // Each new record starts with a random non-negative id from a Random seeded by a
                // fresh Guid's hash. FromNode overwrites it when the record is loaded from a
                // device node.
                Random random = new Random(Guid.NewGuid().GetHashCode());
                this.id = random.Next();
            }

            public void FromNode(ContactGroupNode node)
            {
                this.id = node.id;
                this.systemid = node.systemid;
                this.name = node.name;
                this.note = node.note;
                this.accountname = node.accountname;
                this.accounttype = node.accounttype;
                this.sourceid = node.sourceid;
                this.version = node.version;
                // The node carries dirty as an int: any nonzero value reads as true, and ToNode
                // writes it back as 1 or 0.
                this.dirty = (node.dirty != 0);
            }

            public ContactGroupNode ToNode(DataItemState state)
            {
                ContactGroupNode node = new ContactGroupNode();
                node.id = this.id;
                // For Deleted and any other state only the id is filled in, so a removal names the
                // group and carries no other fields.
                if (state == DataItemState.Created || state == DataItemState.Updated)
                {
                    node.systemid = this.systemid;
                    node.name = this.name;
                    node.note = this.note;
                    node.accountname = this.accountname;
                    node.accounttype = this.accounttype;
                    node.sourceid = this.sourceid;
                    node.version = this.version;
                    node.dirty = this.dirty ? 1 : 0;
                }
                return node;
            }
        }

        private ContactManager owner;
        private int memberCount;

        internal ContactGroup(ContactManager owner)
        {
            this.owner = owner;
        }

        internal ContactGroup(ContactManager owner, string name)
        {
            this.owner = owner;
            this.Record.name = name;
        }

        internal ContactGroup(ContactManager owner, ContactGroupNode node)
        {
            this.owner = owner;
            this.Record.FromNode(node);
        }

        public object Clone()
        {
            // The copy is built through the name constructor and then gets Id, MemberCount,
            // AccountName and AccountType. Note and the other record fields keep their new-record
            // values, such as null strings.
            ContactGroup group = new ContactGroup(this.owner, this.Name);
            group.Id = this.Id;
            group.MemberCount = this.memberCount;
            group.AccountName = this.AccountName;
            group.AccountType = this.AccountType;
            return group;
        }

        public ZALRELIN.Device.IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            // When GetSaveTask returns null there is nothing to send, so Save returns null without
            // using the session.
            if (task != null) task.Start(this.owner.Device.Session);
            return task;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
            case DataItemState.Created:
                return this.GetSaveTask(MediaAction.add, new IQResponseEventHandler(this.OnAddGroup), completed, userState);
            case DataItemState.Deleted:
                // With an id of 0 no remove request is built: the delete is accepted locally, and
                // completed is told that it succeeded.
                if (this.Id == 0)
                {
                    this.AcceptChanges();
                    if (completed != null) completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Deleted));
                    break;
                }
                return this.GetSaveTask(MediaAction.remove, null, completed, userState);
            case DataItemState.Updated:
                if (this.Id == 0)
                {
                    // An update to a group with id 0 is dropped. The changes are rejected, no
                    // request is built and, unlike the delete case, completed is not called.
                    this.RejectChanges();
                    break;
                }
                return this.GetSaveTask(MediaAction.update, null, completed, userState);
            }
            return null;
        }

        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            ContactGroupNode node = this.Record.ToNode(this.ItemState);
            // Every action is sent as an IQ set packet. Add passes OnAddGroup to handle the reply,
            // while remove and update pass no callback.
            IQPacket packet = new IQPacket(IQPacketType.set, new ContactGroupQuery(action, node));
            return new DataItemIQQueryTask(this, packet, callback, completed, userState);
        }

        private void OnAddGroup(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ContactGroupResponse response = e.GetResponse<ContactGroupResponse>();
                if (response.items != null)
                {
                    // Only the first returned node is read. If its oldid is nonzero, the id it
                    // reports replaces the local one and the changes are accepted; if its oldid is
                    // 0, the group is left unchanged.
                    foreach (ContactGroupNode node in response.items)
                    {
                        if (node.oldid != 0)
                        {
                            this.Id = node.id;
                            this.AcceptChanges();
                        }
                        break;
                    }
                }
            }
        }

        public ICollection<ZALRELIN.Device.IContact> Members
        {
            get
            {
                // Each read scans every contact's group entries, so the cost is contacts times
                // entries. The returned list is a fresh one, and changing it does not alter
                // membership.
                int id = this.Id;
                List<IContact> members = new List<IContact>();
                foreach (Contact contact in this.owner.Contacts)
                {
                    foreach (IContactGroupProperty group in contact.Groups)
                    {
                        if (group.GroupId == id)
                        {
                            members.Add(contact);
                            // Stopping at the first match lists a contact once, even if it has
                            // repeated entries for this group.
                            break;
                        }
                    }
                }
                return members;
            }
        }

        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string Name
        {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        public string Note
        {
            get { return this.Record.note; }
            set { this.Record.note = value; }
        }

        public string AccountName
        {
            get { return this.Record.accountname; }
            set { this.Record.accountname = value; }
        }

        public string AccountType
        {
            get { return this.Record.accounttype; }
            set { this.Record.accounttype = value; }
        }

        public int MemberCount
        {
            // The count is stored rather than derived from Members, so it can differ from
            // Members.Count until it is set.
            get { return this.memberCount; }
            set { this.memberCount = value; }
        }
    }
}
