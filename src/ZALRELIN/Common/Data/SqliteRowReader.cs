using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Rows of one query, filled into objects of T one by one while enumerating. The query runs
    /// again each time the reader is enumerated, and the callback runs on each object before it
    /// is handed out.
    /// </summary>
    public sealed class SqliteRowReader<T> : IEnumerable<T> where T : new()
    {
        private readonly SqliteHelper helper;
        private readonly DeserializationCallback<T> callback;
        private readonly string sql;
        private readonly SQLiteParameter[] parameters;

        internal SqliteRowReader(SqliteHelper helper, DeserializationCallback<T> callback, string sql, SQLiteParameter[] parameters)
        {
            this.helper = helper;
            this.callback = callback;
            this.sql = sql;
            this.parameters = parameters;
        }

        public IEnumerator<T> GetEnumerator()
        {
            using (SQLiteDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                RowMapper mapper = new RowMapper(typeof(T), reader, helper.DateFormat, helper.DateKind);
                while (reader.Read())
                {
                    T item = new T();
                    mapper.Fill(item, reader);
                    if (callback != null)
                    {
                        callback(item);
                    }
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
