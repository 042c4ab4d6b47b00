/*
 * Starts the converter as an out-of-process remoting server. On Windows it suppresses system error
 * dialogs. It then makes the executable's folder the working directory, adds a native library
 * folder to the search path and initializes the media layer. When started as a remoting server, it
 * registers the converter factory and runs a message loop until the last client reference is
 * released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Forms;
using Syromex.Remoting;
using ZALRELIN.Common;

namespace Syromex.Multimedia.Converter
{
    sealed class NativeMethods
    {
        /// <summary>
        /// Flag values for SetErrorMode, combined with bitwise OR.
        /// </summary>
        public enum SEM : int
        {
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }

        [DllImport("kernel32.dll")]
        public static extern int SetErrorMode(SEM uMode);
    }

    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            if (OSUtils.IsWindows)
            {
                // Stops Windows from showing critical-error, fault and open-file dialogs, which
                // would block an unattended server process.
                NativeMethods.SetErrorMode(NativeMethods.SEM.SEM_NOGPFAULTERRORBOX | NativeMethods.SEM.SEM_FAILCRITICALERRORS | NativeMethods.SEM.SEM_NOOPENFILEERRORBOX);
            }

            string rootDirectory = Path.GetDirectoryName(SimpleApplication.ExecutablePath);
            Environment.CurrentDirectory = rootDirectory;
            // 添加原生动态库目录
            string nativeDirectory = Path.Combine(rootDirectory, "MultimediaLibs");
            // Prefers MultimediaLibs beside the executable. Otherwise it goes two levels up: a
            // root of X/A/B gives X/Library/MultimediaLibs, added only if that folder exists.
            if (Directory.Exists(nativeDirectory)) // 单独程序目录中
            {
                MediaUtils.AppendEnvironmentPath(nativeDirectory);
            }
            else // 包含目录中
            {
                string parentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(rootDirectory));
                if (!string.IsNullOrEmpty(parentDirectory))
                {
                    nativeDirectory = PathUtils.Combine(parentDirectory, "Library", "MultimediaLibs");
                    if (Directory.Exists(nativeDirectory))
                    {
                        MediaUtils.AppendEnvironmentPath(nativeDirectory);
                    }
                }
            }
            MediaUtils.Init(rootDirectory);

            // Everything below runs only when RunAsRemotingServer returns true; otherwise Main
            // goes straight to the exit path.
            if (RemotingServer.RunAsRemotingServer())
            {
                // LastRelease ends the loop started by SimpleApplication.Run once the COM
                // reference count is zero.
                RemotingServer.LastRelease += new EventHandler(ComServer_LastRelease);
                RemoteMediaConverter.RegisterFactory();
                RemotingServer.Initialize(30000);

                // The handler only logs the message; it does not stop the runtime from ending the
                // process.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                SimpleApplication.Run();
            }

            #region OSX有线程阻止进程结束
            // 直接杀
             if (!OSUtils.IsWindows)
             {
                 Process.GetCurrentProcess().Kill();
             }
            #endregion
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                System.Diagnostics.Trace.TraceError(exception.Message);
            }
        }

        /// <summary>
        /// Exits only if the reference count is zero when the event is handled; a new reference
        /// taken in between keeps the server running.
        /// </summary>
        static void ComServer_LastRelease(object sender, EventArgs e)
        {
            if (ComServer.RefCount == 0)
            {
                SimpleApplication.Exit();
            }
        }
    }
}
