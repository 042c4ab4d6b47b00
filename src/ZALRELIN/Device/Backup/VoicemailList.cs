/*
 * Keeps the voicemails of a backup device, loaded from and saved to the plist file
 * Voicemails.list, with changes accepted only after a successful write. Loading tracks the largest
 * id in maxId, and Add uses that counter both for the new audio file name under the Voicemails
 * folder and for the item's id. Find looks items up by id.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	internal class VoicemailList
		: ReadWriteSyncItemList<Voicemail, IVoicemail>, IVoicemailList
	{
		const string VoicemailListName = "Voicemails.list";
		private VoicemailManager owner;
        private long maxId;

		public VoicemailList(VoicemailManager owner)
		{
			this.owner = owner;
		}
        
        protected override bool OnSave(AsyncTask task, object userState)
        {
            VoicemailContent content = new VoicemailContent();
            content.Voicemails = this.GetRecords<VoicemailRecord>();

            bool isSuccess = owner.Device.FileManager.SavePList(VoicemailListName, content);
            if (isSuccess)
            {
                this.AcceptChanges();
            }
            return isSuccess;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            VoicemailContent content = owner.Device.FileManager.LoadPList<VoicemailContent>(VoicemailListName);
            if (content != null)
            {
                // Both the content and its list may be null; either case yields an empty list and
                // a successful load.
                if(content.Voicemails != null)
                {
					foreach (VoicemailRecord record in content.Voicemails)
					{
						Voicemail voicemail = new Voicemail(owner, record);
						this.ListAdd(voicemail);
						voicemail.AcceptChanges();
						// The id is converted to a long so it can be compared with the counter.
						this.maxId = Math.Max(this.maxId, Convert.ToInt64(voicemail.Id));
					}
                }
                return true;
            }
            return true;
        }

        #region IVoicemailList Members
        public IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state)
        {
            long fileId = ++this.maxId;
            // The caller's file name is replaced by the counter value, keeping its extension; for
            // example, fileId 5 and "msg.amr" give "5.amr", placed in Voicemails under the card
            // root.
            fileName = UnixPath.CombineExtension(fileId.ToString(), UnixPath.GetExtensionWithoutDot(fileName));
            string fullFileName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, "Voicemails", fileName);
            Voicemail voicemail = new Voicemail(owner, fullFileName, number, time, duration, state);
            voicemail.Id = ++this.maxId;
            this.Add(voicemail);
            return voicemail;
        }

        public IVoicemail Find(object id)
        {
    
            foreach (IVoicemail voicemail in this)
            {
                // object.Equals compares using the stored id's own Equals, so a boxed int 6 does
                // not match a boxed long 6; the id passed in must have the same type as the stored
                // one.
                if (object.Equals(voicemail.Id, id))
                    return voicemail;
            }
            return null;
        }
        #endregion
    }
}
