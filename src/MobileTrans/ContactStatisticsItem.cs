/*
 * Counts the contacts on a device for the transfer statistics list, using TransferStatisticsItem's
 * load cycle: LoadStat binds the device and calls LoadSourceStat, which either calls OnStatLoad at
 * once from data already loaded or starts a load whose completion calls it later.
 */
using System;
using MonoMac.Foundation;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device;

namespace MobileTrans
{
	public class ContactStatisticsItem : TransferStatisticsItem
	{
		public ContactStatisticsItem(MobileTrans.UI.Transface ptransUI):base(ptransUI)
		{
			Title = "Contacts";
		}
		
		public override DeviceCapacitabilities ItemCapacity{
			get{return DeviceCapacitabilities.ReadContacts;}
		} 
		
		public override IMobileReadSync ItemManager {
			get {
				if(device != null)
				{
					return device.ContactManager;
				}
				return null;
			} 
		}
		
		public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
		{
			base.LoadStat(sourceDevice, forceReload);

			// False means the item can't be loaded here, so it is marked Loaded with its current
			// count. The explicit OnFinishedLoad still raises itemLoaded when the state was
			// already Loaded, because the setter only notifies on a change.
			if (LoadSourceStat(forceReload) == false)
			{
				ItemUpdateState = UpdateState.Loaded;
				OnFinishedLoad();
			}
		}
		
		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			// The bound device's own contact manager takes priority over the passed manager. Any
			// exception while counting leaves TotalCount at 0.
			try
			{
				if (device != null)
				{
					TotalCount = device.ContactManager.Contacts.Count;
				}
				else if (sourceManager != null)
				{
					IContactManager contactManager = sourceManager as IContactManager;
					TotalCount = contactManager.Contacts.Count;
				}
			}catch(Exception)
			{
				TotalCount = 0;
			}
			
			base.OnStatLoad(sourceManager);
			Console.WriteLine("OnStatLoad Contact count {0} +++++", TotalCount);
			OnFinishedLoad();
		}
		
	}
}
