/*
 * Exposes identity details of a connected Windows Phone backup device through the shared
 * device-info interfaces. The constructor seeds a key/value dictionary with fixed entries and
 * copies the display name and PSN from the device's connection. Load then runs InitDeviceInfo on
 * an AsyncTask, which refreshes manufacturer, model, alias and display name from that same
 * connection before raising Loaded. Platform, sync support and OS version are fixed values rather
 * than read from the device.
 */
using System;

using ZALRELIN.Configuration;

namespace ZALRELIN.Device.WinPhone
{
    class DeviceInfo : DeviceInfoField, IDeviceInfo, IMobileReadSync
    {
        private WinPhoneBackupDevice device;
        public DeviceInfo(WinPhoneBackupDevice device)
        {
            DeviceInfoDictionary dict = new DeviceInfoDictionary();
            dict.Add(DeviceInfoKeyers.DisplayName, "Window Phone");
            dict.Add(DeviceInfoKeyers.CustomName, "");
            dict.Add(DeviceInfoKeyers.Alias, "");
            dict.Add(DeviceInfoKeyers.Manufacturer, "Microsoft");
            this.dict = dict;
            this.device = device;
            this.Model = string.Empty;
            this.Manufacturer = string.Empty;
            // Display name and IMEI are filled at once so they can be read before Load completes;
            // Model and Manufacturer stay empty until InitDeviceInfo runs.
            this.DisplayName = device.Connection.DeviceInfo.DisplayName;
            this.IMEI = device.Connection.DeviceInfo.PSN;
        }

        public void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            return;
        }


        public BatteryStatus BatteryStatus
        {
            get;
            private set;
        }

        protected DeviceInfoDictionary dict;
        public IDeviceInfoDictionary DeviceInfoDict
        {
            get { return this.dict; }
        }

        /// <summary>
        /// Starts the work right away; GetLoadTask gives the same task unstarted.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(OnLoadWork, null, callback, userState);
        }

        /// <summary>
        /// Refreshes the fields first, then always reports success to Loaded and returns true.
        /// </summary>
        private bool OnLoadWork(AsyncTask task, object userState)
        {
            this.InitDeviceInfo();
            this.OnLoad(task.GetCompletedEventArgs(true));
            return true;
        }

        private void InitDeviceInfo()
        {
            this.Manufacturer = this.device.Connection.DeviceInfo.Manufacturer;
            this.Model = this.device.Connection.DeviceInfo.Model;
            this.Alias = this.device.Connection.DeviceInfo.Alias;
            // On Windows the connection's display name is used directly; elsewhere the USB product
            // string is preferred, falling back to the connection's name when the device info is
            // not USB-based or the product string is null or empty.
            if (ZALRELIN.Common.OSUtils.IsWindows)
            {
                this.DisplayName = this.device.Connection.DeviceInfo.DisplayName;
            }
            else
            {
                IUSBDeviceBaseInfo baseInfo = this.device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                if (baseInfo != null)
                {
                    this.DisplayName = baseInfo.DeviceNode.Product;
                }

                if (String.IsNullOrEmpty(this.DisplayName))
                {
                    this.DisplayName = this.device.Connection.DeviceInfo.DisplayName;
                }
            }
        }


        public event SyncCompletedHandler Loaded;

        private void OnLoad(SyncCompletedEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list if a subscriber leaves in between.
            SyncCompletedHandler loaded = this.Loaded;
            if (loaded != null)
            {
                loaded(this, e);
            }
        }

        public event EventHandler Changed;

        private void OnChanged(EventArgs e)
        {
            EventHandler changed = this.Changed;
            if (changed != null)
            {
                changed(this, e);
            }
        }

        public bool ContainsExpertInterface()
        {
            return false;
        }

        public SyncState SyncState
        {
            get;private set;
        }


        public int SyncVersion
        {
            get;
            private set;
        }

        public MobilePlatformID OSPlatform
        {
            get { return MobilePlatformID.WindowsPhone; }
            // Assignments are ignored, so the platform always reads WindowsPhone.
            set { }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.TrustedComputer; }
        }

        /// <summary>
        /// Handlers passed to add are not stored, so subscribing never yields battery
        /// notifications.
        /// </summary>
        public event BatteryNotifyEventHandler BatteryNotification {
            add { }
            remove { }
        }

        public Version OSVersionCode
        {
            get
            {
                return new Version("8.0");
            }
            // Whatever value is assigned, the base class's member of the same name is set to the
            // fixed string "8.0"; the getter builds a new Version 8.0 on every read.
            set
            {
                base.OSVersionCode = "8.0";
            }
        }
    }
}
