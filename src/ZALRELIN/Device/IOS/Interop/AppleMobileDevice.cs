using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.IOS.Interop
{
    /// <summary>
    /// What the program needs of the desktop's device support: the installed iTunes version, and
    /// commands to a device in recovery mode, which are iBoot console commands sent as USB vendor
    /// control requests (request type 0x40, request 0, the command text with its terminating
    /// zero).
    /// </summary>
    public static class AppleMobileDevice
    {
        private const int RecoveryRequestType = 0x40;
        private const int RecoveryRequest = 0;

        private static Version itunesVersion;

        /// <summary>
        /// The file version of the installed iTunes (found through its App Paths entry); 0.0
        /// when there is none (and on systems without a registry).
        /// </summary>
        public static Version iTunesVersion
        {
            get
            {
                if (itunesVersion == null)
                {
                    itunesVersion = ReadiTunesVersion();
                }
                return itunesVersion;
            }
        }

        private static Version ReadiTunesVersion()
        {
            if (!OSUtils.IsWindows)
            {
                return new Version(0, 0);
            }
            const string appPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe";
            foreach (RegistryKey root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey key = root.OpenSubKey(appPath))
                    {
                        string exe = key == null ? null : key.GetValue(string.Empty) as string;
                        if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                        {
                            FileVersionInfo info = FileVersionInfo.GetVersionInfo(exe);
                            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Read iTunes version error: ", ex);
                }
            }
            return new Version(0, 0);
        }

        /// <summary>
        /// Opens the USB device of a recovery-mode node; null when it cannot be opened.
        /// </summary>
        public static IUSBIOInterface OpenRecoveryModeDevice(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }
            try
            {
                IUSBIOInterface usb = DeviceHelper.GetIOInterface(devicePath);
                if (usb != null && usb.Open(IntPtr.Zero))
                {
                    return usb;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Open recovery mode device error: ", ex);
            }
            return null;
        }

        /// <summary>
        /// Sets whether the device boots the system by itself (the auto-boot variable) and saves
        /// the setting.
        /// </summary>
        public static bool AMRecoveryModeDeviceSetAutoBoot(IUSBIOInterface device, bool autoBoot)
        {
            return SendCommand(device, "setenv auto-boot " + (autoBoot ? "true" : "false"))
                && SendCommand(device, "saveenv");
        }

        public static bool AMRecoveryModeDeviceReboot(IUSBIOInterface device)
        {
            return SendCommand(device, "reboot");
        }

        private static bool SendCommand(IUSBIOInterface device, string command)
        {
            if (device == null)
            {
                return false;
            }
            byte[] data = Encoding.ASCII.GetBytes(command + "\0");
            return device.IOCtl(0, RecoveryRequestType, RecoveryRequest, 0, 0, data, 0, data.Length);
        }
    }
}
