/*
 * Counts the text messages on a device for the transfer statistics list, using the SMS thread
 * collection as the item's manager. If that collection offers its own statistics, the count comes
 * from its stat item. Otherwise each thread whose messages are not yet loaded is loaded in turn,
 * blocking, and then the device's SMS total is read.
 */
using System;
using MonoMac.Foundation;
using System.Collections.Generic;
using ZALRELIN.Configuration.MT;
using System.Collections;
using ZALRELIN.Device;


namespace MobileTrans
{
	public class SmsStatisticsItem : TransferStatisticsItem
	{
		public SmsStatisticsItem(MobileTrans.UI.Transface ptransUI):base(ptransUI)
		{
			Title = "Text messages";
		}
		
		public override DeviceCapacitabilities ItemCapacity{
			get{return DeviceCapacitabilities.ReadSms;}
		} 

		public override IMobileReadSync ItemManager {
			get {
				if(device != null && device.SmsManager != null)
				{
					return device.SmsManager.Threads;
				} 
				return null;
			} 
		}
		
		public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
		{
			base.LoadStat(sourceDevice, forceReload);
			// A device without an SMS manager has nothing to load, so the item finishes right away
			// with its current count.
			if(sourceDevice.SmsManager != null)
			{
				if (LoadSourceStat(forceReload) == false)
				{
					ItemUpdateState = UpdateState.Loaded;
					OnFinishedLoad();
				}
			}else
			{
				ItemUpdateState = UpdateState.Loaded;
				OnFinishedLoad();
			}
		}
		
		
		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			if(device == null)
			{
				return;
			}
			
			var smsThreadStat= device.SmsManager.Threads as IMobileStatistics;
			if(smsThreadStat == null)
			{
				// Copying the threads into an array makes the loop run over a snapshot of the
				// collection.
				ISmsThread[] archives = new ISmsThread[((ICollection)device.SmsManager.Threads).Count]; 
				((ICollection)device.SmsManager.Threads).CopyTo(archives, 0); 
				foreach (ISmsThread thread in archives) 
				{
					if(thread.Items.SyncState == ZALRELIN.Device.SyncState.NotLoad || thread.Items.SyncState == ZALRELIN.Device.SyncState.ContentLoaded)
					{
						var task = thread.Items.Load(null,null);
						if(task != null)
						{
							// Storing the running task lets CancelTask stop it while this thread
							// waits on it.
							loadTask = task;
							task.WaitDone();
							loadTask = null;
							
							// LoadStat may switch the item to another device, or to none, during
							// the wait. A null device ends the pass without setting a count.
							if(device == null){
								return;
							}
						}
					}
				}
			}
			
			if(smsThreadStat != null)
			{
				TotalCount = smsThreadStat.StatItem.Count;
			}
			else{
				TotalCount = device.SmsManager.SMSCount;
			}
			
			base.OnStatLoad(sourceManager);
			Console.WriteLine("OnStatLoad Sms count {0} +++++", TotalCount);
			OnFinishedLoad();
		}
		
		
	}
}
