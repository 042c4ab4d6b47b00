/*
 * Wraps a voicemail record as playable audio media in the voicemail category, owned by a voicemail
 * manager that supplies the device's file manager. The loading constructor adopts an existing
 * record. The other constructor fills a new record from the caller's number, time, duration and
 * state, and uses the number as the initial display name.
 */
namespace ZALRELIN.Device.Android
{
	using Protocols;
	using Protocols.Packets;
	using Serialization;
	using System;
	using ZALRELIN.Device;
	using ZALRELIN.Conversion;
	using ZALRELIN.Common;

	/// <summary>
	/// Voicemails
	/// </summary>
	class Voicemail : PlayableMedia<VoicemailRecord>, IVoicemail
	{
		private VoicemailManager owner;

		/// <summary>
		/// new Voicemail
		/// </summary>
        public Voicemail(VoicemailManager owner, VoicemailRecord voicemail)
		{
			this.owner = owner;
			this.Record = voicemail;
		}

		/// <summary>
		/// new Voicemail
		/// </summary>
        public Voicemail(VoicemailManager owner, string fileName, string number, DateTime time, double duration, VoicemailState state)
            : base(fileName, MediaCategoryType.VoiceMail)
		{
			this.owner = owner;
            this.Record.Number = number;
            this.Record.Name = number;
            this.Record.AddedTime = time;
            this.Record.Duration = duration;
            this.Record.State = state;
            this.MediaType = MediaType.Audio;
		}

        protected override void Load(MediaScanResponse.MediaNode node)
        {
            // A zero id in a scan result is treated as absent, so an id the item already holds is
            // not overwritten by it.
            if (node.id != 0)
            {
                this.Id = node.id;
            }
        }

		public override FileManager FileManager
		{
			get { return owner.Device.FileManager; }
		}

		public string Name
		{
			get
			{
				return this.Record.Name;
			}
			set
			{
				this.Record.Name = value;
			}
		}

		public string Number
		{
			get
			{
				return this.Record.Number;
			}
			set
			{
                this.Record.Number = value;
			}
		}

		public VoicemailState State
		{
			get
			{
                return this.Record.State;
			}
			set
			{
                this.Record.State = value;
			}
		}
	}
}
