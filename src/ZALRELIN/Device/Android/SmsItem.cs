/*
 * Keeps one message of a conversation as a flat record, converts it to and from protocol nodes,
 * and turns local edits into queued update queries. Items are built locally, taking a fresh id
 * from the owner's maxId counter, or from a server node, which also fills attachments when the
 * node has parts. GetSaveTask picks add, update or remove from the item state. The response
 * callbacks copy server ids back and clear saveTask. Send pushes the body as a chat packet and
 * tracks progress and the reply in SendState; OnReceiveSms then files the item under its real
 * thread and raises a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols.Query;
using System.Xml;
using System.Globalization;
using System.Threading;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// All public properties read and write the nested record directly; thread is the owning
    /// conversation and OnReceiveSms can swap it.
    /// </summary>
    class SmsItem : DataItem<SmsItem.SmsRecord>, ISmsItem, IRemapIntIdItem, IMobileItemSync
    {
        private SmsThread thread;
        private AttachmentList attachments;
        /// <summary>
        /// Latest task built by GetSaveTask; the add, update and delete callbacks reset it to null,
        /// and WaitSaveDone blocks on it while it is set.
        /// </summary>
        private IAsyncTask saveTask;

        internal SmsItem(SmsThread thread)
        {
            this.thread = thread;
            // The shared counter is incremented before use, so with maxId 1050 this item gets id
            // 1051 and the counter stays at 1051; the attachment list is left for the Attachments
            // getter to create on first use.
            this.Record.id = ++thread.Owner.maxId;
            this.Record.threadid = thread.Id;
        }

        internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
            : this(thread)
        {
            this.Record.number = toNumber;
            this.Record.content = content;
            this.Record.smstype = smsType;
        }

        internal SmsItem(SmsThread thread, SmsResponse.SmsNode node)
        {
            this.thread = thread;
            // Created before FromNode, which adds the node's non-SMIL parts to it.
            this.attachments = new AttachmentList(this);
            this.Record.FromNode(node, this);

            // Keeps local ids above server ids: node id 50 with maxId 10 sets maxId to 1050, so
            // the next local item gets 1051; node ids at or below the counter leave it unchanged.
            if (node.id > thread.Owner.maxId)
                thread.Owner.maxId = node.id + 1000;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // A null task means no server round trip is needed, either because the state needs
            // none or because the change was settled locally.
            IQQueryTask task = GetSaveTask(completed, userState);
            if (task != null)
            {
                // The task is handed to the owner's delayed-commit queue rather than started here.
                thread.Owner.AddTaskDelayCommit(task);
                return task;
            }
            return null;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.New:
                    return GetSaveTask(MediaAction.add, OnAddSms, completed, userState);
                case DataItemState.Deleted:
                    // With id 0 the deletion is settled locally: AcceptChanges runs, completed is
                    // called at once with OK and UpToDate, and null is returned.
                    if (this.Id != 0)
                        return GetSaveTask(MediaAction.remove, OnDeleteSms, completed, userState);
                    AcceptChanges();
                    if (completed != null)
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.OK, 0, string.Empty, SyncItemAction.UpToDate));
                    break;
                case DataItemState.Modified:
                    return GetSaveTask(MediaAction.update, OnUpdateSms, completed, userState);
                case DataItemState.Removing:
                    // Removing items send a remove query only with a nonzero id and while the
                    // owner is in a transaction; otherwise nothing is sent.
                    if (this.Id != 0 && thread.Owner.InTransaction)
                        return GetSaveTask(MediaAction.remove, null, completed, userState);
                    break;
            }

            return null;
        }

        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            // GetUpdateQuery is passed as a delegate rather than called, so the packet reflects
            // the item's state when the task invokes it.
            DataItemDelayIQQueryTask task = new DataItemDelayIQQueryTask(this, this.GetUpdateQuery, callback, completed, userState);
            this.saveTask = task;
            return task;
        }

        internal bool WaitSaveDone()
        {
            IAsyncTask task = saveTask;
            // Returns true at once when no save is pending; otherwise it blocks and returns
            // WaitDone's result.
            return task == null || task.WaitDone();
        }

        public IQPacket GetUpdateQuery(IDataItem dataItem)
        {
            DataItemState state = this.ItemState;
            // The same item state selects both the protocol action and which fields ToNode writes,
            // e.g. Modified sends every editable field.
            return new IQPacket(IQPacketType.set, new SmsUpdateQuery(MediaActionHelper.ToAction(state), this.Record.ToNode(state, this)));
        }

        public void RemapId(int oldId, int newId)
        {
            // Acts only when the item currently carries oldId and the id really changes;
            // AcceptChanges follows the edit so the new id is committed instead of left pending.
            if (newId != oldId && oldId == this.Id)
            {
                this.BeginEdit();
                this.Id = newId;
                this.EndEdit();
                this.AcceptChanges();
            }
        }

        private void OnAddSms(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Any successful response marks message statistics dirty, even if the item has
                // left the New state since.
                this.thread.Owner.Threads.MarkStatDirtied();
                if (this.ItemState == DataItemState.New)
                {
                    SmsResponse rsp = e.GetResponse<SmsResponse>();
                    if (rsp != null && rsp.items != null)
                    {
                        foreach (SmsResponse.SmsNode node in rsp.items)
                        {
                            // The response node is matched to this item by oldid equal to the
                            // local id; its id becomes the item's server id.
                            if (node.oldid != 0 && node.oldid == this.Id)
                            {
                                this.Id = node.id;

                                // 记录附件的服务器Id值
                                if (node.parts != null && node.parts.Length > 0 && this.Attachments != null)
                                {
                                    // Server parts are matched to local attachments by position;
                                    // parts past the local count are ignored, so 3 parts and 2
                                    // attachments set ids only on attachments 0 and 1.
                                    for (int i = 0; i < node.parts.Length; ++i)
                                    {
                                        if (i < this.Attachments.Count)
                                        {
                                            Attachment attach = (Attachment)this.Attachments[i];
                                            attach.Id = node.parts[i].id;
                                            attach.AcceptChanges();
                                        }
                                    }
                                }

                                this.AcceptChanges();
                            }
                        }
                    }
                }
            }
            // Cleared on any response state, so WaitSaveDone no longer waits on this task.
            this.saveTask = null;
        }

        private void OnUpdateSms(object sender, IQResponseEventArgs e)
        {
            saveTask = null;
        }

        private void OnDeleteSms(object sender, IQResponseEventArgs e)
        {
            saveTask = null;
            // 由于OnThreadChanged跟此回调在同一个线程(同步线程)
            // 所以不会发生由于delete并发导致OnThreadChanged中访问的theadlist.SyncState
            // 访问到旧的状态
            thread.Owner.Threads.MarkStatDirtied();
        }

        public IAsyncTask Send(Session session, SyncCompletedHandler completed)
        {
            MsgBody body = new SmsMsgBody(Number, Body);
            MsgPacket packet = new MsgPacket(MsgPacketType.chat, body);
            // Starts in Incoming; OnSendProgress moves it to Sending and OnSendNotify sets Sent or
            // Failed.
            SendState = SmsSendState.Incoming;

            IAsyncTask task = session.SendMsgPacket(packet, OnSendNotify, completed);
            task.ProgressChanged += OnSendProgress;
            return task;
        }

        private void OnSendProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Any progress of 25 or more, including 100, gives Sending; e.g. 30 and 60 both give
            // Sending, while 10 leaves the state as it is.
            if (e.ProgressPercentage < 100 && e.ProgressPercentage >= 50)
            {
                SendState = SmsSendState.Sending;
            }
            else if (e.ProgressPercentage >= 25)
            {
                SendState = SmsSendState.Sending;
            }
        }

        /// <summary>
        /// Refreshes the record from the device's copy of the message, then updates its thread's
        /// count, snippet and time and raises an incoming notification.
        /// </summary>
        internal void OnReceiveSms(ReceiveSmsMsgBody msg)
        {
            if (msg.sms != null)
            {
                Record.FromNode(msg.sms, this);
                int threadId = msg.sms.threadid;

                // An item in thread 0 moves to the thread named by the node; that thread is
                // created if the list lacks it, and the item is not added twice when that id is
                // already there.
                if (Thread.Id == 0)
                {
                    SmsThread smsThread = Thread.Owner.Threads.Find(threadId);
                    if (smsThread == null)
                    {
                        smsThread = Thread.Owner.Threads.Add(threadId, Record.number,
                            msg.sms.contactid, msg.sms.name, Record.content, Record.time);
                    }
                    Thread.Items.ListRemove(this);
                    if (smsThread.Items.Find(Id) == null)
                        smsThread.Items.Add(this);
                    thread = smsThread;
                }

                // Read after any move, so the notification names the final thread.
                string addressDisplayName = Thread.DisplayName;
                Thread.MessageCount = Thread.Items == null ? 0 : Thread.Items.Count;
                Thread.Snippet = Body;
                Thread.Time = Time;
                Thread.AcceptChanges();
                AcceptChanges();

                Thread.Owner.OnSmsNotification(new SmsNotificationEventArgs(Thread, this, Number, addressDisplayName, Body, SmsDirection.Incoming));
            }
        }

        private void OnSendNotify(object sender, MsgResponseEventArgs e)
        {
            // A notify reply carries the stored message, so the item is marked Sent and updated
            // from it; any other reply state marks it Failed.
            if (e.State == MsgResponseType.notify)
            {
                ReceiveSmsMsgBody msg = e.GetBody<ReceiveSmsMsgBody>();
                SendState = SmsSendState.Sent;
                OnReceiveSms(msg);
            }
            else
            {
                SendState = SmsSendState.Failed;
            }

            // The handler stored as user state is called in both cases.
            if (e.UserState is SyncCompletedHandler)
            {
                (e.UserState as SyncCompletedHandler)(this, e.ToSyncCompletedEventArgs(null));
            }
        }

        /// <summary>
        /// Builds a minimal SMIL layout with one 5000ms par per attachment that maps to an element.
        /// </summary>
        public string GetSmilXML()
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement smilElement = xmlDoc.CreateElement("smil");
            xmlDoc.AppendChild(smilElement);

            XmlElement headElement = xmlDoc.CreateElement("head");
            smilElement.AppendChild(headElement);

            XmlElement layoutElement = xmlDoc.CreateElement("layout");
            headElement.AppendChild(layoutElement);

            XmlElement bodyElement = xmlDoc.CreateElement("body");
            smilElement.AppendChild(bodyElement);

            if (this.attachments != null && this.attachments.Count > 0)
            {
                // index counts every attachment, including SMIL-typed text that produces no par;
                // e.g. [image a.jpg, smil, unnamed text] gives src a.jpg and text_2.txt.
                int index = 0;
                foreach (IAttachment attach in this.attachments)
                {
                    XmlElement itemElement = null;

                    switch (attach.MediaType)
                    {
                        case MediaType.Audio:
                            itemElement = xmlDoc.CreateElement("audio");
                            itemElement.SetAttribute("region", "Audio");
                            break;
                        case MediaType.Video:
                            itemElement = xmlDoc.CreateElement("video");
                            itemElement.SetAttribute("region", "Video");
                            break;
                        case MediaType.Image:
                            itemElement = xmlDoc.CreateElement("img");
                            itemElement.SetAttribute("region", "Image");
                            break;
                        case MediaType.Text:
                        case MediaType.TextTemplate:
                            if (!string.Equals(attach.MimeType, "application/smil", StringComparison.OrdinalIgnoreCase))
                            {
                                itemElement = xmlDoc.CreateElement("text");
                                itemElement.SetAttribute("region", "Text");
                            }
                            break;
                        default:
                            // Media types not listed get a ref element with no region.
                            itemElement = xmlDoc.CreateElement("ref");
                            break;
                    }

                    if (itemElement != null)
                    {
                        XmlElement parElement = xmlDoc.CreateElement("par");
                        parElement.AppendChild(itemElement);
                        bodyElement.AppendChild(parElement);

                        parElement.SetAttribute("dur", "5000ms");

                        if (!string.IsNullOrEmpty(attach.FileName))
                        {
                            itemElement.SetAttribute("src", attach.FileName);
                        }
                        else
                        {
                            itemElement.SetAttribute("src", string.Format(NumberFormatInfo.InvariantInfo, "text_{0}.txt", index));
                        }
                    }
                    ++index;
                }
            }
            else
            {
                // With no attachments a single text par points at text_0.txt, the name ToNode
                // gives its plain-text part in that case.
                XmlElement textElement = xmlDoc.CreateElement("text");
                textElement.SetAttribute("region", "Text");
                XmlElement parElement = xmlDoc.CreateElement("par");
                parElement.SetAttribute("dur", "5000ms");
                bodyElement.AppendChild(parElement);
                parElement.AppendChild(textElement);
                textElement.SetAttribute("src", "text_0.txt");
            }

            return xmlDoc.OuterXml;
        }

        #region ISmsItem 成员

        public SmsThread Thread
        {
            get { return thread; }
        }

        public int Id
        {
            get
            {
                return this.Record.id;
            }
            internal set
            {
                this.Record.id = value;
            }
        }

        public string Number
        {
            get
            {
                return this.Record.number;
            }
            set
            {
                this.Record.number = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.Record.subject;
            }
            set
            {
                this.Record.subject = value;
            }
        }

        public string Body
        {
            get
            {
                return this.Record.content;
            }
            set
            {
                this.Record.content = value;
            }
        }

        public SmsType SmsType
        {
            get
            {
                return this.Record.smstype;
            }
            set
            {
                this.Record.smstype = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return this.Record.time;
            }
            set
            {
                this.Record.time = value;
            }
        }

        public SmsSendState SendState
        {
            get
            {
                return this.Record.sendstate;
            }
            set
            {
                this.Record.sendstate = value;
            }
        }

        public string ContactId
        {
            get
            {
                return this.Record.contactid;
            }
            set
            {
                this.Record.contactid = value;
            }
        }

        /// <summary>
        /// 获取短信线程的的线程Id
        /// thread属性为空 或 new操作失败
        /// 返回0
        /// </summary>
        public int ThreadId
        {
            get
            {
                if (thread != null && thread.ItemExists)
                    return thread.Id;
                else
                    return 0;
            }
        }

        public bool Locked
        {
            get
            {
                return this.Record.locked;
            }
            set
            {
                this.Record.locked = value;
            }
        }

        public bool Read
        {
            get
            {
                return this.Record.read;
            }
            set
            {
                this.Record.read = value;
            }
        }

        public AttachmentList Attachments
        {
            get
            {
                // Created on first use so items from the thread constructor also get a list;
                // FromNode and OnAddSms use it through this getter.
                if (attachments == null)
                    attachments = new AttachmentList(this);
                return attachments;
            }
        }

        IAttachmentList ISmsItem.Attachments
        {
            get { return Attachments; }
        }

        #endregion

        /// <summary>
        /// Field bag behind SmsItem; FromNode fills it from a protocol node and ToNode builds a
        /// node from it.
        /// </summary>
        public class SmsRecord : DataRecord
        {
            public int id;
            public string subject;
            public string content;
            public string number;
            public SmsType smstype;
            public DateTime time;
            public SmsSendState sendstate;
            public string contactid;
            public int threadid;
            public bool locked;
            public bool read;

            public SmsRecord()
            {
            }

            public void FromNode(SmsResponse.SmsNode node, SmsItem smsItem)
            {
                this.id = node.id;
                this.content = node.content;
                // The PDU subject wins whenever a PDU is present.
                this.subject = node.pdu == null ? node.subject : node.pdu.sub;
                this.number = node.number;
                this.smstype = node.smstype;
                this.time = AndroidUtils.UTCToDateTime(node.time);
                this.sendstate = PacketEnumHelper.ToSmsSendState(node.type);
                this.contactid = node.contactid.ToString(CultureInfo.InvariantCulture);
                this.threadid = node.threadid;
                this.locked = node.locked != 0;
                this.read = node.read != 0;

                // Any parts make the message Renvatec and switch to the seconds-based time
                // conversion.
                if (node.parts != null && node.parts.Length > 0)
                {
                    this.smstype = SmsType.Renvatec;
                    // 注意：MMS下返回的Unix time都不是自然时间，多了8个小时...
                    this.time = AndroidUtils.UTCToDateTimeAddSeconds(node.time);

                    foreach (SmsResponse.part p in node.parts)
                    {
                        // SMIL layout parts are skipped, so Attachments holds only media and text
                        // parts.
                        if (!string.Equals(p.ct, "application/smil", StringComparison.OrdinalIgnoreCase))
                        {
                            Attachment attach = new Attachment(smsItem, p);
                            // The PDU size is used only when the node has exactly one part.
                            if (node.pdu != null && node.parts.Length == 1)
                            {
                                attach.Size = node.pdu.m__size;
                            }
                            smsItem.Attachments.ListAdd(attach);
                            attach.AcceptChanges();
                        }
                    }
                }
            }

            public SmsResponse.SmsNode ToNode(DataItemState state, SmsItem smsItem)
            {
                SmsResponse.SmsNode node = new SmsResponse.SmsNode();

                node.id = this.id;
                // New falls through to Modified via goto, so both send the full field set and only
                // New also sets the Add state; Removing and Deleted send the id and Remove; other
                // states send only the id.
                switch (state)
                {
                    case DataItemState.New:
                        node.state = DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.subject = this.subject;
                        // A null body is sent as a single space.
                        node.content = this.content ?? " ";
                        node.number = this.number;
                        // 不能修改类型
                        node.smstype = SmsType.None;
                        node.time = AndroidUtils.DateTimeToUTC(this.time);
                        node.type = PacketEnumHelper.ToPacketSmsSendState(this.sendstate);
                        // Taken from the owning thread object rather than the record, so a moved
                        // item reports its current thread.
                        node.threadid = smsItem.thread.Id;
                        node.locked = this.locked ? 1 : 0;
                        node.read = this.read ? 1 : 0;

                        // Replaces the subject set above with an empty string when it is null.
                        node.subject = this.subject == null ? string.Empty : this.subject;

                        SmsResponse.part smilPart = null;
                        List<SmsResponse.part> parts = new List<SmsResponse.part>();

                        // A subject or any attachment turns the message into a picture message
                        // with a PDU, parts, a trailing SMIL part, and time in the seconds form
                        // used for RENVATEC.
                        if (!string.IsNullOrEmpty(this.subject) || (smsItem.attachments != null && smsItem.attachments.Count > 0))
                        {
                            node.smstype = SmsType.Renvatec;
                            node.pdu = new SmsResponse.pdu();
                            node.pdu.sub = this.subject;
                            //注意：MMS下返回的Unix time都不是自然时间，多了8个小时...
                            node.time = AndroidUtils.DateTimeToUTCSeconds(this.time);

                            if (smsItem.attachments != null && smsItem.attachments.Count > 0)
                            {
                                int index = 0;
                                // Parts get their position as index, and the PDU size sums
                                // attachment sizes, e.g. 1200 and 800 give 2000.
                                foreach (Attachment attach in smsItem.attachments)
                                {
                                    SmsResponse.part part = attach.Record.ToNode(attach.ItemState, index);
                                    parts.Add(part);
                                    node.pdu.m__size += (int)attach.Size;
                                    ++index;
                                }
                            }
                            else
                            {
                                // Subject-only messages send the body as one text/plain part named
                                // text_0.txt, which the no-attachment SMIL layout refers to.
                                SmsResponse.part part = new SmsResponse.part();
                                part.ct = "text/plain";
                                part.cl = "text_0.txt";
                                part.cid = "<text_0>";
                                part.text = this.content;
                                parts.Add(part);
                            }

                            // The SMIL part is always appended last.
                            smilPart = new SmsResponse.part();
                            smilPart.text = smsItem.GetSmilXML();
                            smilPart.cl = smilPart.name = "smil.xml";
                            smilPart.cid = "<smil>";
                            smilPart.ct = "application/smil";
                            parts.Add(smilPart);

                            node.parts = parts.ToArray();
                        }
                        break;
                    case DataItemState.Removing:
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                    default:
                        break;
                }
                return node;
            }
        }
    }
}
