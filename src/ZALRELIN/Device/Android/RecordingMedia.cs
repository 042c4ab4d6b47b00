/*
 * Represents one recording, built either from a record read from the saved list or from a new id,
 * path and category; when saved in the deleted state it first deletes the file at LocalPath
 * through the device's file manager.
 */
using System.IO;
using ZALRELIN;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
	internal class RecordingMedia : PlayableMedia<RecordingMediaRecord>, IRecordingMedia
	{
		private RecordingManager owner;
		public RecordingMedia(RecordingManager owner, RecordingMediaRecord record) {
			this.owner = owner;
			this.Record = record;
			// The storage medium is derived from the device's storage list and this item's Path,
			// read after Record is assigned.
			this.StoreMedium = AndroidUtils.GetStoreMedium(owner.Device.StorageInfos,
				this.Path);
		}
		public RecordingMedia(RecordingManager owner, long id, string fullName, 
			MediaCategoryType category) : base(fullName, category) {
			this.owner = owner;
			Id = id;
			MediaType = MediaType.Recording;
			this.StoreMedium = AndroidUtils.GetStoreMedium(owner.Device.StorageInfos,
				this.Path);
		}

		public override void Assign(object source)
		{
			base.Assign(source);
		}

		protected override bool OnSaveWork(AsyncTask task, object userState) {
			if (ItemState == DataItemState.Deleted) {
				string localPath = LocalPath;
				if (!string.IsNullOrEmpty(localPath)) {
					FileManager.Delete(localPath);
				}
			}
			return base.OnSaveWork(task, userState);
		}

		#region implemention of base class
		public override FileManager FileManager {
			get { return owner.Device.FileManager; }
		}
		#endregion
	}
}
