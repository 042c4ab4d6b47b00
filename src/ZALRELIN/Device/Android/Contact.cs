/*
 * Represents one phone contact for syncing with the device. A Contact keeps its scalar data in a
 * ContactRecord and its repeating data in eleven typed property lists: groups, emails, numbers,
 * IM, SIP, addresses, organizations, dates, websites, nicknames and notes. Each list entry is its
 * own DataItem with a record. Contacts are built from a ContactNode received from the device, and
 * they go back out as a ContactNode through ToNode and Serialize, or as a save task that Save
 * picks from the contact's ItemState and the connection type. Any add, update or remove inside a
 * list marks an unchanged contact as modified through SubItemChanged. New records start with
 * random ids, which the add and update handlers swap for the ids in the device's response before
 * accepting or rejecting changes on every list and then the contact.
 */
namespace ZALRELIN.Device.Android
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ZALRELIN;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
    using ZALRELIN.Serialization;

    /// <summary>
    /// The contact's scalar fields live in Record, a ContactRecord from the DataItem base, and its
    /// repeating fields live in the list fields below. The contact's own ItemState decides both
    /// which request Save builds and which fields ToNode writes.
    /// </summary>
    internal class Contact : DataItem<Contact.ContactRecord>, IContact, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        /// <summary>
        /// The manager this contact belongs to. Save uses it for the device connection and session,
        /// the CheckAdd calls feed its label registry, and GroupProperty reaches its group list to
        /// resolve group names.
        /// </summary>
        private ContactManager owner;
        /// <summary>
        /// Clone replaces these list fields wholesale, so any replacement list must be hooked again
        /// with HookSubChanged, or its changes would not reach the contact's state.
        /// </summary>
        private GroupPropertyList groups;
        private NormalPropertyList emails;
        private NormalPropertyList numbers;
        private IMPropertyList ims;
        private NormalPropertyList sip;
        private AddressPropertyList addresses;
        private OrganizationPropertyList organizations;
        private DatePropertyList dates;
        private NormalPropertyList websites;
        private StringPropertyList nicknames;
        private StringPropertyList notes;

        /// <summary>
        /// Creates every list empty and hooks all of them, so every list exists before anything is
        /// loaded. Both the node constructor and Clone start from this constructor.
        /// </summary>
        internal Contact(ContactManager owner)
        {
            this.owner = owner;
            // Only the group list receives the contact, because GroupPropertyList.Add(int) passes
            // it to each GroupProperty, whose Name needs it to look up the group.
            this.groups = new GroupPropertyList(this);
            this.emails = new NormalPropertyList();
            this.numbers = new NormalPropertyList();
            this.ims = new IMPropertyList();
            this.sip = new NormalPropertyList();
            this.addresses = new AddressPropertyList();
            this.organizations = new OrganizationPropertyList();
            this.websites = new NormalPropertyList();
            this.nicknames = new StringPropertyList();
            this.notes = new StringPropertyList();
            this.dates = new DatePropertyList();
            
            // Must run after every list field has been assigned; a list created after this call
            // would not report its changes to the contact.
            HookSubChanged();
        }

        /// <summary>
        /// Subscribes SubItemChanged to the ItemChanged event of all eleven lists. The constructor
        /// calls it, and Clone calls it again on the lists it swaps in. Calling it twice on the
        /// same lists would attach the handler twice.
        /// </summary>
        private void HookSubChanged()
        {
            this.groups.ItemChanged += SubItemChanged;
            this.emails.ItemChanged += SubItemChanged;
            this.numbers.ItemChanged += SubItemChanged;
            this.ims.ItemChanged += SubItemChanged;
            this.sip.ItemChanged += SubItemChanged;
            this.addresses.ItemChanged += SubItemChanged;
            this.organizations.ItemChanged += SubItemChanged;
            this.websites.ItemChanged += SubItemChanged;
            this.nicknames.ItemChanged += SubItemChanged;
            this.notes.ItemChanged += SubItemChanged;
            this.dates.ItemChanged += SubItemChanged;
        }

        /// <summary>
        /// Folds list changes into the contact's own state. An add, update or remove in any list
        /// moves an Unchanged contact to modified through SetModified. A contact that is already
        /// New, Modified or Removed keeps its state, so a new contact is still saved as an add. Any
        /// other action is ignored.
        /// </summary>
        private void SubItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Removed:
                case DataItemAction.Update:
                case DataItemAction.Add:
                    if (this.ItemState == DataItemState.Unchanged)
                    {
                        SetModified();
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads a contact as received from the device: first the scalar fields through
        /// Record.FromNode, then each list from the matching node array. A null array leaves that
        /// list empty. After each loop, AcceptChanges is called on that list so the loaded entries
        /// become its baseline rather than pending additions.
        /// </summary>
        internal Contact(ContactManager owner, ContactResponse.ContactNode node)
            : this(owner)
        {
            // FromNode overwrites the random id the record got in its constructor with the device
            // id.
            this.Record.FromNode(owner, node);
            if (node.groups != null)
            {
                foreach (var groupNode in node.groups)
                {
                    // Group entries get this contact as owner, unlike the other kinds, so that
                    // their Name lookup works.
                    groups.Add(new GroupProperty(this, groupNode));
                }
                groups.AcceptChanges();
            }
            if (node.numbers != null)
            {
                foreach (var numberNode in node.numbers)
                {
                    numbers.Add(new NormalProperty(numberNode));
                    // Each label name seen on the device is offered to the manager's registry
                    // under its type. Numbers, emails, IM, addresses, organizations, dates and SIP
                    // register labels this way; websites, nicknames, notes and groups register
                    // none.
                    owner.Labels.CheckAdd(numberNode.name, PropertyLabelType.Numbers);
                }
                numbers.AcceptChanges();
            }
            if (node.emails != null)
            {
                foreach (var emailNode in node.emails)
                {
                    emails.Add(new NormalProperty(emailNode));
                    owner.Labels.CheckAdd(emailNode.name, PropertyLabelType.Emails);
                }
                emails.AcceptChanges();
            }
            if (node.ims != null)
            {
                foreach (var imNode in node.ims)
                {
                    ims.Add(new IMProperty(imNode));
                    owner.Labels.CheckAdd(imNode.name, PropertyLabelType.IMAddresses);
                }
                ims.AcceptChanges();
            }
            if (node.addresses != null)
            {
                foreach (var addressNode in node.addresses)
                {
                    addresses.Add(new AddressProperty(addressNode));
                    owner.Labels.CheckAdd(addressNode.name, PropertyLabelType.Addresses);
                }
                addresses.AcceptChanges();
            }
            if (node.organizations != null)
            {
                foreach (var organizationNode in node.organizations)
                {
                    organizations.Add(new OrganizationProperty(organizationNode));
                    owner.Labels.CheckAdd(organizationNode.name, PropertyLabelType.Organizations);
                }
                organizations.AcceptChanges();
            }
            if (node.websites != null)
            {
                foreach (var websitesNode in node.websites)
                {
                    websites.Add(new NormalProperty(websitesNode));
                }
                websites.AcceptChanges();
            }
            if (node.nicknames != null)
            {
                foreach (var nicknamesNode in node.nicknames)
                {
                    nicknames.Add(new StringProperty(nicknamesNode));
                }
                nicknames.AcceptChanges();
            }
            if (node.notes != null)
            {
                foreach (var notesNode in node.notes)
                {
                    notes.Add(new StringProperty(notesNode));
                }
                notes.AcceptChanges();
            }
            if (node.dates != null)
            {
                foreach (var dateNode in node.dates)
                {
                    dates.Add(new DateProperty(dateNode));
                    owner.Labels.CheckAdd(dateNode.name, PropertyLabelType.Dates);
                }
                dates.AcceptChanges();
            }
            if (node.sip != null)
            {
                foreach (var sipNode in node.sip)
                {
                    sip.Add(new NormalProperty(sipNode));
                    owner.Labels.CheckAdd(sipNode.name, PropertyLabelType.SIP);
                }
                sip.AcceptChanges();
            }
        }

        /// <summary>
        /// Builds a separate contact on the same manager. The record is cloned, and each list is
        /// rebuilt from the current one through the copying list constructors, which clone every
        /// entry and call AcceptChanges on the copy. The lists created by new Contact(owner) are
        /// discarded, so HookSubChanged runs again to watch the replacements.
        /// </summary>
        public virtual object Clone()
        {
            Contact clone = new Contact(owner);
            clone.Record = (ContactRecord)Record.Clone();
            clone.groups = new GroupPropertyList(this, groups);
            clone.emails = new NormalPropertyList(emails);
            clone.addresses = new AddressPropertyList(addresses);
            clone.numbers = new NormalPropertyList(numbers);
            clone.ims = new IMPropertyList(ims);
            clone.organizations = new OrganizationPropertyList(organizations);
            clone.websites = new NormalPropertyList(websites);
            clone.nicknames = new StringPropertyList(nicknames);
            clone.notes = new StringPropertyList(notes);
            clone.dates = new DatePropertyList(dates);
            clone.sip = new NormalPropertyList(sip);
            // Without this call, edits to the cloned lists would not move the clone out of
            // Unchanged.
            clone.HookSubChanged();
            return clone;
        }

        /// <summary>
        /// Entry point for saving one contact. On a local connection, a ContactSaveTask is built
        /// and handed to the manager's AddTaskDelayCommit instead of being started here. Otherwise,
        /// an IQ set task is built and started on the device session. In both paths the result is
        /// null when the contact's state needs no request.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task;
            // The local path and the remote path build different task types, so the choice has to
            // be made before any task is created.
            if (owner.Device.Connection.IsLocalConnection)
            {
                task = GetLocalSaveTask(completed, userState);
                if (task != null)
                {
                    // A null task means the state needed no work, or a removed contact had no id
                    // and was settled at once, so nothing is queued.
                    owner.AddTaskDelayCommit(task);
                }
                return task;
            }

            IQQueryTask iqTask = GetSaveTask(completed, userState);
            if (iqTask != null)
            {
                iqTask.Start(owner.Device.Session);
            }
            return iqTask;
        }

        /// <summary>
        /// Picks the remote request from ItemState. New sends an add with OnAddContact as callback,
        /// Modified sends an update with OnUpdateContact, and Removed sends a delete with no
        /// callback. Any other state returns null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.New:
                    return GetSaveTask(MediaAction.add, OnAddContact, completed, userState);
                case DataItemState.Removed:
                    // An Id of 0 means there is no device row to delete. No request is made:
                    // changes are accepted, completed is raised at once with Success and Delete,
                    // and null is returned.
                    if (Id != 0)
                    {
                        return GetDeleteTask(null, completed, userState);
                    }
                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty,
                                                                    SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    return GetSaveTask(MediaAction.update, OnUpdateContact, completed, userState);
            }
            return null;
        }

        /// <summary>
        /// Local counterpart of GetSaveTask, with the same handling of removal. A Modified contact
        /// whose Id is 0 or negative is switched to added with SetAdded and saved as an add,
        /// because an update here needs Id &gt; 0.
        /// </summary>
        public AsyncTask GetLocalSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.New:
                    return GetLocalSaveTask(MediaAction.add, OnAddContact, completed, userState);
                case DataItemState.Removed:
                    if (Id != 0)
                    {
                        return GetLocalSaveTask(MediaAction.remove, null, completed, userState);
                    }
                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty,
                                                                    SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    if (Id > 0)
                    {
                        return GetLocalSaveTask(MediaAction.update, OnUpdateContact, completed, userState);
                    }
                    // SetAdded runs before the task is built, so the contact's state already reads
                    // as an add while that task runs.
                    SetAdded();
                    return GetLocalSaveTask(MediaAction.add, OnAddContact, completed, userState);
            }
            return null;
        }

        /// <summary>
        /// Every local request, removal included, is carried by a ContactSaveTask built from this
        /// contact, the callback, the completion handler and the user state.
        /// </summary>
        private AsyncTask GetLocalSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            return new ContactSaveTask(this, callback, completed, userState);
        }

        /// <summary>
        /// The delete request carries the node from ToNode(). With the contact in Removed state,
        /// ContactRecord.ToNode fills in only the id, plus whatever entries the lists'
        /// GetSubChanges returns for that state.
        /// </summary>
        private IQQueryTask GetDeleteTask(IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            IQPacket iq = new IQPacket(IQPacketType.set, new ContactQuery(MediaAction.remove, ToNode()));
            return new DataItemIQQueryTask(this, iq, callback, completed, userState);
        }

        /// <summary>
        /// Add and update requests wrap the contact itself in a ContactXmlQuery rather than a
        /// prebuilt node.
        /// </summary>
        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            IQPacket iq = new IQPacket(IQPacketType.set, new ContactXmlQuery(action, this));
            return new DataItemIQQueryTask(this, iq, callback, completed, userState);
        }

        /// <summary>
        /// Completion handler for an add. On a successful remote response, only the first returned
        /// item is used. If its oldid or its id is 0, nothing is copied. Otherwise the contact
        /// takes the returned id, nameid and account fields, and every list swaps its temporary
        /// entry ids for the returned ones. Local connections skip this step. Then all lists and
        /// the contact accept their changes.
        /// </summary>
        private void OnAddContact(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                if (!owner.Device.Connection.IsLocalConnection)
                {
                    var response = e.GetResponse<ContactResponse>();
                    if (response.items != null)
                    {
                        foreach (var node in response.items)
                        {
                            // A zero in either id ends the loop with the random ids still in
                            // place; every path through the loop breaks on the first item.
                            if (node.oldid == 0 || node.id == 0)
                            {
                                break;
                            }
                            // Replaces the random id from ContactRecord's constructor, which later
                            // updates and deletes send as the contact's id.
                            Id = node.id;
                            NameId = node.nameid;
                            AccountName = node.accountname;
                            AccountType = node.accounttype;
                            // Each list gets the returned entries of its own kind; the cast works
                            // because every concrete list implements IPropertyCollection.
                            DataSubNode[] props = node.groups;
                            UpdateContactProperty(props, (IPropertyCollection)Groups);
                            props = node.numbers;
                            UpdateContactProperty(props, (IPropertyCollection)PhoneNumbers);
                            props = node.emails;
                            UpdateContactProperty(props, (IPropertyCollection)Emails);
                            props = node.ims;
                            UpdateContactProperty(props, (IPropertyCollection)IMAddresses);
                            props = node.sip;
                            UpdateContactProperty(props, (IPropertyCollection)Sips);
                            props = node.organizations;
                            UpdateContactProperty(props, (IPropertyCollection)Organizations);
                            props = node.nicknames;
                            UpdateContactProperty(props, (IPropertyCollection)NickNames);
                            props = node.websites;
                            UpdateContactProperty(props, (IPropertyCollection)Websites);
                            props = node.notes;
                            UpdateContactProperty(props, (IPropertyCollection)Notes);
                            props = node.addresses;
                            UpdateContactProperty(props, (IPropertyCollection)Addresses);
                            props = node.dates;
                            UpdateContactProperty(props, (IPropertyCollection)Dates);
                            break;
                        }
                    }
                }
                // Runs for both local and remote connections once the response succeeds. The lists
                // are accepted first and the contact itself last.
                groups.AcceptChanges();
                emails.AcceptChanges();
                numbers.AcceptChanges();
                ims.AcceptChanges();
                sip.AcceptChanges();
                addresses.AcceptChanges();
                organizations.AcceptChanges();
                websites.AcceptChanges();
                nicknames.AcceptChanges();
                notes.AcceptChanges();
                dates.AcceptChanges();
                AcceptChanges();
            }
            else
            {
                // Any response state other than response reaches this branch. RejectChanges is
                // called on each list in the same order as the accept path, then on the contact.
                groups.RejectChanges();
                emails.RejectChanges();
                numbers.RejectChanges();
                ims.RejectChanges();
                sip.RejectChanges();
                addresses.RejectChanges();
                organizations.RejectChanges();
                websites.RejectChanges();
                nicknames.RejectChanges();
                notes.RejectChanges();
                dates.RejectChanges();
                RejectChanges();
            }
        }

        /// <summary>
        /// Completion handler for an update. On a successful remote response, the first item whose
        /// id equals this contact's Id supplies a new picture and the id swaps for each list; items
        /// for other contacts are skipped. Then all lists and the contact accept their changes.
        /// There is no else branch, so any other response state leaves every change state as it
        /// was.
        /// </summary>
        private void OnUpdateContact(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                if (!owner.Device.Connection.IsLocalConnection)
                {
                    var response = e.GetResponse<ContactResponse>();
                    if (response.items != null)
                    {
                        foreach (var item in response.items)
                        {
                            if (item.id == Id)
                            {
                                // An empty or missing icon keeps the current picture, the value
                                // "." clears it, and any other value replaces it. For example,
                                // icon "." sets Record.picture to null, while icon "" leaves it as
                                // it was.
                                if (!string.IsNullOrEmpty(item.icon))
                                {
                                    if (item.icon == ".")
                                    {
                                        item.icon = null;
                                    }
                                    this.Record.picture = item.icon;
                                }
                                DataSubNode[] props = item.groups;
                                UpdateContactProperty(props, (IPropertyCollection)Groups);
                                props = item.numbers;
                                UpdateContactProperty(props, (IPropertyCollection)PhoneNumbers);
                                props = item.emails;
                                UpdateContactProperty(props, (IPropertyCollection)Emails);
                                props = item.ims;
                                UpdateContactProperty(props, (IPropertyCollection)IMAddresses);
                                props = item.sip;
                                UpdateContactProperty(props, (IPropertyCollection)Sips);
                                props = item.organizations;
                                UpdateContactProperty(props, (IPropertyCollection)Organizations);
                                props = item.nicknames;
                                UpdateContactProperty(props, (IPropertyCollection)NickNames);
                                props = item.websites;
                                UpdateContactProperty(props, (IPropertyCollection)Websites);
                                props = item.notes;
                                UpdateContactProperty(props, (IPropertyCollection)Notes);
                                props = item.addresses;
                                UpdateContactProperty(props, (IPropertyCollection)Addresses);
                                props = item.dates;
                                UpdateContactProperty(props, (IPropertyCollection)Dates);
                                break;
                            }
                        }
                    }
                }
                groups.AcceptChanges();
                emails.AcceptChanges();
                numbers.AcceptChanges();
                ims.AcceptChanges();
                sip.AcceptChanges();
                addresses.AcceptChanges();
                organizations.AcceptChanges();
                websites.AcceptChanges();
                nicknames.AcceptChanges();
                notes.AcceptChanges();
                dates.AcceptChanges();
                AcceptChanges();
            }
        }

        /// <summary>
        /// Applies one list's old-to-new id pairs from a response. A null array changes nothing,
        /// and entries with oldid 0 are skipped. For example, a node with oldid 1804289383 and id
        /// 57 turns the list entry whose Id is 1804289383 into Id 57. An oldid that matches no
        /// entry is ignored by UpdateId.
        /// </summary>
        private void UpdateContactProperty(DataSubNode[] props, IPropertyCollection propList)
        {
            if (props != null)
            {
                foreach (var node in props)
                {
                    if (node.oldid != 0)
                    {
                        propList.UpdateId(node.oldid, node.id);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the contact as a new child of Node with SimpleXmlSerializer. For a Modified
        /// contact it passes the node type together with two nodes, one built from the current
        /// Record and one from OriginalRecord. Removed and every other state write a single node
        /// built from the current Record.
        /// </summary>
        public void Serialize(XmlElement Node)
        {
            SimpleXmlSerializer ser = new SimpleXmlSerializer();
            switch (base.ItemState)
            {
                case DataItemState.Modified:
                    // Both nodes come from ToNode, which reads list changes from the live lists
                    // whichever record it is given, so they differ only in their scalar fields.
                    // Labels are offered to the registry once per call.
                    ContactResponse.ContactNode org = this.ToNode(base.OriginalRecord);
                    ContactResponse.ContactNode mod = this.ToNode(this.Record);
                    if (mod.icondata != org.icondata)
                    {
                        org.icon = null;
                    }

                    ser.SerializeToNewChild(Node, typeof(ContactResponse.ContactNode), mod, org);
                    break;
                case DataItemState.Removed:
                    ContactResponse.ContactNode node = this.ToNode(this.Record);
                    ser.SerializeToNewChild(Node, node);
                    break;
                default:
                    ser.SerializeToNewChild(Node, this.ToNode());
                    break;
            }
        }

        /// <summary>
        /// Builds the node for the current record. The delete request and Serialize, for states
        /// other than Modified, use it.
        /// </summary>
        public ContactResponse.ContactNode ToNode()
        {
            return ToNode(Record);
        }

        /// <summary>
        /// Builds the wire node. The scalar fields come from the given record according to the
        /// contact's ItemState. Each list contributes only the entries GetSubChanges returns for
        /// that state, each converted with the entry's own ItemState. A list with nothing to report
        /// leaves its array as ContactRecord.ToNode left it. Every entry sent from a labelled list
        /// is also offered to the label registry.
        /// </summary>
        public ContactResponse.ContactNode ToNode(ContactRecord record)
        {
            DataItemState state = base.ItemState;
            var node = record.ToNode(state);

            // Every constructor shown assigns all the lists, so these null checks only matter for
            // a list field left unset.
            if (this.groups != null)
            {
                List<ContactResponse.GroupItem> nodes = new List<ContactResponse.GroupItem>();
                foreach (var property in groups.GetSubChanges(state))
                {
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.groups = nodes.ToArray();
                }
            }
            if (this.numbers != null)
            {
                List<ContactResponse.TextItem> nodes = new List<ContactResponse.TextItem>();
                foreach (var property in numbers.GetSubChanges(state))
                {
                    // Registration happens while serializing, so labels created on the desktop
                    // side reach the registry before the request is sent.
                    owner.Labels.CheckAdd(property, PropertyLabelType.Numbers);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.numbers = nodes.ToArray();
                }
            }
            if (this.emails != null)
            {
                List<ContactResponse.TextItem> nodes = new List<ContactResponse.TextItem>();
                foreach (var property in emails.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.Emails);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.emails = nodes.ToArray();
                }
            }
            if (this.ims != null)
            {
                List<ContactResponse.TextItem> nodes = new List<ContactResponse.TextItem>();
                foreach (var property in ims.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.IMAddresses);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.ims = nodes.ToArray();
                }
            }
            if (this.addresses != null)
            {
                List<ContactResponse.AddressItem> nodes = new List<ContactResponse.AddressItem>();
                foreach (var property in addresses.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.Addresses);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.addresses = nodes.ToArray();
                }
            }
            if (this.organizations != null)
            {
                List<ContactResponse.OrganizationItem> nodes = new List<ContactResponse.OrganizationItem>();
                foreach (var property in organizations.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.Organizations);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.organizations = nodes.ToArray();
                }
            }
            if (this.websites != null)
            {
                List<ContactResponse.NamelessItem> nodes = new List<ContactResponse.NamelessItem>();
                foreach (var property in websites.GetSubChanges(state))
                {
                    // Websites use ToNode2, which sends only the id, the value and the state,
                    // without the label name.
                    nodes.Add(property.Record.ToNode2(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.websites = nodes.ToArray();
                }
            }
            if (this.nicknames != null)
            {
                List<ContactResponse.NamelessItem> nodes = new List<ContactResponse.NamelessItem>();
                foreach (var property in nicknames.GetSubChanges(state))
                {
                    // Nicknames and notes are StringRecords with no label, so nothing is offered
                    // to the registry for them.
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.nicknames = nodes.ToArray();
                }
            }
            if (this.notes != null)
            {
                List<ContactResponse.NamelessItem> nodes = new List<ContactResponse.NamelessItem>();
                foreach (var property in notes.GetSubChanges(state))
                {
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.notes = nodes.ToArray();
                }
            }
            if (this.dates != null)
            {
                List<ContactResponse.TextItem> nodes = new List<ContactResponse.TextItem>();
                foreach (var property in dates.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.Dates);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.dates = nodes.ToArray();
                }
            }
            if (this.sip != null)
            {
                List<ContactResponse.TextItem> nodes = new List<ContactResponse.TextItem>();
                foreach (var property in sip.GetSubChanges(state))
                {
                    owner.Labels.CheckAdd(property, PropertyLabelType.SIP);
                    nodes.Add(property.Record.ToNode(property.ItemState));
                }
                if (nodes.Count > 0)
                {
                    node.sip = nodes.ToArray();
                }
            }
            return node;
        }

        #region Implementation of IContact

        /// <summary>
        /// Gives property entries such as GroupProperty access to the manager.
        /// </summary>
        public ContactManager Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// The setter writes Record.id directly; OnAddContact uses it to replace the temporary id
        /// with the device's.
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string AccountName
        {
            get { return Record.accountname; }
            set { Record.accountname = value; }
        }

        public string AccountType
        {
            get { return Record.accounttype; }
            set { Record.accounttype = value; }
        }

        public int NameId
        {
            get { return Record.nameid; }
            set { Record.nameid = value; }
        }

        /// <summary>
        /// The name parts are stored in the ContactName held in Record.name, not in separate record
        /// fields; Prefix and Suffix below go there too.
        /// </summary>
        public string GivenName
        {
            get { return Record.name.First; }
            set { Record.name.First = value; }
        }

        public string MiddleName
        {
            get { return Record.name.Middle; }
            set { Record.name.Middle = value; }
        }

        public string FamilyName
        {
            get { return Record.name.Last; }
            set { Record.name.Last = value; }
        }

        public string FullName
        {
            get { return Record.name.Full; }
            set { Record.name.Full = value; }
        }

        public string FormalName
        {
            get { return this.Record.formalName; }
            set { this.Record.formalName = value; }
        }

        /// <summary>
        /// Picture holds the device's icon reference and PictureData the image bytes. Only
        /// PictureData goes back to the device, as Base64 in ContactRecord.ToNode; Picture changes
        /// through FromNode and OnUpdateContact.
        /// </summary>
        public string Picture
        {
            get { return Record.picture; }
            set { Record.picture = value; }
        }

        public byte[] PictureData
        {
            get { return this.Record.pictureData; }
            set { this.Record.pictureData = value; }
        }

        public string RingTone
        {
            get { return Record.ringTone; }
            set { Record.ringTone = value; }
        }

        public DateTime CreateTime
        {
            get { return Record.createTime; }
            set { Record.createTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifyTime; }
            set { Record.modifyTime = value; }
        }

        public string Prefix
        {
            get { return Record.name.Prefix; }
            set { Record.name.Prefix = value; }
        }

        public string Suffix
        {
            get { return Record.name.Suffix; }
            set { Record.name.Suffix = value; }
        }

        public string GivenPronunciation
        {
            get { return Record.givenPronunciation; }
            set { Record.givenPronunciation = value; }
        }

        public string FamilyPronunciation
        {
            get { return Record.familyPronunciation; }
            set { Record.familyPronunciation = value; }
        }

        public string MiddlePronunciation
        {
            get { return Record.middlePronunciation; }
            set { Record.middlePronunciation = value; }
        }

        /// <summary>
        /// Exchanged with the device as the node's stared field, nonzero read as true and written
        /// back as 1 or 0.
        /// </summary>
        public bool Favorited
        {
            get { return Record.favorited; }
            set { Record.favorited = value; }
        }

        /// <summary>
        /// These getters return the live list objects, so edits made through them reach the same
        /// lists that SubItemChanged watches.
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            get { return this.groups; }
        }

        public IContactNormalPropertyList Emails
        {
            get { return this.emails; }
        }

        public IContactNormalPropertyList PhoneNumbers
        {
            get { return this.numbers; }
        }

        public IContactIMPropertyList IMAddresses
        {
            get { return this.ims; }
        }

        public IContactAddressPropertyList Addresses
        {
            get { return this.addresses; }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get { return this.organizations; }
        }

        public IContactNormalPropertyList Websites
        {
            get { return this.websites; }
        }

        public IContactStringPropertyList NickNames
        {
            get { return this.nicknames; }
        }

        public IContactStringPropertyList Notes
        {
            get { return this.notes; }
        }

        public IContactDatePropertyList Dates
        {
            get { return this.dates; }
        }

        public IContactNormalPropertyList Sips
        {
            get { return this.sip; }
        }

        #endregion

        /// <summary>
        /// The contact's scalar data in the form exchanged with the device. Most fields match a
        /// ContactNode field by name. FromNode and ToNode rename these: logicid and contactid,
        /// favorited and stared, the three pronunciations and the phonetic fields, and pictureData,
        /// sent as Base64 icondata.
        /// </summary>
        internal class ContactRecord : DataRecord
        {
            #region Fields

            public int id;
            public string sourceid;
            public int nameid;
            public int logicid;
            public int version;
            public string accountname;
            public string accounttype;
            public string fullName;
            public ContactName name;
            /// <summary>
            /// Kept as a bool here, while the node carries it as an int; nonzero reads as true and
            /// is written back as 1 or 0.
            /// </summary>
            public bool dirty;

            public string formalName;
            public string picture;
            public byte[] pictureData;
            public string ringTone;
            public DateTime createTime;
            public DateTime modifyTime;
            public string givenPronunciation;
            public string familyPronunciation;
            public string middlePronunciation;
            public bool favorited;
            #endregion

            /// <summary>
            /// A fresh record gets a random id from Random.Next, in the range 0 to int.MaxValue -
            /// 1. Each Random is seeded from a new Guid's hash rather than the clock. FromNode
            /// overwrites the id for loaded contacts, and OnAddContact replaces it after an add.
            /// Every record class below follows the same pattern.
            /// </summary>
            public ContactRecord()
            {
               Random random = new Random(Guid.NewGuid().GetHashCode());
               this.id = random.Next();
            }

            internal void FromNode(ContactManager manager, ContactResponse.ContactNode node)
            {
                this.id = node.id;
                this.sourceid = node.sourceid;
                this.nameid = node.nameid;
                this.logicid = node.contactid;
                this.accountname = node.accountname;
                this.accounttype = node.accounttype;
                this.version = node.version;
                // The phone's full name is kept both in the name structure and in fullName. ToNode
                // writes name.FullInternal, so that is the value sent.
                this.name.FullInternal = node.name;
                this.name.First = node.givenname;
                this.name.Middle = node.middlename;
                this.name.Last = node.familyname;
                this.fullName = node.name;
                this.name.Prefix = node.prefix;
                this.name.Suffix = node.suffix;
                this.givenPronunciation = node.phoneticgiven;
                this.middlePronunciation = node.phoneticmiddle;
                this.familyPronunciation = node.phoneticfamily;
                this.ringTone = node.ringtone;
                this.picture = node.icon;
                // Missing icondata leaves pictureData as it was. Invalid Base64 makes
                // FromBase64String throw a FormatException, which is only traced, so pictureData
                // again stays unchanged.
                if (node.icondata != null)
                {
                    try
                    {
                        this.pictureData = System.Convert.FromBase64String(node.icondata);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }
                }
                // The node holds these flags as ints; any nonzero value counts as set.
                this.dirty = node.dirty != 0;
                this.favorited = node.stared != 0;
            }

            /// <summary>
            /// Returns the DataRecord copy cast back to ContactRecord; how deep that copy goes is
            /// up to DataRecord.Clone.
            /// </summary>
            public override object Clone()
            {
                ContactRecord record = (ContactRecord) base.Clone();
                return record;
            }

            /// <summary>
            /// The id is always sent. The other fields are filled only for New and Modified; for
            /// Removed or any other state the node carries the id alone.
            /// </summary>
            public ContactResponse.ContactNode ToNode(DataItemState state)
            {
                ContactResponse.ContactNode node = new ContactResponse.ContactNode();
                node.id = this.id;
                if (state == DataItemState.New || state == DataItemState.Modified)
                {
                    node.sourceid = this.sourceid;
                    node.nameid = this.nameid;
                    node.contactid = this.logicid;
                    node.accountname = this.accountname;
                    node.accounttype = this.accounttype;
                    node.version = this.version;
                    node.name = this.name.FullInternal;
                    node.givenname = this.name.First;
                    node.middlename = this.name.Middle;
                    node.familyname = this.name.Last;
                    node.prefix = this.name.Prefix;
                    node.suffix = this.name.Suffix;
                    node.phoneticgiven = this.givenPronunciation;
                    node.phoneticmiddle = this.middlePronunciation;
                    node.phoneticfamily = this.familyPronunciation;
                    node.ringtone = this.ringTone;
                    // The image bytes are sent as Base64 text; with no bytes, icondata stays
                    // unset.
                    if (this.pictureData != null)
                    {
                        try
                        {
                            node.icondata = System.Convert.ToBase64String(this.pictureData);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                    node.dirty = this.dirty ? 1 : 0;
                    node.stared = this.favorited ? 1 : 0;
                }
                return node;
            }
        }

        /// <summary>
        /// Common base for all the contact lists: a DataItemList of concrete items T that callers
        /// see through the interface TI. Only the constructors that take a Contact set owner, and
        /// of the lists shown only GroupPropertyList calls them.
        /// </summary>
        internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI>
            where T : class, IDataItem, TI, new()
            where TI : class, IContactProperty
        {
            protected Contact owner;

            public PropertyList()
            {
            }

            public PropertyList(Contact owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Copy constructor. Each item is cloned through ICloneable and added, then
            /// AcceptChanges is called so the copy does not report these additions as its own
            /// changes. Clone relies on this for every list.
            /// </summary>
            public PropertyList(IEnumerable<TI> collection)
            {
                foreach (var item in collection)
                {
                    TI copy = ((ICloneable) item).Clone() as TI;
                    Add(copy);
                }
                AcceptChanges();
            }

            /// <summary>
            /// Runs the copying constructor first and sets owner afterwards, so owner is still null
            /// while the items are being copied.
            /// </summary>
            public PropertyList(Contact owner,IEnumerable<TI> collection)
                : this(collection)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Adds a default-constructed T, whose record already holds a random id, and returns it
            /// for the caller to fill in.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                Add(item);
                return item;
            }

            TI IContactPropertyList<TI>.Add()
            {
                return Add();
            }

            TI IContactPropertyList<TI>.Find(int id)
            {
                return Find(id);
            }

            /// <summary>
            /// Linear search that returns the first item whose Id equals id, or null when none
            /// matches. UpdateId in every concrete list depends on it.
            /// </summary>
            public T Find(int id)
            {
                foreach (TI item in this)
                {
                    T property = item as T;
                    if (property.Id == id)
                    {
                        return property;
                    }
                }
                return null;
            }

        }

        /// <summary>
        /// Adds label-name handling for the lists whose items have a Name.
        /// </summary>
        internal class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>
            where T : class, TI, new()
            where TI : class, INamedProperty
        {
            public NamedPropertyList()
            {
            }

            public NamedPropertyList(IEnumerable<TI> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Returns the first item whose Name equals name by case-sensitive ordinal string
            /// comparison, or null when none matches.
            /// </summary>
            public TI FindByName(string name)
            {
                foreach (TI item in this)
                {
                    T phoneNumberItem = item as T;
                    if (phoneNumberItem.Name == name)
                    {
                        return phoneNumberItem;
                    }
                }
                return null;
            }

            /// <summary>
            /// Builds the item through the parameterless Add, so it is already in the list when
            /// Name is set.
            /// </summary>
            public TI Add(string name)
            {
                TI item = base.Add();
                item.Name = name;
                return item;
            }

            /// <summary>
            /// A label id is stored as its decimal text; for example, labelId 3 becomes Name "3".
            /// The list keeps no separate numeric label.
            /// </summary>
            public TI Add(int labelId)
            {
                return Add(labelId.ToString());
            }

            TI INamedPropertyList<TI>.Add(string name)
            {
                return Add(name);
            }

            TI INamedPropertyList<TI>.Add(int labelId)
            {
                return Add(labelId);
            }

        }


        /// <summary>
        /// Adds name-and-value creation for the lists whose items carry a text Value: phone
        /// numbers, emails, websites, SIP and IM.
        /// </summary>
        internal class NormalPropertyList<T, TI> : NamedPropertyList<T, TI>
            where T : class, TI, new()
            where TI : class, IContactNormalProperty
        {
            public NormalPropertyList()
            {
            }

            public NormalPropertyList(IEnumerable<TI> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Creates the item through the named Add, so it is in the list with its Name before
            /// Value is set.
            /// </summary>
            public TI Add(string name, string value)
            {
                TI item = base.Add(name);
                item.Value = value;
                return item;
            }

            public TI Add(int labelId, string value)
            {
                return Add(labelId.ToString(), value);
            }

        }

        /// <summary>
        /// The contact's group memberships. Each entry points to a group by GroupId and gets the
        /// contact as owner, which its Name needs.
        /// </summary>
        internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList, IPropertyCollection
        {
            public GroupPropertyList(Contact owner)
                : base(owner)
            {
            }

            public GroupPropertyList(Contact owner, IEnumerable<IContactGroupProperty> collection)
                : base(owner,collection)
            {
            }

            /// <summary>
            /// Builds the membership directly rather than through Add(), so that the contact is
            /// passed in as owner.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                IContactGroupProperty item = new GroupProperty(owner, groupid);
                base.Add(item);
                return item;
            }

            /// <summary>
            /// Checks GroupId, not the entry's own Id; for example, entries with GroupId 4 and 9
            /// make Contains(9) return true.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (var item in this)
                {
                    if (item.GroupId == groupid)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Matches on the entry id, as Find does, and leaves GroupId untouched. An oldid that
            /// matches no entry is a no-op. The other lists' UpdateId methods work the same way.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// The concrete list behind phone numbers, emails, websites and SIP addresses.
        /// </summary>
        internal class NormalPropertyList : NormalPropertyList<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IPropertyCollection
        {
            public NormalPropertyList()
            {
            }

            public NormalPropertyList(IEnumerable<IContactNormalProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Same old-to-new id swap as in GroupPropertyList.
            /// </summary>
            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// The IM address list; its entries add a service provider to the name and value.
        /// </summary>
        internal class IMPropertyList : NormalPropertyList<IMProperty, IContactIMProperty>, IContactIMPropertyList, IPropertyCollection
        {
            public IMPropertyList()
            {
            }

            public IMPropertyList(IEnumerable<IContactIMProperty> collection)
                : base(collection)
            {
            }

            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// The postal address list. It derives from NamedPropertyList, so it has no name-and-value
        /// Add.
        /// </summary>
        internal class AddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList, IPropertyCollection
        {
            public AddressPropertyList()
            {
            }

            public AddressPropertyList(IEnumerable<IAddressProperty> collection)
                : base(collection)
            {
            }

            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// Label-less text entries, used for nicknames and notes.
        /// </summary>
        internal class StringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList, IPropertyCollection
        {
            public StringPropertyList()
            {
            }

            public StringPropertyList(IEnumerable<IContactStringProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Builds the entry from value, with a fresh random id from StringRecord, and adds it.
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                var item = new StringProperty(value);
                Add(item);
                return item;
            }

            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// The organization list; entries carry a label name plus company, title and further job
        /// fields.
        /// </summary>
        internal class OrganizationPropertyList :
            NamedPropertyList<OrganizationProperty, IOrganizationProperty>,
            IContactOrganizationPropertyList, IPropertyCollection
        {
            public OrganizationPropertyList()
            {
            }

            public OrganizationPropertyList(IEnumerable<IOrganizationProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Only name, company and title are set here; department, job, symbol, pronunciation
            /// and office location stay null until set on the returned item.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                var item = new OrganizationProperty(name, company, title);
                Add(item);
                return item;
            }

            /// <summary>
            /// The label id becomes its decimal text, as in NamedPropertyList.Add(int).
            /// </summary>
            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }

            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }
        }

        /// <summary>
        /// The labelled date list, for example birthdays, which DateRecord exchanges as yyyy-MM-dd
        /// text.
        /// </summary>
        internal class DatePropertyList : NamedPropertyList<DateProperty, IContactDateProperty>, IContactDatePropertyList, IPropertyCollection
        {
            public DatePropertyList()
            {
            }

            public DatePropertyList(IEnumerable<IContactDateProperty> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Builds the entry directly from name and value rather than through the named Add.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty item = new DateProperty(name, value);
                base.Add(item);
                return item;
            }

            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }

            public void UpdateId(int oldid, int newid)
            {
                var node = Find(oldid);
                if (node != null)
                {
                    node.Id = newid;
                }
            }

        }

        /// <summary>
        /// One group membership: its own entry id plus the GroupId it points to. The owning contact
        /// is only used by Name.
        /// </summary>
        internal class GroupProperty : DataItem<GroupProperty.GroupRecord>, IContactGroupProperty
        {
            private Contact owner;
            public GroupProperty()
            {
            }

            internal GroupProperty(Contact owner, int groupid)
            {
                this.owner = owner;
                this.Record.groupid = groupid;
            }

            internal GroupProperty(Contact owner, ContactResponse.GroupItem node)
            {
                this.owner = owner;
                this.Record.FromNode(node);
            }

            /// <summary>
            /// MemberwiseClone copies the owner reference, so the clone points to the same contact.
            /// Only the record is replaced with its own copy.
            /// </summary>
            public virtual object Clone()
            {
                GroupProperty clone = (GroupProperty)this.MemberwiseClone();

                clone.Record = (GroupRecord)Record.Clone();
                return clone;
            }

            #region Implementation of IContactGroupProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public int GroupId
            {
                get { return Record.groupid; }
                set { Record.groupid = value; }
            }

            /// <summary>
            /// Resolved on every read through the contact's manager, so it reflects the group list
            /// at that moment. A GroupId with no matching group gives an empty string. There is no
            /// setter.
            /// </summary>
            public string Name
            {
                get
                {
                    var group = owner.Owner.Groups.Find(GroupId);
                    if (group != null)
                    {
                        return group.Name;
                    }
                    return string.Empty;
                }
            }

            #endregion

            /// <summary>
            /// The membership as stored: the entry id and the GroupId it refers to.
            /// </summary>
            public class GroupRecord : DataRecord
            {
                public int id;
                public int groupid;

                /// <summary>
                /// Random temporary id, as in ContactRecord.
                /// </summary>
                public GroupRecord()
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    this.id = random.Next();
                }

                public void FromNode(ContactResponse.GroupItem node)
                {
                    this.id = node.id;
                    this.groupid = node.groupid;
                }

                /// <summary>
                /// A New entry is marked Add and a Removed entry Remove. A Modified entry sends id
                /// and groupid with the state left at the node's default. A Removed entry sends
                /// only the id and the state.
                /// </summary>
                public ContactResponse.GroupItem ToNode(DataItemState state)
                {
                    ContactResponse.GroupItem node = new ContactResponse.GroupItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.id = this.id;
                            node.groupid = this.groupid;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }

            }
        }

        /// <summary>
        /// A labelled text value, used for numbers, emails, websites and SIP, with a primary marker
        /// held as an int.
        /// </summary>
        internal class NormalProperty : DataItem<NormalProperty.NormalRecord>, IContactNormalProperty
        {
            public NormalProperty()
            {
            }

            public NormalProperty(ContactResponse.TextItem node)
            {
                Record.FromNode(node);
            }

            /// <summary>
            /// Built from a nameless node, as for websites: only the id and the value are taken, so
            /// Name and Primary stay unset.
            /// </summary>
            public NormalProperty(ContactResponse.NamelessItem node)
            {
                Record.id = node.id;
                Record.value = node.value;
            }

            /// <summary>
            /// The record is cloned separately, because MemberwiseClone alone would leave the copy
            /// and the source sharing one record.
            /// </summary>
            public virtual object Clone()
            {
                NormalProperty clone = (NormalProperty)this.MemberwiseClone();

                clone.Record = (NormalRecord)Record.Clone();
                return clone;
            }

            public NormalProperty(string name, string value)
            {
                Record.name = name;
                Record.value = value;
            }

            #region Implementation of IContactNormalProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Name
            {
                get { return Record.name; }
                set { Record.name = value; }
            }

            public string Value
            {
                get { return Record.value; }
                set { Record.value = value; }
            }

            public int Primary
            {
                get { return Record.primary; }
                set { Record.primary = value; }
            }

            #endregion

            /// <summary>
            /// The data of one labelled value: entry id, label name, value and primary marker.
            /// </summary>
            public class NormalRecord : DataRecord
            {
                public int id;
                public string name;
                public string value;
                public int primary;

                public NormalRecord()
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    this.id = random.Next();
                }

                public void FromNode(ContactResponse.TextItem node)
                {
                    this.id = node.id;
                    this.name = node.name;
                    this.value = node.value;
                    this.primary = node.primary;
                }

                /// <summary>
                /// The full form, used for numbers, emails and SIP. New sends Add with the name,
                /// value and primary; Modified sends the same fields without a state; Removed sends
                /// only the id and Remove.
                /// </summary>
                public ContactResponse.TextItem ToNode(DataItemState state)
                {
                    ContactResponse.TextItem node = new ContactResponse.TextItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = this.name;
                            node.value = this.value;
                            node.primary = primary;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }

                /// <summary>
                /// The nameless form, used for websites: only the id, the value and the state go
                /// out.
                /// </summary>
                public ContactResponse.NamelessItem ToNode2(DataItemState state)
                {
                    ContactResponse.NamelessItem node = new ContactResponse.NamelessItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.value = this.value;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }
            }
        }

        /// <summary>
        /// An IM address entry; its record keeps a service provider alongside the label name.
        /// </summary>
        internal class IMProperty : DataItem<IMProperty.NormalRecord>, IContactIMProperty
        {
            public IMProperty()
            {
            }

            public IMProperty(ContactResponse.TextItem node)
            {
                Record.FromNode(node);
            }

            public IMProperty(ContactResponse.NamelessItem node)
            {
                Record.id = node.id;
                Record.value = node.value;
            }

            /// <summary>
            /// Gives the copy its own record, as NormalProperty.Clone does.
            /// </summary>
            public virtual object Clone()
            {
                IMProperty clone = (IMProperty)this.MemberwiseClone();

                clone.Record = (NormalRecord)Record.Clone();
                return clone;
            }

            public IMProperty(string name, string value)
            {
                Record.name = name;
                Record.value = value;
            }

            #region Implementation of IContactNormalProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Name
            {
                get { return Record.name; }
                set { Record.name = value; }
            }

            public string ServiceProvider
            {
                get { return Record.provider; }
                set { Record.provider = value; }
            }

            public string Value
            {
                get { return Record.value; }
                set { Record.value = value; }
            }

            public int Primary
            {
                get { return Record.primary; }
                set { Record.primary = value; }
            }

            #endregion

            /// <summary>
            /// Like NormalProperty's record, with an extra provider field.
            /// </summary>
            public class NormalRecord : DataRecord
            {
                public int id;
                public string name;
                public string provider;
                public string value;
                public int primary;

                public NormalRecord()
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    this.id = random.Next();
                }

                /// <summary>
                /// node.name fills both name and provider, so right after loading the two are
                /// equal.
                /// </summary>
                public void FromNode(ContactResponse.TextItem node)
                {
                    this.id = node.id;
                    this.name = node.name;
                    this.provider = node.name;
                    this.value = node.value;
                    this.primary = node.primary;
                }

                /// <summary>
                /// When name is null or empty, provider is sent in its place; for example, name ""
                /// with provider "x" sends name "x".
                /// </summary>
                public ContactResponse.TextItem ToNode(DataItemState state)
                {
                    ContactResponse.TextItem node = new ContactResponse.TextItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = this.name;
                            if (string.IsNullOrEmpty(node.name))
                            {
                                node.name = provider;
                            }
                            node.value = this.value;
                            node.primary = primary;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }

                /// <summary>
                /// The nameless form, with only the id, the value and the state.
                /// </summary>
                public ContactResponse.NamelessItem ToNode2(DataItemState state)
                {
                    ContactResponse.NamelessItem node = new ContactResponse.NamelessItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.value = this.value;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }
            }
        }

        /// <summary>
        /// A label-less text entry, used for nicknames and notes.
        /// </summary>
        internal class StringProperty : DataItem<StringProperty.StringRecord>, IContactStringProperty
        {
            public StringProperty()
            {
            }

            public StringProperty(string value)
            {
                Record.value = value;
            }

            public StringProperty(ContactResponse.NamelessItem node)
            {
                Record.FromNode(node);
            }

            public virtual object Clone()
            {
                StringProperty clone = (StringProperty)this.MemberwiseClone();
                clone.Record = (StringRecord)Record.Clone();
                return clone;
            }

            #region Implementation of IContactStringProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Value
            {
                get { return Record.value; }
                set { Record.value = value; }
            }

            #endregion

            /// <summary>
            /// Holds only an entry id and a value.
            /// </summary>
            public class StringRecord : DataRecord
            {
                public int id;
                public string value;

                public StringRecord()
                {
                    id = new Random(Guid.NewGuid().GetHashCode()).Next();
                }

                public void FromNode(ContactResponse.NamelessItem node)
                {
                    this.id = node.id;
                    this.value = node.value;
                }

                /// <summary>
                /// Unlike the other records, New and Modified are separate cases. Both send the
                /// value, but only New sends Add; Modified carries no state, and Removed sends
                /// Remove with the id only.
                /// </summary>
                public ContactResponse.NamelessItem ToNode(DataItemState state)
                {
                    ContactResponse.NamelessItem node = new ContactResponse.NamelessItem();
                    node.id = id;
                    switch (state)
                    {
                        case DataItemState.New:
                            node.state = DataUpdateState.Add;
                            node.value = this.value;
                            break;
                        case DataItemState.Modified:
                            node.value = value;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }
            }
        }

        /// <summary>
        /// A postal address entry that can also copy its fields from another IAddressProperty
        /// through Assign.
        /// </summary>
        internal class AddressProperty : DataItem<AddressProperty.AddressRecord>, IAddressProperty, IMobileAssignable
        {
            public AddressProperty()
            {
            }

            public AddressProperty(string name)
            {
                Record.name = name;
            }

            public AddressProperty(ContactResponse.AddressItem node)
            {
                Record.FromNode(node);
            }

            public virtual object Clone()
            {
                AddressProperty clone = (AddressProperty)this.MemberwiseClone();

                clone.Record = (AddressRecord)Record.Clone();
                return clone;
            }

            /// <summary>
            /// Copies every address part from source when it is an IAddressProperty; any other
            /// object, or null, is ignored. Id and Name stay as they were. Street falls back to
            /// Address when the source street is null or empty; for example, source Street "" with
            /// Address "1 Main St" gives Street "1 Main St".
            /// </summary>
            public void Assign(object source)
            {
                IAddressProperty address = source as IAddressProperty;
                if (address != null)
                {
                    Country = address.Country;
                    Province = address.Province;
                    City = address.City;
                    SubLocality = address.SubLocality;
                    POBox = address.POBox;
                    PostalCode = address.PostalCode;
                    ExtendedData = address.ExtendedData;
                    Address = address.Address;
                    Street = string.IsNullOrEmpty(address.Street) ? address.Address : address.Street;
                }
            }

            #region Implementation of IContactAddressProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Name
            {
                get { return Record.name; }
                set { Record.name = value; }
            }

            public string Address
            {
                get { return Record.address; }
                set { Record.address = value; }
            }

            public string Country
            {
                get { return Record.country; }
                set { Record.country = value; }
            }

            public string SubLocality
            {
                get { return Record.sublocality; }
                set { Record.sublocality = value; }
            }

            public string Province
            {
                get { return Record.province; }
                set { Record.province = value; }
            }

            public string City
            {
                get { return Record.city; }
                set { Record.city = value; }
            }

            public string Street
            {
                get { return Record.street; }
                set { Record.street = value; }
            }

            public string PostalCode
            {
                get { return Record.postcode; }
                set { Record.postcode = value; }
            }

            public string POBox
            {
                get { return Record.pobox; }
                set { Record.pobox = value; }
            }

            public string ExtendedData
            {
                get { return Record.extendedData; }
                set { Record.extendedData = value; }
            }

            /// <summary>
            /// Not stored: reads return an empty string and writes are discarded.
            /// </summary>
            public string CountryCode
            {
                get { return string.Empty; }
                set { }
            }

            #endregion

            /// <summary>
            /// The address as stored. extendedData travels as the node's neighborhood field, and
            /// sublocality travels inside street.
            /// </summary>
            public class AddressRecord : DataRecord
            {
                public int id;
                public string name;
                public string address;
                public string country;
                public string sublocality;
                public string province;
                public string city;
                public string street;
                public string postcode;
                public string pobox;
                public string extendedData;

                public AddressRecord()
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    this.id = random.Next();
                }

                /// <summary>
                /// node.neighborhood is stored as extendedData, and node.street is taken as
                /// received, without splitting any sublocality out of it.
                /// </summary>
                public void FromNode(ContactResponse.AddressItem node)
                {
                    this.id = node.id;
                    this.name = node.name;
                    this.address = node.address;
                    this.country = node.country;
                    this.province = node.province;
                    this.city = node.city;
                    this.street = node.street;
                    this.postcode = node.postcode;
                    this.pobox = node.pobox;
                    this.extendedData = node.neighborhood;
                }

                public ContactResponse.AddressItem ToNode(DataItemState state)
                {
                    ContactResponse.AddressItem node = new ContactResponse.AddressItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = this.name;
                            node.address = this.address;
                            node.country = this.country;
                            node.province = this.province;
                            node.city = this.city;
                            // A sublocality is sent as the first line of street, joined by a
                            // newline. For example, sublocality "Riverside" with street "5 Hill
                            // Rd" sends street "Riverside\n5 Hill Rd"; an empty sublocality sends
                            // the street alone.
                            if (!string.IsNullOrEmpty(this.sublocality))
                            {
                                node.street =  this.sublocality + "\n" + this.street;
                            }
                            else
                            {
                                node.street = this.street;
                            }
                            node.postcode = this.postcode;
                            node.pobox = this.pobox;
                            node.neighborhood = this.extendedData;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }

            }
        }

        /// <summary>
        /// An organization entry with a label name, company, department, job, title, symbol,
        /// company pronunciation and office location.
        /// </summary>
        internal class OrganizationProperty : DataItem<OrganizationProperty.OrganizationRecord>,
            IOrganizationProperty
        {
            public OrganizationProperty()
            {
            }

            public OrganizationProperty(string name, string company, string title)
            {
                Record.name = name;
                Record.company = company;
                Record.title = title;
            }

            public OrganizationProperty(ContactResponse.OrganizationItem node)
            {
                Record.FromNode(node);
            }

            public virtual object Clone()
            {
                OrganizationProperty clone = (OrganizationProperty)this.MemberwiseClone();

                clone.Record = (OrganizationRecord)Record.Clone();
                return clone;
            }

            #region Implementation of IContactOrganizationProperty

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Name
            {
                get { return Record.name; }
                set { Record.name = value; }
            }

            public string Department
            {
                get { return Record.department; }
                set { Record.department = value; }
            }

            public string Company
            {
                get { return Record.company; }
                set { Record.company = value; }
            }

            public string Job
            {
                get { return Record.job; }
                set { Record.job = value; }
            }

            public string Title
            {
                get { return Record.title; }
                set { Record.title = value; }
            }

            public string Symbol
            {
                get { return Record.symbol; }
                set { Record.symbol = value; }
            }

            public string CompanyPronunciation
            {
                get { return Record.pronunciation; }
                set { Record.pronunciation = value; }
            }

            public string OfficeLocation
            {
                get { return Record.officelocation; }
                set { Record.officelocation = value; }
            }

            #endregion

            /// <summary>
            /// The organization as stored; two fields are renamed on the node, as FromNode shows.
            /// </summary>
            public class OrganizationRecord : DataRecord
            {
                public int id;
                public string name;
                public string company;
                public string department;
                public string job;
                public string title;
                public string symbol;
                public string pronunciation;
                public string officelocation;

                public OrganizationRecord()
                {
                    this.id = new Random(Guid.NewGuid().GetHashCode()).Next();
                }

                /// <summary>
                /// The node's jobdescription is stored as job and its phoneticname as
                /// pronunciation; ToNode maps them back.
                /// </summary>
                public void FromNode(ContactResponse.OrganizationItem node)
                {
                    this.id = node.id;
                    this.name = node.name;
                    this.company = node.company;
                    this.department = node.department;
                    this.job = node.jobdescription;
                    this.title = node.title;
                    this.symbol = node.symbol;
                    this.pronunciation = node.phoneticname;
                    this.officelocation = node.officelocation;
                }

                public ContactResponse.OrganizationItem ToNode(DataItemState state)
                {
                    ContactResponse.OrganizationItem node = new ContactResponse.OrganizationItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = this.name;
                            node.company = this.company;
                            node.department = this.department;
                            node.jobdescription = this.job;
                            node.title = this.title;
                            node.symbol = this.symbol;
                            node.phoneticname = this.pronunciation;
                            node.officelocation = this.officelocation;
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }

            }
        }

        /// <summary>
        /// A labelled date entry, stored as a DateTime.
        /// </summary>
        internal class DateProperty : DataItem<DateProperty.DateRecord>, IContactDateProperty
        {
            public DateProperty()
            {
            }

            public DateProperty(string name, DateTime value)
            {
                Record.name = name;
                Record.value = value;
            }

            public DateProperty(ContactResponse.TextItem node)
            {
                Record.FromNode(node);
            }

            public virtual object Clone()
            {
                DateProperty clone = (DateProperty)this.MemberwiseClone();

                clone.Record = (DateRecord)Record.Clone();
                return clone;
            }

            #region Implementation of IContactDateProperty

            public DateTime Value
            {
                get { return Record.value; }
                set { Record.value = value; }
            }

            public int Id
            {
                get { return Record.id; }
                set { Record.id = value; }
            }

            public string Name
            {
                get { return Record.name; }
                set { Record.name = value; }
            }

            #endregion

            /// <summary>
            /// The date as stored, with its label name and a primary marker.
            /// </summary>
            public class DateRecord : DataRecord
            {

                public int id;
                public string name;
                public DateTime value;
                /// <summary>
                /// Held as a bool and exchanged as an int: nonzero reads as true, and it is written
                /// back as 1 or 0. No property exposes it.
                /// </summary>
                public bool primary;

                public DateRecord()
                {
                    Random random = new Random(Guid.NewGuid().GetHashCode());
                    this.id = random.Next();
                }

                /// <summary>
                /// Tries the exact form yyyy-MM-dd first and falls back to a general
                /// invariant-culture parse. With AssumeUniversal, text without an offset counts as
                /// UTC, the parse returns it as local time, and ToUniversalTime converts it back.
                /// For example, "1990-05-17" ends as 1990-05-17 00:00 UTC on any machine. If both
                /// parses fail, value is DateTime.MinValue before that conversion.
                /// </summary>
                public void FromNode(ContactResponse.TextItem node)
                {
                    this.id = node.id;
                    this.name = node.name;
                    this.primary = node.primary != 0;
                    if (!DateTime.TryParseExact(node.value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                      System.Globalization.DateTimeStyles.AssumeUniversal, out this.value))
                    {
                        DateTime.TryParse(node.value, System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.AssumeUniversal, out this.value);
                    }
                    this.value = this.value.ToUniversalTime();
                }

                public ContactResponse.TextItem ToNode(DataItemState state)
                {
                    ContactResponse.TextItem node = new ContactResponse.TextItem();
                    node.id = this.id;
                    switch (state)
                    {
                        case DataItemState.New:
                        case DataItemState.Modified:
                            if (state == DataItemState.New)
                            {
                                node.state = DataUpdateState.Add;
                            }
                            node.name = this.name;
                            node.primary = primary ? 1 : 0;
                            // Written from the UTC value as yyyy-MM-dd in the invariant culture,
                            // so a date read by FromNode goes back with the same day and any time
                            // of day is dropped.
                            node.value = this.value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case DataItemState.Removed:
                            node.state = DataUpdateState.Remove;
                            break;
                    }
                    return node;
                }
            }
        }

        /// <summary>
        /// Lets the response handlers swap ids in any list through a single cast. Each concrete
        /// list implements UpdateId by calling Find on the old id and setting the new one.
        /// </summary>
        internal interface IPropertyCollection
        {
            void UpdateId(int oldid, int newid);
        }
    }
}
