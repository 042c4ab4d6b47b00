/*
 * Holds the recordings of a backup device and creates new recording entries with a target path and
 * a fresh id; TotalSize adds up the sizes of all entries.
 */
using System;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
	internal class RecordingList : ObjectKeyMediaList<RecordingMedia, IRecordingMedia>, IRecordingList
	{
		private const string recordingsFolder = "Recordings";
		private long maxId;
		private RecordingManager owner;
		internal RecordingList(RecordingManager owner)
		{
			this.owner = owner;
		}

		#region IRecordingList Members
		public IRecordingMedia Add(string destFileName)
		{
			return Add(destFileName, MediaCategoryType.Recording);
		}

		public IRecordingMedia Add(string destFileName, MediaCategoryType category)
		{
			string fullFileName;
			// A bare file name goes under the Recordings folder of the card root, with invalid
			// file name characters replaced; for example, "memo.m4a" becomes Recordings/memo.m4a
			// beneath that root. A name that has a directory keeps its path, with invalid path
			// characters replaced by '_'.
			if(String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
			{
				fullFileName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(recordingsFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
			}
			else
			{
				fullFileName = PathUtils.ReplacePathInvalidChars(destFileName, '_');
			}
			
			// Ids continue above the highest id in the list, so new ids do not repeat those of
			// loaded entries. The entry is created with the given category.
			foreach (RecordingMedia loaded in this) maxId = Math.Max(maxId, loaded.Record.Id);
			RecordingMedia media = new RecordingMedia(owner, ++maxId, fullFileName, category);
			this.Add(media);
			return media;
		}
		#endregion

		#region IRecordingList Members
		public long TotalSize
		{
			get
			{
				// An empty list gives a total of 0.
				long size = 0;
				foreach(IRecordingMedia media in this)
				{
					size += media.Size;
				}
				return size;
			}
		}
		#endregion

	}
}
