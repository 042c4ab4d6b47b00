using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.AppData;

using ANDROID = ZALRELIN.Device.Android;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Implements several app-management interfaces for one Android device. It sends IQ packets
    /// through the device's session and keeps the loaded apps in an AppItemList. It also reacts to
    /// pushed 'packageadd', 'packageremove' and 'notify' messages by notifying the matching app
    /// items or raising AppMessageNotify.
    /// </summary>
    internal class AppManager : IAppManager, IMobileResManager, IMediaCapacitability, IAndroidAppManager,IMobilePrepareSaveSync
    {
        /// <summary>
        /// A single static array shared by every instance; SupportFileExtensions returns this same
        /// array object, not a copy.
        /// </summary>
        private static string[] supportFileExtensions = new string[] { "apk" };

        /// <summary>
        /// The device that owns this manager; Session and Device are both read through it, so it
        /// must be set before any request is sent.
        /// </summary>
        private AndroidDevice device;
        /// <summary>
        /// Cache of the device's apps; load, clear, push and save paths all read or update this one
        /// list.
        /// </summary>
        private AppItemList appList;


        //当前运行的应用程序列表
        public List<IDeviceAppItem> CurrentRunningApps { get; private set; }

        public AppManager(AndroidDevice device)
        {
            this.device = device;
            // The list is created before the handlers are registered, so the push handlers below
            // always find a list to walk.
            this.appList = new AppItemList(this);
            // The selector matches 'msg' packets whose 'body' has ns='packageadd'; the next two
            // registrations route 'packageremove' and 'notify' to their handlers in the same way.
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='packageadd']",
                new Protocols.ReceivePacketHandler(OnWiFiPackageInstallCompleted));
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='packageremove']",
                new Protocols.ReceivePacketHandler(OnWiFiPackageUnInstallCompleted));
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='notify']",
                new Protocols.ReceivePacketHandler(OnAppMessageNotify));
        }
        //应用消息通知的回调函数
        private void OnAppMessageNotify(object sender, XmlElement packet)
        {

            // A null packet is ignored silently, as in the other push handlers.
            if (packet == null)
            {
                return;
            }
            // The body is parsed as AppMessageNotifyBody; the 'as' cast below gives null if the
            // body is of another type, and nothing is raised then.
            MsgResponsePacket msgnode = new MsgResponsePacket(packet, typeof(AppMessageNotifyBody));
            AppMessageNotifyBody msg = msgnode.Body as AppMessageNotifyBody;
            if (msg != null)
            {
                // Notifications without an item or without a package name are dropped.
                if (msg.item != null && !string.IsNullOrEmpty(msg.item.packagename))
                {
                    // Copying the delegate to a local means a subscriber removed between the null
                    // check and the call cannot cause a null invocation.
                    var handler = AppMessageNotify;
                    if (handler != null)
                    {
                        // The packet's time field is converted with AndroidUtils.AutoUTCToDateTime
                        // before it goes into the event args.
                        handler(this, new AppMessageNotifyEventArgs(msg.item.packagename, msg.item.title, msg.item.text, msg.item.tickerText, msg.item.summarytext, msg.item.textlines,AndroidUtils.AutoUTCToDateTime(msg.item.time)));
                    }
                }

            }
        }

        /// <summary>
        /// 运行应用
        /// </summary>
        /// <param name="package"></param>
        /// <param name="complete"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask RunApp(string package, SyncCompletedHandler complete, object userState)
        {
            // Sends a 'set' IQ with RunAppQuery and passes no response handler, so the caller
            // learns the outcome only through the complete callback.
            IAsyncTask task = this.Session.SendIQPacket(new IQPacket(IQPacketType.set, new RunAppQuery(package)), null, complete, userState);
            return task;
        }

        /// <summary>
        /// 应用消息通知的回调函数
        /// </summary>
        public event AppMessageNotifyEventHandler AppMessageNotify;

        #region Boot Installed
        /// <summary>
        /// Cancels a pending IsAllowUnMarketInstall query. The field is read into a local and
        /// cleared first because that getter's response handler also sets it to null; the local
        /// keeps the cancel call free of a null reference.
        /// </summary>
        public void CancelGetAllowUnMarket()
        {
            IAsyncTask task = unmakettask;
            if (task != null)
            {
                unmakettask = null;
                task.Cancel();
            }
        }
        #endregion

        /// <summary>
        /// wifi接受安装应用返回的消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="packet"></param>
        private void OnWiFiPackageInstallCompleted(object sender, XmlElement packet)
        {
            // These pushes are handled only when the connection does not support ADB; over ADB
            // they are ignored.
            if (!this.device.Connection.IsSupportADB)
            {
                if (packet == null)
                {
                    return;
                }
                MsgResponsePacket msgnode = new MsgResponsePacket(packet, typeof(AppPackageAddMsgBody));
                AppPackageAddMsgBody msg = msgnode.Body as AppPackageAddMsgBody;
                if (msg == null)
                {
                    return;
                }
                if (msg.item != null)
                {
                    string name = msg.item.name;
                    // The loop walks the whole list, so every item whose package name matches is
                    // notified, not just the first.
                    for (int i = this.appList.Count - 1; i >= 0; i--)
                    {
                        AppItem app = this.appList[i] as AppItem;
                        // The comparison ignores case, so 'com.Example' matches 'com.example'.
                        if (String.Compare(app.PackageName, name, true) == 0)
                        {
                            app.OnWiFiInstallCompleted(EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// wifi接受卸载应用返回的消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="packet"></param>
        private void OnWiFiPackageUnInstallCompleted(object sender, XmlElement packet)
        {
            // As with installs, uninstall pushes are handled only on a non-ADB connection.
            if (!this.device.Connection.IsSupportADB)
            {
                if (packet == null)
                {
                    return;
                }
                MsgResponsePacket msgnode = new MsgResponsePacket(packet, typeof(AppPackageRemoveMsgBody));
                AppPackageRemoveMsgBody msg = msgnode.Body as AppPackageRemoveMsgBody;
                if (msg == null)
                {
                    return;
                }
                if (msg.item != null)
                {
                    string name = msg.item.name;
                    for (int i = this.appList.Count - 1; i >= 0; i--)
                    {
                        AppItem app = this.appList[i] as AppItem;
                        // Entries that are not AppItem instances are skipped here.
                        if (app != null)
                        {
                            // Matching ignores case, and each matching entry gets the callback.
                            if (String.Compare(app.PackageName, name, true) == 0)
                            {
                                app.OnWiFiUnInstallCompleted(EventArgs.Empty);
                            }
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Returns the cached list to NotSynced and empties it, so the next backup-type PrepareSave
        /// loads it again.
        /// </summary>
        internal void Reset()
        {
            this.appList.Reset();
        }

        /// <summary>
        /// Only the state changes; the items stay in place. Because PrepareSave reuses the list
        /// only when the state is Done, a dirty list is reloaded.
        /// </summary>
        internal void MarkDirty()
        {
            this.appList.MarkDirty();
        }

        /// <summary>
        /// Asks the device to remove all 'installedappinfo'; OnClearAll keeps the local list in
        /// step with the device's answer.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return Session.SendIQPacket(new IQPacket(IQPacketType.set,
                    new MediaIQQuery("installedappinfo", MediaAction.remove)), OnClearAll, completed, userState);
        }

        /// <summary>
        /// 备份前的准备工作（列出所有应用信息，数据）
        /// </summary>
        /// <param name="purpose">准备工作用途，用于告知驱动本次备份的用途（下载，备份或者清除）</param>
        /// <param name="completed">准备工作完成后的回调信息对象</param>
        /// <returns>可判断的异步操作对象</returns>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Sync and Overwrite need no preparation and get a dummy task created with true.
            // Backup, Merge and ReadContent need the app list. Clear removes everything. Any other
            // value reaches the throw below.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Backup:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.ReadContent:
                    #region Backup
                    {
                        // A list already in the Done state is reused without another device query;
                        // NotSynced, Dirty, Aborted or Sync lead to a fresh load.
                        if (appList.SyncState == SyncState.Done)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        // This overload loads with a page size of 20 and no page callback.
                        return this.appList.Load(completed, userState);
                    }
                #endregion
                case PurposeOfPrepareSave.Clear:
                    #region Clear
                    {
                        return ClearAll(completed, userState);
                    }
                #endregion
            }
            // Reached only for a purpose value that none of the cases handle.
            throw new ArgumentOutOfRangeException("Purpose");
        }
        /// <summary>
        /// Returns null on an ADB connection, so callers must handle a null task. Otherwise the
        /// returned AppCheckSaveTask has already been started.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (device.Connection.IsSupportADB)
            {
                return null;
            }
            AppCheckSaveTask task = new AppCheckSaveTask(this, purpose, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// On success the local list is emptied and marked Done, so a later backup-type PrepareSave
        /// does not query the device again. Any other response state marks it Aborted and leaves
        /// the items as they were.
        /// </summary>
        private void OnClearAll(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                this.appList.ListClear();
                this.appList.SyncState = SyncState.Done;
            }
            else
            {
                this.appList.SyncState = SyncState.Aborted;
            }
        }

        #region IAppManager接口实现代码
        /// <summary>
        /// 加载手机中现有的应用程序
        /// </summary>
        /// <returns>可判断的异步操作对象</returns>
        public IAsyncTask LoadBoot(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler completed, object userState)
        {
            // Delegates to the list, which sends the full app query and the boot-app query as one
            // task.
            return this.appList.LoadBoot(pageSize,pageComplated,completed,userState);
        }
        /// <summary>
        /// The same list object is reused when one exists and is emptied before the request goes
        /// out, so it reads as empty until the response arrives.
        /// </summary>
        public IAsyncTask GetCurrentRunningApp(SyncCompletedHandler complete, object userState)
        {
            if (CurrentRunningApps != null)
            {
                CurrentRunningApps.Clear();
            }
            else
            {
                CurrentRunningApps = new List<IDeviceAppItem>();
            }
            return AppOperator.GetCurrentRunningApp(Session, OnGetCurrentRunningApp, complete, userState);
        }

        private void OnGetCurrentRunningApp(object sender, IQResponseEventArgs e)
        {
            // Only a successful response fills the list. An error, or a response without items,
            // leaves it empty.
            if (e.State == IQResponseType.response)
            {
                AppResponse runapp = e.GetResponse<AppResponse>();
                if (runapp.items != null)
                {
                    foreach (AppResponse.AppNode item in runapp.items)
                    {
                        // Each running app becomes a new AppItem built from the response node; it
                        // is a separate object from any entry in Applications.
                        CurrentRunningApps.Add(new AppItem(this, item));
                    }
                }
            }
        }

        /// <summary>
        /// Holds the query started by IsAllowUnMarketInstall while the getter waits, so
        /// CancelGetAllowUnMarket can cancel it.
        /// </summary>
        private IAsyncTask unmakettask;
        /// <summary>
        /// A blocking getter. It sends a 'get' prop query for 'installedappinfo' and waits with
        /// WaitDone(20000). The result starts as false and only a successful response changes it,
        /// so a timeout, a cancel or an error response all give false.
        /// </summary>
        public bool IsAllowUnMarketInstall
        {
            get
            {
                bool allowUnmarket = false;

                // The lambda writes into the captured local that the getter returns after the
                // wait, and it clears the pending-task field.
                IQResponseEventHandler handler = (sender, e) =>
                {
                    if (e.State == IQResponseType.response)
                    {
                        InstallAppResponse response = e.GetResponse<InstallAppResponse>();
                        allowUnmarket = response.unmarket;
                    }
                    unmakettask = null;
                };
                IAsyncTask asyncTask = Session.SendIQPacket(new IQPacket(IQPacketType.get,
                    new ANDROID.Protocols.Packets.MediaIQQuery("installedappinfo", MediaAction.prop)), handler, this);
                this.unmakettask = asyncTask;
                // If SendIQPacket returns null, the getter does not wait and returns false. If the
                // wait does not finish in time, the query is cancelled.
                if (asyncTask != null && !asyncTask.WaitDone(20000))
                {
                    asyncTask.Cancel();
                }
                // The field is cleared after the wait whether or not the response handler already
                // cleared it.
                unmakettask = null;
                return allowUnmarket;
            }
        }

        /// <summary>
        /// Exposes the concrete list; the explicit IAppManager.Applications below returns the same
        /// object as the interface type.
        /// </summary>
        public AppItemList Applications
        {
            get { return this.appList; }
        }

        IAppItemList IAppManager.Applications {
            get { return appList; }
        }

        #endregion

        #region 只读属性
        /// <summary>
        /// 返回Android手机对象
        /// </summary>
        public AndroidDevice Device
        {
            get
            {
                return this.device;
            }
        }

        /// <summary>
        /// 返回会话对象
        /// </summary>
        public ANDROID.Protocols.Session Session
        {
            get
            {
                return this.device.Session;
            }
        }

        /// <summary>
        /// 支持的媒体库同步方式
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            // Apps can be synced in both directions, PC to phone and phone to PC.
            get { return MobileSyncSupports.PC2Mobile | MobileSyncSupports.Mobile2PC; }
        }

        /// <summary>
        /// 支持的文件格式
        /// </summary>
        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        #endregion

        #region IMobileResManager 接口
        /// <summary>
        /// 获取支持的静态编码格式
        /// </summary>
        public IEncodeParams EncodeParams
        {
            // This manager provides no encode parameters, so callers get null.
            get { return null; }
        }
        #endregion

        #region IMediaCapacitability 接口
        /// <summary>
        /// 媒体操作的方法
        /// </summary>
        public MediaCapacitability Capacitabilities
        {
            // Apps can be read, installed (inserted) and deleted, but no other media action is
            // advertised.
            get { return MediaCapacitability.Retrieve | MediaCapacitability.Insert | MediaCapacitability.Delete; }
        }
        #endregion
    }
    /// <summary>
    /// The cached app list of one AppManager. syncState follows a load: Sync while it runs, Done
    /// after the last page, Aborted on an error response, Dirty after MarkDirty, and NotSynced
    /// after Reset.
    /// </summary>
    internal class AppItemList : DataItemList<AppItem, IDeviceAppItem>, IAppItemList
    {
        /// <summary>
        /// The owning manager; it supplies the session for queries and the device for storage and
        /// file checks.
        /// </summary>
        private AppManager owner;
        private SyncState syncState;

        internal AppItemList(AppManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            this.syncState = SyncState.NotSynced;
            this.ListClear();
        }

        internal void MarkDirty()
        {
            this.syncState = SyncState.Dirty;
        }

        #region IAppItemList接口实现代码
        /// <summary>
        /// Builds an AppItem from a local file name and adds it through Add. Unlike the load path,
        /// it uses neither ListAdd nor AcceptChanges.
        /// </summary>
        public IDeviceAppItem Add(string fileName)
        {
            AppItem app = new AppItem(this.owner, fileName);
            this.Add(app);
            return app;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The default page size is 20 and no page callback is passed.
            return Load(20,null,callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler completed, object userState)
        {
            // The state is set to Sync before the request is sent, so a PrepareSave made while
            // this load runs does not treat the list as Done.
            this.syncState = SyncState.Sync;
            return AppOperator.GetAppList(owner.Session, pageSize, OnLoadAppList, pageComplated, completed, userState);
        }
        /// <summary>
        /// Queues two 'get' queries in one MultiIQQueryTask: the full app list (read) and the
        /// boot-app list (bootapp). The boot handler flags only items that are already in the list,
        /// so the flags depend on the read pages having arrived first. Unlike Load, this method
        /// does not set the state to Sync itself.
        /// </summary>
        public IAsyncTask LoadBoot(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler completed, object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(owner.Session, null, completed, userState);
            task.Add(new IQPacket(IQPacketType.get,
                new AppInfoQuery(MediaAction.read, pageSize, true)),
                OnLoadAppList, userState);
            task.Add(new IQPacket(IQPacketType.get,
                new AppInfoQuery(MediaAction.bootapp, pageSize, true)),
                OnLoadBootAppList, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 加载完成的回调函数
        /// </summary>
        /// <param name="args"></param>
        private void OnLoadAppList(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                // The first page empties the list, so a reload replaces the old items instead of
                // appending to them.
                if (args.IsFirstPage)
                {
                    this.ListClear();
                }

                AppResponse response = args.GetResponse<AppResponse>();

                // The APK config store is loaded for every page. When it cannot be loaded, each
                // app gets only the default data path.
                bool apksLoaded = ApkConfigs.GetInstance().Load();
                if (response.items != null)
                {
                    foreach (AppResponse.AppNode item in response.items)
                    {
                        AppItem app = new AppItem(owner, item);
                        if (apksLoaded)
                        {
                            // A config is looked up by package name and version. Its data paths
                            // are kept only where a real location is found on the device.
                            ApkConfig apk = ApkConfigs.GetInstance().Search(app.PackageName, app.Version);
                            if (apk != null)
                            {
                                foreach (ApkDataPath path in apk.AppDataPathList)
                                {
                                    StoreMedium medium = SelectAvaliablePath(app, path);
                                    // Paths with no existing location on any medium are dropped,
                                    // so an app can end up with no data entries at all.
                                    if (medium != StoreMedium.None)
                                    {
                                        app.Appdatas.Add(path.Path, String.Empty, medium);
                                    }
                                }
                            }
                            else
                            {
                                // No config matches this package and version, so the default
                                // private data directory in memory is used, e.g. "com.example.app"
                                // gives "/data/data/com.example.app".
                                app.Appdatas.Add(String.Format("/data/data/{0}", app.PackageName), String.Empty, StoreMedium.Memory);
                            }
                        }
                        else
                        {
                            app.Appdatas.Add(String.Format("/data/data/{0}", app.PackageName), String.Empty, StoreMedium.Memory);
                        }
                        // The data entries are accepted before the item enters the list, and the
                        // item itself is accepted after ListAdd.
                        app.Appdatas.AcceptChanges();
                        this.ListAdd(app);
                        app.AcceptChanges();
                    }
                }
                // Only the last page sets Done; earlier pages leave the state at Sync.
                if (args.IsLastPage)
                {
                    this.syncState = SyncState.Done;
                }
            }
            else
            {
                // Any failed page marks the list Aborted; items added by earlier pages stay in the
                // list.
                this.syncState = SyncState.Aborted;
            }
        }

        /// <summary>
        /// Tries the data path's preferred medium and then two fallbacks, and returns the first
        /// medium where the path exists. For example, a Card path tries Card, then ExternalCard,
        /// then Memory. A Kind outside these three leaves all choices at None, so Exists finds
        /// nothing and the result is None.
        /// </summary>
        private StoreMedium SelectAvaliablePath(AppItem app, ApkDataPath path)
        {
            StoreMedium storemedium = StoreMedium.None;
            StoreMedium secandSelect = StoreMedium.None;
            StoreMedium thirdSelect = StoreMedium.None;
            switch (path.Kind)
            {
                case StoreMedium.Memory:
                    storemedium = StoreMedium.Memory;
                    secandSelect = StoreMedium.Card;
                    thirdSelect = StoreMedium.ExternalCard;
                    break;
                case StoreMedium.Card:
                    storemedium = StoreMedium.Card;
                    secandSelect = StoreMedium.ExternalCard;
                    thirdSelect = StoreMedium.Memory;
                    break;
                case StoreMedium.ExternalCard:
                    storemedium = StoreMedium.ExternalCard;
                    secandSelect = StoreMedium.Card;
                    thirdSelect = StoreMedium.Memory;
                    break;
            }
            string pathText = Exists(path, storemedium);
            if (string.IsNullOrEmpty(pathText))
            {
                pathText = Exists(path, secandSelect);
                if (string.IsNullOrEmpty(pathText))
                {
                    pathText = Exists(path, thirdSelect);
                    if (string.IsNullOrEmpty(pathText))
                    {
                        return StoreMedium.None;
                    }
                    else
                    {
                        return thirdSelect;
                    }
                }
                else
                {
                    return secandSelect;
                }
            }
            else
            {
                return storemedium;
            }
        }
        #region OnLoadBootAppList
        /// <summary>
        /// Flags boot apps by exact, case-sensitive package name, unlike Find, which ignores case.
        /// System apps are never flagged, and every matching non-system item is flagged.
        /// </summary>
        private void CheckAppIsBootApp(string appPackageName)
        {
            foreach (AppItem item in this)
            {
                if (!item.IsSystem)
                {
                    if (item.PackageName == appPackageName)
                    {
                        item.IsBoot = true;
                    }
                }
            }
        }

        /// <summary>
        /// 加载完成的回调函数
        /// </summary>
        /// <param name="args"></param>
        private void OnLoadBootAppList(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                // Each package name in the boot response is checked against the items already
                // loaded; names with no matching item change nothing.
                AppBootResponse response = args.GetResponse<AppBootResponse>();
                if (response.items != null)
                {
                    foreach (AppBootResponse.ApppackagenameNode item in response.items)
                    {
                        CheckAppIsBootApp(item.packagename);
                    }
                }
                // The boot query's last page also sets Done, and an error response sets Aborted,
                // so the two queries of LoadBoot share one state.
                if (args.IsLastPage)
                {
                    this.syncState = SyncState.Done;
                }
            }
            else
            {
                this.syncState = SyncState.Aborted;
            }
        }

        /// <summary>
        /// Maps the medium to the device's storage info, joins that storage's root with the
        /// relative data path, and returns the joined path if the file manager reports it exists.
        /// Otherwise it returns an empty string. A medium with no storage info (null), and the None
        /// medium, both give the empty string.
        /// </summary>
        private string Exists(ApkDataPath path, StoreMedium firstKind)
        {
            StorageSpaceInfos stores = owner.Device.StorageInfos;
            FileManager fileManager = owner.Device.FileManager;
            IStorageSpaceInfo storespace = null;
            switch (firstKind)
            {
                case StoreMedium.Memory:
                    storespace = stores.Memory;
                    break;
                case StoreMedium.Card:
                    storespace = stores.Card;
                    break;
                case StoreMedium.ExternalCard:
                    storespace = stores.ExternalCard;
                    break;
            }
            if (storespace != null)
            {
                string realPath = fileManager.Path.Combine(storespace.RootPath, path.Path);
                if (fileManager.Exists(realPath))
                {
                    return realPath;
                }
            }
            return string.Empty;
        }
        #endregion
        /// <summary>
        /// Builds one combined task with a save sub-task for each changed app, and passes
        /// itemCompleted to every sub-task. The task is started even when there are no changes.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Session, allCompleted, userState);
            foreach (AppItem app in GetChanges())
            {
                task.Add(app.GetSaveTask(itemCompleted, userState));
            }
            task.Start();
            
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // Saves with no per-item callback.
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Reads the APK's package name from the file, then asks the device whether that package
        /// exists. It returns false when decoding fails, when the package name is empty, when the
        /// wait ends without a response, or on an error response. The stream and the decoder are
        /// disposed on every exit.
        /// </summary>
        public bool IsInstalled(IFileProvider source)
        {
            bool isInstalled = false;
            using (Stream stream = source.OpenRead(FileOptions.RandomAccess))
            using (ApkDecoder decoder = new ApkDecoder(stream))
            {
                if (decoder.DecodePackage() && !string.IsNullOrEmpty(decoder.PackageName))
                {
                    IQResponseEventHandler handler = (sender, e) =>
                    {
                        if (e.State == IQResponseType.response)
                        {
                            InstalledAppResponse response = e.GetResponse<InstalledAppResponse>();
                            isInstalled = response.exist;
                        }
                    };

                    // The query is sent with a handler that sets the captured result; the method
                    // then waits with WaitDone(20000).
                    IAsyncTask asyncTask = owner.Session.SendIQPacket(new IQPacket(IQPacketType.get,
                        new AppInfoQuery(MediaAction.exist, decoder.PackageName)), handler, null);
                    asyncTask.WaitDone(20000);
                    // Cancel is called after the wait whether or not the query finished.
                    asyncTask.Cancel();
                }
            }
            return isInstalled;
        }

        #endregion

        #region IMobileSync 接口实现

        IDeviceAppItem IAppItemList.Find(string packageName)
        {
            // Forwards to the public Find, which returns the concrete AppItem.
            return Find(packageName);
        }

        /// <summary>
        /// Returns the first item whose package name matches without regard to case, or null if
        /// none matches.
        /// </summary>
        public AppItem Find(string packageName)
        {
            foreach (AppItem app in this)
            {
                if (String.Compare(app.PackageName, packageName, true) == 0)
                {
                    return app;
                }
            }
            return null;
        }
        /// <summary>
        /// 同步状态
        /// </summary>
        public SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            // The setter is internal so that AppManager.OnClearAll can set the state directly
            // after clearing the list.
            internal set
            {
                this.syncState = value;
            }
        }

        /// <summary>
        /// 支持的同步方式
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            // Both delta and full sync are advertised for the app list.
            get { return MobileSyncMethods.Delta | MobileSyncMethods.Full; }
        }

        /// <summary>
        /// 支持的媒体库同步方式
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            // Same directions as AppManager.SyncSupports: PC to phone and phone to PC.
            get { return MobileSyncSupports.PC2Mobile | MobileSyncSupports.Mobile2PC; }
        }

        #endregion
    }
}
