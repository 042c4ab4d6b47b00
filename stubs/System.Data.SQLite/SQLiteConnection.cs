// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): the connection, handed on to Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	public sealed class SQLiteConnection : DbConnection
	{
		private readonly MonoSqlite.SqliteConnection inner;
		private readonly string connectionString;
		private readonly DateTimeKind dateTimeKind = DateTimeKind.Unspecified;
		private readonly SQLiteConnectionFlags flags = SQLiteConnectionFlags.Default;

		/// <summary>
		/// Takes the provider's connection string. DateTimeKind and Flags are kept here, since
		/// Mono's provider knows neither; every other key goes on to Mono.
		/// </summary>
		public SQLiteConnection(string connectionString)
		{
			this.connectionString = connectionString ?? string.Empty;
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = this.connectionString;
			object value;
			if (builder.TryGetValue("DateTimeKind", out value))
			{
				dateTimeKind = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), Convert.ToString(value), true);
				builder.Remove("DateTimeKind");
			}
			if (builder.TryGetValue("Flags", out value))
			{
				flags = (SQLiteConnectionFlags)Enum.Parse(typeof(SQLiteConnectionFlags), Convert.ToString(value), true);
				builder.Remove("Flags");
			}
			if (builder.TryGetValue("Password", out value) && string.IsNullOrEmpty(Convert.ToString(value)))
			{
				builder.Remove("Password");
			}
			inner = new MonoSqlite.SqliteConnection(builder.ConnectionString);
		}

		/// <summary>
		/// Creates (or empties) a database file of zero bytes.
		/// </summary>
		public static void CreateFile(string databaseFileName)
		{
			MonoSqlite.SqliteConnection.CreateFile(databaseFileName);
		}

		public SQLiteConnectionFlags Flags
		{
			get { return flags; }
		}

		internal DateTimeKind DateTimeKind
		{
			get { return dateTimeKind; }
		}

		internal MonoSqlite.SqliteConnection Inner
		{
			get { return inner; }
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set { throw new NotSupportedException("The connection string is given to the constructor."); }
		}

		public override string Database
		{
			get { return inner.Database; }
		}

		public override string DataSource
		{
			get { return inner.DataSource; }
		}

		public override string ServerVersion
		{
			get { return inner.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return inner.State; }
		}

		public override void ChangeDatabase(string databaseName)
		{
			inner.ChangeDatabase(databaseName);
		}

		public override void Open()
		{
			try
			{
				inner.Open();
			}
			catch (MonoSqlite.SqliteException ex)
			{
				throw SQLiteException.From(ex);
			}
		}

		public override void Close()
		{
			inner.Close();
		}

		public new SQLiteTransaction BeginTransaction()
		{
			return (SQLiteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			try
			{
				return new SQLiteTransaction(this, inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.Serializable : isolationLevel));
			}
			catch (MonoSqlite.SqliteException ex)
			{
				throw SQLiteException.From(ex);
			}
		}

		protected override DbCommand CreateDbCommand()
		{
			return inner.CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public sealed class SQLiteTransaction : DbTransaction
	{
		private readonly SQLiteConnection connection;
		private readonly MonoSqlite.SqliteTransaction inner;

		internal SQLiteTransaction(SQLiteConnection connection, MonoSqlite.SqliteTransaction inner)
		{
			this.connection = connection;
			this.inner = inner;
		}

		public override IsolationLevel IsolationLevel
		{
			get { return inner.IsolationLevel; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
		}

		internal MonoSqlite.SqliteTransaction Inner
		{
			get { return inner; }
		}

		public override void Commit()
		{
			try
			{
				inner.Commit();
			}
			catch (MonoSqlite.SqliteException ex)
			{
				throw SQLiteException.From(ex);
			}
		}

		public override void Rollback()
		{
			inner.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
