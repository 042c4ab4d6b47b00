/*
 * Tracks an Android phone's text messages and forwards changes to it. Incoming message packets
 * from the session's dispatcher are filed into per-conversation threads and also into the flat
 * sendingThread list that backs AllSms, and then a notification is raised. Sending, clearing and
 * switching the default SMS app go out as IQ packets over the device session. Save and load
 * preparation picks a no-op task, a thread reload or a full clear by purpose, and
 * CheckSave/CheckLoad either make the helper package the default SMS app or restore the saved one.
 * While a transaction is open, write tasks are queued and later run together as one SaveSmsTask.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class SMSManager : ISmsManager, IMobileResManager, IDefaultSMSAppManager, IMediaCapacitability, IMobileTransaction, IMobilePrepareSaveSync, IMobilePrepareLoadSync
	{
        AndroidDevice device;

        /// <summary>
        /// Advertises reading all messages and adding new ones; None is the zero flag and adds
        /// nothing to the mask.
        /// </summary>
        const SmsCapacitabilities capacitities =
            SmsCapacitabilities.None             |
            SmsCapacitabilities.ReadAll          |
            SmsCapacitabilities.AddNew;

        SmsThreadList threads;

        /// <summary>
        /// Dispatcher key under which incoming message packets are routed to OnReceiveSmsPacket;
        /// the constructor registers it.
        /// </summary>
        const string smsHandlerKey = "/msg/body[@ns='sms']";

		static string[] supportFileExtensions = new string[]{ "mp4", "3gp", "m4v" };

        /// <summary>
        /// Pseudo-thread with id 0 whose Items collect every sent and received message across
        /// conversations; AllSms, SMSCount and ClearAll work on it.
        /// </summary>
        SmsThread sendingThread;

        public event SmsNotificationEventHandler SmsNotification;

        /// <summary>
        /// Last default SMS app reported by the phone that was not the helper package; CheckSave,
        /// CheckLoad and IsDefaultSmsApp = false use it as the app to restore.
        /// </summary>
        internal string saveSmsAppName;

		private Transaction transaction;

		internal int maxId;


        public SMSManager(AndroidDevice device)
        {
            this.device = device;
			this.transaction = new Transaction();
			this.transaction.CommitWithEmpty = true;
			// Hooking Commiting makes every commit run the queued tasks through DoCommit.
			this.transaction.Commiting += OnCommiting;
            threads = new SmsThreadList(this);
            sendingThread = new SmsThread(this, 0, string.Empty, 0, string.Empty, string.Empty, DateTime.Now, true);
            device.Session.PacketDispatcher.AddHandler(smsHandlerKey, OnReceiveSmsPacket);
        }

        internal void Reset()
        {
            // Both the threaded view and the flat list are emptied so neither keeps messages from
            // before the reset.
            threads.Reset();
            sendingThread.Items.ListClear();
        }

        internal void MarkDirty()
        {
            threads.MarkDirty();
        }

        /// <summary>
        /// An empty or null number or body returns a null item and a null task without contacting
        /// the phone. Otherwise the item is added to the flat list before it is sent, so it shows
        /// in AllSms while the send is still pending.
        /// </summary>
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                SmsItem item = sendingThread.Items.Add(smsType, toNumber, content);
                task = item.Send(device.Session, completed);
                return item;
            }
            else
            {
                task = null;
                return null;
            }
        }

        void OnReceiveSmsPacket(Object sender, XmlElement packet)
        {
            if (packet == null)
            {
                return;
            }

            MsgResponsePacket packetHeader = new MsgResponsePacket(packet, typeof(ReceiveSmsMsgBody));
            ReceiveSmsMsgBody body = packetHeader.Body as ReceiveSmsMsgBody;
            if (body != null && body.sms != null)
            {
                if (packetHeader.Id.StartsWith("PC"))
                {
                    return;
                }

                // dir starts at 0 and is not reassigned in this method, so both unread branches
                // below run for every message handled here, and the notification carries 0 as its
                // direction.
                SmsDirection dir = 0;
                SmsItem smsItem = null;
                int threadid = body.sms.threadid;
                int contactid = body.sms.contactid;
                string contactName = body.sms.name;
                // Threads are looked up by the phone's thread id; an unknown id creates a thread
                // seeded with the sender, contact, body as snippet and the packet time converted
                // from UTC.
                SmsThread thread = threads.Find(threadid);
                if (thread == null)
                {
                    thread = threads.Add(threadid, body.sms.number, contactid, contactName, body.sms.content, AndroidUtils.UTCToDateTime(body.sms.time));
                }
                if (thread != null)
                {
                    // A second SmsItem is built from the same packet for the flat list below, so
                    // each incoming message is stored as two separate objects.
                    smsItem = new SmsItem(thread, body.sms);

                    thread.Items.Add(smsItem);
                    // The count is recomputed from the item list rather than incremented, so it
                    // matches the list after the add.
                    thread.MessageCount = thread.Items.Count; ;
                    thread.Snippet = smsItem.Body;
                    thread.Time = smsItem.Time;

                    if (dir == 0)
                    {
                        thread.UnReadCount += 1;
                        thread.AllRead = false;
                    }

                    smsItem.AcceptChanges();
                    thread.AcceptChanges();
                }

                // A packet without a contact name falls back to the thread's display name for the
                // notification.
                if (string.IsNullOrEmpty(contactName))
                {
                    contactName = thread.DisplayName;
                }

                SmsItem item = new SmsItem(sendingThread, body.sms);
                sendingThread.Items.Add(item);
                sendingThread.MessageCount = sendingThread.Items.Count; ;
                sendingThread.Snippet = item.Body;
                sendingThread.Time = item.Time;
                if (dir == 0)
                {
                    sendingThread.UnReadCount += 1;
                    sendingThread.AllRead = false;
                }
                item.AcceptChanges();
                sendingThread.AcceptChanges();

                OnSmsNotification(new SmsNotificationEventArgs(thread, smsItem,
                    body.sms.number, contactName, body.sms.content, dir));
            }
        }

        internal void OnSmsNotification(SmsNotificationEventArgs e)
        {
            // Statistics are marked dirty before handlers run, on every notification.
            threads.MarkStatDirtied();
            SmsNotificationEventHandler h = SmsNotification;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Only the request is sent here; local lists are emptied in OnClearAll and only after the
        /// phone answers with a response.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return Session.SendIQPacket(new IQPacket(IQPacketType.set, 
                new MediaIQQuery("sms", MediaAction.remove)), OnClearAll, completed, userState);
        }

        /// <summary>
        /// On success, both lists and the cached count and size are zeroed and SyncState becomes
        /// Valid, so a later PrepareSave for browse, merge or write does not reload. Any other
        /// reply sets Invalid, which makes that PrepareSave call threads.Load.
        /// </summary>
        void OnClearAll(Object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                threads.ListClear();
                sendingThread.Items.ListClear();
                threads.StatItem.IsDirtied = true;
                threads.StatItem.Count = 0;
                threads.StatItem.Size = 0;
                threads.MarkStatDirtied();
                threads.SyncState = SyncState.Valid;
            }
            else
            {
                threads.SyncState = SyncState.Invalid;
            }
        }

        /// <summary>
        /// For example, Merge while SyncState is Invalid returns the task from threads.Load, Merge
        /// while Valid returns a dummy task that succeeds, and Clear sends ClearAll. A purpose not
        /// listed in the switch, such as ForBackup, throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.ForGetCount:
                case PurposeOfPrepareSave.Overwrite:
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                case PurposeOfPrepareSave.ForBrowse:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Write:
                    {
                        if (threads.SyncState != SyncState.Valid && threads.SyncState != SyncState.Synced)
                        {
                            IAsyncTask task = threads.Load(completed, userState);
                            return task;
                        }
                        else
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                    }
                case PurposeOfPrepareSave.ForClearAll:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.WriteWithClean:
                    {
                        IAsyncTask task = ClearAll(completed, userState);
                        return task;
                    }
            }

            throw new ArgumentOutOfRangeException("Purpose");
        }

        /// <summary>
        /// ForBackup, None and TransferCleanSms restore the saved default SMS app; every other
        /// purpose makes the helper package the default. The task is started before it is returned.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = null;
            if (purpose == PurposeOfPrepareSave.ForBackup || purpose == PurposeOfPrepareSave.None || purpose == PurposeOfPrepareSave.TransferCleanSms)
            {
                task = new CheckDefaultSmsTask(this, saveSmsAppName, 
                    CheckDefaultSmsTask.SmsAppChangeType.Restore, completed, userState);
            }
            else
            {
                task = new CheckDefaultSmsTask(this, device.DaemonManager.PackageName,
                    CheckDefaultSmsTask.SmsAppChangeType.Set, completed, userState);
            }

            if (task != null)
            {
                task.Start();
            }
            return task;
        }

        /// <summary>
        /// Only ForRestore restores the saved app; any other purpose sets the helper package as
        /// default.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = null;
            if (purpose == PurposeOfPrepareLoad.ForRestore)
            {
                task = new CheckDefaultSmsTask(this, saveSmsAppName,
                    CheckDefaultSmsTask.SmsAppChangeType.Restore, completed, userState);
            }
            else
            {
                task = new CheckDefaultSmsTask(this, device.DaemonManager.PackageName,
                    CheckDefaultSmsTask.SmsAppChangeType.Set, completed, userState);
            }

            if (task != null)
            {
                task.Start();
            }
            return task;
        }

        public bool SupportDefaultSmsApp
        {
            get
            {
                // Below JellyBean_MR2 both DefaultSmsApp accessors skip the phone.
                return device.DeviceInfo.AndroidVersionCode >= AperatorVersionCode.JellyBean_MR2;
            }
        }

        public bool IsDefaultSmsApp
        {
            get
            {
                // Reading DefaultSmsApp queries the phone each time, so this check can block for
                // up to 20 s; package names are compared without regard to case.
                return string.Equals(DefaultSmsApp, device.DaemonManager.PackageName, StringComparison.InvariantCultureIgnoreCase);
            }

            set
            {
                string smsAppName;
                if (value)
                {
                    smsAppName = device.DaemonManager.PackageName;
                }
                else
                {
                    // If DefaultSmsApp has never been read with a reply naming another app,
                    // saveSmsAppName is still unset and that is what gets sent.
                    smsAppName = saveSmsAppName;
                }

                DefaultSmsApp = smsAppName;
            }
        }

        public string DefaultSmsApp
        {
            // Falls back to the stored name, then the helper package, and the phone is not asked
            // below JellyBean_MR2. A reply naming an app other than the helper overwrites
            // saveSmsAppName, so the helper never becomes the restore target. The call blocks up
            // to 20 s and keeps the fallback on timeout.
            get
            {
                string smsApp = saveSmsAppName;
                if (string.IsNullOrEmpty(smsApp))
                {
                    smsApp = device.DaemonManager.PackageName;
                }

                if (SupportDefaultSmsApp)
                {
                    IAsyncTask task;
                    IQResponseEventHandler handler = delegate(Object sender, IQResponseEventArgs e)
                    {
                        if (e.State == IQResponseType.response)
                        {
                            InstallAppResponse response = e.GetResponse<InstallAppResponse>();
                            smsApp = response.item.packagename;
                            if (!string.Equals(smsApp, device.DaemonManager.PackageName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                saveSmsAppName = smsApp;
                            }
                        }
                    };

                    task = Session.SendIQPacket(new IQPacket(IQPacketType.get, new MediaIQQuery("installedappinfo", MediaAction.smsapp)), handler, this);
                    // When SendSIQPacket yields no task there is nothing to wait for, and the
                    // fallback chosen above is returned.
                    if (task != null && !task.WaitDone(1000 * 20))
                    {
                        task.Cancel();
                    }
                }

                return smsApp;
            }

            set
            {
                if (SupportDefaultSmsApp)
                {
                    IAsyncTask task;
                    // No response handler is passed and nothing waits, so a read straight after
                    // this may still report the old app.
                    task = Session.SendIQPacket(new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.smsapp, value)), (IQResponseEventHandler)null, null);
                }
            }
        }

        /// <summary>
        /// Prefers the flat list's count once it is Synced, then the cached statistic once loaded,
        /// and otherwise sums the loaded threads; two threads holding 3 and 4 items give 7.
        /// </summary>
        public int SMSCount
        {
            get
            {
                 if (sendingThread.Items.SyncState == SyncState.Synced)
                {
                    return sendingThread.Items.Count;
                }

                if (threads.StatState == SyncState.Loaded)
                {
                    return threads.StatItem.Count;
                }

                int nRet = 0;
                foreach (SmsThread item in threads)
                {
                    nRet += item.Items.Count;
                }
                return nRet;
            }
        }

        public Session Session
        {
            get
            {
                return device.Session;
            }
        }

        public AndroidDevice Device
        {
            get
            {
                return device;
            }
        }

        #region ISmsManager 成员

        ISmsThreadList ISmsManager.Threads
        {
            get
            {
                return threads;
            }
        }

        public SmsThreadList Threads
        {
            get
            {
                return threads;
            }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get
            {
                return sendingThread.Items;
            }
        }

        public SmsItemList AllSms
        {
            get
            {
                return sendingThread.Items;
            }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get
            {
                return capacitities;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Built anew on each read from the device's screen size, for video on Android.
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.Android);
            }
        }

        #endregion

        #region IMediaCapacitability 成员

        MediaCapacitability IMediaCapacitability.Capacitabilities
        {
            get
            {
                return MediaCapacitability.UpdateTime |
                    MediaCapacitability.Size |
                    MediaCapacitability.Duration;
            }
        }

		#endregion

		#region IMobileTransaction 成员

		public bool InTransaction
		{
			get { return transaction.InTransaction; }
		}

		public int BatchCount
		{
			get
			{
				//android 1.x的数据库不支持事务，只能分批做
				return 50;
			}
		}

		public bool BeginTransaction()
		{
			transaction.Begin();
			// Always reports success.
			return true;
		}

		public void Rollback()
		{
			transaction.Rollback();
		}

		public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
		{
			return transaction.Commit(batchCount, callback, userState);
		}

		#endregion

		/// <summary>
		/// Inside a transaction the task is queued with a batch size of BatchCount (50); outside
		/// one it starts at once on the device session.
		/// </summary>
		internal void AddTaskDelayCommit(IQQueryTask task)
		{
			if (transaction.InTransaction)
			{
				this.transaction.AddTaskBatch(task, BatchCount);
			}
			else
			{
				task.Start(this.device.Session);
			}
		}

		/// <summary>
		/// Outside a transaction only an IQQueryTask is started; any other AsyncTask passed here is
		/// not run.
		/// </summary>
		internal void AddTaskDelayCommit(AsyncTask task)
		{
			if (transaction.InTransaction)
			{
				this.transaction.AddTaskBatch(task, BatchCount);
			}
			else
			{
				IQQueryTask qTask = task as IQQueryTask;
				if (qTask != null)
				{
					qTask.Start(device.Session);
				}
			}
		}

		/// <summary>
		/// The commit's userState is not passed on; DoCommit receives null.
		/// </summary>
		bool OnCommiting(AsyncTask task, object userState)
		{
			return DoCommit(task, null);
		}

		/// <summary>
		/// All queued IQQueryTasks are gathered and executed together as one SaveSmsTask within the
		/// commit task; statistics are marked dirty whatever ExecuteTask returns, and its result is
		/// returned.
		/// </summary>
		bool DoCommit(AsyncTask task, object userState)
		{
			bool nRet = true;
			ICollection<IQQueryTask> tasks = transaction.GetCommitingTasks<IQQueryTask>();
			nRet = task.ExecuteTask(new SaveSmsTask(this, tasks, null, null));
			threads.MarkStatDirtied();
			return nRet;
		}

	}
}
