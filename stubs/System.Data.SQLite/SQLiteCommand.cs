// Stand-in for System.Data.SQLite (the ADO.NET SQLite provider): a command, handed on to Mono.Data.Sqlite.
using System;
using System.Data;
using MonoSqlite = Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	public sealed class SQLiteCommand : IDisposable
	{
		private readonly SQLiteConnection connection;
		private readonly SQLiteParameterCollection parameters = new SQLiteParameterCollection();

		public SQLiteCommand(string commandText, SQLiteConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public string CommandText { get; set; }

		public SQLiteTransaction Transaction { get; set; }

		public SQLiteConnection Connection
		{
			get { return connection; }
		}

		public SQLiteParameterCollection Parameters
		{
			get { return parameters; }
		}

		private MonoSqlite.SqliteCommand Build()
		{
			MonoSqlite.SqliteCommand cmd = connection.Inner.CreateCommand();
			cmd.CommandText = CommandText;
			if (Transaction != null)
			{
				cmd.Transaction = Transaction.Inner;
			}
			foreach (SQLiteParameter p in parameters)
			{
				cmd.Parameters.Add(p.ToMono());
			}
			return cmd;
		}

		public int ExecuteNonQuery()
		{
			using (MonoSqlite.SqliteCommand cmd = Build())
			{
				try
				{
					return cmd.ExecuteNonQuery();
				}
				catch (MonoSqlite.SqliteException ex)
				{
					throw SQLiteException.From(ex);
				}
			}
		}

		public object ExecuteScalar()
		{
			using (MonoSqlite.SqliteCommand cmd = Build())
			{
				try
				{
					object value = cmd.ExecuteScalar();
					if (value is DateTime && connection.DateTimeKind != DateTimeKind.Unspecified)
					{
						value = DateTime.SpecifyKind((DateTime)value, connection.DateTimeKind);
					}
					return value;
				}
				catch (MonoSqlite.SqliteException ex)
				{
					throw SQLiteException.From(ex);
				}
			}
		}

		public SQLiteDataReader ExecuteReader()
		{
			MonoSqlite.SqliteCommand cmd = Build();
			try
			{
				return new SQLiteDataReader(cmd, cmd.ExecuteReader(), connection.DateTimeKind);
			}
			catch (MonoSqlite.SqliteException ex)
			{
				cmd.Dispose();
				throw SQLiteException.From(ex);
			}
		}

		public void Dispose()
		{
			parameters.Clear();
		}
	}
}
