/*
 * Holds one manager's ringtones and adds new ones under generated paths and ids. A bare file name
 * is placed in the ringtone folder under the device's transfer root. A name that already has a
 * directory is kept, with invalid path characters replaced by '_'. TotalSize sums the sizes of all
 * items.
 */
namespace ZALRELIN.Device.Android
{
	using System;
	using ZALRELIN.Common;
	using ZALRELIN.Conversion;
	using ZALRELIN.Device;
	using ZALRELIN.Localization;

	class RingtoneList : ObjectKeyMediaList<Ringtone, IRingtone>, IRingtoneList
	{
		private RingtoneManager owner;
		private long maxId = 0;

		internal RingtoneList(RingtoneManager owner)
		{
			this.owner = owner;
		}

		public IRingtone Add(string destFileName)
		{
			return Add(destFileName, MediaCategoryType.Ringtone);
		}

		public IRingtone Add(string destFileName, MediaCategoryType category)
		{
            string fullName;
            // Example: "song.mp3" has no directory part, so its invalid file-name characters are
            // cleaned and it becomes <transfer root>/Ringtones/song.mp3.
            if (String.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
            {
                fullName = UnixPath.Combine(owner.Device.SDCardRootTransfer, UnixPath.Combine(RingtoneManager.ringTonesFolder, PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            }
            else
            {
                fullName = PathUtils.ReplacePathInvalidChars(destFileName, '_');
            }
            // Ids come from a counter that starts at zero for each list and is raised past the
            // loaded ids, so the first item added to an empty list gets 1.
            foreach (Ringtone loaded in this) maxId = Math.Max(maxId, Convert.ToInt64(loaded.Id));
            Ringtone ringtone = new Ringtone(owner, ++maxId, fullName, category);
            this.Add(ringtone);
            return ringtone;
		}

		private Ringtone Find(string uid)
		{
			if (!string.IsNullOrEmpty(uid))
			{
				foreach (Ringtone ringtone in this)
				{
					// Matches when the given uid contains the item's stored source UID, so a
					// longer uid that embeds it also matches. Items without a source UID are
					// skipped, and a null or empty uid finds nothing.
					if (!String.IsNullOrEmpty(ringtone.SrcUID) && uid.Contains(ringtone.SrcUID))
					{
						return ringtone;
					}
				}
			}
			return null;
		}

        public long TotalSize
        {
            get
            {
                long total = 0;
                foreach (var MediaItem in this)
                {
                    total += MediaItem.Size;
                }
                return total;
            }
        }
    }
}
