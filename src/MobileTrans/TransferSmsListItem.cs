/*
 * Copies text messages from a source device to a destination device as one entry in a larger
 * transfer run. PrepareTransfer readies the destination's SMS store through CheckSave, loads
 * source thread statistics or threads, and sizes the data. Transfer then runs LoadSmsInfo and
 * TransferSms, which walk the source threads and rebuild each thread, message and attachment on
 * the destination. Saves happen per item, per thread list, or inside one batch transaction that is
 * committed at the end. The shared loadTask and curTask fields hold whichever async task is
 * running, and inTransaction decides whether each save is awaited at once or left for the final
 * Commit.
 */
namespace MobileTrans {
	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Collections.Generic;

	using ZALRELIN.Common;
	using ZALRELIN.Device;
	using MobileTrans.UI;

	using DORLAVIO.Localization;

	[DesignerCategory ("Code")]
	public class TransferSmsListItem : TransferListItem {
		/// <summary>
		/// Last count reported from a percentage callback; OnCommitProgress and OnProgress report
		/// only the difference from it.
		/// </summary>
		int currentCount = 0;
		/// <summary>
		/// While true, the list-level save loop in TransferSms runs again.
		/// </summary>
		private bool retrySave = false;
		/// <summary>
		/// Attachment bytes found on the destination, computed only when CleanBeforeTransfer is
		/// set, and exposed through DestTotalSize.
		/// </summary>
		long destReleasSpace = 0;
		/// <summary>
		/// True once BeginTransaction succeeds; saves are then queued without waiting, and the
		/// finally block in TransferSms commits or rolls them back.
		/// </summary>
		bool inTransaction = false;
		/// <summary>
		/// Set when the transaction's BatchCount is zero or less; progress then comes from commit
		/// percentages instead of per-item save callbacks.
		/// </summary>
		bool needCommitProgress = false;

		/// <summary>
		/// Holds the running preparation or load task so Cancel can stop it; it is reset to null
		/// after each wait.
		/// </summary>
		IAsyncTask loadTask;

		public TransferSmsListItem (int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask) : base (initialID, sourceDevice, destDevice, rootTask) {
			this.listType = TransferContent.Sms;
		}

		protected override void Init() {
			this.GroupName = ML.GetText ("INF_BACKUP_SMS", "Text messages");
			// A source with no SmsManager reports zero messages.
			this.TotalCount = this.sourceDevice.SmsManager == null ? 0 : this.sourceDevice.SmsManager.SMSCount;
		}

		/// <summary>
		/// Runs CheckSave with TransferCleanSms on the destination and blocks until it finishes.
		/// </summary>
		public override void Cleanup () {
			IMobilePrepareSaveSync mpss = this.destDevice.SmsManager as IMobilePrepareSaveSync;
			if (mpss != null) {
				loadTask = mpss.CheckSave (PurposeOfPrepareSave.TransferCleanSms, null, null);
				if (loadTask != null) {
					loadTask.StepChanged += this.OnCheckSaveStepChanged;
					loadTask.WaitDone ();
					loadTask = null;
				}
			}
		}

		public override bool Transfer () {
			if (!this.LoadSmsInfo ()) {
				return false;
			}

			if (this.rootTask.IsCanceled) {
				return false;
			}

			return this.TransferSms ();
		}

		/// <summary>
		/// Besides the base cancel, this stops any task held in loadTask.
		/// </summary>
		public override void Cancel() {
			base.Cancel ();
			if (this.loadTask != null) {
				this.loadTask.Cancel ();
			}
		}

