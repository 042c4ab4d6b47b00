/*
 * Creates native component instances through the COMSupport library's WSCreateInstance export.
 * Each public CreateInstance first initializes MediaUtils if it is not yet initialized. On
 * non-Windows systems only, it then switches the process current directory to this assembly's
 * folder for the native call, and a finally block restores the previous directory even if the call
 * throws. The two overloads differ only in whether the created object comes back as a
 * runtime-wrapped interface or as a raw pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Security;
using ZALRELIN.Common;

namespace Syromex.Multimedia.Interfaces
{
    public static partial class WSInterfaceFactory
    {
        public static int CreateInstance(Guid clsid, object unkOuter, int dwClsContext, Guid iid, out object pv)
        {
            // Saved before any change so the finally block can restore it. The current directory
            // is process-wide, so other threads see the temporary change.
            string working = Environment.CurrentDirectory;
            if (!MediaUtils.Inited)
            {
                MediaUtils.Init(string.Empty);
            }
            try
            {
                if (!OSUtils.IsWindows)
                {
                    // Relative paths used during the native call resolve against the assembly
                    // folder instead of the caller's directory.
                    Environment.CurrentDirectory = GetCurrentAssemblyLocation();
                }

                return IntCreateInstance(clsid, unkOuter, dwClsContext, iid, out pv);
            }
            finally
            {
                Environment.CurrentDirectory = working;
            }
        }


        /// <summary>
        /// Same sequence as the object overload, but the returned IntPtr is an unwrapped interface
        /// pointer that the runtime does not release.
        /// </summary>
        public static int CreateInstance(Guid clsid, object unkOuter, int dwClsContext, Guid iid, out IntPtr pv)
        {
            string working = Environment.CurrentDirectory;
            if (!MediaUtils.Inited)
            {
                MediaUtils.Init(string.Empty);
            }
            try
            {
                if (!OSUtils.IsWindows)
                {
                    Environment.CurrentDirectory = GetCurrentAssemblyLocation();
                }

                return IntCreateInstance(clsid, unkOuter, dwClsContext, iid, out pv);
            }
            finally
            {
                Environment.CurrentDirectory = working;
            }
        }

        private static int IntCreateInstance(Guid clsid, object unkOuter, int dwClsContext, Guid iid, out object pv)
        {
            return NativeMethods.IntCreateInstance(clsid, unkOuter, dwClsContext, iid, out pv);
        }

        private static int IntCreateInstance(Guid clsid, object unkOuter, int dwClsContext, Guid iid, out IntPtr pv)
        {
            return NativeMethods.IntCreateInstance(clsid, unkOuter, dwClsContext, iid, out pv);
        }

        private static string GetCurrentAssemblyLocation()
        {
            string location;

            Uri codeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);

            if (codeBase.Scheme == Uri.UriSchemeFile)
            {
                // The fragment is appended back because a '#' in the path makes Uri split it off:
                // for C:\a#b\lib.dll, LocalPath alone would be C:\a.
                location = codeBase.LocalPath + codeBase.Fragment;
            }
            else
            {
                // Non-file code bases are passed on to GetDirectoryName as the whole URI string.
                location = codeBase.ToString();
            }

            return Path.GetDirectoryName(location);
        }

        static class NativeMethods
        {
            const string ComSupport = "COMSupport";

            /// <summary>
            /// Both IntCreateInstance imports bind the same WSCreateInstance entry point; this one
            /// lets the marshaler wrap the returned pointer as a managed interface object.
            /// </summary>
            [DllImport(ComSupport, EntryPoint = "WSCreateInstance", ExactSpelling = true)]
            public static extern int IntCreateInstance(
                [MarshalAs(UnmanagedType.LPStruct)] Guid clsid,
                [MarshalAs(UnmanagedType.IUnknown)] object unkOuter,
                int dwClsContext,
                [MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [MarshalAs(UnmanagedType.Interface)] out object pv);

            /// <summary>
            /// Raw-pointer variant of the same export, returning pv as an unwrapped IntPtr.
            /// </summary>
            [DllImport(ComSupport, EntryPoint = "WSCreateInstance", ExactSpelling = true)]
            public static extern int IntCreateInstance(
    [MarshalAs(UnmanagedType.LPStruct)] Guid clsid,
    [MarshalAs(UnmanagedType.IUnknown)] object unkOuter,
    int dwClsContext,
    [MarshalAs(UnmanagedType.LPStruct)] Guid iid,
    out IntPtr pv);

            [DllImport(ComSupport, EntryPoint = "SetCOMProfile", ExactSpelling = true)]
            public static extern int SetProfile([MarshalAs(UnmanagedType.LPStr)] string filename);

            const string WSMultiTagMgr = "WSMultiTagMgr";

            /// <summary>
            /// No EntryPoint is given, so these method names must match the WSMultiTagMgr exports
            /// exactly.
            /// </summary>
            [DllImport(WSMultiTagMgr)]
            public static extern int CreateMultiTagLibMgrInterface(
                [MarshalAs(UnmanagedType.LPStruct)] Guid clsid,
                [MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

            [DllImport(WSMultiTagMgr)]
            public static extern int ReleaseMultiTaglibMgrInterface(
                [MarshalAs(UnmanagedType.LPStruct)] Guid clsid,
                [MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [MarshalAs(UnmanagedType.IUnknown)] ref object ppv);
        }

    }

    /// <summary>
    /// COMException subclass whose errorCode becomes the exception's ErrorCode, so a failing
    /// HRESULT travels with the message.
    /// </summary>
    public class CreateInterfaceException : COMException
    {
        public CreateInterfaceException(string message, int errorCode)
            : base(message, errorCode)
        {
        }
    }

}
