using System;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// One database file of a phone (inside a backup), read and written through a SqliteHelper
	/// that opens the file on first use. version is the phone's system version, which picks the
	/// schema the readers expect.
	/// </summary>
	public abstract class SqliteDatabase : IDisposable
	{
		protected readonly string dbPath;
		protected readonly Version version;
		protected readonly SqliteHelper helper;

		protected SqliteDatabase(string dbPath, Version version)
		{
			this.dbPath = dbPath;
			this.version = version;
			this.helper = new SqliteHelper(dbPath);
		}

		/// <summary>
		/// True when the database file is there and not empty.
		/// </summary>
		public bool Exists
		{
			get { return this.helper.DataBaseExists; }
		}

		/// <summary>
		/// Closes the file, so it can be copied back to the phone or deleted.
		/// </summary>
		public void Dispose()
		{
			this.helper.DisConnect();
		}
	}

	/// <summary>
	/// The notes database.
	/// </summary>
	public abstract class NotesDB : SqliteDatabase
	{
		protected NotesDB(string dbPath, Version version)
			: base(dbPath, version)
		{
		}
	}

	/// <summary>
	/// The call history database. Rows are written from a call item by its state (see
	/// SqliteHelperHelper).
	/// </summary>
	internal abstract class CallLogDB : SqliteDatabase
	{
		protected CallLogDB(string dbPath, Version version)
			: base(dbPath, version)
		{
		}

		protected int UpdateTableByDataItem(string tableName, IDataItem item, object currentObj)
		{
			return this.UpdateTableByDataItem(tableName, item, null, currentObj);
		}

		protected int UpdateTableByDataItem(string tableName, IDataItem item, object originalObj, object currentObj)
		{
			return SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, item.ItemState, originalObj, currentObj);
		}
	}
}
