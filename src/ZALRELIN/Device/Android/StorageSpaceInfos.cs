/*
 * Describes the phone's storage as three StorageSpaceInfo entries, one each for internal memory, a
 * card and an external card, holding total and free space, root path, mount state and a write
 * flag. Load asks the phone for storage info through OthersOperator. OnLoadStorage then fills the
 * entries, chooses which writable path counts as the card, and recomputes
 * ANDROID_DIRECTORY_MNT_HEAD, the root every directory property is built on. Between loads,
 * storage messages pushed by the phone reach OnStorageSpacePacket, which updates mount states and
 * raises MountedChanged. SyncState and SyncVersion move through Reset, MarkDirty and loading, and
 * the parameterless Load() blocks until a reply arrives when nothing is loaded yet.
 */
using System;
using System.Xml;
using DORLAVIO.Localization;
using MediaDevice = ZALRELIN.Device;
using Protocols = ZALRELIN.Device.Android.Protocols;
using packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class StorageSpaceInfos : MediaDevice.IStorageSpaceInfos, MediaDevice.IMobileReadSync
    {
        /// <summary>
        /// Dispatcher key selecting message bodies whose ns attribute is "storageinfo".
        /// </summary>
        const string storageHandlerKey = "/msg/body[@ns='storageinfo']";

        AndroidDevice device;
        /// <summary>
        /// Session taken once at construction; every request below goes through this object.
        /// </summary>
        Protocols.Session session;

        MediaDevice.SyncState syncState;
        int syncVersion;

        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo externalCard;
        /// <summary>
        /// Last known mount state, written both by OnLoadStorage from the memory total and by
        /// pushed storage messages.
        /// </summary>
        private MediaDevice.StorageMountState mountedState;

        /// <summary>
        /// Root that every directory property prepends; it starts as "/mnt/sdcard" and is replaced
        /// after each successful load that carries storage info.
        /// </summary>
        internal String ANDROID_DIRECTORY_MNT_HEAD = "/mnt/sdcard";

        public StorageSpaceInfos(AndroidDevice device)
        {
            this.device = device;
            this.memory = new StorageSpaceInfo();
            this.card = new StorageSpaceInfo();
            this.externalCard = new StorageSpaceInfo();
            this.session = device.Session;
            session.PacketDispatcher.AddHandler(
                     storageHandlerKey, new Protocols.ReceivePacketHandler(OnStorageSpacePacket));
        }

        private void OnStorageSpacePacket(object sender, XmlElement packet)
        {
            // Null packets are ignored.
            if (packet == null)
            {
                return;
            }
            // The packet is parsed as a message response with a StorageInfoMsgBody; any other kind
            // of body is skipped.
            Protocols.Packets.MsgResponsePacket msg = new Protocols.Packets.MsgResponsePacket(packet, typeof(Protocols.Packets.StorageInfoMsgBody));

            Protocols.Packets.StorageInfoMsgBody msgBody = msg.Body as Protocols.Packets.StorageInfoMsgBody;
            if (msgBody != null)
            {
                // Starts from the current state, so a reported state other than mounted, shared or
                // unmounted keeps it.
                MediaDevice.StorageMountState mntState = mountedState;
                switch (msgBody.media.state)
                {
                    case Protocols.Packets.MediaMountState.mounted:
                        mntState = MediaDevice.StorageMountState.Mounted;
                        break;
                    case Protocols.Packets.MediaMountState.shared:
                        mntState = MediaDevice.StorageMountState.Shared;
                        break;
                    case Protocols.Packets.MediaMountState.unmounted:
                        mntState = MediaDevice.StorageMountState.Unmounted;
                        break;
                }
                // The card entries and the event change only on a real change that is not to
                // shared. For example, mounted then unmounted raises MountedChanged; mounted then
                // shared does not, but mountedState still becomes Shared, so a following mounted
                // message counts as a change and raises it.
                if (mountedState != mntState
                     && msgBody.media.state != Protocols.Packets.MediaMountState.shared)
                {

                    if (card != null)
                    {
                        card.MountState = mntState;
                    }

                    if (externalCard != null)
                    {
                        externalCard.MountState = mntState;
                    }

                    OnMousetedChanged();
                }
                // Stored in every case, including shared, so the next message is compared against
                // it.
                mountedState = mntState;
            }
        }

        private void OnMousetedChanged()
        {
            if (MountedChanged != null)
            {
                // Runs synchronously on the thread that delivered the packet.
                MountedChanged(this, EventArgs.Empty);
            }
        }

        #region IMobilesStorageSpaceInfos 成员

        /// <summary>
        /// Only the state and version change; the three entries keep their figures.
        /// </summary>
        internal void Reset()
        {
            syncState = MediaDevice.SyncState.None;
            syncVersion++;
        }

        internal void MarkDirty()
        {
            syncState = MediaDevice.SyncState.Dirtied;
            syncVersion++;
        }

        public string IntallAPP_DeviceDataPath
        {
            get
            {
                // Cache folder inside the private data directory of the daemon's package; unlike
                // the sdcard path below, it has no trailing slash.
                return string.Format("/data/data/{0}/cache", device.DaemonManager.PackageName);
            }
        }

        public string SDCardRoot
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD;
            }
        }

        public string IntallAPP_DeviceSDCardPath
        {
            get
            {
                // Follows the current mount head, so its value changes after each load.
                return ANDROID_DIRECTORY_MNT_HEAD + string.Format("/Android/data/{0}/cache/", device.DaemonManager.PackageName);
            }
        }

        public string ANDROID_DIRECTORY_DCIM
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/DCIM";
            }
        }

        public string ANDROID_DIRECTORY_MUSIC
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Music";
            }
        }

        public string ANDROID_DIRECTORY_PODCASTS
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Podcasts";
            }
        }

        public string ANDROID_DIRECTORY_RINGTONES
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Ringtones";
            }
        }

        public string ANDROID_DIRECTORY_ALARMS
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Alarms";
            }
        }

        public string ANDROID_DIRECTORY_NOTIFICATIONS
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Notifications";
            }
        }

        public string ANDROID_DIRECTORY_PICTURES
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Pictures";
            }
        }

        public string ANDROID_DIRECTORY_CAMERA
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/DCIM/Camera";
            }
        }

        public string ANDROID_DIRECTORY_MOVIES
        {
            get
            {
                return ANDROID_DIRECTORY_MNT_HEAD + "/Movies";
            }
        }
        /// <summary>
        /// 实现IMobileReadSync
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public MediaDevice.IAsyncTask Load(MediaDevice.SyncCompletedHandler callback, object userState)
        {
            // Set before sending, so the blocking Load() keeps seeing a not-loaded state until
            // OnLoadStorage runs.
            syncState = MediaDevice.SyncState.Loading;
            return Protocols.OthersOperator.GetStorageInfo(session, new Protocols.Packets.IQResponseEventHandler(OnLoadStorage), callback, userState);

        }

        public event EventHandler MountedChanged;
        public MediaDevice.IAsyncTask WipeSdcard(MediaDevice.SyncCompletedHandler callback, object userState)
        {
            // No response handler is passed, so completion reaches the caller only through
            // callback, and this object's state is not changed.
            MediaDevice.IAsyncTask task = Protocols.OthersOperator.WipeSdcard(session, null, callback, userState);
            return task;
        }

        public MediaDevice.IAsyncTask CancelWipeSdcard(MediaDevice.SyncCompletedHandler callback, object userState)
        {
            MediaDevice.IAsyncTask task = Protocols.OthersOperator.CancelWipeSdcard(session, null, callback, userState);
            return task;
        }

        private void OnLoadStorage(object sender, Protocols.Packets.IQResponseEventArgs e)
        {
            if (e.State == Protocols.Packets.IQResponseType.response)
            {
                var payload = e.GetResponse<Protocols.Packets.StorageInfoResponse>();
                // Without storageinfo the entries keep their old figures, but the state still
                // becomes Loaded.
                if (payload.storageinfo != null)
                {
                    // memory
                    if (payload.storageinfo.memtotal > 0)
                    {
                        // Memory counts as mounted when its reported total is above zero; this
                        // also overwrites the state kept from pushed messages.
                        mountedState = MediaDevice.StorageMountState.Mounted;
                    }
                    else
                    {
                        mountedState = MediaDevice.StorageMountState.Unmounted;
                    }
                    // Memory's root is "/" and its write flag is false.
                    memory.Load(MediaDevice.StoreMedium.Memory, payload.storageinfo.memtotal,
                        payload.storageinfo.memavailable, "/", mountedState, false);

                    // card
                    MediaDevice.StorageMountState cardState;
                    // Each card counts as mounted when its reported total is above zero.
                    if (payload.storageinfo.sdtotal > 0)
                    {
                        cardState = MediaDevice.StorageMountState.Mounted;
                    }
                    else
                    {
                        cardState = MediaDevice.StorageMountState.Unmounted;
                    }

                    // external card
                    MediaDevice.StorageMountState externalState;
                    if (payload.storageinfo.sdexttotal > 0)
                    {
                        externalState = MediaDevice.StorageMountState.Mounted;
                    }
                    else
                    {
                        externalState = MediaDevice.StorageMountState.Unmounted;
                    }


                    // Card gets a new object on each load, so a Card reference fetched earlier
                    // keeps the old figures, while memory and externalCard are reloaded in place.
                    StorageSpaceInfo storageInfo = new StorageSpaceInfo();

                    //check sd/ext sd write
                    if (payload.storageinfo.pathcanwrite)
                    {
                        // When both paths are writable, the sd path's figures go to Card and the
                        // sdext figures to ExternalCard.
                        if (payload.storageinfo.sdextpathcanwrite)
                        {
                            //both can write, sdpath used.
                            storageInfo.Load(MediaDevice.StoreMedium.Card, payload.storageinfo.sdtotal,
                                                             payload.storageinfo.sdavailable, payload.storageinfo.path, cardState, payload.storageinfo.pathcanwrite);
                            this.card = storageInfo;
                            this.externalCard.Load(MediaDevice.StoreMedium.ExternalCard, payload.storageinfo.sdexttotal,
                                                                          payload.storageinfo.sdextavail, payload.storageinfo.sdextpath, externalState, payload.storageinfo.sdextpathcanwrite);
                        }
                        else//ext no write,sd write
                        {
                            storageInfo.Load(MediaDevice.StoreMedium.Card, payload.storageinfo.sdtotal,
                                                            payload.storageinfo.sdavailable, payload.storageinfo.path, cardState, payload.storageinfo.pathcanwrite);
                            this.card = storageInfo;

                            // The external card is loaded only when its path is non-empty;
                            // otherwise it keeps whatever it held before.
                            if (!string.IsNullOrEmpty(payload.storageinfo.sdextpath))
                                this.externalCard.Load(MediaDevice.StoreMedium.ExternalCard, payload.storageinfo.sdexttotal,
                                                                         payload.storageinfo.sdextavail, payload.storageinfo.sdextpath, externalState, payload.storageinfo.sdextpathcanwrite);
                        }
                    }
                    else//sd no write ,ext write
                    {
                        if (payload.storageinfo.sdextpathcanwrite)
                        {
                            // When only the sdext path is writable, its figures become the Card
                            // entry and the sd path, if present, is loaded as ExternalCard. In
                            // every branch Card ends up writable.
                            storageInfo.Load(MediaDevice.StoreMedium.Card, payload.storageinfo.sdexttotal,
                                                           payload.storageinfo.sdextavail, payload.storageinfo.sdextpath, externalState, payload.storageinfo.sdextpathcanwrite);
                            this.card = storageInfo;

                            if (!string.IsNullOrEmpty(payload.storageinfo.path))
                                this.externalCard.Load(MediaDevice.StoreMedium.ExternalCard, payload.storageinfo.sdtotal,
                                                                       payload.storageinfo.sdavailable, payload.storageinfo.path, cardState, payload.storageinfo.pathcanwrite);

                        }
                        else
                        {
                            //both no write,use memory
                            this.card = new StorageSpaceInfo(MediaDevice.StoreMedium.Card, memory);
                            // With neither path writable, Card copies memory's sizes under this
                            // emulated root; the copy constructor does not carry the mount state,
                            // so it is set here.
                            this.card.RootPath = "/storage/emulated/0";
                            this.card.CanWrite = true;
                            this.card.MountState = MediaDevice.StorageMountState.Mounted;
                        }
                    }
                    // The helper recomputes the root from the entries just loaded, so the
                    // directory properties follow the chosen storage.
                    ANDROID_DIRECTORY_MNT_HEAD = MediaDevice.IStorageSpaceInfosHelper.GetMaxAvailableStorageRootPath(this);
                }
                syncVersion++;
                syncState = MediaDevice.SyncState.Loaded;
            }
            else
            {
                // A failed reply keeps the entries and the version unchanged.
                syncState = MediaDevice.SyncState.Failed;
            }
        }


        /// <summary>
        /// Tests write access by creating a directory with a GUID name under the root and then
        /// deleting it; an empty root or a failed create gives false.
        /// </summary>
        private bool CanWrite(MediaDevice.IStorageSpaceInfo storage)
        {
            if (!string.IsNullOrEmpty(storage.RootPath))
            {
                var newDirName = Guid.NewGuid().ToString();
                var dir = device.FileManager.Path.Combine(storage.RootPath, newDirName);
                if (device.FileManager.CreateDirectory(dir))//尝试写一个文件
                {
                    device.FileManager.DeleteDirectory(dir, true);
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool Load()
        {
            // Sends a request only when nothing is loaded yet, then blocks on the task; a failed
            // reply returns false.
            if (syncState != MediaDevice.SyncState.Loaded)
            {
                var task = this.Load(null, null);
                task.WaitDone();
            }
            return syncState == MediaDevice.SyncState.Loaded;
        }

        // 选择最近的位置存储
        public MediaDevice.IStorageSpaceInfo GetStorage(long spaceNeed)
        {
            // Card is taken when it has at least spaceNeed free, ExternalCard only when it has
            // strictly more, otherwise memory, even if memory is short. For example, a need of 500
            // with 400 on the card and 500 on the external card gives memory.
            if (card.Available >= spaceNeed)
            {
                return card;
            }
            else if (externalCard.Available > spaceNeed)
            {
                return externalCard;
            }
            else
            {
                return memory;
            }
        }

        #region IStorageSpaceInfos 成员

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
            get { return MediaDevice.MobileSyncSupports.Load; }
        }

        public MediaDevice.IStorageSpaceInfo Memory
        {
            get { return memory; }
        }

        public MediaDevice.IStorageSpaceInfo Card
        {
            get { return card; }
        }

        public MediaDevice.IStorageSpaceInfo ExternalCard
        {
            get { return externalCard; }
        }

        #endregion

        #endregion

    }


    #region StorageSpaceInfo
    class StorageSpaceInfo : MediaDevice.IStorageSpaceInfo
    {
        private string name;
        private long total;
        private long available;
        private long used;

        private string rootPath;
        private MediaDevice.StoreMedium storeMedium;
        private MediaDevice.StorageMountState mountState;
        private bool canWrite;

        public StorageSpaceInfo()
        { }

        /// <summary>
        /// Copies sizes, root path and write flag from proto; the name and mount state are not
        /// copied.
        /// </summary>
        public StorageSpaceInfo(MediaDevice.StoreMedium storeMedium, StorageSpaceInfo proto)
        {
            this.storeMedium = storeMedium;
            this.total = proto.total;
            this.available = proto.available;
            this.used = proto.used;
            this.rootPath = proto.rootPath;
            this.canWrite = proto.canWrite;
        }

        public void Load(MediaDevice.StoreMedium storeMedium, long total, long available,
                        string rootPath, MediaDevice.StorageMountState mountState, bool canWrite)
        {
            this.storeMedium = storeMedium;
            // Negative figures are clamped to zero before Used is derived; for example, total
            // 32000 and available 12000 give used 20000.
            this.total = Math.Max(0, total);
            this.available = Math.Max(0, available);
            this.used = this.total - this.available;
            this.rootPath = rootPath;
            this.mountState = mountState;
            this.canWrite = canWrite;

            // The display name is localized. Both card kinds use the key "INF_SDCard" and differ
            // only in the fallback text chosen for the emulated root; any other medium leaves the
            // name unchanged.
            switch (storeMedium)
            {
                case MediaDevice.StoreMedium.Memory:
                    name = ML.GetText("INF_PhoneStorage", "Phone Storage");
                    break;
                case MediaDevice.StoreMedium.Card:
                case MediaDevice.StoreMedium.ExternalCard:
                    if (String.Equals(rootPath, "/storage/emulated/0", StringComparison.OrdinalIgnoreCase))
                    {
                        name = ML.GetText("INF_SDCard", "Builtin Card");
                    }
                    else
                    {
                        name = ML.GetText("INF_SDCard", "SD Card");
                    }
                    break;
            }
        }

        #region IStorageSpaceInfo 成员

        public string Name
        {
            get { return name; }
        }

        public long Total
        {
            get { return total; }
        }

        public long Available
        {
            get { return available; }
        }

        public long Used
        {
            get { return used; }
        }

        public MediaDevice.StoreMedium StoreMedium
        {
            get { return storeMedium; }
        }

        public string RootPath
        {
            get { return rootPath; }
            set { rootPath = value; }
        }

        public MediaDevice.StorageMountState MountState
        {
            get { return mountState; }
            set { mountState = value; }
        }

        public bool CanWrite
        {
            get { return canWrite; }
            set { canWrite = value; }
        }

        #endregion
    }
    #endregion
}
