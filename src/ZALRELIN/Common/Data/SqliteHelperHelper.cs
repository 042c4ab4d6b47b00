using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Reflection;
using System.Text;
using ZALRELIN.Device;

namespace ZALRELIN.Common.Data
{
	/// <summary>
	/// Writes a row object (a class whose public fields are named like the table's columns) to a
	/// table according to the state of the data item it stands for: a new item is inserted, a
	/// modified one updated and a deleted one removed; an unchanged item writes nothing. Only
	/// fields whose column the table has are written, so one row class serves several schema
	/// versions. Rows are found by their ROWID field. Values always go in as parameters.
	/// </summary>
	public static class SqliteHelperHelper
	{
		private const string KeyField = "ROWID";

		public static int UpdateTableByDataItem(SqliteHelper helper, string tableName, DataItemState state, object currentObj)
		{
			return UpdateTableByDataItem(helper, tableName, state, null, currentObj);
		}

		/// <summary>
		/// With originalObj (the row as it was read), an update writes only the columns whose
		/// value changed and finds the row by the original ROWID. An insert leaves out a ROWID of
		/// 0, so the database gives the row its id, and puts the new id into the ROWID field.
		/// Returns the number of rows written.
		/// </summary>
		public static int UpdateTableByDataItem(SqliteHelper helper, string tableName, DataItemState state, object originalObj, object currentObj)
		{
			if (helper == null)
			{
				throw new ArgumentNullException("helper");
			}
			if (currentObj == null)
			{
				throw new ArgumentNullException("currentObj");
			}
			switch (state)
			{
				case DataItemState.New:
					return Insert(helper, tableName, currentObj);
				case DataItemState.Modified:
					return Update(helper, tableName, originalObj, currentObj);
				case DataItemState.Deleted:
					return Delete(helper, tableName, originalObj ?? currentObj);
				default:
					return 0;
			}
		}

		private static int Insert(SqliteHelper helper, string tableName, object row)
		{
			List<string> names = new List<string>();
			List<SQLiteParameter> parameters = new List<SQLiteParameter>();
			FieldInfo key = null;
			foreach (FieldInfo field in ColumnFields(helper, tableName, row.GetType()))
			{
				object value = field.GetValue(row);
				if (IsKey(field))
				{
					key = field;
					if (Convert.ToInt64(value, CultureInfo.InvariantCulture) == 0)
					{
						continue;
					}
				}
				names.Add(field.Name);
				parameters.Add(new SQLiteParameter("@" + field.Name, ToDbValue(value)));
			}
			string sql;
			if (names.Count == 0)
			{
				sql = string.Format("INSERT INTO {0} DEFAULT VALUES", Quote(tableName));
			}
			else
			{
				StringBuilder columns = new StringBuilder();
				StringBuilder values = new StringBuilder();
				for (int i = 0; i < names.Count; i++)
				{
					if (i > 0)
					{
						columns.Append(',');
						values.Append(',');
					}
					columns.Append(Quote(names[i]));
					values.Append('@').Append(names[i]);
				}
				sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(tableName), columns, values);
			}
			int count = helper.ExecuteNonQuery(sql, parameters.ToArray());
			if (count > 0 && key != null)
			{
				key.SetValue(row, Convert.ChangeType(helper.GetLastInsertRowId(), key.FieldType, CultureInfo.InvariantCulture));
			}
			return count;
		}

		private static int Update(SqliteHelper helper, string tableName, object original, object current)
		{
			FieldInfo key = KeyOf(current.GetType());
			StringBuilder set = new StringBuilder();
			List<SQLiteParameter> parameters = new List<SQLiteParameter>();
			foreach (FieldInfo field in ColumnFields(helper, tableName, current.GetType()))
			{
				if (IsKey(field))
				{
					continue;
				}
				object value = field.GetValue(current);
				if (original != null && SameValue(field.GetValue(original), value))
				{
					continue;
				}
				if (set.Length > 0)
				{
					set.Append(',');
				}
				set.Append(Quote(field.Name)).Append("=@").Append(field.Name);
				parameters.Add(new SQLiteParameter("@" + field.Name, ToDbValue(value)));
			}
			if (set.Length == 0)
			{
				return 0;
			}
			parameters.Add(new SQLiteParameter("@__key", key.GetValue(original ?? current)));
			string sql = string.Format("UPDATE {0} SET {1} WHERE ROWID=@__key", Quote(tableName), set);
			return helper.ExecuteNonQuery(sql, parameters.ToArray());
		}

		private static int Delete(SqliteHelper helper, string tableName, object row)
		{
			FieldInfo key = KeyOf(row.GetType());
			string sql = string.Format("DELETE FROM {0} WHERE ROWID=@__key", Quote(tableName));
			return helper.ExecuteNonQuery(sql, new SQLiteParameter("@__key", key.GetValue(row)));
		}

		/// <summary>
		/// The public instance fields of the row type that name a column of the table (ignoring
		/// case).
		/// </summary>
		private static List<FieldInfo> ColumnFields(SqliteHelper helper, string tableName, Type rowType)
		{
			HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			DataTable info = helper.ExecuteDataTable(string.Format("PRAGMA table_info({0})", Quote(tableName)));
			foreach (DataRow dr in info.Rows)
			{
				columns.Add(Convert.ToString(dr["name"], CultureInfo.InvariantCulture));
			}
			List<FieldInfo> fields = new List<FieldInfo>();
			foreach (FieldInfo field in rowType.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (columns.Contains(field.Name) || IsKey(field))
				{
					fields.Add(field);
				}
			}
			return fields;
		}

		private static bool IsKey(FieldInfo field)
		{
			return string.Equals(field.Name, KeyField, StringComparison.OrdinalIgnoreCase);
		}

		private static FieldInfo KeyOf(Type rowType)
		{
			foreach (FieldInfo field in rowType.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (IsKey(field))
				{
					return field;
				}
			}
			throw new InvalidOperationException(rowType.Name + " has no ROWID field to find its row by.");
		}

		private static bool SameValue(object a, object b)
		{
			byte[] ba = a as byte[];
			byte[] bb = b as byte[];
			if (ba != null && bb != null)
			{
				if (ba.Length != bb.Length)
				{
					return false;
				}
				for (int i = 0; i < ba.Length; i++)
				{
					if (ba[i] != bb[i])
					{
						return false;
					}
				}
				return true;
			}
			return object.Equals(a, b);
		}

		/// <summary>
		/// Null goes in as NULL, enums as their number and bools as 1 or 0.
		/// </summary>
		private static object ToDbValue(object value)
		{
			if (value == null)
			{
				return DBNull.Value;
			}
			if (value is Enum)
			{
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			if (value is bool)
			{
				return (bool)value ? 1 : 0;
			}
			return value;
		}

		private static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}
}
