/*
 * Holds the recordings of one RecordingManager, builds new entries with fresh ids and device
 * paths, and sums their sizes for statistics.
 */
using System;
using ZALRELIN;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Android
{
	internal class RecordingList : ObjectKeyMediaList<RecordingMedia, IRecordingMedia>, IRecordingList
	{
		private RecordingManager owner;
		private long maxId;
		internal RecordingList(RecordingManager owner)
		{
			this.owner = owner;
		}

		#region IRecordingList Members
		public IRecordingMedia Add(string destFileName) {
			return this.Add(destFileName, MediaCategoryType.Sound);
		}
		public IRecordingMedia Add(string destFileName, MediaCategoryType category) {
			string fullName;
			// A bare file name goes under the owner's recordings folder with invalid name
			// characters replaced; a path with a directory is kept, with invalid path characters
			// turned into spaces.
			if (String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName))) {
				fullName = UnixPath.Combine(this.owner.RecordingsFilePath, 
					UnixPath.ReplaceFileNameInvalidChars(destFileName)); 
			} else {
				fullName = UnixPath.ReplacePathInvalidChars(destFileName, ' ');
			}
			// Ids count up from the highest one given out or loaded in this list and are never
			// reused while the list exists.
			foreach (RecordingMedia loaded in this) this.maxId = Math.Max(this.maxId, Convert.ToInt64(loaded.Id));
			// With loaded ids 3 and 7 and none handed out yet, the new item gets 8.
			RecordingMedia item = new RecordingMedia(this.owner, ++this.maxId, 
				fullName, category);
			this.Add(item);
			return item;
		}

		#endregion

		#region IMobileStatistics Members

		public long TotalSize {
			get {
				long size = 0;
				foreach (IRecordingMedia recording in this) {
					size += recording.Size;
				}
				return size;
			}
		}

		#endregion
	}
}
