using System;
using ZALRELIN.Control.SE;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.SEIOS
{
    /// <summary>
    /// An iPhone to be erased. It can be erased only without a backup password, a passcode or
    /// Find My iPhone; its personal data (contacts, messages, calls, calendars, notes) is cleared
    /// and the phone restarted before free space is filled.
    /// </summary>
    public class SEIOSDevice : IWipeDevice
    {
        public const int BackupPasswordSet = -31;
        public const int PasscodeSet = -35;
        public const int FindMyiPhoneOn = -37;

        private readonly IMobileDevice device;
        private readonly IOSWipeManager wipeManager;

        public SEIOSDevice(IMobileDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.device = device;
            this.wipeManager = new IOSWipeManager(device);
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

        private sealed class IOSWipeManager : DeviceWipeManager
        {
            public IOSWipeManager(IMobileDevice device)
                : base(device)
            {
            }

            protected override bool WipePlatformCategory(AsyncTask task, WipeLevel level, WipeCategory category)
            {
                switch (category)
                {
                    case WipeCategory.NONE:
                        return CheckProtection(task);
                    case WipeCategory.FindIPhone:
                        return CheckFindMyiPhone(task);
                    case WipeCategory.ResetSettings:
                        return ClearPersonalData(task);
                    default:
                        throw new NotSupportedException("An iPhone is not erased by " + category + ".");
                }
            }

            private IIOSDeviceInfo ReadInfo(AsyncTask task)
            {
                IIOSDeviceInfo info = Device.DeviceInfo as IIOSDeviceInfo;
                if (info == null)
                {
                    throw new NotSupportedException("The device is not an iPhone.");
                }
                return Load(task, info) ? info : null;
            }

            /// <summary>
            /// Fails with BackupPasswordSet or PasscodeSet while either is set.
            /// </summary>
            private bool CheckProtection(AsyncTask task)
            {
                IIOSDeviceInfo info = ReadInfo(task);
                if (info == null)
                {
                    return false;
                }
                if (info.BackupWillEncrypt)
                {
                    task.ErrorCode = BackupPasswordSet;
                    return false;
                }
                if (info.PasswordProtected)
                {
                    task.ErrorCode = PasscodeSet;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Fails with FindMyiPhoneOn while Find My iPhone is on.
            /// </summary>
            private bool CheckFindMyiPhone(AsyncTask task)
            {
                IIOSDeviceInfo info = ReadInfo(task);
                if (info == null)
                {
                    return false;
                }
                if (info.FindMyiPhone)
                {
                    task.ErrorCode = FindMyiPhoneOn;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Clears contacts, messages, calls, calendars and notes, then restarts the phone.
            /// </summary>
            private bool ClearPersonalData(AsyncTask task)
            {
                bool ok = true;
                if (Device.ContactManager != null)
                    ok &= Run(task, Device.ContactManager.ClearAll(null, null));
                if (Device.SmsManager != null)
                    ok &= Run(task, Device.SmsManager.ClearAll(null, null));
                if (Device.CallManager != null)
                    ok &= Run(task, Device.CallManager.ClearAll(null, null));
                if (Device.CalendarManager != null)
                    ok &= Run(task, Device.CalendarManager.ClearAll(null, null));
                if (Device.NotesManager != null)
                    ok &= Run(task, Device.NotesManager.ClearAll(null, null));
                if (!ok || task.IsCancelled)
                {
                    return false;
                }
                return Run(task, Device.Connection.Shutdown(DeviceShutdownKind.Restart, null, null));
            }
        }
    }
}
