using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// Device arrival/removal callback registered with CONARegisterNotifyCallback; keep the
    /// delegate referenced while it is registered.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate int DeviceNotifyCallbackDelegate(int iStatus, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber);

    /// <summary>
    /// Device management functions of the connectivity library (ConnAPI.dll): the list of
    /// connected devices, their information and the notifications of arrivals and removals.
    /// All functions return 0 or a positive value on success and a negative error code on failure.
    /// </summary>
    internal static class CONADeviceManagement
    {
        private const string DllName = "ConnAPI.dll";

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int DMAPI_GetAPIVersion();

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int DMAPI_Initialize(int iAPIVersion, int iParam);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int DMAPI_Terminate(int iParam);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAOpenDM(ref IntPtr hDMHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONACloseDM(IntPtr hDMHandle);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONARegisterNotifyCallback(IntPtr hDMHandle, int iState, DeviceNotifyCallbackDelegate pfnNotify);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONARefreshDeviceList(IntPtr hDMHandle, int iValue);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetDeviceCount(IntPtr hDMHandle, out int iCount);

        /// <summary>
        /// Fills pDevices, a caller-allocated array of iCount CONAPI_DEVICE; free its contents
        /// with CONAFreeDeviceStructure.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetDevices(IntPtr hDMHandle, ref int iCount, IntPtr pDevices);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAFreeDeviceStructure(int iCount, IntPtr pDevices);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetDevice(IntPtr hDMHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, out CONAPI_DEVICE pDevice);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONAGetDeviceInfo(IntPtr hDMHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, int iInfoType, out CONAPI_DEVICE_GEN_INFO pInfo);

        [DllImport(DllName, CharSet = CharSet.Unicode)]
        public static extern int CONARenameFriendlyName(IntPtr hDMHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, [MarshalAs(UnmanagedType.LPWStr)] string pstrNewFriendlyName);
    }
}