		public override void PrepareTransfer () {
			this.StepState = StepStates.Loading;

			IMobilePrepareSaveSync mpss = this.destDevice.SmsManager as IMobilePrepareSaveSync;
			if (mpss != null) {
				// The initial value is always replaced by the branch below.
				PurposeOfPrepareSave pop = PurposeOfPrepareSave.ReadWriteToCache;
				if (rootTask.CleanBeforeTransfer) 
					pop = PurposeOfPrepareSave.WriteWithClean;
				else pop = PurposeOfPrepareSave.Write;
				loadTask = mpss.CheckSave (pop, null, null);
				if (loadTask != null) {
					loadTask.StepChanged += this.OnCheckSaveStepChanged;
					loadTask.WaitDone ();
					loadTask = null;
				}
			}
			
			if (this.rootTask.IsCanceled) {
				return;
			}
			// Source data is loaded only when its threads are not fully synced. Dirty or empty
			// statistics are reloaded; threads without statistics get a full thread load.
			if (this.sourceDevice.SmsManager != null && this.sourceDevice.SmsManager.Threads.SyncState != SyncState.Completed) {
				if (this.rootTask.IsCanceled) {
					return;
				}
				IMobileStatistics mstatistics = this.sourceDevice.SmsManager.Threads as IMobileStatistics;
				if (mstatistics != null) {
					if (mstatistics.StatItem.IsDirtied || mstatistics.StatItem.Count == 0) {
						loadTask = mstatistics.LoadStat (null, null);
						if (loadTask != null) {
							loadTask.ProgressChanged += this.OnLoadProgress;
							loadTask.WaitDone ();
						}
						loadTask = null;
					}
				} else {
					PhoneTransferTrace.Log ("[PT] LoadData: destDevice.SmsManager.Threads.Load");
					loadTask = this.sourceDevice.SmsManager.Threads.Load (null, null);
					loadTask.ProgressChanged += this.OnLoadProgress;
					loadTask.WaitDone ();
					loadTask = null;
				}
			}
			if (this.rootTask.IsCanceled) {
				return;
			}
			// Fills needSpace, which TotalSize returns.
			this.CalculateSpace (this.sourceDevice, ref this.needSpace);
			if (this.rootTask.CleanBeforeTransfer) {
				// Apple destinations skip the statistics reload, so CalculateSpace relies on
				// whatever statistics or threads are already there.
				if (this.destDevice.Connection.DeviceInfo.OSPlatform != MobilePlatformID.Apple) {
					IMobileStatistics mstatistics = this.destDevice.SmsManager.Threads as IMobileStatistics;
					if (mstatistics != null) {
						if (mstatistics.StatItem.IsDirtied || mstatistics.StatItem.Count == 0) {
							loadTask = mstatistics.LoadStat (null, null);
							if (loadTask != null) {
								loadTask.ProgressChanged += this.OnLoadProgress;
								loadTask.StepChanged += this.OnCheckSaveStepChanged;
								loadTask.WaitDone ();
							}
							loadTask = null;
						}
					} 
				}

				this.CalculateSpace (this.destDevice, ref this.destReleasSpace);
			}

			this.StepState = StepStates.Loaded;
		}

