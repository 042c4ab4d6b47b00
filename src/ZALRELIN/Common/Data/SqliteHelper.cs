using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// One SQLite database file. The connection opens on first use and again after Close, so
    /// every Execute call can be made at any time. DisConnect and Dispose release the file.
    /// Values always go in as parameters; rows come out as DataTables, readers, scalars or
    /// objects filled by column name.
    /// </summary>
    public sealed class SqliteHelper : IDisposable
    {
        /// <summary>
        /// Taken by callers that register SQL functions or otherwise must not overlap the
        /// helpers' connection set-up.
        /// </summary>
        public static readonly object SyncRoot = new object();

        private static readonly byte[] SqliteHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");
        private static readonly Dictionary<string, SharedConnection> sharedConnections = new Dictionary<string, SharedConnection>(StringComparer.OrdinalIgnoreCase);

        private readonly string dbPath;
        private readonly string connectionString;
        private readonly SQLiteDateFormats dateFormat;
        private readonly DateTimeKind dateKind;
        private readonly bool borrowSingleton;
        private SQLiteConnection connection;

        private sealed class SharedConnection
        {
            public SQLiteConnection Connection;
            public int Users;
        }

        public SqliteHelper(string dbPath)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default, null, false)
        {
        }

        public SqliteHelper(string dbPath, SQLiteConnectionFlags flags)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, flags, null, false)
        {
        }

        public SqliteHelper(string dbPath, SQLiteDateFormats dateFormat, DateTimeKind dateKind)
            : this(dbPath, dateFormat, dateKind, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default, null, false)
        {
        }

        public SqliteHelper(string dbPath, SQLiteDateFormats dateFormat, DateTimeKind dateKind, SQLiteJournalModeEnum journalMode, SQLiteConnectionFlags flags)
            : this(dbPath, dateFormat, dateKind, journalMode, flags, null, false)
        {
        }

        /// <summary>
        /// With borrowSingleton, all helpers made this way on one file share a single
        /// connection, which closes when the last of them is disconnected.
        /// </summary>
        public SqliteHelper(string dbPath, string password, bool borrowSingleton = false, SQLiteConnectionFlags flags = SQLiteConnectionFlags.Default)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, flags, password, borrowSingleton)
        {
        }

        private SqliteHelper(string dbPath, SQLiteDateFormats dateFormat, DateTimeKind dateKind, SQLiteJournalModeEnum journalMode, SQLiteConnectionFlags flags, string password, bool borrowSingleton)
        {
            if (string.IsNullOrEmpty(dbPath))
            {
                throw new ArgumentNullException("dbPath");
            }
            this.dbPath = dbPath;
            this.dateFormat = dateFormat;
            this.dateKind = dateKind;
            this.borrowSingleton = borrowSingleton;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "Data Source={0};Version=3;Pooling=False;DateTimeFormat={1};DateTimeKind={2};Flags={3}",
                dbPath, dateFormat, dateKind, (long)flags);
            if (journalMode != SQLiteJournalModeEnum.Default)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ";Journal Mode={0}", journalMode);
            }
            if (!string.IsNullOrEmpty(password))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ";Password={0}", password);
            }
            connectionString = sb.ToString();
        }

        public string DBPath
        {
            get { return dbPath; }
        }

        internal SQLiteDateFormats DateFormat
        {
            get { return dateFormat; }
        }

        internal DateTimeKind DateKind
        {
            get { return dateKind; }
        }

        /// <summary>
        /// True when the database file is there and not empty.
        /// </summary>
        public bool DataBaseExists
        {
            get
            {
                FileInfo info = new FileInfo(dbPath);
                return info.Exists && info.Length > 0;
            }
        }

        public bool Exists
        {
            get { return DataBaseExists; }
        }

        /// <summary>
        /// The connection, made (not opened) on first use.
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    if (borrowSingleton)
                    {
                        lock (sharedConnections)
                        {
                            SharedConnection shared;
                            if (!sharedConnections.TryGetValue(connectionString, out shared))
                            {
                                shared = new SharedConnection();
                                shared.Connection = new SQLiteConnection(connectionString);
                                sharedConnections.Add(connectionString, shared);
                            }
                            shared.Users++;
                            connection = shared.Connection;
                        }
                    }
                    else
                    {
                        connection = new SQLiteConnection(connectionString);
                    }
                }
                return connection;
            }
        }

        public void Open()
        {
            SQLiteConnection conn = Connection;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
        }

        /// <summary>
        /// Closes the connection; the next call opens it again.
        /// </summary>
        public void Close()
        {
            if (connection != null && connection.State != ConnectionState.Closed && !borrowSingleton)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Closes and drops the connection, so the file can be deleted or replaced.
        /// </summary>
        public void DisConnect()
        {
            SQLiteConnection conn = connection;
            connection = null;
            if (conn == null)
            {
                return;
            }
            if (borrowSingleton)
            {
                lock (sharedConnections)
                {
                    SharedConnection shared;
                    if (sharedConnections.TryGetValue(connectionString, out shared) && --shared.Users > 0)
                    {
                        return;
                    }
                    sharedConnections.Remove(connectionString);
                }
            }
            conn.Close();
            conn.Dispose();
        }

        public void Dispose()
        {
            DisConnect();
        }

        private SQLiteCommand CreateCommand(string sql, SQLiteParameter[] parameters)
        {
            Open();
            SQLiteCommand cmd = new SQLiteCommand(sql, connection);
            if (parameters != null)
            {
                foreach (SQLiteParameter p in parameters)
                {
                    if (p != null)
                    {
                        cmd.Parameters.Add(p);
                    }
                }
            }
            return cmd;
        }

        public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand cmd = CreateCommand(sql, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the statements in order with the same parameters and gives the rows changed by
        /// all of them.
        /// </summary>
        public int ExecuteNonQuery(string[] sqls, params SQLiteParameter[] parameters)
        {
            int count = 0;
            foreach (string sql in sqls)
            {
                count += ExecuteNonQuery(sql, parameters);
            }
            return count;
        }

        public object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand cmd = CreateCommand(sql, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// The first column of the first row as an int; no row or NULL gives 0.
        /// </summary>
        public int ExecuteIntScalar(string sql, params SQLiteParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The first column of the first row as a long; no row or NULL (e.g. a sum over no rows)
        /// gives 0.
        /// </summary>
        public long ExecuteInt64Scalar(string sql, params SQLiteParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The first column of the first row as text; no row or NULL gives an empty string.
        /// </summary>
        public string ExecuteStringScalar(string sql, params SQLiteParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public SQLiteDataReader ExecuteReader(string sql, params SQLiteParameter[] parameters)
        {
            SQLiteCommand cmd = CreateCommand(sql, parameters);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// All rows in a table whose columns have the names of the query's columns; a name that
        /// repeats gets a number added, as a data adapter does.
        /// </summary>
        public DataTable ExecuteDataTable(string sql, params SQLiteParameter[] parameters)
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            using (SQLiteDataReader reader = ExecuteReader(sql, parameters))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    string unique = name;
                    for (int n = 1; table.Columns.Contains(unique); n++)
                    {
                        unique = name + n.ToString(CultureInfo.InvariantCulture);
                    }
                    table.Columns.Add(unique, typeof(object));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        /// <summary>
        /// The first column of every row, converted to T.
        /// </summary>
        public List<T> ExecuteList<T>(string sql, params SQLiteParameter[] parameters)
        {
            List<T> list = new List<T>();
            using (SQLiteDataReader reader = ExecuteReader(sql, parameters))
            {
                RowMapper mapper = new RowMapper(typeof(T), reader, dateFormat, dateKind);
                while (reader.Read())
                {
                    list.Add((T)mapper.ConvertValue(reader.GetValue(0), typeof(T)));
                }
            }
            return list;
        }

        public List<string> ExecuteStringList(string sql, params SQLiteParameter[] parameters)
        {
            return ExecuteList<string>(sql, parameters);
        }

        /// <summary>
        /// Every row as a T filled by column name.
        /// </summary>
        public List<T> ExecuteDataList<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            return new List<T>(ExecuteDataReader<T>(sql, parameters));
        }

        /// <summary>
        /// The first row as a T filled by column name, or null (default) when there is none.
        /// </summary>
        public T ExecuteDataItem<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            foreach (T item in ExecuteDataReader<T>(sql, parameters))
            {
                return item;
            }
            return default(T);
        }

        public SqliteRowReader<T> ExecuteDataReader<T>(string sql, params SQLiteParameter[] parameters) where T : new()
        {
            return new SqliteRowReader<T>(this, null, sql, parameters);
        }

        public SqliteRowReader<T> ExecuteDataReader<T>(DeserializationCallback<T> callback, string sql, params SQLiteParameter[] parameters) where T : new()
        {
            return new SqliteRowReader<T>(this, callback, sql, parameters);
        }

        public long GetLastInsertRowId()
        {
            return Convert.ToInt64(ExecuteScalar("select last_insert_rowid()"), CultureInfo.InvariantCulture);
        }

        public bool TableExists(string tableName)
        {
            return ExecuteIntScalar("select count(*) from sqlite_master where type='table' and name=@name", new SQLiteParameter("@name", tableName)) > 0;
        }

        /// <summary>
        /// Looks at the file's first 16 bytes. Returns true when the file is there but does not
        /// start with the plain SQLite header (so it is encrypted or no database), false for a
        /// plain database. readable is false when the file could not be read at all (then the
        /// result is false too).
        /// </summary>
        public static bool IsEncryptedDB(string path, out bool readable)
        {
            readable = false;
            try
            {
                byte[] header = new byte[SqliteHeader.Length];
                int read = 0;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    int n;
                    while (read < header.Length && (n = fs.Read(header, read, header.Length - read)) > 0)
                    {
                        read += n;
                    }
                }
                readable = true;
                if (read < header.Length)
                {
                    return true;
                }
                for (int i = 0; i < header.Length; i++)
                {
                    if (header[i] != SqliteHeader[i])
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
