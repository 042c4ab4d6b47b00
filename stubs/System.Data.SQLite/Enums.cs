// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): the enumerations its callers name.
using System;

namespace System.Data.SQLite
{
	/// <summary>
	/// Connection options. Mono's provider has no such flags; SQLiteConnection only keeps them
	/// (Flags) for the caller.
	/// </summary>
	[Flags]
	public enum SQLiteConnectionFlags : long
	{
		None = 0,
		LogCallbackException = 0x8,
		NoConnectionPool = 0x40,
		NoGlobalTypes = 0x2000,
		LogModuleException = 0x4000,
		NoBindFunctions = 0x40000,
		Default = LogCallbackException | LogModuleException
	}

	/// <summary>
	/// How DateTime values are stored; the names are handed on to Mono's DateTimeFormat key.
	/// </summary>
	public enum SQLiteDateFormats
	{
		ISO8601 = 1,
		UnixEpoch = 3
	}

	/// <summary>
	/// Journal mode set on open; Default leaves the file's own mode alone.
	/// </summary>
	public enum SQLiteJournalModeEnum
	{
		Default = -1,
		Wal = 3
	}

	/// <summary>
	/// Result codes of the SQLite library (the numbers are SQLite's own).
	/// </summary>
	public enum SQLiteErrorCode
	{
		Ok = 0,
		Error = 1,
		Corrupt = 11,
		NotADatabase = 26
	}

	public enum FunctionType
	{
		Scalar = 0
	}
}
