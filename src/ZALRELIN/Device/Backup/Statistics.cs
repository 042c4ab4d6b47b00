/*
 * Keeps the statistics of one device, one StatItem for each kind of content, and exposes them
 * through IStatItem getters. The items are created once and not reassigned in this class, so a
 * caller holding one sees later updates and resets in place. Reset is the only member here that
 * changes SyncState or SyncVersion: it bumps the version, returns the state to Empty and puts each
 * listed item back to unknown counts. Load performs no work of its own.
 */
using System;

using ElvoVex.Device;
using ElvoVex.Interface.Device.IO;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// Statistics
	/// </summary>
	internal class Statistics : IDataStatistics
	{
	    private readonly IMobileDevice device;

		private SyncState syncState = SyncState.Empty;
		private int syncVersion = 0;

		#region Field
		/// <summary>
		/// Every item starts with count and size -1 and IsDirtied true, from the parameterless
		/// StatItem constructor.
		/// </summary>
		private StatItem contacts = new StatItem();
		private StatItem sms = new StatItem();
		private StatItem renvatec = new StatItem();
		private StatItem photos = new StatItem();
		private StatItem musics = new StatItem();
		private StatItem movies = new StatItem();
		private StatItem apps = new StatItem();
        private StatItem calllog = new StatItem();
        private StatItem events = new StatItem();
		private StatItem medias = new StatItem();
		private StatItem playlists = new StatItem();
		private StatItem books = new StatItem();
		private StatItem msg = new StatItem();
		private StatItem cameras = new StatItem();
		private StatItem reminders = new StatItem();
		private StatItem notes = new StatItem();
		private StatItem bookmarks = new StatItem();
		private StatItem recordings = new StatItem();
		private StatItem ringtones = new StatItem();
		private StatItem voicemails = new StatItem();
		private StatItem appVideos = new StatItem();
		private StatItem appPhotos = new StatItem();
		private StatItem appDocuments = new StatItem();
		private StatItem appdatas = new StatItem();
		private StatItem userData = new StatItem();
		private StatItem picture = new StatItem();



		#endregion
		internal Statistics( IMobileDevice device) {
			this.device = device;
		}

		internal void Reset()
		{
			// Bumping the version lets holders of an earlier SyncVersion detect that the
			// statistics were discarded.
			++syncVersion;
			syncState = SyncState.Empty;
			// Each StatItem.Reset sets count and size back to -1 and IsDirtied to true, but leaves
			// its statState as it was.
			contacts.Reset();
			sms.Reset();
			renvatec.Reset();
			msg.Reset();
			photos.Reset();
			movies.Reset();
			musics.Reset();
			apps.Reset();
		    events.Reset();
		    calllog.Reset();
			medias.Reset();
			playlists.Reset();
			cameras.Reset();
			reminders.Reset();
			notes.Reset();
			bookmarks.Reset();
			recordings.Reset();
			ringtones.Reset();
			voicemails.Reset();
			appVideos.Reset();
			appPhotos.Reset();
			appDocuments.Reset();
			appdatas.Reset();
			userData.Reset();
			picture.Reset();
		}

		#region IMobileItemList Method
		public IAsyncTask Load( SyncCompletedHandler callback, Object userState ) {
			// No device query happens here; the returned DummyAsyncTask is built with false, where
			// the already-Completed paths of the list classes pass true.
			return new DummyAsyncTask( false, callback, userState );
		}
		#endregion

		#region IMobileSync

		/// <summary>
		/// Read-only: outside code cannot move this state, and nothing in this class sets it to
		/// Completed.
		/// </summary>
		public SyncState SyncState {
			get {
				return syncState;
			}
		}

		public int SyncVersion
		{
			get {
				return syncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get {
				return MobileSyncSupports.Read;
			}
		}
		#endregion


		#region IDataStatistics
		public IStatItem Contacts {
			get { return contacts; }
		}
		public IStatItem Sms {
			get { return sms; }
		}
		public IStatItem RENVATEC {
			get { return renvatec; }
		}
		public IStatItem Msg {
			get { return msg; }
		}
		public IStatItem AppInfo {
			get { return apps; }
		}
		public IStatItem Photos {
			get { return photos; }
		}
		public IStatItem Musics {
			get { return musics; }
		}
		public IStatItem Movies {
			get { return movies; }
		}

	    public IStatItem Calllog
	    {
            get { return calllog; }
	    }

        public IStatItem Events
	    {
            get { return events; }
	    }

        public IStatItem Playlists
		{
			get { return playlists; }
		}
		public IStatItem Medias
		{
			get { return medias; }
		}
		public IStatItem Books {
			get { return books; }
		}
		public IStatItem Cameras
		{
			get { return cameras; }
		}
		public IStatItem Reminders
		{
			get { return reminders; }
		}
		public IStatItem Notes
		{
			get { return notes; }
		}
		public IStatItem Bookmarks
		{
			get { return bookmarks; }
		}
		public IStatItem Recordings
		{
			get { return recordings; }
		}
		public IStatItem Ringtones
		{
			get { return ringtones; }
		}
		public IStatItem Voicemails
		{
			get { return voicemails; }
		}
		public IStatItem UserData
		{
			get { return userData; }
		}
		public IStatItem Pictures
		{
			get { return picture; }
		}
		#endregion


	} // End Of Class
} // End Of Namespace
