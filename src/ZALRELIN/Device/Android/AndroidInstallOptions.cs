using System;
using System.Reflection;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum AndroidAppInstallMedia
    {
        /// <summary>
        /// Unknown is -1, so Auto, which is zero, is the default value.
        /// </summary>
        Unknown = -1,
        Auto = 0,
        Memory = 1,
        SD = 2
    }
    //adb shell pm install 
    //-l -- forward lock application 
    //-r -- reinstall an existing app, keeping its data 
    //-t -- allow test packages 
    //-i <string> -- specify the installer package name 
    //-s -- install application on sdcard 
    //-f -- install application on internal flash 
    //-d -- allow version code downgrade
    [Flags]
    public enum AndroidAppInstallOptions
    {
        /// <summary>
        /// None and Default share the value 0; ForceOverwrite is 3, both flags set.
        /// </summary>
        None = 0,
        Default = 0,
        Overwrite = 1,
        AllowDowngrade = 2,
        ForceOverwrite = Overwrite | AllowDowngrade,
        Override = Overwrite,
        RemoveSourceFile = 4
    }

    [Flags]
    public enum AndroidAppUninstallOptions
    {
        None = 0,
        Default = 0,
        KeepData = 1,
    }

    /// <summary>
    /// The fractions in the comments give progress out of four; they do not follow the numeric
    /// values.
    /// </summary>
    public enum AndroidAppInstallStep
    {
        /// <summary>
        /// 0/4
        /// </summary>
        Upload = 0,
        /// <summary>
        /// 1/4
        /// </summary>
        Install = 1,
        /// <summary>
        /// 2/4
        /// </summary>
        Confirm,
        /// <summary>
        /// 内存不足, 3/4
        /// </summary>
        InsufficientStorage,
        /// <summary>
        /// 数据线无法正常传输数据, 2/4
        /// </summary>
        InvalidUri,
        /// <summary>
        /// 取消安装, 安装完成
        /// </summary>
        InstallCanceledByUser,
        ConfirmInstall = Confirm,
        NeedConfirmation = InstallCanceledByUser + 1,
        NeedAllowPCInstall
    }
}
