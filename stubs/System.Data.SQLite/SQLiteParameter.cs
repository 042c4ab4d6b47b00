// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): a parameter, handed on to Mono.Data.Sqlite when bound.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	public sealed class SQLiteParameter : DbParameter
	{
		private string name;
		private object value;
		private DbType dbType = DbType.Object;
		private bool dbTypeSet;

		public SQLiteParameter()
		{
		}

		public SQLiteParameter(string parameterName)
		{
			this.name = parameterName;
		}

		public SQLiteParameter(string parameterName, object value)
		{
			this.name = parameterName;
			this.value = value;
		}

		public SQLiteParameter(string parameterName, DbType dbType)
		{
			this.name = parameterName;
			DbType = dbType;
		}

		public override DbType DbType
		{
			get { return dbType; }
			set { dbType = value; dbTypeSet = true; }
		}

		public override ParameterDirection Direction
		{
			get { return ParameterDirection.Input; }
			set
			{
				if (value != ParameterDirection.Input)
				{
					throw new NotSupportedException("SQLite parameters are input only.");
				}
			}
		}

		public override bool IsNullable { get; set; }

		public override string ParameterName
		{
			get { return name; }
			set { name = value; }
		}

		public override int Size { get; set; }

		public override string SourceColumn { get; set; }

		public override bool SourceColumnNullMapping { get; set; }

		public override object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public override void ResetDbType()
		{
			dbType = DbType.Object;
			dbTypeSet = false;
		}

		internal MonoSqlite.SqliteParameter ToMono()
		{
			MonoSqlite.SqliteParameter p = new MonoSqlite.SqliteParameter(name);
			if (dbTypeSet)
			{
				p.DbType = dbType;
			}
			object v = value;
			// Enums are bound as their numbers, as the real provider does.
			if (v != null && v.GetType().IsEnum)
			{
				v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
			}
			p.Value = v ?? DBNull.Value;
			return p;
		}
	}

	/// <summary>
	/// The parameters of one SQLiteCommand.
	/// </summary>
	public sealed class SQLiteParameterCollection : List<SQLiteParameter>
	{
	}
}
