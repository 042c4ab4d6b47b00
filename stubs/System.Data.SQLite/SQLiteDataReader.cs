// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): a data reader over Mono.Data.Sqlite's.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	public sealed class SQLiteDataReader : DbDataReader
	{
		private readonly MonoSqlite.SqliteCommand command;
		private readonly MonoSqlite.SqliteDataReader inner;
		private readonly DateTimeKind kind;

		internal SQLiteDataReader(MonoSqlite.SqliteCommand command, MonoSqlite.SqliteDataReader inner, DateTimeKind kind)
		{
			this.command = command;
			this.inner = inner;
			this.kind = kind;
		}

		private object Kinded(object value)
		{
			if (value is DateTime && kind != DateTimeKind.Unspecified)
			{
				return DateTime.SpecifyKind((DateTime)value, kind);
			}
			return value;
		}

		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }

		public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return (DateTime)Kinded(inner.GetDateTime(ordinal)); }
		public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
		public override string GetString(int ordinal) { return inner.GetString(ordinal); }
		public override object GetValue(int ordinal) { return Kinded(inner.GetValue(ordinal)); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }

		public override int GetValues(object[] values)
		{
			int n = inner.GetValues(values);
			for (int i = 0; i < n; i++)
			{
				values[i] = Kinded(values[i]);
			}
			return n;
		}

		public override bool NextResult()
		{
			try
			{
				return inner.NextResult();
			}
			catch (MonoSqlite.SqliteException ex)
			{
				throw SQLiteException.From(ex);
			}
		}

		public override bool Read()
		{
			try
			{
				return inner.Read();
			}
			catch (MonoSqlite.SqliteException ex)
			{
				throw SQLiteException.From(ex);
			}
		}

		public override void Close()
		{
			inner.Close();
			command.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
			}
			base.Dispose(disposing);
		}
	}
}
