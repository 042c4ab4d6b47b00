using System;
using ZALRELIN.Control.SE;

namespace ZALRELIN.Device.SEAndroid
{
    /// <summary>
    /// An Android phone to be erased. Besides apps, media, photos and free space, its personal
    /// data goes with a factory reset the phone is asked for.
    /// </summary>
    public class SEAndroidDevice : IWipeDevice, IDisposable
    {
        private readonly IMobileDevice device;
        private readonly AndroidWipeManager wipeManager;

        public SEAndroidDevice(IMobileDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.device = device;
            this.wipeManager = new AndroidWipeManager(device);
        }

        public IWipeManager WipeManager
        {
            get { return wipeManager; }
        }

        public IDeviceInfo DeviceInfo
        {
            get { return device.DeviceInfo; }
        }

        public IDeviceConnection Connection
        {
            get { return device.Connection; }
        }

        /// <summary>
        /// Stops the erase parts still running.
        /// </summary>
        public void Dispose()
        {
            wipeManager.Dispose();
        }

        private sealed class AndroidWipeManager : DeviceWipeManager
        {
            public AndroidWipeManager(IMobileDevice device)
                : base(device)
            {
            }

            /// <summary>
            /// Reset asks the phone for a factory reset (the phone shows its own confirmation).
            /// </summary>
            protected override bool WipePlatformCategory(AsyncTask task, WipeLevel level, WipeCategory category)
            {
                if (category != WipeCategory.Reset)
                {
                    throw new NotSupportedException("An Android phone is not erased by " + category + ".");
                }
                IRestoreFactorySettings settings = Device.Settings as IRestoreFactorySettings;
                if (settings == null)
                {
                    throw new NotSupportedException("The phone can't be reset to its factory state.");
                }
                return Run(task, settings.RestoreFactory(RestoreFactoryOptions.None, null, null));
            }
        }
    }
}
