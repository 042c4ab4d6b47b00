// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): its exception, made from Mono.Data.Sqlite's.
using System;
using System.Data.Common;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	[Serializable]
	public sealed class SQLiteException : DbException
	{
		private readonly SQLiteErrorCode resultCode;

		public SQLiteException(SQLiteErrorCode resultCode, string message, Exception inner)
			: base(message, inner)
		{
			this.resultCode = resultCode;
			HResult = unchecked((int)0x800F0000) | (int)resultCode;
		}

		public SQLiteErrorCode ResultCode
		{
			get { return resultCode; }
		}

		internal static SQLiteException From(MonoSqlite.SqliteException ex)
		{
			return new SQLiteException((SQLiteErrorCode)(int)ex.ErrorCode, ex.Message, ex);
		}
	}
}