		/// <summary>
		/// Uses the thread statistics size when those statistics are not dirty. If that gives zero,
		/// it sums attachment sizes by walking every thread under the list's SyncRoot. Example:
		/// dirty statistics and two attachments of 1000 and 2500 bytes give 3500. An exception
		/// inside one thread or item skips the rest of that thread or item, and an outer exception
		/// keeps the partial sum.
		/// </summary>
		private void CalculateSpace (IMobileDevice device, ref long space) {
			try {
				space = 0;
				IMobileStatistics threadsStatItem = device.SmsManager.Threads as IMobileStatistics;
				if (threadsStatItem != null && !threadsStatItem.StatItem.IsDirtied) {
					space += threadsStatItem.StatItem.Size;
				}
				if (space == 0) {
					lock (device.SmsManager.Threads.SyncRoot) {
						foreach (ISmsThread smsThread in device.SmsManager.Threads) {
							try {
								foreach (ISmsItem smsItem in smsThread.Items) {
									if (smsItem.Attachments != null && smsItem.Attachments.Count > 0) {
										try {
											foreach (IAttachment attachment in smsItem.Attachments) {
												space += attachment.Size;
											}
										} catch { }
									}
								}
							} catch { }
						}
					}
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Returns false only when the run is canceled before a needed source load; otherwise it
		/// loads the source threads if needed, then prepares the destination with PrepareSave and
		/// waits for it.
		/// </summary>
		bool LoadSmsInfo () {
			bool flag = true;

			
			if (this.sourceDevice.SmsManager != null && this.sourceDevice.SmsManager.Threads.SyncState != SyncState.Completed) {
				if (this.rootTask.IsCanceled) {
					return false;
				}
				this.StepState = StepStates.Loading;
				PhoneTransferTrace.Log("[PT] LoadData: destDevice.SmsManager.Threads.Load");
				this.loadTask = this.sourceDevice.SmsManager.Threads.Load (null, null);
				this.loadTask.ProgressChanged += this.OnLoadProgress;
				this.loadTask.WaitDone ();
				this.loadTask = null;
				this.StepState = StepStates.Loaded;
			}
			IMobilePrepareSaveSync mpss = this.destDevice.SmsManager as IMobilePrepareSaveSync;
			if (mpss != null) {
				PurposeOfPrepareSave pop;
				if (rootTask.CleanBeforeTransfer)
					pop = PurposeOfPrepareSave.WriteWithClean;
				else pop = PurposeOfPrepareSave.Write;
				curTask = mpss.PrepareSave (pop, null, null);
				if (curTask != null) {
					curTask.ProgressChanged += this.OnLoadProgress;
					curTask.StepChanged += this.OnCheckSaveStepChanged;
					curTask.WaitDone ();
				}
				curTask = null;
			}

			this.StepState = StepStates.Loaded;
			return flag;
		}

		/// <summary>
		/// Walks the source threads and copies each one, with its messages, to the destination.
		/// Returns the list-level save result, or false when canceled.
		/// </summary>
		bool TransferSms () {
			bool flag = true;
			int transededItems = 0;
			ISmsThread smsThread;
			this.StepState = StepStates.Start;
			ISmsManager sManager = this.sourceDevice.SmsManager;
			ISmsManager dManager = this.destDevice.SmsManager;
			ISmsThreadList dThreads = this.destDevice.SmsManager.Threads;
			bool isAndroidDest = this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android;
			bool isWPSource = this.sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone;
			MobileSyncMethods methods = dManager.Threads.SupportSyncMethods;
			bool isItemSaveSupported = (methods & MobileSyncMethods.ItemSync) == MobileSyncMethods.ItemSync;
			bool isBatchModeSupported = (methods & MobileSyncMethods.BatchSync) == MobileSyncMethods.BatchSync;
			bool isRENVATECSaved = false;
			IMobileTransaction transationSmsManager = null;
			// Batch mode needs both the BatchSync flag and a manager that implements
			// IMobileTransaction.
			if (isBatchModeSupported) {
				transationSmsManager = dManager as IMobileTransaction;
				isBatchModeSupported = transationSmsManager != null;
			}
			// Stays 1 outside batch mode; Commit receives it as the batch size.
			int batchcount = 1;
			if (isBatchModeSupported) {
				this.inTransaction = transationSmsManager.BeginTransaction ();
				batchcount = transationSmsManager.BatchCount;
			}
			int count = 0;
			this.needCommitProgress = batchcount <= 0;
			try {
				// Threads are processed from the last index to the first.
				for (int i = sManager.Threads.Count - 1; i >= 0; i--) {
					if (this.rootTask.IsCanceled) {
						return false;
					}
					smsThread = sManager.Threads[i];
					if (smsThread.Items.SyncState != SyncState.Completed) {
						PhoneTransferTrace.Log("[PT] TransferSms:  smsThread.Items.Load");
						this.curTask = smsThread.Items.Load (null, null);
						this.curTask.WaitDone ();
						this.curTask = null;
					}
					if (this.rootTask.IsCanceled) {
						return false;
					}
					String[] arys = smsThread.Numbers;
					// A thread with no numbers, or an empty first number, is recreated under the
					// single number "Draft".
					bool hasNoNumber = arys == null || arys.Length == 0 || string.IsNullOrEmpty (arys [0]);
					string[] sourceNumber = hasNoNumber ? new string[] { "Draft" } : arys;
					ISmsThread dThread = dThreads.Add (smsThread.Id, sourceNumber, smsThread.Time);
					// With ItemSync the thread itself is saved before its items; inside a
					// transaction that save is queued but not awaited.
					if ((methods & MobileSyncMethods.ItemSync) == MobileSyncMethods.ItemSync) {
						curTask = dThread.Save (null, null);
						if (!this.inTransaction) {
							curTask.WaitDone ();
						}
						curTask = null;
					}

					count++;
					foreach (ISmsItem sItem in smsThread.Items) {
						if (this.rootTask.IsCanceled) {
							return false;
						}
						string destNumber = sItem.Number;
						if (string.IsNullOrEmpty(destNumber)) {
							// An item without its own number takes the thread's first number.
							// Example: an item number of "" in a thread with numbers ["555"] gives
							// "555".
							destNumber = arys == null || arys.Length <= 0 ? sItem.Number : arys [0];
						}
						
						transededItems++;
						ISmsItem dItem = dThread.Items.Add (sItem.SmsType, destNumber, sItem.Body);
						SmsSendState sendState = sItem.SendState;
						// A Windows Phone message still marked Sending is copied as SendFailed.
						if(isWPSource && sendState == SmsSendState.Sending)
							sendState = SmsSendState.SendFailed;
						dItem.SendState = sendState;
						dItem.Read = sItem.Read;
						dItem.Time = sItem.Time;
						dItem.Subject = sItem.Subject;
						// Inside a transaction, attachment uploads are queued before the item
						// save; otherwise they run after the save at the end of the loop.
						Dictionary<IAttachment,IAttachment> attachments = AddAttachments(sItem, dItem, this.inTransaction);
						if (this.inTransaction) {
							TransferAttachments(sItem, dItem, this.inTransaction, attachments);
						}
						count++;
						if (isItemSaveSupported) {
							PhoneTransferTrace.Log("[PT] TransferSms: dThread.Items.Save");
							Console.WriteLine("dItem.Save(OnSaveItemCompleted, null);");
							curTask = dItem.Save (OnSaveItemCompleted, null);
							if (!this.inTransaction) {
								// Only the first failed RENVATEC save is reported to data collection;
								// isRENVATECSaved stops repeat reports for the rest of the run.
								if (!curTask.WaitDone ()) {
									if (!isRENVATECSaved) {
										try {
											if (sItem.SmsType == SmsType.Renvatec) {
												isRENVATECSaved = true;
												Syromex.CBS.ProductClient.CommIncreaseDataCollect ("TransferRENVATECFail", "TransferRENVATECFail");
											}
										} catch (Exception) { }
									}
								}
							}
							// Outside a transaction, progress advances by one per item here;
							// inside one, OnSaveItemCompleted advances it instead.
							if (!this.inTransaction) {
								this.ShowProgressStep (1, true);
								this.OnSaveProgress (this, new ProgressChangedEventArgs (CurrentIndex, this));
							}
							curTask = null;
						}

						if (!this.inTransaction) {
							this.TransferAttachments(sItem, dItem, this.inTransaction, attachments);
						}
					}
					// For connected Android destinations whose thread is not new, a placeholder
					// inbox message is added, saved, deleted and saved again, so the thread ends
					// without an extra item.
					if (isAndroidDest && destDevice.Connection.Mode != DeviceConnectionMode.Disconnected && dThread.ItemState != DataItemState.New) {
						string smsNumber = arys == null || arys.Length <= 0 ? string.Empty : arys [0];
						ISmsItem dummySmsItem = dThread.Items.Add (SmsType.Inbox, smsNumber, "Dummy Message");
						curTask = dummySmsItem.Save (null, null);
						if (!this.inTransaction) {
							curTask.WaitDone ();
						}
						curTask = null;
						count++;
						dummySmsItem.Delete ();
						curTask = dummySmsItem.Save (null, null);
						if (curTask != null) {
							if (!this.inTransaction) {
								curTask.WaitDone ();
							}
							curTask = null;
						}
						count++;
					}
				}
				// The whole thread list is saved here only when SyncSave is supported and ItemSync
				// is not. Example: SyncSave|BatchSync takes this path; SyncSave|ItemSync does not.
				if((methods & (MobileSyncMethods.SyncSave | MobileSyncMethods.ItemSync)) == MobileSyncMethods.SyncSave){
					do{
						PhoneTransferTrace.Log("[PT] TransferSms: dThread.Items.Save");
						this.curTask = destDevice.SmsManager.Threads.Save(OnSaveSmsCompleted, null);
						curTask.StepChanged += this.OnSaveStepChanged;
						// Inside a transaction the save is not awaited, and progress comes from
						// the commit instead.
						if (!inTransaction)
						{
							curTask.ProgressChanged += curTask_ProgressChanged;
							flag = curTask.WaitDone();
							curTask = null;
						}
					}while(this.retrySave);
				}
			} finally {
				// This also runs after the early cancel returns. A canceled run rolls back and
				// discards destination thread changes; otherwise it commits in batches and waits,
				// and OnCommitCallBackup sets Finish or Failed.
				if (this.inTransaction) {
					if (this.rootTask.IsCanceled) {
						transationSmsManager.Rollback ();
						dManager.Threads.RejectChanges ();
					} else {
						curTask = transationSmsManager.Commit (batchcount, this.OnCommitCallBackup, null);
						curTask.ProgressChanged += OnCommitProgress;
						curTask.WaitDone ();
						curTask = null;
					}
				}
			}

			// A Failed state set by a commit or save callback is kept.
			if (this.StepState != StepStates.Failed) {
				this.StepState = StepStates.Finish;
			}

			return flag;

		}
		
		/// <summary>
		/// Counts one item per completed save, but only in a transaction whose progress is not
		/// taken from commit percentages.
		/// </summary>
		void OnSaveItemCompleted (object sender, SyncItemCompletedEventArgs e) {
			if (this.inTransaction && !this.needCommitProgress) {
				this.ShowProgressStep (1, true);
				this.OnSaveProgress (this, new ProgressChangedEventArgs (CurrentIndex, this));
			}
		}

		/// <summary>
		/// Any result other than Completed marks the step failed and discards pending destination
		/// thread changes.
		/// </summary>
		void OnBatchCommit (object sender, SyncCompletedEventArgs e) {
			if (e.Result != SyncResult.Completed) {
				this.StepState = StepStates.Failed;
				this.destDevice.SmsManager.Threads.RejectChanges ();
			}
		}

		void OnCommitCallBackup (object sender, SyncCompletedEventArgs e) {
			if (e.Result == SyncResult.Completed) {
				this.StepState = StepStates.Finish;
			} else {
				this.StepState = StepStates.Failed;
				this.destDevice.SmsManager.Threads.RejectChanges ();
			}

		}

		/// <summary>
		/// Converts the commit percentage into an item count. Example: TotalCount 200 at 35% gives
		/// 70; with currentCount 50, 20 steps are shown.
		/// </summary>
		private void OnCommitProgress (object obj, ProgressChangedEventArgs e) {

			if (this.needCommitProgress) {
				int progerss = this.TotalCount * e.ProgressPercentage / 100;
				this.ShowProgressStep (progerss - this.currentCount, true);
				this.currentCount = progerss;
				this.OnSaveProgress (this, new ProgressChangedEventArgs (this.currentCount, this));
			}
		}

		/// <summary>
		/// Failures with a nonzero error code are handled on the main thread. A failure with code
		/// zero changes nothing. Completion sets Finish only outside a transaction.
		/// </summary>
		private void OnSaveSmsCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Failed && e.ErrorCode != 0)
			{
				this.InvokeOnMainThread(() =>
				{
					SafeSaveSmsCompleted(sender, e);
				});
			} else if (e.Result == SyncResult.Completed && !this.inTransaction) {
				this.StepState = StepStates.Finish;
			}
		}

		private void SafeSaveSmsCompleted(object sender, SyncCompletedEventArgs e)
		{
			switch (e.Result)
			{
			case SyncResult.Failed:
				this.StepState = StepStates.Failed;
				// Only a not-enough-space error shows an alert naming the destination device.
				if(e.Error is MobileNotEnoughSpaceException)
					this.ShowAlert(TransferAlertID.NotEnoughFreespace, this.destDevice.Connection.DeviceInfo.DisplayName);
				break;
			}
		}

		private void OnSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			OnSafeSaveStepChanged(sender, e);
		}

