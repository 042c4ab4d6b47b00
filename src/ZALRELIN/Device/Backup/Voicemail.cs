/*
 * Represents one voicemail as playable audio whose number, name, state, duration and times live in
 * its VoicemailRecord, so they are saved with the record. Assign copies these fields from another
 * IVoicemail after the base copy.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	internal class Voicemail
		: PlayableMedia<VoicemailRecord>, IVoicemail
	{
        private VoicemailManager owner;

		public Voicemail(VoicemailManager owner, VoicemailRecord record)
            : base(record)
        {
            this.owner = owner;
			// Title is filled from the stored name, so the displayed title matches it.
			this.Record.Title = record.Name;
        }

        public Voicemail(VoicemailManager owner, string fileName, string number, DateTime time, double duration, VoicemailState state)
            : base(fileName, MediaCategoryType.VoiceMail)
        {
            this.owner = owner;

            this.Record.Number = number;

			// A new voicemail uses the caller's number as its number, name and title.
			this.Record.Name = number;

            this.Record.Title = number;

            this.Record.AddedTime = time;

            this.Record.Duration = duration;

            this.Record.State = state;

            this.MediaType = MediaType.Audio;
        }

        public override void Assign(object source)
        {
            base.Assign(source);
            // Sources that are not an IVoicemail get only the base copy.
            IVoicemail src = source as IVoicemail;
            if (src != null)
            {
                this.Number = src.Number;
                this.Name = src.Name;
                this.State = src.State;
                this.Duration = src.Duration;
                this.AddedTime = src.AddedTime;
                this.ModifiedTime = src.ModifiedTime;
            }
        }

        /// <summary>
        /// The file manager comes from the owning manager's device.
        /// </summary>
        public override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }

        #region IVoicemail Members

        public string Name
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public VoicemailState State
        {
            get { return Record.State; }
            set { Record.State = value; }
        }
        #endregion
	}
}
