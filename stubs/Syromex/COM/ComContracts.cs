// Stand-in for the Syromex.COM contracts (object liveness, registration kind, result codes and the
// file interfaces the media engine reads and writes through).
using System;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
	/// <summary>
	/// COM result codes the program compares against.
	/// </summary>
	public static class HRESULT
	{
		public const int S_OK = 0;
		public const int E_FAIL = unchecked((int)0x80004005);
	}

	/// <summary>
	/// Execution contexts for creating a native component.
	/// </summary>
	[Flags]
	public enum CLSCTX : uint
	{
		CLSCTX_INPROC_SERVER = 0x1,
	}

	/// <summary>
	/// How a served object was made: Local objects live in the caller's own process; SingleUse
	/// objects are the only object of a server process started for them.
	/// </summary>
	public enum ComRegistrationConnectionType
	{
		Local = 0,
		SingleUse = 1,
	}

	/// <summary>
	/// Lets a caller check that an object (possibly in another process) still answers.
	/// </summary>
	[ComVisible(true)]
	[Guid("5C1C3B6E-2E7B-4C0B-9A53-6B8E0B3F1D21")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComObjectAlive
	{
		/// <summary>
		/// S_OK while the object is usable.
		/// </summary>
		[PreserveSig]
		int IsAlive();
	}

	[ComVisible(true)]
	[Guid("0D5B1F64-9F3A-4C55-8E0C-2E6D7A4B9C12")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComObjectRegistration
	{
		ComRegistrationConnectionType ConnectionType { get; }
	}

	/// <summary>
	/// A readable file handed to the media engine.
	/// </summary>
	[ComVisible(true)]
	[Guid("8B7E2C41-5D3A-4F6E-9B1C-7A2D4E6F8031")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComFileProvider
	{
		string GetFileName();

		long GetLength();

		/// <summary>
		/// Reads up to count bytes into buffer; 0 at the end of the file.
		/// </summary>
		int Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] buffer, int count);

		/// <summary>
		/// origin is 0, 1 or 2 for begin, current and end; returns the new position.
		/// </summary>
		long Seek(long offset, int origin);
	}

	/// <summary>
	/// A writable file the media engine writes its output into.
	/// </summary>
	[ComVisible(true)]
	[Guid("3E9A6D52-1B4C-4A7F-8D2E-5C6B7A8F9042")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComFileConsumer
	{
		string GetFileName();

		void Write([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] buffer, int count);

		long Seek(long offset, int origin);

		void Close();
	}

	/// <summary>
	/// A place where the media engine creates its output files by name (one per split part).
	/// </summary>
	[ComVisible(true)]
	[Guid("6F1D8B73-2C5E-4B8A-9E3F-4D7C8B9A0153")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComDirectoryConsumer
	{
		IComFileConsumer CreateFile(string fileName);
	}
}
