/*
 * Bit-flag options for a memory dump; values combine with bitwise OR, and Normal sets no bit.
 */
using System;
using System.Windows.Forms;
using DORLAVIO.Common;
using DORLAVIO.Localization;
using DORLAVIO.Security;

namespace ZALRELIN.DumpReport
{
	[Flags]
	internal enum DumpType : uint
	{
		Normal = 0u,
		WithDataSegs = 1u,
		WithFullMemory = 2u,
		WithHandleData = 4u,
		FilterMemory = 8u,
		ScanMemory = 16u,
		WithUnloadedModules = 32u,
		WithIndirectlyReferencedMemory = 64u,
		FilterModulePaths = 128u,
		WithProcessThreadData = 256u,
		WithPrivateReadWriteMemory = 512u,
		WithoutOptionalData = 1024u,
		WithFullMemoryInfo = 2048u,
		WithThreadInfo = 4096u,
		WithCodeSegs = 8192u,
		WithoutAuxiliaryState = 16384u,
		WithFullAuxiliaryState = 32768u,
		WithPrivateWriteCopyMemory = 65536u,
		IgnoreInaccessibleMemory = 131072u,
		/// <summary>
		/// Mask of all eighteen flags above: 2^18 − 1 = 262143, covering bits 1 through 131072.
		/// </summary>
		ValidTypeFlags = 262143u
	}
}