		private void OnSafeSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			string name = e.Name;
			if (name != null)
			{
				switch (name)
				{
				// A failed "reboot" step shows a restart notice to the user; any other status
				// clears the tip.
				case "reboot":
					if (e.Status == TaskCompletedStatus.Failed)
					{
						this.rootTask.TransferTipInfo = ML.GetText("INF_Transfer_IOSSMS_Success", "The destination phone is <font color=\"#FF0000\">restarting</Font>, please wait.");
					}
					else
					{
						this.rootTask.TransferTipInfo = string.Empty;
					}
					break;
				}
			}
		}

		void curTask_ProgressChanged (object sender, ProgressChangedEventArgs e) {
			this.OnProgress (sender, e);
		}

		/// <summary>
		/// Same scaling as OnCommitProgress, but applied only outside a transaction.
		/// </summary>
		private void OnProgress(object sender, ProgressChangedEventArgs e)
		{
			if (!this.inTransaction)
			{
				int rate = this.TotalCount * e.ProgressPercentage / 100;
				this.ShowProgressStep (rate - this.currentCount, true);
				this.currentCount = rate;
				this.OnSaveProgress(this, new ProgressChangedEventArgs(CurrentIndex, this));
			}
		}

		public override long TotalSize
		{
			get { return this.needSpace; }
		}
		public override long DestTotalSize
		{
			get
			{ return this.destReleasSpace; }
		}

