/*
 * Holds item counts and byte sizes for each data category of a connected Android phone and exposes
 * them through IDataStatistics. Load sends a statistics request on the device session through
 * OthersOperator, and OnLoadStatistics fills the categories from the reply. SyncVersion rises on
 * Reset, on MarkDirty and on each successful load, so readers can compare versions to spot new
 * figures; SyncState records whether the last step reset, dirtied, loaded or failed. The device's
 * session must already exist when the constructor runs, because the constructor registers a
 * handler with that session's packet dispatcher.
 */
using System.Xml;
using MediaDevice = ZALRELIN.Device;
using Protocols = ZALRELIN.Device.Android.Protocols;
using Packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class Statistics : MediaDevice.IDataStatistics
    {
        /// <summary>
        /// Dispatcher key selecting message bodies whose ns attribute is "statistics"; the
        /// constructor registers OnStaticsChange under it.
        /// </summary>
        const string statisticsHandlerKey = "/msg/body[@ns='statistics']";

        AndroidDevice device;

        /// <summary>
        /// Result of the latest Reset, MarkDirty or load; the SyncState property reports it.
        /// </summary>
        MediaDevice.SyncState syncState;
        /// <summary>
        /// Incremented on Reset, on MarkDirty and on each successful load, but not on a failed
        /// load.
        /// </summary>
        int syncVersion;
        /// <summary>
        /// Categories the phone reports directly; OnLoadStatistics replaces these objects with new
        /// ones on each successful load.
        /// </summary>
        private StatItem contacts;
        private StatItem sms;
        private StatItem renvatec;
        /// <summary>
        /// Derived from sms and renvatec and updated in place rather than replaced.
        /// </summary>
        private StatItem msg;
        private StatItem photos;
        private StatItem musics;
        private StatItem movies;
        private StatItem apps;
        private StatItem calllog;
        private StatItem events;

        /// <summary>
        /// Sum of musics and movies, updated in place on each load.
        /// </summary>
        private StatItem medias;
        /// <summary>
        /// From here on, this class only creates, resets and dirties the items; the load never
        /// fills them.
        /// </summary>
        private StatItem playlists;
        private StatItem books;
        private StatItem cameras;
        private StatItem reminders;
        private StatItem notes;
        private StatItem bookmarks;
        private StatItem recordings;
        private StatItem ringtones;
        private StatItem voicemails;
        private StatItem appVideos;
        private StatItem appPhotos;
        private StatItem appDocuments;
        private StatItem appdatas;
        private StatItem userData;
        private StatItem picture;

        internal Statistics(AndroidDevice device)
        {
            this.device = device;

            // Every category starts as an empty StatItem, and the load only ever assigns new
            // instances, so the properties never return null.
            this.contacts = new StatItem();
            this.sms = new StatItem();
            this.renvatec = new StatItem();
            this.msg = new StatItem();
            this.photos = new StatItem();
            this.movies = new StatItem();
            this.musics = new StatItem();
            this.apps = new StatItem();
            this.events = new StatItem();
            this.calllog = new StatItem();

            this.medias = new StatItem();
            this.playlists = new StatItem();
            this.books = new StatItem();
            this.cameras = new StatItem();
            this.reminders = new StatItem();
            this.notes = new StatItem();
            this.bookmarks = new StatItem();
            this.recordings = new StatItem();
            this.ringtones = new StatItem();
            this.voicemails = new StatItem();
            this.appVideos = new StatItem();
            this.appPhotos = new StatItem();
            this.appDocuments = new StatItem();
            this.appdatas = new StatItem();
            this.userData = new StatItem();
            this.picture = new StatItem();

            // Message bodies with the statistics namespace that the session receives are routed to
            // OnStaticsChange.
            device.Session.PacketDispatcher.AddHandler(
                statisticsHandlerKey,
                new Protocols.ReceivePacketHandler(OnStaticsChange));
        }

        private void OnStaticsChange(object sender, XmlElement packet)
        {

        }

        internal void Reset()
        {
            // Bumps the version and zeroes every item; each item's own state goes back to None.
            syncVersion++;
            syncState = MediaDevice.SyncState.None;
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
            books.Reset();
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

        internal void MarkDirty()
        {
            // Keeps all figures but marks every item Dirtied, so readers know the numbers may be
            // out of date until the next Load.
            syncVersion++;
            syncState = MediaDevice.SyncState.Dirtied;
            contacts.MarkDirty();
            sms.MarkDirty();
            renvatec.MarkDirty();
            msg.MarkDirty();
            photos.MarkDirty();
            movies.MarkDirty();
            musics.MarkDirty();
            apps.MarkDirty();
            events.MarkDirty();
            calllog.MarkDirty();

            medias.MarkDirty();
            playlists.MarkDirty();
            books.MarkDirty();
            cameras.MarkDirty();
            reminders.MarkDirty();
            notes.MarkDirty();
            bookmarks.MarkDirty();
            recordings.MarkDirty();
            ringtones.MarkDirty();
            voicemails.MarkDirty();
            appVideos.MarkDirty();
            appPhotos.MarkDirty();
            appDocuments.MarkDirty();
            appdatas.MarkDirty();
            userData.MarkDirty();
            picture.MarkDirty();

        }

        #region IStatistics 成员

        public MediaDevice.IAsyncTask Load(MediaDevice.SyncCompletedHandler callback, object userState)
        {
            // The request is asynchronous: OnLoadStatistics runs when the reply arrives, and
            // callback and userState go to OthersOperator along with that handler.
            return Protocols.OthersOperator.GetStatisticsInfo(device.Session,
                new Packets.IQResponseEventHandler(OnLoadStatistics), callback, userState);
        }

        private void OnLoadStatistics(object sender, Packets.IQResponseEventArgs e)
        {
            // Only a response state loads figures; error, timeout or any other state sets Failed
            // and leaves the figures and SyncVersion as they were.
            if (e.State == Packets.IQResponseType.response)
            {
                var payload = e.GetResponse<Packets.StatisticsResponse>();
                // A reply without deviceinfo leaves every item as it was, but the state still
                // becomes Loaded and the version still rises.
                if (payload.deviceinfo != null)
                {
                    // New objects are created here, so an IStatItem a caller fetched earlier keeps
                    // the old figures.
                    this.contacts = new StatItem(payload.deviceinfo.contact);
                    this.sms = new StatItem(payload.deviceinfo.sms);
                    this.renvatec = new StatItem(payload.deviceinfo.renvatec);
                    // Msg is derived rather than reported by the phone. For example, 10 SMS of
                    // 2000 bytes plus 3 RENVATEC of 90000 bytes gives Count 13 and Size 92000.
                    this.msg.Count = sms.Count + renvatec.Count;
                    this.msg.Size = sms.Size + renvatec.Size;
                    this.msg.IsDirtied = false;
                    this.photos = new StatItem(payload.deviceinfo.image);
                    this.movies = new StatItem(payload.deviceinfo.video);
                    this.musics = new StatItem(payload.deviceinfo.audio);
                    this.apps = new StatItem(payload.deviceinfo.allinstalledappinfo);
                    this.events = new StatItem(payload.deviceinfo.events);
                    this.calllog = new StatItem(payload.deviceinfo.calllog);

                    // For example, 40 songs and 5 videos give Medias a Count of 45, and their
                    // sizes add the same way.
                    medias.Count = musics.Count + movies.Count;
                    medias.Size = musics.Size + movies.Size;
                }
                // The version is raised only after all items are filled, so a reader who sees the
                // new version also sees the new figures on the same thread.
                syncVersion++;
                syncState = MediaDevice.SyncState.Loaded;
            }
            else
            {
                syncState = MediaDevice.SyncState.Failed;
            }
        }

        public MediaDevice.SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MediaDevice.MobileSyncSupports SyncSupports
        {
            // Statistics can only be loaded from the phone, never written back.
            get { return MediaDevice.MobileSyncSupports.Load; }
        }

        public MediaDevice.IStatItem Contacts
        {
            get { return contacts; }
        }

        public MediaDevice.IStatItem Sms
        {
            get { return sms; }
        }

        public MediaDevice.IStatItem RENVATEC
        {
            get { return renvatec; }
        }

        public MediaDevice.IStatItem Msg
        {
            get { return msg; }
        }

        public MediaDevice.IStatItem AppInfo
        {
            get { return apps; }
        }

        public MediaDevice.IStatItem Photos
        {
            get { return photos; }
        }

        public MediaDevice.IStatItem Musics
        {
            get { return musics; }
        }

        public MediaDevice.IStatItem Movies
        {
            get { return movies; }
        }

        public MediaDevice.IStatItem Calllog
        {
            get { return calllog; }
        }

        public MediaDevice.IStatItem Events
        {
            get { return events; }
        }

        public MediaDevice.IStatItem Playlists
        {
            get { return playlists; }
        }

        /// <summary>
        /// Figures are combined from Musics and Movies on each load rather than reported by the
        /// phone.
        /// </summary>
        public MediaDevice.IStatItem Medias
        {
            get { return medias; }
        }

        public MediaDevice.IStatItem Books
        {
            get { return books; }
        }

        public MediaDevice.IStatItem Cameras
        {
            get { return cameras; }
        }

        public MediaDevice.IStatItem Reminders
        {
            get { return reminders; }
        }

        public MediaDevice.IStatItem Notes
        {
            get { return notes; }
        }

        public MediaDevice.IStatItem Bookmarks
        {
            get { return bookmarks; }
        }

        public MediaDevice.IStatItem Recordings
        {
            get { return recordings; }
        }

        public MediaDevice.IStatItem Ringtones
        {
            get { return ringtones; }
        }

        public MediaDevice.IStatItem Voicemails
        {
            get { return voicemails; }
        }

        public MediaDevice.IStatItem AppVideos
        {
            get { return appVideos; }
        }

        public MediaDevice.IStatItem AppPhotos
        {
            get { return appPhotos; }
        }

        public MediaDevice.IStatItem AppDocuments
        {
            get { return appDocuments; }
        }

        public MediaDevice.IStatItem AppDatas
        {
            get { return appdatas; }
        }

        public MediaDevice.IStatItem UserData
        {
            get { return userData; }
        }

        public MediaDevice.IStatItem Pictures
        {
            get { return picture; }
        }

        #endregion
    }

    /// <summary>
    /// Figures for one category: item count, total bytes, bytes under the sd path and under the
    /// sdext path, plus a sync state.
    /// </summary>
    class StatItem : MediaDevice.IStatItem, MediaDevice.IStatItemEx
    {
        private long size;
        private int count;
        private long sdPathSize;
        private long sdextPathSize;
        private MediaDevice.SyncState syncState;

        public StatItem()
        {
        }

        /// <summary>
        /// node.length becomes Count; node must not be null.
        /// </summary>
        public StatItem(Packets.StatisticsResponse.StatNode node)
        {
            this.count = node.length;
            this.size = node.size;
            this.sdPathSize = node.sdPathSize;
            this.sdextPathSize = node.sdextPathSize;
        }

        /// <summary>
        /// Sets only count and size; the SD sizes stay at zero.
        /// </summary>
        public StatItem(int count, long size)
        {
            this.count = count;
            this.size = size;
        }

        /// <summary>
        /// Zeroes all figures and sets the state to None.
        /// </summary>
        public void Reset()
        {
            this.count = 0;
            this.size = 0;
            this.sdPathSize = 0;
            this.sdextPathSize = 0;
            this.syncState = MediaDevice.SyncState.None;
        }

        /// <summary>
        /// Changes only the state; the figures stay as they were.
        /// </summary>
        public void MarkDirty()
        {
            syncState = MediaDevice.SyncState.Dirtied;
        }

        #region IStatItemEx 成员

        public long Size
        {
            set { this.size = value; }
            get { return this.size; }
        }

        public int Count
        {
            set { this.count = value; }
            get { return this.count; }
        }

        public long SDSize
        {
            set { this.sdPathSize = value; }
            get { return this.sdPathSize; }
        }

        public long SDExtSize
        {
            set { this.sdextPathSize = value; }
            get { return this.sdextPathSize; }
        }

        public MediaDevice.SyncState SyncState
        {
            get { return syncState; }
            set { this.syncState = value; }
        }

        /// <summary>
        /// True for every state except Loaded, including None and Dirtied. Setting true stores
        /// None, not Dirtied, and setting false stores Loaded, so SyncState reads None right after
        /// IsDirtied is set to true.
        /// </summary>
        public bool IsDirtied
        {
            get { return this.syncState != MediaDevice.SyncState.Loaded; }
            set { this.syncState = value ? MediaDevice.SyncState.None : MediaDevice.SyncState.Loaded; }
        }

        #endregion
    }
}
