/*
 * Reads another process's command line through native Windows calls. GetProcessCmdLine asks
 * NtQueryInformationProcess for the basic information block to get the PEB address. It then reads
 * the PEB from the target process, follows its ProcessParameters pointer to read the parameters
 * block, and copies the CommandLine string buffer into a StringBuilder. The struct layouts below
 * must match the target's memory field by field, because ReadProcessMemory copies raw bytes into
 * them by size. Each step returns false on failure and leaves commandLine empty.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// Native methods for android device
	/// </summary>
	internal class NativeMethods
	{
		private const string NTDLL = "ntdll";
		private const string KERNEL32 = "kernel32.dll";

		#region ReadProcessMemory

		/// <summary>
		/// Returns an NTSTATUS; GetProcessCmdLine treats only zero as success.
		/// ProcessInformationLength tells the call how many bytes the out struct can take.
		/// </summary>
		[DllImport(NTDLL, SetLastError = false, CharSet = CharSet.Auto, ExactSpelling = true)]
		public static extern int NtQueryInformationProcess(
			IntPtr ProcessHandle,
			[MarshalAs(UnmanagedType.U4)] ROCESSINFOCLASS InformationClass,
			out PROCESS_BASIC_INFORMATION ProcessInformation,
			int ProcessInformationLength,
			out int ReturnLength);

		/// <summary>
		/// The ReadProcessMemory overloads differ only in how the copied bytes are marshalled.
		/// SetLastError is false, so Marshal.GetLastWin32Error has no meaning after a failure.
		/// </summary>
		[DllImport(KERNEL32, SetLastError = false, ExactSpelling = true)]
		public static extern bool ReadProcessMemory(
			IntPtr hProcess,
			IntPtr lpBaseAddress,
			IntPtr lpBuffer,
			int nSize,
			out int lpNumberOfBytesRead);

		/// <summary>
		/// The buffer is marshalled as a wide string. nSize is therefore a byte count, while the
		/// StringBuilder capacity is counted in characters.
		/// </summary>
		[DllImport(KERNEL32, SetLastError = false, ExactSpelling = true)]
		public static extern bool ReadProcessMemory(
				IntPtr hProcess,
				IntPtr lpBaseAddress,
				[MarshalAs(UnmanagedType.LPWStr)]
				StringBuilder lpBuffer,
				int nSize,
				out int lpNumberOfBytesRead);

		[DllImport(KERNEL32, SetLastError = false, ExactSpelling = true)]
		public static extern bool WriteProcessMemory(
			IntPtr hProcess,
			IntPtr lpBaseAddress,
			IntPtr lpBuffer,
			int nSize,
			out int vNumberOfBytesRead);

		/// <summary>
		/// Pass Marshal.SizeOf of the struct as nSize, so only the declared prefix of the remote
		/// block is copied.
		/// </summary>
		[DllImport(KERNEL32, SetLastError = false, ExactSpelling = true)]
		public static extern bool ReadProcessMemory(
			IntPtr hProcess,
			IntPtr lpBaseAddress,
			out PEB lpBuffer,
			int nSize,
			out int lpNumberOfBytesRead);

		[DllImport(KERNEL32, SetLastError = false, ExactSpelling = true)]
		public static extern bool ReadProcessMemory(
				IntPtr hProcess,
				IntPtr lpBaseAddress,
				out PROCESS_PARAMETERS lpBuffer,
				int nSize,
				out int lpNumberOfBytesRead);

		public static bool GetProcessCmdLine(IntPtr hProcess, out string commandLine)
		{
			commandLine = string.Empty;
			int readed;
			PROCESS_BASIC_INFORMATION bi = new PROCESS_BASIC_INFORMATION();
			int status = NativeMethods.NtQueryInformationProcess(
				hProcess, ROCESSINFOCLASS.ProcessBasicInformation,
				out bi, Marshal.SizeOf(bi),
				out readed);

			if (status != 0)
			{
				return false;
			}

			PEB peb = new PEB();

			if (!NativeMethods.ReadProcessMemory(
					hProcess, bi.PebBaseAddress,
					out peb, Marshal.SizeOf(peb), out readed))
			{
				return false;
			}

			PROCESS_PARAMETERS param = new PROCESS_PARAMETERS();

			if (!NativeMethods.ReadProcessMemory(
				hProcess, peb.ProcessParameters,
				out param, Marshal.SizeOf(param), out readed))
			{
				return false;
			}

			// The command line text lives in the target process. Buffer is a remote address, so it
			// can only be read through ReadProcessMemory and never dereferenced here.
			IntPtr buffer = param.CommandLine.Buffer;
			int length = param.CommandLine.Length;

			// UNICODE_STRING.Length counts bytes without a terminator. For example, a Length of 40
			// holds 20 UTF-16 characters, so the capacity is length / 2.
			StringBuilder builder = new StringBuilder(length / 2);

			// Copies exactly Length bytes from the remote buffer. The result is true only if this
			// last read succeeds.
			bool ret = NativeMethods.ReadProcessMemory(hProcess, buffer, builder, length, out readed);

			if (ret)
			{
				commandLine = builder.ToString();
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Only the leading PEB fields up to Heap are declared, and GetProcessCmdLine uses only
		/// ProcessParameters. Sequential layout pads after each int so the following IntPtr stays
		/// aligned, so reordering or inserting fields moves every later offset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct PEB
		{
			public int AllocationSize;
			public IntPtr Unknown1;
			public IntPtr ProcessHinstance;
			public IntPtr ListDlls;
			public IntPtr ProcessParameters;
			public int Unknown2;
			public IntPtr Heap;
		}

		/// <summary>
		/// Length and MaximumLength count bytes, not characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct UNICODE_STRING
		{
			public ushort Length;
			public ushort MaximumLength;
			public System.IntPtr Buffer;
		}

		/// <summary>
		/// The offset of CommandLine depends on the size of every field before it, so each of those
		/// fields must keep its type and order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PROCESS_PARAMETERS
		{
			public int AllocationSize;
			public int ActualSize;
			public int Flags;
			public int Unknown1;
			public UNICODE_STRING Unknown2;
			public IntPtr InputHandle;
			public IntPtr OutputHandle;
			public IntPtr ErrorHandle;
			public UNICODE_STRING CurrentDirectory;
			public IntPtr CurrentDirectoryHandle;
			public UNICODE_STRING SearchPaths;
			public UNICODE_STRING ApplicationName;
			public UNICODE_STRING CommandLine;
			public IntPtr EnvironmentBlock;
			/// <summary>
			/// Size 0x24 reserves a fixed block of bytes between EnvironmentBlock and the trailing
			/// strings. Only the first int of that block is named.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 0x24)]
			[System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
			public struct i
			{

				public int FixedElementField;
			}

			public i Unknown;
			public UNICODE_STRING Unknown3;
			public UNICODE_STRING Unknown4;
			public UNICODE_STRING Unknown5;
			public UNICODE_STRING Unknown6;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PROCESS_BASIC_INFORMATION
		{
			public int ExitStatus;
			public IntPtr PebBaseAddress;
			public IntPtr AffinityMask;
			public int BasePriority;
			public IntPtr UniqueProcessId;
			public IntPtr InheritedFromUniqueProcessId;
		}

		/// <summary>
		/// Only value 0 is declared, which is enough for the basic-information query. It is
		/// marshalled as U4.
		/// </summary>
		public enum ROCESSINFOCLASS : int
		{
			ProcessBasicInformation = 0, // 0, q: PROCESS_BASIC_INFORMATION, PROCESS_EXTENDED_BASIC_INFORMATION
		}
	}
}