		/// <summary>
		/// Adds destination attachments that mirror the source ones and returns a
		/// source-to-destination map of those whose content still needs uploading. Returns null
		/// when the source has no attachments. SMIL parts are skipped. A name without an extension
		/// gets one taken from its MIME type, and invalid filename characters become spaces. An
		/// attachment with an empty name or History media type is added but left out of the map, so
		/// its content is never uploaded. A failing attachment is logged and skipped.
		/// </summary>
		Dictionary<IAttachment,IAttachment> AddAttachments(ISmsItem sourceItem, ISmsItem destItem, bool inTransaction)
		{
			if(sourceItem.Attachments == null || sourceItem.Attachments.Count == 0 )
				return null;

				Dictionary<IAttachment,IAttachment> newAttachments = new Dictionary<IAttachment,IAttachment>();
				foreach(IAttachment sa in sourceItem.Attachments)
				{
					try
					{
						if(string.Equals(sa.MimeType, "application/smil")){ 
							continue;
						}
						string fileName = sa.FileName;
						if(!string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(Path.GetExtension(fileName))){
							string ext = MimeTypes.ExtensionByMimeType (sa.MimeType);
							if (!string.IsNullOrEmpty (ext))
								fileName = fileName + "." + ext;
						}
						string destFileName = PathUtils.ReplaceFileNameInvalidChars(fileName, ' ');
						IAttachment da;
						if(string.IsNullOrEmpty(destFileName) || sa.MediaType== MediaType.History){
							da = destItem.Attachments.Add(sa.Title, destFileName, sa.MimeType, sa.MediaType);
						}else {
							da = destItem.Attachments.Add(sa.Title, destFileName, sa.MimeType, sa.MediaType);
							newAttachments.Add(sa, da);
						}

						IMobileAssignable ia = da as IMobileAssignable;
						if(ia != null)
							ia.Assign(sa);
					}
					catch(Exception e)
					{
						Loger.Write("Transfer sms attachment error:", e);
					}
				}

				return newAttachments;
		}
		/// <summary>
		/// Uploads each mapped attachment and removes the destination attachment when its upload
		/// reports false.
		/// </summary>
		protected void TransferAttachments(ISmsItem sourceItem, ISmsItem destItem, bool inTransaction, Dictionary<IAttachment, IAttachment> attachments)
		{
			bool flag = true;
			if (attachments != null)
			{
				foreach (KeyValuePair<IAttachment, IAttachment> keyValuePair in attachments)
				{
					IAttachment key = keyValuePair.Key;
					IAttachment value = keyValuePair.Value;
					flag = this.TransferAttachment(key, value, inTransaction);
					if (!flag)
					{
						destItem.Attachments.Remove(value);
					}
				}
			}
		}

