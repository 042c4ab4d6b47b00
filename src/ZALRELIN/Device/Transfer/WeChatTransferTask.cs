/*
 * Copies chat threads, their messages and message attachments from one device's chat manager to
 * another's, then copies the app's document files. Counts come from messages and sizes from
 * attachment bytes, taken from all source threads or only the selected transferItems. Transfer
 * runs two transactional phases in order: threads first, and backup files only if that succeeded.
 * Each phase commits in its finally block and calls RejectChanges on the destination collection
 * when its result is false. Destination threads and messages that match by ChatId or ServerId are
 * reused or skipped rather than added twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

using ZALRELIN.Multimedia;

namespace ZALRELIN.Device.Transfer
{
	public class WeChatTransferTask : ContentTransferTask
	{
		public WeChatTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
			TransferOptions options, SyncCompletedHandler completed, object userState)
			: base(sourceDevice, destDevice, transferItems, TransferContentType.WeChat, options,
			completed, userState)
		{
			// Stores the source's thread list in sourceReadSync before any load runs.
			this.sourceReadSync = sourceDevice.WeChatManager.Threads;
		}

		public WeChatTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice,
			TransferOptions options, SyncCompletedHandler completed, object userState)
			: this(sourceDevice, destDevice, null, options, completed, userState) { }

		protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
		{
			int count = 0;
			long size = 0;
			// Count means messages, not threads, and size means attachment bytes only. Two threads
			// with 3 and 5 messages give contentCount 8, and message text adds nothing to size.
			foreach (IWeChatThread item in sourceDevice.WeChatManager.Threads) {
				count += item.WeChatMsgItems.Count;
				foreach (IWeChatMsgItem msgItem in item.WeChatMsgItems)
				{
					foreach (IWeChatAttachment attachItem in msgItem.WeChatAttachments)
					{
						size += attachItem.Size;
					}
				}
			}
			contentCount = count;
			contentSize = size;
			
			base.OnLoadContent(sender, e);
		}

		protected override void InitTasks()
		{
			// Base initialization runs first. The figures below replace transferCount and
			// transferSize only when a selection exists; otherwise the values set by the base
			// remain.
			base.InitTasks();

			int countthread = 0;
			if (transferItems != null) {
				// Enumerates the selection under its SyncRoot lock, so callers that take the same
				// lock cannot change it meanwhile.
				lock (transferItems.SyncRoot) 
				{
					long Totalsize = 0;
					// An empty itemDict still lets TransferThreadMsg copy every message.
					this.itemDict = new Dictionary<int, int>();
					foreach (IWeChatThread item in transferItems)
					{
						countthread += item.WeChatMsgItems.Count;
						
						foreach (IWeChatMsgItem msgItem in item.WeChatMsgItems)
						{
							foreach (IWeChatAttachment attachItem in msgItem.WeChatAttachments)
							{
								Totalsize += attachItem.Size;
							}
						}
					}
						 
					transferCount = countthread;
					transferSize = Totalsize;
				}			
			}
		}
		
		private Dictionary<int, int> itemDict;
		
		/// <summary>
		/// Saving needs the base conditions plus a destination thread list that reports the Write
		/// flag.
		/// </summary>
		public override bool CanSave()
		{
			return base.CanSave() && destDevice.WeChatManager.Threads != null &&
				((destDevice.WeChatManager.Threads.SyncSupports & MobileSyncSupports.Write) ==
				MobileSyncSupports.Write);
		}

		/// <summary>
		/// Do transfer work
		/// </summary>
		/// <returns>true means succeeded</returns>
		protected override bool Transfer()
		{
			bool result = true;
			this.Step = ContentTransferStep.Start;

			// Clears child tasks first, because TransferBackupFiles adds one task per document on
			// each run.
			Tasks.Clear();

			IWeChatManager sourceManager = sourceDevice.WeChatManager;
			IWeChatManager destManager = destDevice.WeChatManager;
			result = this.TransferThreadList(sourceManager, destManager);
			
			if (result)
				result = this.TransferBackupFiles(sourceManager, destManager);
			
			return result;
		}

		private bool TransferThreadList(IWeChatManager sourceManager, IWeChatManager destManager)
		{
			bool result = true;

			var transaction = this.BeginTransaction(destManager);
			try {
				// Account fields are copied before any thread, so they are set even if the loop
				// stops early.
				destManager.Account.Id = sourceManager.Account.Id;
                destManager.Account.PhoneNumber = sourceManager.Account.PhoneNumber;
				destManager.Account.Name = sourceManager.Account.Name;
				foreach (IWeChatThread sourceChat in (transferItems != null ? (IEnumerable)transferItems : (IEnumerable)sourceManager.Threads)) {
					if (IsCancelled)
						return false;
					
					// An existing destination thread with the same ChatId is reused unchanged;
					// only newly added threads get Assign.
					IWeChatThread destChat = destManager.Threads.Find(sourceChat.ChatId);
					if (destChat == null) {
						destChat = destManager.Threads.Add(sourceChat.ChatId, sourceChat.ChatTime, sourceChat.StrRes, sourceChat.ByteRes);
						IMobileAssignable assignAble = destChat as IMobileAssignable;
						if (assignAble != null)
							assignAble.Assign(sourceChat);
					}
					
					// Setting result to false before returning makes the finally block reject the
					// thread changes.
					if (!TransferThreadMsg(sourceChat, destChat)) {
						result = false;
						return false;
					}
				}
				
				// As in the sound task, a list save happens only outside a transaction and when
				// SaveItem is supported without SaveList.
				if (!IsCancelled && !inTransaction && (destManager.Threads.SupportSyncMethods &
					(MobileSyncMethods.SaveItem | MobileSyncMethods.SaveList)) == MobileSyncMethods.SaveItem)
				{
					curTask = destManager.Threads.Save(null, OnSaveItemCompleted, null);
					if (curTask != null)
					{
						result &= ExecuteTask(curTask);
						curTask = null;
					}
				}
			} finally {
				result &= Commit(transaction, 0d);
				if (!result) {
					destManager.Threads.RejectChanges();
				}
			}
			
			return result;
		}

		private bool TransferThreadMsg(IWeChatThread sourceThread, IWeChatThread destThread)
		{
			foreach (IWeChatMsgItem sourceItem in sourceThread.WeChatMsgItems) {
				// Stops on cancel or when either device goes offline; the caller then stops and
				// rolls back the thread changes.
				if (IsCancelled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
					return false;

				if (itemDict == null || itemDict.Count == 0) {
						// A message already present with the same ServerId is skipped entirely,
						// attachments included.
						IWeChatMsgItem destItem = destThread.WeChatMsgItems.Find(sourceItem.ServerId);
						if (destItem == null) {
							destItem = destThread.WeChatMsgItems.Add(sourceItem.ChatId,
								sourceItem.TableId,
								sourceItem.LocalId,
								sourceItem.ServerId,
								sourceItem.MsgTime,
								sourceItem.Msg,
								sourceItem.Status,
								sourceItem.Type,
								sourceItem.Des,
								sourceItem.Sender);
							IMobileAssignable assignAble = destItem as IMobileAssignable;
							if (assignAble != null)
								assignAble.Assign(sourceItem);

							Dictionary<IWeChatAttachment, IWeChatAttachment> addedAttachments =
								AddAttachments(sourceItem, destItem);
							// Outside a transaction, attachments upload at once. Inside one, this
							// call is skipped and the attachments stay as added records.
							if (!inTransaction && addedAttachments != null && addedAttachments.Count > 0) {
								TransferAttachments(sourceItem, destItem, inTransaction, addedAttachments);
							}
						}
				}
			}
			
			return true;
		}

		private bool TransferBackupFiles(IWeChatManager sourceManager, IWeChatManager destManager)
		{
			bool result = true;

			var transaction = this.BeginTransaction(destManager);
			// All documents are collected first, so every task is registered and every size
			// counted before any file moves.
			List<TransferWeChatFile> AddedFiles = new List<TransferWeChatFile>();
			AddedFiles.Clear();
			try
			{
				foreach (var item in sourceManager.AppFiles)
				{
					foreach (var fileItem in item.Documents)
					{
						AppDocumentFileTransferTask task = new AppDocumentFileTransferTask(sourceDevice,
							destDevice, fileItem, options);
						Tasks.Add(task);
						
						transferSize += fileItem.Size;
						AddedFiles.Add(new TransferWeChatFile(item.SandBoxName, task));
					}
				}
				
				foreach (var fileItem in AddedFiles)
				{
					if (IsCancelled)
						return false;
						
					// Each document goes into the destination domain named by its source
					// SandBoxName; the domain is created on first use.
					var destDomain = destManager.AppFiles.Find(fileItem.domain);
					if (destDomain == null)
						destDomain = destManager.AppFiles.AddFile(fileItem.domain);
					
					// A failed file is ANDed into result without stopping the loop.
					result &= fileItem.task.Transfer(destDomain, false);
				}

				if (!IsCancelled)
				{
					curTask = destManager.AppFiles.Save(null, OnSaveItemCompleted, null);
					if (curTask != null)
					{
						result &= ExecuteTask(curTask);
						curTask = null;
					}
				}
				
			}
			catch (Exception ex)
			{
				// Any exception is logged and fails the phase, which then rejects the app file
				// changes.
				Common.Loger.WriteLine("TransferBackupFiles failed: ", ex);
				result = false;
			}
			finally {
				result &= Commit(transaction, 0d);
				if (!result) {
					destManager.AppFiles.RejectChanges();
				}
			}
			
			return result;
		}

		/// <summary>
		/// Searches the destination threads in order for a case-insensitive ChatId match and
		/// returns null when none matches.
		/// </summary>
		public IWeChatThread FindThread(IWeChatManager destManager, string chatid)
		{
			foreach (IWeChatThread item in destManager.Threads) 
			{
				if (string.Equals(item.ChatId, chatid, StringComparison.InvariantCultureIgnoreCase))
				{
					return item;
				}
			}
			return null;
		}
			
		/// <summary>
		/// Adds one destination attachment record per source attachment, using the message's
		/// AttachmentType. Returns source-to-destination pairs for the upload step.
		/// </summary>
		private Dictionary<IWeChatAttachment, IWeChatAttachment> AddAttachments(
			IWeChatMsgItem sourceItem, IWeChatMsgItem destItem) {
			Dictionary<IWeChatAttachment, IWeChatAttachment> dict =
				new Dictionary<IWeChatAttachment, IWeChatAttachment>();
			foreach (IWeChatAttachment item in sourceItem.WeChatAttachments) {
				IWeChatAttachment newItem = destItem.WeChatAttachments.Add(item.FileName, item.Thumbpath, 
				                                                sourceItem.AttachmentType);
				IMobileAssignable assignAble = newItem as IMobileAssignable;
				if (assignAble != null)
					assignAble.Assign(item);
				dict.Add(item, newItem);
			}
			return dict;
		}

		protected void TransferAttachments(IWeChatMsgItem sourceItem, IWeChatMsgItem destItem,
			bool inTransaction, Dictionary<IWeChatAttachment, IWeChatAttachment> attachments) {
			if (attachments != null) {
				foreach (KeyValuePair<IWeChatAttachment, IWeChatAttachment> item in attachments) {
					IWeChatAttachment sourceAttach = item.Key;
					IWeChatAttachment destAttach = item.Value;
					// A failed upload removes its destination record, so the message keeps only
					// attachments whose files were put.
					if (!TransferAttachment(sourceAttach, destAttach, inTransaction)) {
						destItem.WeChatAttachments.Remove(destAttach);
					}
				}
			}
		}

		/// <summary>
		/// Returns false when CheckDeviceOnline fails, when cancelled, or on an exception. Inside a
		/// transaction it returns true once the Put task is created, without running it.
		/// </summary>
		protected bool TransferAttachment(IFileMedia sourceMedia, IFileMedia destMedia, bool inTransaction) {
			bool result = false;

			if (!CheckDeviceOnline())
				return false;
				
			try {
				if (IsCancelled)
					return false;

				DeviceFileProvider fileProvider = new DeviceFileProvider(sourceMedia, false);
				curTask = destMedia.Put(fileProvider, null, null);
				
				if (!inTransaction) {
					result = ExecuteTask(curTask, 0d);
				} else
					result = true;
					
				curTask = null;
			} catch (Exception ex) {
				Common.Loger.Write("TransferAttachment Error: ", ex);
			}
			
			return result;
		}
		
		
		public override IMobileResManager SourceContentManager
		{
			get { return sourceDevice.WeChatManager; }
		}
		
		public override IMobileResManager DestContentManager
		{
			get { return destDevice.WeChatManager; }
		}
		
		/// <summary>
		/// Pairs a source sandbox name with its document task, so the second loop can place the
		/// file in the matching destination domain.
		/// </summary>
		private class TransferWeChatFile
		{
			public string domain;
			public AppDocumentFileTransferTask task;
			public TransferWeChatFile(string name, AppDocumentFileTransferTask task) {
				domain = name;
				this.task = task;
			}
		}
	}
}
