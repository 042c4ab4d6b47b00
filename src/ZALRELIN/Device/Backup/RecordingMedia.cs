/*
 * Represents one audio recording, built either from a stored record or from a new id, file path
 * and category. It reaches the device's file manager through its RecordingManager.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	internal class RecordingMedia
		: PlayableMedia<RecordingMediaRecord>, IRecordingMedia
	{
		private RecordingManager owner;
		public RecordingMedia(RecordingManager owner, RecordingMediaRecord record)
		{
			this.owner = owner;
			this.Record = record;
			// The store medium is looked up from the device's storage information by the item's
			// Path, after Record has been set.
			this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
		}

		public RecordingMedia(RecordingManager owner, long id, string fullName, MediaCategoryType category)
			: base(fullName, category)
		{
			this.owner = owner;
			this.Id = id;
			this.MediaType = MediaType.Audio;
			this.StoreMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
		}

		public override void Assign(object source)
		{
			base.Assign(source);
		}

		public override FileManager FileManager
		{
			get { return owner.Device.FileManager; }
		}
	}
}