		/// <summary>
		/// Returns false when a device is offline, the run is canceled, or an exception occurs.
		/// Inside a transaction it returns true without waiting for the upload. The stream passed
		/// as user state is null here.
		/// </summary>
		protected bool TransferAttachment(IFileMedia sourceMedia, IFileMedia destMedia, bool inTransaction)
		{
			if (!this.rootTask.IsDevicesOnline)
			{
				return false;
			}
			Stream stream = null;
			try
			{
				IMobileAssignable assignable = destMedia as IMobileAssignable;
				if (assignable != null)
				{
					assignable.Assign(sourceMedia);
				}
				bool uploaded = false;
				if (this.rootTask.IsCanceled)
				{
					return false;
				}
				DeviceFileProvider fileProvider = new DeviceFileProvider(sourceMedia, false);
				this.curTask = destMedia.Put(fileProvider, OnUploadCompleted, stream);
				uploaded = (curTask != null);
				if (!inTransaction)
				{
					uploaded = this.curTask.WaitDone();
				} else {
					uploaded = true;
				}
				return uploaded;
			}
			catch (Exception exc)
			{
				Loger.Write("TransferAttachment Error: ", exc);
			}
			return false;
		}
		private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Closes the upload's user state only when it is a Stream.
			Stream s = e.UserState as Stream;
			if (s != null)
			{
				s.Close();
			}
		}
	}
}
