/*
 * A reminder list keyed by object that keeps only its owning manager.
 */
using ZALRELIN;

namespace ZALRELIN.Device.Android
{
	internal class ReminderList : ObjectKeyDataItemList<IReminder>, IReminderList
	{
		private ReminderManager owner;
		public ReminderList(ReminderManager owner) {
			this.owner = owner;
		}
	}
}
