/*
 * Holds one installed-app entry with package id, display name and version in an AppListItemRecord.
 * Only the name can change after creation. Saving a single entry returns a DummyAsyncTask built
 * with false and does not write anything.
 */
namespace ZALRELIN.Device.Android
{
	using System;
	using ZALRELIN.Device.Android.Serialization;
	class AppListItem : DataItem<AppListItemRecord>, IAppListItem
	{
		private AppListManager owner;

		#region Constructors

		public AppListItem(AppListManager owner, AppListItemRecord record)
			: base(record)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Builds a new entry field by field; the record constructor instead wraps an existing
		/// record.
		/// </summary>
		public AppListItem(AppListManager owner, string id, string name, string version)
		{
			this.owner = owner;
			Record.Id = id;
			Record.Name = name;
			Record.Version = version;
		}

		#endregion 
		#region IAppListItem Members

		public string Id
		{
			get { return this.Record.Id; }
		}
		public string Name
		{
			get
			{
				return this.Record.Name;
			}
			set
			{
				Record.Name = value;
			}
		}

		public string Version
		{
			get
			{
				return this.Record.Version;
			}
		}

		#endregion

		#region IDataItem Members


		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}
		#endregion
	}
}
