/*
 * Represents one application package stored in the backup device's Apps folder, backed by an
 * AppRecord, together with the list of the app's saved data entries. Put writes the package
 * through the device FileManager to the item's own path and accepts changes once the transfer
 * succeeds. Assign copies identity, size and permission details from another IDeviceAppItem into
 * the record. Permissions are stored as an array of key/value records and returned as a fresh
 * dictionary on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{

    internal class AppItem : FileMedia<AppRecord>, IDeviceAppItem, IAppDataAppItem
    {
        private AppManager owner;
        private AppDataItemList datas;

        /// <summary>
        /// Used for new packages, whose path comes from AppItemList.Add. The media type is set to
        /// App here, while items built from a loaded record keep whatever the record holds.
        /// </summary>
        public AppItem(AppManager owner, string fullName)
            : base(fullName)
        {
            this.owner = owner;
            datas = new AppDataItemList(this);
            this.MediaType = ZALRELIN.Device.MediaType.App;
        }

        public AppItem(AppManager owner, AppRecord record) : base(record) 
        {
            this.owner = owner;
            datas = new AppDataItemList(this);
        }

        #region --应用程序数据管理--

        /// <summary>
        /// Empties the in-memory data list and reports completion immediately; this method does not
        /// write the data list file.
        /// </summary>
        public IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState)
        {
            datas.Clear();
            return new DummyAsyncTask(true, completed, userState);
        }
        #endregion --应用程序数据管理--

        #region --应用程序管理--

        /// <summary>
        /// The size is recorded before the transfer starts. OnPutFile is combined ahead of
        /// completed, so changes are accepted before the caller is notified.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, AppInstallMedia appInstallMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            Record.Size = source.Length;
            return FileManager.PutFile(this.Path, source, OnPutFile + completed, userState);
        }

        void OnPutFile(object sender, SyncCompletedEventArgs e)
        {
            // Only a successful transfer accepts changes; after a failure the item stays marked as
            // changed.
            if (e.IsSuccessCompleted)
            {
                AcceptChanges();
            }
        }
        #endregion --应用程序管理--

        #region --IMediaSync 成员--

        public override FileManager FileManager { get { return owner.Device.FileManager; } }

        /// <summary>
        /// After the base copy, permissions are rebuilt from app.Permissions into a new array, so
        /// the record holds its own PermissionRecord objects rather than the source dictionary.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IDeviceAppItem app = source as IDeviceAppItem;
            if (app != null)
            {
                Record.Id = app.Id;
                Record.PackageName = app.PackageName;
                Record.DisplayName = app.DisplayName;
                Record.Version = app.Version;
                Record.VersionCode = app.VersionCode;
                Record.CacheSize = app.CacheSize;
                Record.DataSize = app.DataSize;
                Record.Memory = app.Memory;
                List<PermissionRecord> rs = new List<PermissionRecord>();
                foreach (var kvp in app.Permissions)
                {
                    PermissionRecord record = new PermissionRecord();
                    record.Key = kvp.Key;
                    record.Value = kvp.Value;
                    rs.Add(record);
                }
                Record.Permissions = rs.ToArray();
            }
        }

        #endregion --IMediaSync 成员--

        #region --IAppItem--

        public AppManager Owner { get { return owner; } }

        public string PackageName
        {
            get { return Record.PackageName; }
            set { Record.PackageName = value; }
        }

        public string DisplayName
        {
            get { return Record.DisplayName; }
        }

        /// <summary>
        /// Returns the record's Path, the same path the package file is written to.
        /// </summary>
        public string DataPath
        {
            get { return Record.Path; }
        }


        public string Version
        {
            get { return Record.Version; }
        }



        public int VersionCode
        {
            get { return Record.VersionCode; }
        }

        public long CacheSize
        {
            get { return Record.CacheSize; }
        }

        public long DataSize
        {
            get { return Record.DataSize; }
        }

        public long Memory
        {
            get { return Record.Memory; }
        }
        public bool IsSystem { get { return Record.IsSystem; } }

        /// <summary>
        /// Always None for items on this device.
        /// </summary>
        public AppAttributes AppAttributes
        {
            get { return AppAttributes.None; }
        }

        /// <summary>
        /// Builds a new dictionary on every read, so edits to it never reach the record. Duplicate
        /// keys keep their first value: records (a,1),(a,2) give {a:1}. A null array gives an empty
        /// dictionary.
        /// </summary>
        public IDictionary<string, string> Permissions
        {
            get
            {
                Dictionary<string, string> rs = new Dictionary<string, string>();
                if (Record.Permissions != null)
                {
                    foreach (PermissionRecord record in Record.Permissions)
                    {
                        if (!rs.ContainsKey(record.Key))
                        {
                            rs.Add(record.Key, record.Value);
                        }
                    }
                }
                return rs;
            }
        }

        /// <summary>
        /// Delegates to the data list, which only checks whether its list file exists.
        /// </summary>
        public bool HasAppdatas
        {
            get { return datas.HasAppdatas; }
        }

        public AppDataItemList Appdatas { get { return datas; } }

        IAppDataItemList IAppDataAppItem.Appdatas
        {
            get { return datas; }
        }

        public event EventHandler WiFiInstallCompleted
        {
            add { }//此事件iPhone未实现，提供一个空的access器，不会报错，但事件不会被调用
            remove { }
        }

        public event EventHandler WiFiUnInstallCompleted
        {
            add { }//此事件iPhone未实现，提供一个空的access器，不会报错，但事件不会被调用
            remove { }
        }

        #endregion --IDeviceAppItem 成员--

        #region --IIdentityObject 成员--



        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }

        #endregion --IIdentityObject 成员--

        #region --IAppItem2 成员--

        /// <summary>
        /// Plain auto-property that is not stored in Record, so it is not part of the records the
        /// list writes.
        /// </summary>
        public bool IsBoot { get; set; }

        #endregion
    }
}
