/*
 * Exposes exports of the native WS_Log library through P/Invoke: log initialization, writing text,
 * and setting application, temporary, font cache and resource paths. Every string parameter goes
 * through a custom marshaler type loaded from another assembly, not default string marshalling.
 * Init starts the log with both flags off and a zero reserved value, then records that it ran.
 * Write passes text straight through without checking Inited, and the path setters are public
 * externs that callers invoke directly.
 */
namespace Syromex.Multimedia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// 日志记录文件功能。
    /// </summary>
    public static class WSLogFile
    {
        #region 变量
        /// <summary>
        /// The loader resolves this name to the platform's library file when the first call is
        /// made.
        /// </summary>
        private const string WS_Log = "WS_Log";

        /// <summary>
        /// Set only by Init and never cleared.
        /// </summary>
        private static bool inited;
        #endregion

        #region C++方法
        /// <summary>
        /// ExactSpelling stops the runtime from trying name variants, so the export must match this
        /// name exactly.
        /// </summary>
        [DllImport(WS_Log, ExactSpelling = true)]
        private static extern void WSLogInit([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string fileName, bool bUseHDInfo, bool clearLog, int dwReserved);

        [DllImport(WS_Log, ExactSpelling = true)]
        private static extern void WSLog([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string text);

        [DllImport(WS_Log, ExactSpelling = true)]
        public static extern void SetLogPath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string path);

        [DllImport(WS_Log, ExactSpelling = true)]
        public static extern void SetAppPath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string path);

        /// <summary>
        /// len defaults to 1024; the C# compiler fills in that value at call sites that omit it.
        /// </summary>
        [DllImport(WS_Log, ExactSpelling = true)]
        public static extern void SetAppTmpPath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string path, int len = 1024);

        [DllImport(WS_Log, ExactSpelling = true)]
        public static extern void SetFontCachePath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string path);

        [DllImport(WS_Log, ExactSpelling = true)]
        public static extern void SetAppResourcePath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string path, int len = 1024);
        #endregion

        #region 方法
        public static void Init(string fileName)
        {
            // Passes false for both bUseHDInfo and clearLog, and 0 for the reserved value.
            WSLogInit(fileName, false, false, 0);
            inited = true;
        }

        public static void Write(string value)
        {
            // Does not check Inited, so whether writing before Init works depends on the native
            // library.
            WSLog(value);
        }
        #endregion

        #region 公共属性
        /// <summary>
        /// Lets callers skip a second Init; it reports only that Init was called, not that the
        /// native side succeeded.
        /// </summary>
        public static bool Inited
        {
            get
            {
                return inited;
            }
        }
        #endregion
    }
}
