/*
 * Keeps the device's voicemail list in a property-list file at the transfer root and mirrors it
 * into a music playlist. Loading rebuilds the list from that file, drops entries whose file is
 * missing, and tracks the highest id seen. New items are numbered from that counter. Saving writes
 * the records, then rebuilds the voicemail playlist from the items' ids and saves it.
 */
namespace ZALRELIN.Device.Android
{
	using Serialization;
	using System;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Backup;

	/// <summary>
	/// Voicemails
	/// </summary>
	class VoicemailList : ReadWriteSyncItemList<Voicemail, IVoicemail>, IVoicemailList
	{
		private const string VoicemailListName = "Voicemails.list";
		private VoicemailManager owner;
		private long maxId = 0;

		public VoicemailList(VoicemailManager owner)
		{
			this.owner = owner;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			VoicemailContent content = new VoicemailContent();
			content.Voicemails = base.GetRecords<VoicemailRecord>();
            bool result = this.owner.Device.FileManager.SavePList(VoicemailListFilePath, content);
			if (result)
			{
				base.AcceptChanges();
			}
			
			// The playlist is rebuilt even when the plist write fails; the return value reflects
			// only that write.
			task.ExecuteTask(owner.Device.MusicManager.Playlists.Load(SyncLoadKind.ResetDirty));
			IPlaylist vp = owner.Device.MusicManager.Playlists.CheckAdd(VoicemailManager.VoicemailPlaylistName);
			// The playlist is emptied and refilled, so it holds exactly the ids of the current
			// voicemails, converted to int. Items without an id are left out.
			vp.Items.Clear();
			foreach (IVoicemail voicemail in this)
			{
				if (voicemail.Id != null)
                {
                    vp.Items.Add(Convert.ToInt32(voicemail.Id));
                }                
			}
			task.ExecuteTask(vp.Save(null, null));
			return result;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			base.ListClear();
            VoicemailContent content = this.owner.Device.FileManager.LoadPList<VoicemailContent>(VoicemailListFilePath);
			if (content != null)
			{
				if (content.Voicemails != null)
				{
					foreach (var record in content.Voicemails)
					{
                        if (owner.Device.FileManager.Exists(record.Path))
                        {
                            Voicemail voicemail = new Voicemail(owner, record);
                            if (voicemail.Id != null)
                            {
                                // maxId only ever grows, so ids handed out after a reload stay
                                // above every id loaded.
                                maxId = Math.Max(maxId, Convert.ToInt64(voicemail.Id));
                            }
                            base.ListAdd(voicemail);
                            voicemail.AcceptChanges();
                        }
					}
				}
				// A missing list file is not an error; the list just stays empty.
				return true;
			}
			else
			{
				return true;
			}
		}

        public IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state)
		{
            long id = ++maxId;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName =  UnixPath.CombineExtension(number.ToString(), UnixPath.GetExtensionWithoutDot(fileName));
            }
            string fullName = UnixPath.Combine(owner.VoicemailFilePath, fileName);
            Voicemail voicemail = new Voicemail(owner, fullName, number, time, duration, state);
            voicemail.Id = ++maxId;
            this.Add(voicemail);
            return voicemail;
		}

        /// <summary>
        /// Ids are compared with object.Equals, so the id passed must have the same runtime type as
        /// the stored one; for example, a long 5 does not match an int 5.
        /// </summary>
        public IVoicemail Find(object id)
		{
			foreach (var voicemail in this)
			{
				if (object.Equals(voicemail.Id, id))
				{
					return voicemail;
				}
			}
			return null;
		}

        private string VoicemailListFilePath
        {
            get
            {
                return UnixPath.Combine(owner.Device.SDCardRootTransfer, VoicemailListName);
            }
        }

        public override MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }
	}
}
