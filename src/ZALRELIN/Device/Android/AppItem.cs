/*
 * Represents one Android app on a connected device and keeps its details in an AppRecord. The
 * record is filled from device nodes, APK files or APK streams. The class sends install, move,
 * uninstall, info and thumbnail requests over one of two routes. The ADB route goes through
 * AndroidAppHelper. The request route goes through AppOperator, IQ packets or a file upload, and
 * is used when ADB is unsupported or the daemon has root power. Moves and deletes also use it for
 * system apps. Request-route installs and moves create a wait task that Complete releases and
 * WaitCompleted blocks on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.Android.Utils;
using ZALRELIN.IO;
using ZALRELIN.Device.Android.AppData;
using ZALRELIN.Device.Android.Data;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.AppResponse;

using DORLAVIO.Zip;

using AssemblyContext = ZALRELIN.AssemblyContext;
using DORLAVIO.Localization;
using ML = DORLAVIO.Localization.ML;

namespace ZALRELIN.Device.Android
{
	class AppItem: DataItem<AppItem.AppRecord>, IDeviceAppItem, IFileMedia, IBaseMedia, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IMobileItemSync, IThumbnailMedia, IIntIdKeyDataItem, IAndroidDeviceAppItem, IAppDataAppItem
	{
		/// <summary>
		/// Field holder for one app. FromNode and ToNode convert to and from the AppNode form the
		/// device exchanges. FromFile and FromStream fill only the fields that can be read from an
		/// APK.
		/// </summary>
		internal class AppRecord : DataRecord
		{
			public string packagename;
			public string displayname;
			public string filename;
			public byte[] iconData;
			public string sourcedir;
			public string dataPath;
			public DateTime installdate;
			public string versionname;
			public int versioncode;
			public long cachesize;
			public long datasize;
			public long size;
			public long memory;
			public AppAttributes attrs;
			public bool isextstorage;
			public int uid;
            /// <summary>
            /// Defaults to "apk" until set. FromNode overwrites it, with an empty string when
            /// sourcedir is null or empty.
            /// </summary>
            public string extension = "apk";
			/// <summary>
			/// Keys are raw permission names from the device. Values are their localized text from
			/// ML.GetText, which falls back to the name itself.
			/// </summary>
			public Dictionary<string, string> permissions = new Dictionary<string, string>();

			public AppRecord()
			{
			}
			/// <summary>
			/// apk文件加载
			/// </summary>
			/// <param name="path"></param>
            public void FromFile(string path)
            {
                // Only package name, display name, icon, version name, version code and size are
                // taken. Every other field keeps its value. If Decode returns false, nothing
                // changes.
                ApkDecoder decoder = new ApkDecoder(path);
                if (decoder.Decode())
                {
                    this.packagename = decoder.PackageName;
                    this.displayname = decoder.GetAppName(string.Empty, string.Empty);
                    this.iconData = decoder.DefaultAppIcon;
                    this.versionname = decoder.VersionName;
                    this.versioncode = decoder.VersionCode;
                    this.size = decoder.PackageSize;
                }
            }
			/// <summary>
			/// Same field subset as FromFile, but read from an already open stream. The stream is
			/// not closed here.
			/// </summary>
			public void FromStream(Stream stream)
			{
				ApkDecoder decoder = new ApkDecoder(stream);
				if (decoder.Decode())
				{
					this.packagename = decoder.PackageName;
					this.displayname = decoder.GetAppName(string.Empty, string.Empty);
					this.iconData = decoder.DefaultAppIcon;
					this.versionname = decoder.VersionName;
					this.versioncode = decoder.VersionCode;
					this.size = decoder.PackageSize;
				}
			}
            public void FromNode(AppNode node, AppItem app)
			{
				try
				{
                    // Flags are reset first so that those from an earlier node do not survive a
                    // refresh. Daemon, System, Running and BootApp are then rebuilt from this node
                    // alone.
                    attrs = 0;

                    displayname = (node.appname);
                    

                    packagename = node.packagename;

					// For example, package "a.b" gives "/data/data/a.b".
					dataPath = string.Format("/data/data/{0}", node.packagename);

					if (node.icon != null)
					{
                        try
                        {
                            // A malformed Base64 icon is only traced, and iconData keeps its
                            // earlier value.
                            this.iconData = Convert.FromBase64String(node.icon);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Decode App thumbnail error:" + ex.Message);
                        }
					}


					sourcedir = node.sourcedir;
					filename = UnixPath.GetFileName(node.sourcedir);
					// The extension is taken from sourcedir when sourcedir has text, and is empty
					// otherwise.
					extension = string.IsNullOrEmpty(node.sourcedir) ? string.Empty : UnixPath.GetExtensionWithoutDot(node.sourcedir);
					versionname = node.versionname;
					versioncode = node.versioncode;
					size = node.size;
					cachesize = node.cachesize;
					datasize = node.datasize;
					uid = node.uid;
					// The node's memory value is scaled by 1000, so 250 becomes 250000. ToNode
					// divides by 1000 to get 250 back.
					memory = node.memory * 1000;
					installdate = AndroidUtils.UTCToDateTime(node.installdate);

					// Three package names, compared case-insensitively, are marked Daemon.
					if (String.Equals(packagename,"com.syromex.mobilego",StringComparison.OrdinalIgnoreCase))
					{
						attrs |= AppAttributes.Daemon;
					}
					else if(String.Equals(packagename,"com.syromex.mobilego.connector",StringComparison.OrdinalIgnoreCase))
					{
						attrs |= AppAttributes.Daemon;
					}
					else if (String.Equals(packagename, AndroidConfiger.ANDROID_PACKAGENAME, StringComparison.OrdinalIgnoreCase))
					{
						attrs |= AppAttributes.Daemon;
					}

                    // Each node flag is an int, and any non-zero value counts as set.
                    if (node.issystem != 0)
					{
						attrs |= AppAttributes.System;
					}
                    if (node.isrunning != 0)
					{
						attrs |= AppAttributes.Running;
					}
                    if (node.isbootapp != 0)
					{
						attrs |= AppAttributes.BootApp;
					}

					isextstorage = node.isextstorage != 0;

					// Set the Permissions
					this.permissions.Clear();
                    if (node.permissions != null)
					{
                        // The list is separated by semicolons. Empty segments, such as the one
                        // after a trailing ';', are skipped, so "A;B;" yields A and B.
                        string[] strLst = node.permissions.Split(new char[] { ';' });
						foreach (string item in strLst)
						{
							if (!String.IsNullOrEmpty(item))
							{
                                string gText = ML.GetText(item, item);
								try
								{
									// Add throws on a repeated name. That exception is swallowed,
									// so a duplicate keeps its first text.
									this.permissions.Add(item, gText);
								}
								catch (ArgumentException)
								{
								}
							}
						}
					}

                }
                catch (Exception ex)
                {
                    // Any other failure is logged and not rethrown. The record keeps whatever
                    // fields were set before the error.
                    Loger.WriteLine("AppManager.FromNode", ex);
                }

			}
            /// <summary>
            /// Writes back only part of the record. Flags, uid, filename, extension, dataPath and
            /// permissions are not copied. Returns null after logging an exception.
            /// </summary>
            public AppNode ToNode(DataItemState state)
			{
				try
				{
                    AppNode node = new AppNode();
                    node.appname = displayname;
                    node.packagename = packagename;
                    if (iconData != null)
                    {
                        // Without icon data, node.icon keeps the AppNode default.
                        node.icon = Convert.ToBase64String(this.iconData);
                    }
                    node.sourcedir = sourcedir;
                    node.versionname = versionname;
                    node.versioncode = versioncode;
                    node.size = size;
                    node.cachesize = cachesize;
                    node.datasize = datasize;
                    node.installdate = AndroidUtils.DateTimeToUTC(installdate);

                    node.memory = (int)memory / 1000;
                    node.isextstorage = isextstorage ? 1 : 0;

                    return node;
                    
				}
				catch (Exception ex)
				{
					Loger.WriteLine("AppManager.ToNode", ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Set once by the constructor. It gives access to the device, the session and the file
		/// manager for every operation.
		/// </summary>
		private AppManager owner;
		/// <summary>
		/// Item-level state (NewAdded, Busy, BusyNotRefresh), kept apart from Record.attrs, which
		/// holds the app's own flags.
		/// </summary>
		private MediaAttributes attrs;
		/// <summary>
		/// Created before each request-route install or move. Complete fires it, and WaitCompleted
		/// reads it under lock(this).
		/// </summary>
		private AsyncTask wifiwaitTask;
		/// <summary>
		/// Remote path of an APK uploaded over the request route. DeleteCachedApp removes that
		/// file.
		/// </summary>
		private string destPath;
		/// <summary>
		/// Kept from Put until the install completes, so the ADB handler can reopen the APK and
		/// read its package name. Each completion handler sets it back to null.
		/// </summary>
		private IFileProvider source;
		/// <summary>
		/// Created on first access by Appdatas.
		/// </summary>
		private AppDataItemList appdatas;

        #region  构造
        /// <summary>
        /// 仅仅提供apk文件的基础信息，结构体的方式处理
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="path"></param>
        public AppItem(AppManager owner, string path)
        {
            // Builds a placeholder for an APK that is not yet on the device. Only the names and
            // the extension come from the path, and the install time is now. NewAdded is set so
            // that GetSaveTask treats a delete as local only.
            this.owner = owner;
            Record.displayname = UnixPath.GetFileNameWithoutExtension(path);
            Record.filename = UnixPath.GetFileName(path);
            Record.extension = UnixPath.GetExtensionWithoutDot(path);
            Record.installdate = DateTime.Now;
            attrs = MediaAttributes.NewAdded;
        }

        public AppItem(AppManager owner, AppNode node)
		{
			this.owner = owner;
			// Fills the record from a device node. The item passed in is not used by FromNode.
			Record.FromNode(node, this);
		}
        #endregion

        public IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState)
		{
			// Both Busy flags stay set until the chosen completion handler clears them.
			attrs |= MediaAttributes.Busy;
			attrs |= MediaAttributes.BusyNotRefresh;

            IDaemonManager daemonMgr = owner.Device.DaemonManager;
			// Root power needs the device to report root and a non-null daemon manager that also
			// reports it.
			bool hasrootPower = owner.Device.DeviceInfo.HasRoot && daemonMgr != null && daemonMgr.HasRootPower;
			
            if (!owner.Device.Connection.IsSupportADB || hasrootPower || IsSystem)
            {
				wifiwaitTask = new AsyncTask(OnWaitWiFiInstall, null);
                // The wait task is created before the request, so WaitCompleted blocks from this
                // point until Complete fires it.
                return AppOperator.MovePlaceApp(owner.Session, PackageName, OnWifiMovePlaceCompleted, completed, userState);
            }
            else
            {
				SyncCompletedHandler callback = new SyncCompletedHandler(this.OnADBMovePlaceCompleted);
				// Combined delegates run in order, so OnADBMovePlaceCompleted refreshes the item
				// before the caller's handler runs.
				callback += completed;
				return AndroidAppHelper.MoveAppPlace(owner.Device.Connection.DeviceInfo.PSN, this.Path, destMedia, AndroidAppInstallOptions.Override | AndroidAppInstallOptions.RemoveSourceFile, callback, userState);
            }
		}
		void OnWifiMovePlaceCompleted(object sender, IQResponseEventArgs e)
		{
			attrs &= ~MediaAttributes.Busy;
			attrs &= ~MediaAttributes.BusyNotRefresh;
			// Only a response carrying a node changes the record, and a Detached item is left
			// alone. Error responses just clear the Busy flags.
			if (e.State == IQResponseType.response)
			{
				InstallAppResponse response = e.GetResponse<InstallAppResponse>();
				if (response.item != null && ItemState != DataItemState.Detached)
				{
					Record.FromNode(response.item, this);
					if (response.item.icon != null)
					{
						Record.iconData = Convert.FromBase64String(response.item.icon);
					}
				}
			}
		}

		public IAsyncTask Put(IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
		{
			// Size is taken from the source before the transfer starts, so the item shows a size
			// while it is still Busy.
			Record.size = source.Length;
			attrs |= MediaAttributes.Busy;
			this.source = source;
            if (this.owner.Device.Connection.IsSupportADB)
            {
                SyncCompletedHandler callback = OnADBInstallCompleted + completed;
                return AndroidAppHelper.InstallApp(this.owner.Device.DeviceInfo.PSN, source, installMedia, options, callback, userState);
            }
            else
            {
                string path = GetRemoteCacheDir(this.owner.Device.IsStorageExists);
                source.GetFileName();
                string fileName = source.GetFileName();
                if (string.IsNullOrEmpty(fileName))
                {
                    // When the source has no name, a braced GUID plus
                    // PackageExtensions.Apk_Extension is used.
                    fileName = Guid.NewGuid().ToString("B") + "." + PackageExtensions.Apk_Extension;
                }
                string destPath = UnixPath.Combine(path, fileName);
                // Stored so that DeleteCachedApp can remove the upload after an install or a
                // failure.
                this.destPath = destPath;
                SyncCompletedHandler callback = OnWiFiInstallCompleted + completed;
                wifiwaitTask = new AsyncTask(OnWaitWiFiInstall, null);
                return this.owner.Device.FileManager.PutAppFile(destPath, source, AndroidAppOptions.ToLocation(installMedia), callback, userState);
            }
		}
		/// <summary>
		/// The worker blocks on its own task's WaitDone and returns that result. Complete releases
		/// it through FireCompleted.
		/// </summary>
		bool OnWaitWiFiInstall(AsyncTask task, object userState)
		{
			return task.WaitDone();
		}
		void OnADBMovePlaceCompleted(object sender, SyncCompletedEventArgs e)
		{
			attrs &= ~MediaAttributes.Busy;
			attrs &= ~MediaAttributes.BusyNotRefresh;
			if (e.Result == SyncResult.Success)
			{
				IAsyncTask task = LoadAllInfo(null, null);
				// Refreshes synchronously, with no timeout, before the combined caller's handler
				// runs.
				task.WaitDone();

			}
		}
		void OnADBInstallCompleted(object sender, SyncCompletedEventArgs e)
		{
			attrs &= ~MediaAttributes.NewAdded;
			attrs &= ~MediaAttributes.Busy;
			// The package name is read from the APK first because LoadAllInfo queries by
			// PackageName, and an item built from a path has none.
			if (e.Result == SyncResult.Success && ItemExists)
			{
                try
                {
                    using (Stream stream = source.OpenRead(FileOptions.RandomAccess))
                    {
                        using (ApkDecoder decoder = new ApkDecoder(stream))
                        {
                            // If decoding fails or throws, packagename keeps its earlier value,
                            // and the exception is only traced.
                            if (decoder.DecodePackage())
                            {
                                Record.packagename = decoder.PackageName;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
				Record.installdate = System.DateTime.Now;
				IAsyncTask task = LoadAllInfo(null, null);
				if (task != null)
				{
					// Waits at most 20000 ms. AcceptChanges then runs whether or not the refresh
					// finished.
					task.WaitDone(20000);

				}
				AcceptChanges();
			}
			this.source = null;
			// Runs on every outcome, so waiters are released even after a failed install.
			Complete();
		}

        private string GetRemoteCacheDir(bool isSDCardExists)
        {
            var storage = this.owner.Device;
            string sData = storage.StorageInfos.IntallAPP_DeviceDataPath;
            string sSDCard = storage.StorageInfos.IntallAPP_DeviceSDCardPath;

            string path;
            // The SD card path is used only when a card exists and has strictly more free space
            // than internal memory. For example, card 2 GB against memory 1 GB picks the card, and
            // equal space picks the data path.
            if (isSDCardExists && storage.StorageInfos.Card.Available > storage.StorageInfos.Memory.Available)
                path = sSDCard;
            else
                path = sData;

            return path;
        }
		internal void DeleteCachedApp()
		{
			// Does nothing when nothing was uploaded over the request route.
			if (!String.IsNullOrEmpty(destPath))
				owner.Device.FileManager.Delete(destPath);
		}

		void OnWiFiInstallCompleted(object sender, SyncCompletedEventArgs e)
		{
			// The cast assumes that sender is the SendAppTransferItem of the upload, and it throws
			// otherwise.
			SendAppTransferItem item = (SendAppTransferItem)sender;
			attrs &= ~MediaAttributes.NewAdded;
			attrs &= ~MediaAttributes.Busy;
			if (e.Result == SyncResult.Success)
			{
				// The installed node from the device is preferred. Without it, the record is
				// filled from the uploaded APK itself.
				if (item.InstallResult != null && item.InstallResult.item != null)
				{
					Record.FromNode(item.InstallResult.item, this);
					AcceptChanges();
				}
				else
				{
					using (System.IO.Stream stream = item.Source.OpenRead(System.IO.FileOptions.RandomAccess))
					{
						Record.FromStream(stream);
						AcceptChanges();
					}

				}
			}
			else if (e.ErrorCode != 1)
			{
				RejectChanges();
				DeleteCachedApp();
				Complete();
			}
			this.source = null;
		}
		/// <summary>
		/// Accepts the install, removes the uploaded APK, refreshes info for up to 10000 ms,
		/// releases waiters, and only then raises WiFiInstallCompleted.
		/// </summary>
		internal void OnWiFiInstallCompleted(EventArgs e)
		{
			AcceptChanges();
			DeleteCachedApp();
			IAsyncTask task = LoadAllInfo(null, null);
			task.WaitDone(10000);
			Complete();

			if (WiFiInstallCompleted != null)
				WiFiInstallCompleted(this, e);
		}
		internal void OnWiFiUnInstallCompleted(EventArgs e)
		{
			AcceptChanges();

			if (WiFiUnInstallCompleted != null)
				WiFiUnInstallCompleted(this, e);
		}

		public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Writes the cached icon bytes unchanged. Returns false only when no icon is cached.
		/// </summary>
		bool GetThumbnailWorker(AsyncTask task, IFileConsumer storage, System.Drawing.Size resolution)
		{
			bool ii = false;
			if (Record.iconData != null)
			{
				using (Stream stream = storage.Create(FileOptions.SequentialScan))
				{
					stream.Write(Record.iconData, 0, Record.iconData.Length);
				}
				ii = true;
			}
			return ii;
		}
		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			// A cached icon is written by a local task with no device request. Otherwise the icon
			// is fetched, cached in the record and written when the response arrives.
			if (Record.iconData != null)
			{
				AsyncTask task = AsyncTask.NewTask<IFileConsumer, Size>(string.Empty, GetThumbnailWorker, storage, resolution, completed, userState);
				task.Start();
				return task;
			}
			IQResponseEventHandler callback = (sender, e) =>
			{
				if (e.State == IQResponseType.response)
				{
					InstallAppResponse response = e.GetResponse<InstallAppResponse>();
					if (response.item != null && ItemState != DataItemState.Detached && response.item.icon != null)
					{
						try
						{
							Record.iconData = Convert.FromBase64String(response.item.icon);
						}
						catch (Exception ex)
						{
							Trace.WriteLine("Decode App thumbnail error:" + ex.Message);
						}
                        // If decoding fails here, iconData stays null and storage is left
                        // untouched.
                        if (Record.iconData != null)
						{
							using (Stream stream = storage.Create(FileOptions.SequentialScan))
							{
								stream.Write(Record.iconData, 0, Record.iconData.Length);
							}
						}
					}
				}
			};

			return AppOperator.GetAppThumbnail(owner.Session, this.PackageName, callback, completed, userState);
		}
		/// <summary>
		/// Queries by PackageName. OnLoadAllInfo then refills the record unless the item is
		/// Detached.
		/// </summary>
		public IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState)
		{
			return AppOperator.GetAppInfo(owner.Session, this.PackageName, OnLoadAllInfo, completed, userState);
		}
		void OnLoadAllInfo(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				InstallAppResponse response = e.GetResponse<InstallAppResponse>();
				if (response.item != null && ItemState != DataItemState.Detached)
				{
					Record.FromNode(response.item, this);
				}
			}
		}
		public IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState)
		{
			if (IsSystem)
			{
				// Sends a request only for system apps. For any other app, a DummyAsyncTask is
				// returned and nothing is sent.
				return AppOperator.ClearAppdata(owner.Session, this.PackageName, OnClearAppdata, completed, userState);
			}
			else
			{
				return new DummyAsyncTask(true, completed, userState);
			}
		}
		void OnClearAppdata(object sender, IQResponseEventArgs e)
		{
		}

		public IAsyncTask ClearBoot(SyncCompletedHandler completed, object userState)
		{
			// Returns null for system apps, so callers must handle a null task.
			if (!IsSystem)
				return AppOperator.ClearBoot(owner.Session, this.PackageName, OnClearBoot, completed, userState);
			return null;
		}
		void OnClearBoot(object sender, IQResponseEventArgs e)
		{
		}
		public IAsyncTask Get(IFileConsumer storage,  SyncCompletedHandler completed, object userState)
		{
			// Get and Open both address the APK at Record.sourcedir on the device.
			return owner.Device.FileManager.GetFile(this.Path, storage, completed, userState);
		}
		public Stream Open(FileStreamAccess mode, FileOptions options)
		{
			return owner.Device.FileManager.Open(Path, mode, options);
		}
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return Put(source, AppInstallMedia.Auto, AppInstallOptions.None, completed, userState);
        }
		internal void ResetNewAdded()
		{
			attrs &= ~MediaAttributes.NewAdded;
		}
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
		{
			// Only a Deleted item produces a task. Any other state returns null.
			DataItemState state = this.ItemState;
			if (state == DataItemState.Deleted)
			{
				// An APK that was never installed is only removed locally by accepting the
				// deletion, and no task is returned.
				if ((this.attrs & MediaAttributes.NewAdded) == MediaAttributes.NewAdded)
				{
					AcceptChanges();
				}
				else
				{
					IDaemonManager daemonMgr = owner.Device.DaemonManager;
					bool hasrootPower = owner.Device.DeviceInfo.HasRoot && daemonMgr != null && daemonMgr.HasRootPower;
					// Same route choice as MovePlace: a remove IQ packet, or an ADB uninstall with
					// no options.
					if (!owner.Device.Connection.IsSupportADB || hasrootPower || IsSystem)
					{
						IQPacket packet = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.remove, this.PackageName));
						
						return new DataIQQueryTask(packet, OnWifiDeleteCompleted, itemCompleted, userState, this,
							SyncItemAction.Remove);
					}
                    else
                    {
                        return new AppRemoveQueryTask(this
                                  , this.owner.Device.DeviceInfo.PSN
                                  , this.PackageName, AndroidAppUninstallOptions.None, itemCompleted, userState);
					}
				}
			}
			return null;
		}
		void OnWifiDeleteCompleted(object sender, IQResponseEventArgs e)
		{
			switch (e.State)
			{
			case IQResponseType.response:
				AcceptChanges();
				break;
			case IQResponseType.error:
			case IQResponseType.cancelled:
				// A cancelled request neither accepts nor rolls back, so the item stays Deleted
				// and is still waiting to be saved.
				if (e.ErrorCode != (int)ErrorCode.Cancelled)
				{
					//恢复之前的状态
					RejectChanges();
				}

				break;
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			IQQueryTask task = GetSaveTask(callback, userState);
			if (task != null)
				task.Start(owner.Session);
			return task;
		}

		public bool WaitCompleted(int millisecondsTimeout)
		{
			AsyncTask waitTask;
			// Only the read of the field is locked. The wait happens outside the lock, so Complete
			// can still take the lock and fire the task. With no wait task, the method returns
			// true at once.
			lock (this)
			{
				waitTask = wifiwaitTask;
			}
			if (waitTask != null)
				return waitTask.WaitDone(millisecondsTimeout);
			return true;
		}
		void Complete()
		{
			lock (this)
			{
				if (wifiwaitTask != null)
					wifiwaitTask.FireCompleted();
			}
		}
		public AppManager Owner => owner;

        public bool HasAppdatas
		{
			get
			{
				// True when ApkConfigs lists this package name.
				return ApkConfigs.GetInstance().Contains(this.PackageName);
			}
		}
		#region IDeviceAppItem Members
		IAppDataItemList IAppDataAppItem.Appdatas => Appdatas;

        public AppDataItemList Appdatas
		{
			get
			{
				// Created lazily without locking.
				if (appdatas == null)
				{
					appdatas = new AppDataItemList(this);
				}
				return appdatas;
			}
		}

        #endregion

        #region IAppItem Members
        public string Title
        {
            get { return Record.displayname; }
            set
            {

            }
        }
        public string PackageName
        {
            get { return Record.packagename; }
        }
        public string DisplayName
        {
            get { return Record.displayname; }
        }
        public string FileName
        {
            get { return Record.filename; }
        }
        /// <summary>
        /// apk文件扩展名(无点)
        /// </summary>
        public string Extension
        {
            get { return Record.extension; }
        }
        public string Path
        {
            get { return Record.sourcedir; }
        }
        public string DataPath
        {
            get { return Record.dataPath; }
        }
        public DateTime AddedTime
        {
            get { return Record.installdate; }
        }
        public string Version
        {
            get { return Record.versionname; }
        }

        public int VersionCode
        {
            get { return Record.versioncode; }
        }
        public long Size
        {
            get { return Record.size; }
        }
        public long CacheSize => Record.cachesize;

        public long DataSize => Record.datasize;

        public long Memory => Record.memory;

        public int Id => Record.uid;


        public MediaAttributes Attributes
        {
            get { return attrs; }
        }
        public AppAttributes AppAttributes
        {
            get { return Record.attrs; }
        }
        public bool IsSystem
        {
            get { return (this.AppAttributes & AppAttributes.System) == AppAttributes.System; }
        }
        public bool CanntMove
        {
            get { return (this.AppAttributes & AppAttributes.CanntUninstall) == AppAttributes.CanntUninstall; }
        }
        public bool IsBoot
        {
            get { return (this.AppAttributes & AppAttributes.BootApp) == AppAttributes.BootApp; }
            // Setting only adds BootApp. Clearing rebuilds the flags from System, Daemon, Running
            // and CanntUninstall alone and drops any other flag, so System|BootApp becomes System.
            set
            {
                if (value)
                    Record.attrs |= AppAttributes.BootApp;
                else
                {
                    AppAttributes tempAttrs = AppAttributes.None;

                    if (this.IsSystem)
                        tempAttrs |= AppAttributes.System;
                    if (this.IsDaemon)
                        tempAttrs |= AppAttributes.Daemon;
                    if (this.IsRunning)
                        tempAttrs |= AppAttributes.Running;

                    if (this.CanntMove)
                        tempAttrs |= AppAttributes.CanntUninstall;

                    Record.attrs = tempAttrs;
                }
            }
        }
        public bool IsDaemon
        {
            get { return (this.AppAttributes & AppAttributes.Daemon) == AppAttributes.Daemon; }
        }
        public bool IsRunning
        {
            get { return (this.AppAttributes & AppAttributes.Running) == AppAttributes.Running; }
        }
        public MediaType MediaType
        {
            get { return MediaType.Application; }
        }
        public DateTime ModifiedTime
        {
            get { return Record.installdate; }
        }
        public StoreMedium StoreMedium
        {
            get
            {
                switch (this.InstallMedia)
                {
                case AppInstallMedia.InternalMemory:
                return StoreMedium.InternalMemory;
                case AppInstallMedia.ExternalMemory:
                return StoreMedium.ExternalMemory;
                default:
                return StoreMedium.Auto;
                }

            }
        }

        public AppInstallMedia InstallMedia
        {
            get
            {
                var appInstallLocation = Record.isextstorage;
                // The record holds only a bool, so this property yields ExternalMemory or
                // InternalMemory and never any other value.
                return (appInstallLocation == true) ? AppInstallMedia.ExternalMemory : AppInstallMedia.InternalMemory;
            }
            private set
            {
                Record.isextstorage = value == AppInstallMedia.ExternalMemory;
            }
        }
        public string MimeType
        {
            get { return "application/vnd.android.package-archive"; }
        }

        public IDictionary<string, string> Permissions
        {
            get { return Record.permissions; }
        }
        #endregion

        public event EventHandler WiFiInstallCompleted;
        public event EventHandler WiFiUnInstallCompleted;

	}
}
