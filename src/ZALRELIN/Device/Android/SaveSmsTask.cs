/*
 * Saves SMS changes in one request: save tasks for existing threads and messages are merged into a
 * single batch update packet, and other tasks run on their own. When the device answers,
 * OnSaveSmses moves each thread and message from its old id to the new id and gives attachments
 * their part ids. Each batched task is then completed with the shared response and overall result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	internal class SaveSmsTask : AsyncTask
	{
		private SMSManager smsManager;
		private ICollection<IQQueryTask> tasks;
		private Dictionary<int, SmsThread> threadDict;
		private Dictionary<int, SmsItem> smsDict;
		public SaveSmsTask(SMSManager smsManager, ICollection<IQQueryTask> tasks, 
			SyncCompletedHandler completed, object userState) : base(completed, userState) {
				this.smsManager = smsManager;
				this.tasks = tasks;
		}
		protected override bool OnWork(object workUserState) {
			bool result = true;
			// With no tasks nothing is sent, the dictionaries stay null and the task returns true.
			if (tasks.Count > 0) {
				threadDict = new Dictionary<int, SmsThread>();
				smsDict = new Dictionary<int, SmsItem>();
				List<DataSubNode> batchNodes = new List<DataSubNode>();
				IQResponseEventArgs resp;
				foreach (IQQueryTask task in tasks) {
					// Tasks that are not DataItemIQQueryTask run one by one here; data tasks whose
					// item is neither an existing thread nor an existing message are skipped.
					DataItemIQQueryTask dataTask = task as DataItemIQQueryTask;
					if (null != dataTask) {
						SmsThread thread = dataTask.DataItem as SmsThread;
						if (null != thread && thread.ItemExists) {
							// Items are keyed by their current id, which the device echoes back as
							// oldid.
							threadDict[thread.Id] = thread;
							batchNodes.Add(((SmsThreadUpdateQuery)dataTask.Query.Query).thread);
							continue;
						}
						SmsItem item = dataTask.DataItem as SmsItem;
						if (null != item && item.ItemExists) {
							smsDict[item.Id] = item;
							batchNodes.Add(((SmsUpdateQuery)dataTask.Query.Query).sms);
							continue;
						}
					} else {
						ExecuteTask(task);
						continue;
					}
				}//end for each
				// If sending returns no result, the callbacks get this empty response and result
				// stays true.
				resp = new IQResponseEventArgs(IQResponseType.response, userState);
				if (tasks.Count > 0 && batchNodes.Count > 0) {
					Session session = this.smsManager.Device.Session;
					IQPacket packet = new IQPacket(IQPacketType.set, new SmsBatchUpdateQuery(MediaAction.batch, batchNodes.ToArray()));

					IIQAsyncResult iqResult = session.SendIQPacket(packet, OnSaveSmses, null);
					if (null != iqResult) {
						result = WaitTaskDone(iqResult);
						resp = iqResult.Response;
					}
					//call back
					foreach (IQQueryTask task in tasks) {
						DataItemIQQueryTask dataTask = task as DataItemIQQueryTask;
						// Only tasks whose item went into the batch receive the shared response
						// and result.
						if (null != dataTask && (threadDict.ContainsValue(dataTask.DataItem as SmsThread) ||
							smsDict.ContainsValue(dataTask.DataItem as SmsItem))) {
							dataTask.OnIQCompleted(task, resp);						
							dataTask.FireCompleted(result);
						}
					}//end for each
				}
			}
			return result;
		}
		private void OnSaveSmses(object sender, IQResponseEventArgs e) {
			if (e.State == IQResponseType.response) {
				SmsBatchResponse respObj = e.GetResponse<SmsBatchResponse>();
				if (null != respObj.thread) {
					foreach (SmsThreadResponse.SmsThreadNode node in respObj.thread) {
						SmsThread thread;
						if (threadDict.TryGetValue(node.oldid, out thread)) {
							thread.RemapId(node.oldid, node.id);
						}					
					}
				}
				if (null != respObj.sms) {
					foreach (SmsResponse.SmsNode node in respObj.sms) {
						SmsItem item;
						if (smsDict.TryGetValue(node.oldid, out item)) {
							item.RemapId(node.oldid, node.id);
							if (node.parts != null && node.parts.Length > 0 &&
								item.Attachments != null) {
								// Parts map to attachments by position and extra parts are
								// ignored: 3 parts and 2 attachments update attachments 0 and 1.
								for (int i = 0; i < node.parts.Length; i++) {
									if (i < item.Attachments.Count) {
										SmsResponse.part part = node.parts[i];
										Attachment attachment = (Attachment)item.Attachments[i];
										attachment.Id = part.id;
										attachment.AcceptChanges();
									}
								}
							}
						}					
					}
				}
			}
		}
	}
}
