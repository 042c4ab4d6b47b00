/*
 * Imports from the Windows Media Format runtime that create a metadata editor and a synchronous
 * reader. Each returns an HRESULT and hands back the object through its out parameter.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Syromex.Multimedia
{
    class WMFSDKFunctions
    {
        [DllImport("WMVCore.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int WMCreateEditor([Out, MarshalAs(UnmanagedType.Interface)] out IWMMetadataEditor ppMetadataEditor);

        [DllImport("WMVCore.dll", SetLastError = true, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int WMCreateSyncReader(IntPtr pUnkCert, Rights dwRights, out IWMSyncReader ppSyncReader);
    }
}
