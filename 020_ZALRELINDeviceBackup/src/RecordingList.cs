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
			// A bare file name is placed under the card's Recordings folder; a name that already
			// has a directory is kept as given, with invalid characters replaced in both cases.
			if(String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
			{
				fullFileName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(recordingsFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
			}
			else
			{
				fullFileName = PathUtils.ReplaceFileNameInvalidChars(destFileName);
			}
			
			// Ids come from a counter that starts at zero and is never raised by loading, so new
			// ids may repeat those of loaded entries. The category argument is not passed on;
			// every entry is created as a recording.
			RecordingMedia media = new RecordingMedia(owner, ++maxId, fullFileName, MediaCategoryType.Recording);
			this.Add(media);
			return media;
		}
		#endregion

		#region IRecordingList Members
		public long TotalSize
		{
			get
			{
				long size = 0;
				// Sums the sizes of every entry; an empty list gives 0.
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
