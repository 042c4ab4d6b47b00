namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Error codes the adb tasks give (ErrorCode) for failures told by adb's output, in a range
    /// of their own so they are not taken for a phone's reply codes.
    /// </summary>
    public static class AndroidExceptionErrorCodeRange
    {
        public const int Base = 0x10000;
        public const int DEVICE_OFFLINE = Base + 1;
        public const int DEVICE_NOT_FOUND = Base + 2;
        public const int INSTALL_FAILED_INVALID_URI = Base + 3;
        public const int FAILED_TO_COPY = Base + 4;
        public const int INSUFFICIENT_STORAGE_SPACE = Base + 5;
    }

    /// <summary>
    /// The device errors adb reports, as error codes.
    /// </summary>
    public enum AndroidDeviceErrCode
    {
        DeviceOffline = AndroidExceptionErrorCodeRange.DEVICE_OFFLINE,
        DeviceNotFound = AndroidExceptionErrorCodeRange.DEVICE_NOT_FOUND,
    }
}

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Error codes of the phone-side program's replies about apps, numbered as
    /// AndroidAppInstallErrorCode.
    /// </summary>
    internal enum ErrorCode
    {
        /// <summary>
        /// The user cancelled the request on the phone.
        /// </summary>
        Cancelled = (int)AndroidAppInstallErrorCode.CanceledByUser,
    }
}
