/*
 * Wraps a ringtone record as playable audio media owned by a ringtone manager, through which it
 * reaches the device's file manager and storage list. One constructor adopts a loaded record, and
 * the other builds a new item from an id, a full path and a category.
 */
namespace ZALRELIN.Device.Android
{
	using Serialization;
	using System;
	using ZALRELIN.Device;

	/// <summary>
	/// Ringtone
	/// </summary>
	class Ringtone : PlayableMedia<RingtoneRecord>, IRingtone
	{
		private RingtoneManager owner;
		private string srcUID;

		public Ringtone(RingtoneManager owner, RingtoneRecord record)
		{
			this.owner = owner;
			this.Record = record;
			// Path is read from the record assigned just above, so the storage medium can only be
			// looked up after Record is set.
			this.StoreMedium = AndroidUtils.GetStoreMedium(owner.Device.StorageInfos, Path);
		}

		public Ringtone(RingtoneManager owner, long id, string fullName, MediaCategoryType category)
			: base(fullName, category)
		{
			this.owner = owner;
			this.Id = id;
			this.MediaType = MediaType.Audio;
			this.StoreMedium = AndroidUtils.GetStoreMedium(owner.Device.StorageInfos, Path);
		}

		public override void Assign(object source)
		{
			base.Assign(source);
			IRingtone ringtone = source as IRingtone;
			if (ringtone != null)
			{
				this.Record.Type = ringtone.Type;
			}
			// Keeps the source item's UID, which the list's Find matches against when looking up a
			// ringtone by uid.
			IStringUIDKeyDataItem uidItem = source as IStringUIDKeyDataItem;
			if (uidItem != null)
			{
				this.srcUID = uidItem.UID;
			}
		}

		public override FileManager FileManager
		{
			get { return owner.Device.FileManager; }
		}

		public RingtoneType Type
		{
			get
			{
				return this.Record.Type;
			}
			set
			{
				this.Record.Type = value;
			}
		}

		public string SrcUID
		{
			get
			{
				return this.srcUID;
			}
		}
	}
}
