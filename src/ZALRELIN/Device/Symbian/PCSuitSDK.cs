/*
 * Wraps the native PC suite device-management, common, content-access and file-system libraries in
 * process-wide static state: one device-management handle, three initialization flags and a cached
 * install path. The static constructor finds the install path in the registry and prepends it to
 * the process Path. Init then brings the libraries up in order and registers a native callback
 * that turns arrival and removal codes into the static DeviceNotify event. Close tears everything
 * down in reverse order, and Init calls it first so a partly initialized state is reset. Instances
 * add device lookup by matching the tail of a device id against a listed device's first connection
 * address and reading that device's serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using ZALRELIN.ThirdParty.Nokia;
using Microsoft.Win32;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Symbian
{
    internal class PCSuitSDK : IDisposable
    {
        /// <summary>
        /// Version arguments for the Initialize calls, flags for registering and unregistering the
        /// callback, the status codes OnDeviceNotify maps to arrival and removal, and the info kind
        /// requested in GetDeviceVersion.
        /// </summary>
        private const int ApiVersion = 32;
        private const int CommonApiVersion = 10;
        private const int RegisterNotify = 0x10;
        private const int UnregisterNotify = 0x20;
        private const int DeviceArrivedStatus = 0x10010001;
        private const int DeviceRemovedStatus = 0x20;
        private const int DeviceGeneralInfo = 0x10000;

        /// <summary>
        /// Shared by all instances; IntPtr.Zero means no device-management session is open.
        /// </summary>
        static IntPtr dmHandle;

        /// <summary>
        /// Each flag is set once its library is initialized and is cleared by Close before that
        /// library is terminated.
        /// </summary>
        static bool initDM = false;
        static bool initCA = false;
        static bool initFS = false;
        /// <summary>
        /// Serial of the device chosen by the last Connect; DisConnect resets it to an empty
        /// string.
        /// </summary>
        string deviceSN;

        static string pcSuitPath;
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for as long
        /// as it is registered.
        /// </summary>
        static DeviceNotifyCallbackDelegate deviceNotify;
        public static event DeviceNotifyEventHandler DeviceNotify;
        static PCSuitSDK()
        {
            // Created before any Init call, so Close can always unregister the same delegate
            // instance that was registered.
            deviceNotify = new DeviceNotifyCallbackDelegate(OnDeviceNotify);

            InitSdkPath();
        }

        /// <summary>
        /// Each new instance re-runs the static Init, which does nothing when everything is already
        /// initialized.
        /// </summary>
        public PCSuitSDK()
        {
            Init();
        }

        ~PCSuitSDK()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Does the work only while IsInitialized is false, and returns whether a device-management
        /// handle is open, which can be true even if a flag checked by IsInitialized is false.
        /// initDM requires a zero return, while initCA and initFS are set once their Initialize
        /// calls return without throwing. Exceptions are traced and swallowed, leaving whatever
        /// state was reached.
        /// </summary>
        public static bool Init()
        {
            if (!IsInitialized)
            {
                try
                {
                    // Resets partial state from an earlier attempt before initializing again.
                    Close();

                    // Check PCSuit version.
                    InitSdkPath();
                    CONADeviceManagement.DMAPI_GetAPIVersion();

                    int retValue = CONADeviceManagement.DMAPI_Initialize(ApiVersion, 0);
                    initDM = retValue == 0;

                    retValue = CommonFunction.CFAPI_Initialize(CommonApiVersion, IntPtr.Zero);

                    // Content access SDK for backup, contacts, etc..
                    DAContentAccess.CAGetAPIVersion();
                    retValue = DAContentAccess.CAAPI_Initialize(ApiVersion, 0);
                    initCA = true;

                    // File system SDK to download/upload the files via USB.
                    CONAFileSystem.FSAPI_GetAPIVersion();
                    retValue = CONAFileSystem.FSAPI_Initialize(ApiVersion, IntPtr.Zero);
                    initFS = true;

                    // Register the notification handler.
                    CONADeviceManagement.CONAOpenDM(ref dmHandle);
                    // Registration needs the handle opened on the line above, so it comes last.
                    retValue = CONADeviceManagement.CONARegisterNotifyCallback(dmHandle, RegisterNotify, deviceNotify);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Init PCSuitSDK Error: " + ex.Message);
                }
            }

            return dmHandle != IntPtr.Zero;
        }

        /// <summary>
        /// Unregisters the callback, closes the handle, then terminates file system, content
        /// access, device management and common functions in that order. Each flag is cleared
        /// before its Terminate call. Any exception stops the remaining steps and is only traced.
        /// </summary>
        private static void Close()
        {
            try
            {
                // Unregistering the notifier.
                if (deviceNotify != null)
                {
                    CONADeviceManagement.CONARegisterNotifyCallback(dmHandle, UnregisterNotify, deviceNotify);
                }

                if (dmHandle != IntPtr.Zero)
                {
                    CONADeviceManagement.CONACloseDM(dmHandle);
                    dmHandle = IntPtr.Zero;
                }

                if (initFS)
                {
                    initFS = false;
                    CONAFileSystem.FSAPI_Terminate(IntPtr.Zero);
                }

                if (initCA)
                {
                    initCA = false;
                    DAContentAccess.CAAPI_Terminate(0);
                }

                if (initDM)
                {
                    initDM = false;
                    CONADeviceManagement.DMAPI_Terminate(0);
                }

                CommonFunction.CFAPI_Terminate(IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Trace.Write("Finalize PCSuitSDK Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Native callback that maps the two status codes to arrival or removal and ignores any
        /// other status; it returns 0 in every case.
        /// </summary>
        static int OnDeviceNotify(int iStatus, [MarshalAs(UnmanagedType.LPWStr)]
                                  string pstrSerialNumber)
        {
            if (iStatus == DeviceArrivedStatus)
            {
                OnDeviceNotify(pstrSerialNumber, true);
            }
            else if (iStatus == DeviceRemovedStatus)
            {
                OnDeviceNotify(pstrSerialNumber, false);
            }
            return 0;
        }

        /// <summary>
        /// Prepends the given folders to the process Path, joined by the path separator, and adds a
        /// separator before the old value when it is non-empty and does not start with one. Example
        /// on Windows: an old Path of X with paths A and B gives A;B;X, and an empty old Path gives
        /// A;B.
        /// </summary>
        private static void AppendEnvironmentPath(params string[] paths)
        {
            if (paths.Length == 0)
            {
                return;
            }
            string pathString = String.Join(System.IO.Path.PathSeparator.ToString(), paths);

            StringBuilder value = new StringBuilder(
                Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process));

            if (value.Length > 0 && value[0] != System.IO.Path.PathSeparator)
            {
                value.Insert(0, System.IO.Path.PathSeparator);
            }
            value.Insert(0, pathString);
            Environment.SetEnvironmentVariable("Path", value.ToString(), EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// Looks up the path only while none is cached, so a machine without the registry value
        /// retries on every SDKPath read. Path is changed only once, on the first successful
        /// lookup.
        /// </summary>
        private static void InitSdkPath()
        {
            if (string.IsNullOrEmpty(pcSuitPath))
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PC Connectivity Solution", false))
                    {
                        if (key != null)
                        {
                            var keyValue = key.GetValue("PlatformPath");
                            if (keyValue != null)
                            {
                                pcSuitPath = keyValue.ToString();
                                if (!string.IsNullOrEmpty(pcSuitPath))
                                {
                                    AppendEnvironmentPath(pcSuitPath);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("PC suit not Found:" + ex.Message);
                }
            }
        }

        public static string SDKPath
        {
            get
            {
                InitSdkPath();
                return pcSuitPath;
            }
        }

        public static IntPtr DMHandle
        {
            get { return dmHandle; }
        }

        /// <summary>
        /// True only when all three libraries and the handle are up, which is stricter than Init's
        /// return value.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                return initDM && initCA && initFS && (dmHandle != IntPtr.Zero);
            }
        }

        /// <summary>
        /// Finds the device whose first connection address matches the end of deviceId and writes
        /// its serial into psn. Returns false without touching psn on any failure or when nothing
        /// matches. It also stops at the first matching device and returns false when that device's
        /// serial is empty.
        /// </summary>
        public bool FixPSN(string deviceId, ref string psn)
        {
            if (!Init())
            {
                return false;
            }
            int retValue = CONADeviceManagement.CONARefreshDeviceList(dmHandle, 0);
            int deviceCount = 0;

            retValue = CONADeviceManagement.CONAGetDeviceCount(dmHandle, out deviceCount);

            if (retValue >= 0 && deviceCount > 0)
            {
                var allDevice = new CONAPI_DEVICE[deviceCount];
                // Caller-allocated buffer for deviceCount structures. The native call receives
                // deviceCount by reference, and the resulting count is the one passed to
                // CONAFreeDeviceStructure in finally.
                IntPtr ptrDevices = Marshal.AllocCoTaskMem(deviceCount * Marshal.SizeOf(typeof(CONAPI_DEVICE)));
                try
                {
                    retValue = CONADeviceManagement.CONAGetDevices(dmHandle, ref deviceCount, ptrDevices);

                    if (retValue < 0)
                    {
                        return false;
                    }

                    unsafe
                    {
                        var ptr = (byte*)ptrDevices;
                        for (int index = 0; index < deviceCount; index++)
                        {
                            // Steps by the marshalled struct size, so index 2 reads the bytes
                            // starting at twice that size from the start of the buffer.
                            var ptrDevice = ptr + (index * Marshal.SizeOf(typeof(CONAPI_DEVICE)));

                            var device = (CONAPI_DEVICE)Marshal.PtrToStructure((IntPtr)ptrDevice, typeof(CONAPI_DEVICE));
                            allDevice[index] = device;

                            if (device.iNumberOfItems > 0)
                            {
                                // Only the first connection record of each device is examined.
                                var ci = (CONAPI_CONNECTION_INFO)Marshal.PtrToStructure(device.pItems, typeof(CONAPI_CONNECTION_INFO));
                                // 0\38-AA-3C-C8-08-0F
                                var addr = ci.pstrAddress;
                                // Removes a leading 0\ prefix so only the rest is compared. For
                                // example, 0\AB becomes AB, which matches any deviceId ending in
                                // ab under the current culture, ignoring case. An empty address
                                // matches every deviceId.
                                if (!string.IsNullOrEmpty(addr) && addr.StartsWith("0\\", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    addr = addr.Remove(0, 2);
                                }
                                if (deviceId.EndsWith(addr, StringComparison.CurrentCultureIgnoreCase))
                                {                                    
                                    if (!string.IsNullOrEmpty(device.pstrSerialNumber))
                                    {
                                        psn = device.pstrSerialNumber;
                                        return true;
                                    }

                                    return false;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Lets the SDK release what it attached to each structure before the block
                    // itself is freed.
                    if (ptrDevices != IntPtr.Zero)
                    {
                        CONADeviceManagement.CONAFreeDeviceStructure(deviceCount, ptrDevices);
                        Marshal.FreeCoTaskMem(ptrDevices);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the device for this instance and stores its serial in the deviceSN field,
        /// scanning the list in order. An address match wins and ends the scan. Otherwise, with no
        /// serial given the first device is taken, and with a serial given the first device with an
        /// equal serial is taken. Returns false when no device is listed or a NokiaPCSDKException
        /// occurs, and throws SymbianConnectDeviceException when nothing was chosen. Otherwise it
        /// returns whether CONAGetDevices succeeded.
        /// </summary>
        public bool Connect(string deviceId, string deviceSN)
        {
            Trace.WriteLine("Current mobile's deviceSerialNumber：" + deviceSN);
            int retValue = 0;
            try
            {
                Init();

                // Lets check the current device list.
                retValue = CONADeviceManagement.CONARefreshDeviceList(dmHandle, 0);
                Trace.TraceInformation("DMHandle: {0}", dmHandle);
                // A failed refresh is only logged; the count query that follows decides whether to
                // continue.
                if (retValue < 0)
                {
                    Trace.TraceError("{0} CONARefreshDeviceList, Error Code:0x{1:X}", System.Reflection.MethodBase.GetCurrentMethod(), retValue);
                }

                int deviceCount = 0;
                CONAPI_DEVICE[] allDevice = null;
                retValue = CONADeviceManagement.CONAGetDeviceCount(dmHandle, out deviceCount);
                if (retValue < 0)
                {
                    throw new NokiaPCSDKException(retValue);
                }

                if (deviceCount > 0)
                {
                    allDevice = new CONAPI_DEVICE[deviceCount];

                    IntPtr ptrDevices = Marshal.AllocCoTaskMem(deviceCount * Marshal.SizeOf(typeof(CONAPI_DEVICE)));
                    try
                    {
                        retValue = CONADeviceManagement.CONAGetDevices(dmHandle, ref deviceCount, ptrDevices);
                        if (retValue < 0)
                        {
                            throw new NokiaPCSDKException(retValue);
                        }

                        unsafe
                        {

                            var ptr = (byte*)ptrDevices;
                            for (int index = 0; index < deviceCount; index++)
                            {
                                var ptrDevice = ptr + (index * Marshal.SizeOf(typeof(CONAPI_DEVICE)));

                                var device = (CONAPI_DEVICE)Marshal.PtrToStructure((IntPtr)ptrDevice, typeof(CONAPI_DEVICE));
                                allDevice[index] = device;

                                if (device.iNumberOfItems > 0)
                                {
                                    var ci = (CONAPI_CONNECTION_INFO)Marshal.PtrToStructure(device.pItems, typeof(CONAPI_CONNECTION_INFO));
                                    // 0\38-AA-3C-C8-08-0F
                                    var addr = ci.pstrAddress;
                                    if (!string.IsNullOrEmpty(addr) && addr.StartsWith("0\\", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        addr = addr.Remove(0, 2);
                                    }
                                    if (deviceId.EndsWith(addr, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        this.deviceSN = device.pstrSerialNumber;
                                        deviceSN = device.pstrSerialNumber;
                                        break;
                                    }
                                }

                                // Reached when the device has no connection record or its address
                                // did not match; an empty requested serial takes this device.
                                if (string.IsNullOrEmpty(deviceSN))
                                {
                                    Trace.WriteLine("deviceSerialNumber is null");                                    
                                    this.deviceSN = device.pstrSerialNumber;
                                    break;
                                    
                                }
                                else
                                {
                                    if (device.pstrSerialNumber == deviceSN)
                                    {
                                        Trace.WriteLine("deviceSerialNumber isn't null, and connect successfully!");
                                        this.deviceSN = deviceSN;
                                        break;
                                    }
                                }

                            }

                        }
                    }
                    finally
                    {
                        if (ptrDevices != IntPtr.Zero)
                        {
                            CONADeviceManagement.CONAFreeDeviceStructure(deviceCount, ptrDevices);
                            Marshal.FreeCoTaskMem(ptrDevices);
                        }
                    }
                    // Checks the field, not the parameter; DisConnect clears the field between
                    // connections.
                    if (String.IsNullOrEmpty(this.deviceSN))
                    {
                        Trace.WriteLine("Can't Find Special Device!, current deviceSerialNumber which is used to connect is wrong!");
                        throw new SymbianConnectDeviceException("Can't Find Special Device!");
                    }
                }
                else
                {
                    Trace.WriteLine("current mobile can't be recognized！ Can't Find connecting Special Device!");
                    return false;
                }
            }
            catch(NokiaPCSDKException ex)
            {
                Trace.WriteLine(string.Format("Connect Device Failed! {0}",ex.Message));
                return false;
            }
            return retValue >= 0;
        }

        public bool DisConnect()
        {
            deviceSN = "";
            return true;
        }

        /// <summary>
        /// Raises DeviceNotify with a null sender. The handler is copied to a local first, so an
        /// unsubscribe between the null check and the call cannot produce a null invocation.
        /// </summary>
        static void OnDeviceNotify(string sn, bool arrival)
        {
            var handler = DeviceNotify;
            if (handler != null)
            {
                handler(null, new DeviceNotifyEventArgs(sn, arrival));
            }
        }

        /// <summary>
        /// Requests general info for the serial and parses its software version string; a failed
        /// call gives Version 0.0.
        /// </summary>
        public Version GetDeviceVersion(string sn)
        {
            CONAPI_DEVICE_GEN_INFO info;
            int result = CONADeviceManagement.CONAGetDeviceInfo(dmHandle, sn, DeviceGeneralInfo, out info);

            if (result >= 0)
            {
                return new Version(info.pstrSWVersion);
            }

            return new Version();
        }

        /// <summary>
        /// Refreshes psn through FixPSN but ignores its result, so psn keeps the caller's value
        /// when no match is found. It then reports whether the SDK can fetch a device with that
        /// serial.
        /// </summary>
        private bool CheckDeviceExistsWorker(string deviceId, ref string psn)
        {
            if (Init())
            {
                FixPSN(deviceId, ref psn);
                CONAPI_DEVICE dev;
                if (CONADeviceManagement.CONAGetDevice(dmHandle, psn, out dev) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exceptions from the SDK calls are traced and reported as false.
        /// </summary>
        public bool CheckDeviceExists(string deviceId, ref string psn)
        {
            try
            {
                return CheckDeviceExistsWorker(deviceId, ref psn);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CheckDeviceExists Error:" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Carries the serial number and whether the device arrived (true) or was removed (false).
    /// </summary>
    class DeviceNotifyEventArgs : EventArgs
    {
        private string sn;
        private bool arrival;

        public DeviceNotifyEventArgs(string sn, bool arrival)
        {
            this.sn = sn;
            this.arrival = arrival;
        }

        public string DeviceSerialNumber
        {
            get { return sn; }
        }

        public bool Arrival
        {
            get { return arrival; }
        }
    }
    
}
