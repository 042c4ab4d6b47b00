/*
 * Writes a minidump of the current process to a file through dbghelp's MiniDumpWriteDump, and can
 * launch a separate hidden process to upload a dump and a log. Write(path, type) opens the file,
 * the MiniDumpType overload turns the coarse level into native flags, and the DumpType overload
 * makes the native call. That call attaches the exception being handled, if there is one. A failed
 * dump deletes its file.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Common;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZALRELIN.DumpReport
{
    static class DumpHelper
    {
        /// <summary>
        /// Two signatures share one entry point: this one passes exception details by reference,
        /// and the next passes a raw pointer so that IntPtr.Zero can mean none.
        /// </summary>
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, ref MiniDumpExceptionInformation expParam, IntPtr userStreamParam, IntPtr callbackParam);
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, IntPtr expParam, IntPtr userStreamParam, IntPtr callbackParam);
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true, SetLastError = true)]
        static extern uint GetCurrentThreadId();

		/// <summary>
		/// Mirrors the native exception-information structure passed to MiniDumpWriteDump.
		/// ClientPointers is marshalled as a 4-byte Win32 BOOL.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct MiniDumpExceptionInformation
		{
            public uint ThreadId;
            public IntPtr ExceptionPointers;
			[MarshalAs(UnmanagedType.Bool)]
			public bool ClientPointers;
		}

        public static bool UploadDumpFile(int pid, string version, string cmd, string dumpFile, string logFile) 
        {
            Process processAppCmd = new Process();
            processAppCmd.StartInfo.FileName = cmd;
            // The dump and log paths are quoted so that spaces stay inside one argument. For
            // example, pid 42 and version 2.1 give PID=42 Version=2.1 followed by the quoted
            // DumpFile= and LogFile= pairs.
            string arguments = string.Format("PID={0} Version={1} \"DumpFile={2}\" \"LogFile={3}\"",pid, version, dumpFile, logFile);
            processAppCmd.StartInfo.Arguments = arguments;
            processAppCmd.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Returns whether the process started. It does not wait for the upload or check its
            // exit code.
            return processAppCmd.Start();
        }
        
		public static bool Write(string filePath, MiniDumpType type)
		{
			// Returning before the FileStream is created means no empty file is left behind for
			// None.
			if (type == MiniDumpType.None)
			{
				return false;
			}

			bool isWrite;
			using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				isWrite = Write(stream.SafeFileHandle, type);
			}

			if (isWrite)
			{
				return true;
			}

			// Runs after the using block has closed the stream, so the handle no longer holds the
			// failed file open.
			File.Delete(filePath);

			return false;
		}

		private static bool Write(SafeHandle fileHandle, MiniDumpType dumpType)
		{
			switch (dumpType)
			{
				case MiniDumpType.Tiny:
					return Write(fileHandle, DumpType.ScanMemory | DumpType.WithIndirectlyReferencedMemory);
				case MiniDumpType.Normal:
					// With a debugger attached, Normal leaves out private read-write memory;
					// otherwise it adds it.
					if (Debugger.IsAttached)
					{
						return Write(fileHandle, DumpType.WithDataSegs | DumpType.WithHandleData | DumpType.WithUnloadedModules);
					}

					return Write(fileHandle, DumpType.WithDataSegs | DumpType.WithHandleData | DumpType.WithUnloadedModules | DumpType.WithPrivateReadWriteMemory);
				case MiniDumpType.None:
					return false;
				default:
					// Values outside the enum throw instead of returning false.
					throw new ArgumentOutOfRangeException("dumpType");
			}
		}

		private static bool Write(SafeHandle fileHandle, DumpType dumpTypeFlag)
		{
            Process process = Process.GetCurrentProcess();
            IntPtr processHandle = process.Handle;
            uint processId = (uint)process.Id;
            MiniDumpExceptionInformation exceptionInformation;
            exceptionInformation.ThreadId = GetCurrentThreadId();
            exceptionInformation.ClientPointers = false;
            exceptionInformation.ExceptionPointers = IntPtr.Zero;
            // This is non-zero only while this thread is handling an exception, and it decides
            // which native overload is called below.
            exceptionInformation.ExceptionPointers = Marshal.GetExceptionPointers();
            bool bRet = false;
            try
            {
                if (exceptionInformation.ExceptionPointers == IntPtr.Zero)
                {
                    bRet = MiniDumpWriteDump(processHandle, processId, fileHandle, (uint)dumpTypeFlag, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
                else
                {
                    bRet = MiniDumpWriteDump(processHandle, processId, fileHandle, (uint)dumpTypeFlag, ref exceptionInformation, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (DllNotFoundException)
            {
                return false;
            }

			if (!bRet)
			{
				return false;
			}

			return true;
		}

	}
}
