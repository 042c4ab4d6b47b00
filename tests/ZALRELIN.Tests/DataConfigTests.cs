using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using DORLAVIO.Zip;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Configuration;

namespace ZALRELIN.Tests
{
    public class DataConfigTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dct_" + Guid.NewGuid().ToString("N"));

        public DataConfigTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private class Row
        {
            public int id;
            public string name;
            public bool flag;
            public DayOfWeek day;
        }

        [SQLiteFunction(Name = "twice", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class twice : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return Convert.ToInt64(args[0]) * 2;
            }
        }

        [Fact]
        public void SqliteHelper_ParameterQuery_FillsObjectsByColumnName()
        {
            string db = Path.Combine(dir, "a.db");
            using (SqliteHelper helper = new SqliteHelper(db, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default))
            {
                helper.ExecuteNonQuery(new string[] { "create table t (id integer primary key, name text, flag int, day int)" });
                helper.ExecuteNonQuery("insert into t (name, flag, day) values (@n, @f, @d)", new SQLiteParameter("@n", "O'Brien"), new SQLiteParameter("@f", true), new SQLiteParameter("@d", DayOfWeek.Friday));
                Assert.Equal(1L, helper.GetLastInsertRowId());
                helper.ExecuteNonQuery("insert into t (name, flag, day) values (@n, 0, 1)", new SQLiteParameter("@n", "b"));

                List<Row> rows = helper.ExecuteDataList<Row>("select id, name, flag, day from t where name = @n", new SQLiteParameter("@n", "O'Brien"));
                Assert.Single(rows);
                Assert.Equal(1, rows[0].id);
                Assert.True(rows[0].flag);
                Assert.Equal(DayOfWeek.Friday, rows[0].day);
                Assert.Equal(2, helper.ExecuteIntScalar("select count(*) from t", null));
                Assert.True(helper.TableExists("t"));
                Assert.Null(helper.ExecuteDataItem<Row>("select * from t where id = @id", new SQLiteParameter("@id", 99)));
            }
            bool readable;
            Assert.False(SqliteHelper.IsEncryptedDB(db, out readable));
            Assert.True(readable);
        }

        [Fact]
        public void SqliteHelper_CorruptFile_ThrowsResultCode()
        {
            string db = Path.Combine(dir, "bad.db");
            File.WriteAllBytes(db, Encoding.ASCII.GetBytes(new string('x', 4096)));
            using (SqliteHelper helper = new SqliteHelper(db))
            {
                SQLiteException ex = Assert.Throws<SQLiteException>(() => helper.ExecuteIntScalar("select count(*) from sqlite_master"));
                Assert.Equal(SQLiteErrorCode.NotADatabase, ex.ResultCode);
            }
        }

        [Fact]
        public void RegisteredFunction_IsCalledBySqlite()
        {
            SQLiteFunctionHelper.SafeRegisterFunction(typeof(twice));
            Assert.False(SQLiteFunctionHelper.SafeRegisterFunction(typeof(twice)));
            using (SqliteHelper helper = new SqliteHelper(Path.Combine(dir, "f.db")))
            {
                Assert.Equal(42, helper.ExecuteIntScalar("select twice(@x)", new SQLiteParameter("@x", 21)));
            }
        }

        [Fact]
        public void BaseConfig_RoundTripsThroughIni()
        {
            string ini = Path.Combine(dir, "app.ini");
            BaseConfig config = new BaseConfig(ini, 818, "s", "f");
            Assert.Equal(818, config.System.ProductId);
            Assert.Equal(VideoQuality.Normal, config.Converter.Quality);
            config.System.ProductId = 5;
            config.Backup.BackupDirectories = new string[] { "/a", "/b c" };
            config.Drivers.HistoryTableAltered = true;
            config.GetSection("Converter").WriteValue("Quality", "High");

            BaseConfig again = new BaseConfig(ini, 818, "s", "f");
            Assert.Same(again, BaseConfig.Instance);
            Assert.Equal(5, again.System.ProductId);
            Assert.Equal(new string[] { "/a", "/b c" }, again.Backup.BackupDirectories);
            Assert.True(again.Drivers.HistoryTableAltered);
            Assert.Equal(VideoQuality.High, again.Converter.Quality);
            Assert.Contains("[System]", File.ReadAllText(ini));
        }

        [Fact]
        public void ZipInputStream_ReadsEntriesWrittenByZip()
        {
            MemoryStream ms = new MemoryStream();
            using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zout = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ms))
            {
                zout.IsStreamOwner = false;
                zout.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("dir/hello.txt"));
                byte[] data = Encoding.UTF8.GetBytes("hello zip");
                zout.Write(data, 0, data.Length);
            }
            ms.Position = 0;
            using (ZipInputStream zin = new ZipInputStream(ms))
            {
                ZipEntry entry = zin.GetNextEntry();
                Assert.Equal("dir/hello.txt", entry.Name);
                Assert.True(entry.IsFile);
                Assert.Equal("hello zip", new StreamReader(zin, Encoding.UTF8).ReadToEnd());
                Assert.Null(zin.GetNextEntry());
            }
        }
    }
}
