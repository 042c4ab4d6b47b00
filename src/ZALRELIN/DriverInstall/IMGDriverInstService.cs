/*
 * Declares COM interfaces for asking a separate service to start a process, optionally elevated,
 * or to kill one; the second interface adds an Exec overload that takes a wait mode and also
 * returns an exit code.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.DriverInstall {
	public enum ExecWait : int {
		NoWait,
		WaitUntilTerminated,
		WaitUntilIdle
	}

	[ComImport]
	[Guid("45DAF66A-C1D7-42B0-9671-CCE17CE57186")]
	[CoClass(typeof(MGDriverInstService))]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMGDriverInstService {
		bool Exec(
			int callerPid,
			string fileName,
			string arguments,
			string workingDirectory,
			int showCmd,
			bool elevation,
			out int procId,
			out long targetHandle);

		void Kill(int pid);
	}

	[ComImport]
	[Guid("1410F019-7F2B-425B-A731-11F502BE0409")]
	[CoClass(typeof(MGDriverInstService))]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMGDriverInstService2 :  IMGDriverInstService {
		/// <summary>
		/// Redeclared with new in the same order because COM interop does not carry base interface
		/// slots; dropping them would move the added Exec onto the wrong vtable slot.
		/// </summary>
		new bool Exec(
			int callerPid,
			string fileName,
			string arguments,
			string workingDirectory,
			int showCmd,
			bool elevation,
			out int procId,
			out long targetHandle);

		new void Kill(int pid);

		bool Exec(
			int callerPid,
			string fileName,
			string arguments,
			string workingDirectory,
			int showCmd,
			bool elevation,
			ExecWait wait,
			out int procId,
			out long targetHandle,
			out int exitCode);
	}
}
