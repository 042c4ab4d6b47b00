/*
 * Declares the backup sources a restore can use, each tagged with a description key, and a
 * power-management assertion ID enum holding only a null value. It also binds native functions
 * that start and stop a crash reporter.
 */
using System.Runtime.InteropServices;
using MobileTrans.UI;
using ZALRELIN.Device;

namespace MobileTrans
{
    public enum BackupFileType
    {
        [System.ComponentModel.DescriptionAttribute("INF_TransBackup")]
        SyroMex,
        [System.ComponentModel.DescriptionAttribute("INF_BlackBerryBackup")]
        BlackBerry,
        [System.ComponentModel.DescriptionAttribute("INF_iTunesBackup")]
        iTunesBackup,
        [System.ComponentModel.DescriptionAttribute("iTunesMusic")]
        iTunesMusic,
        [System.ComponentModel.DescriptionAttribute("MobileGo")]
        MobileGo,
        [System.ComponentModel.DescriptionAttribute("iCloud")]
        iCloud,
        [System.ComponentModel.DescriptionAttribute("oneDrive")]
        oneDrive
    }
    
    internal enum kIOPMAssertionID
    {
        kIOPMNullAssertionID = 0
    }
    
    public static class CheckUp
    {
        [DllImport ("@executable_path/checkuplib.dylib", CallingConvention = CallingConvention.Cdecl)]
        public static extern void runCrashReporter();
        [DllImport ("@executable_path/checkuplib.dylib", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stopCrashReporter();
	}
}
