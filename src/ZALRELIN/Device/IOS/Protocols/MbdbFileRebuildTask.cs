using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Writes a backup manifest from a set of records: Manifest.mbdb (a header, then each record
    /// with big-endian fields, as MbdbFileParser reads it) or, for a file named Manifest.db, the
    /// SQLite manifest with a Files row per record. A failed write removes the file.
    /// </summary>
    internal class MbdbFileRebuildTask : AsyncTask
    {
        protected readonly IMutableFileInfo manifestFileInfo;
        protected readonly ICollection<MBFileRecord> records;
        /// <summary>
        /// Whether digests are archived as NSMutableData objects in the database manifest.
        /// </summary>
        protected readonly bool needNSData;

        public MbdbFileRebuildTask(IMutableFileInfo manifestFileInfo, IEnumerable<MBFileRecord> records, bool needNSData)
        {
            this.manifestFileInfo = manifestFileInfo;
            this.records = new List<MBFileRecord>(records);
            this.needNSData = needNSData;
        }

        /// <summary>
        /// The writer for the manifest's format, chosen by its file name.
        /// </summary>
        public static MbdbFileRebuildTask GetRebuildTask(IMutableFileInfo manifestFileInfo, IEnumerable<MBFileRecord> records, bool needNSData)
        {
            if (string.Equals(manifestFileInfo.Name, MbdbFileParser.ManifestdbFileName, StringComparison.OrdinalIgnoreCase))
            {
                return new MdbFileRebuildTask(manifestFileInfo, records, needNSData);
            }
            return new MbdbFileRebuildTask(manifestFileInfo, records, needNSData);
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                this.Write();
                this.manifestFileInfo.Refresh();
                return !this.IsCancelled;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Rebuild manifest error: ", ex);
                this.manifestFileInfo.Refresh();
                if (this.manifestFileInfo.Exists)
                {
                    this.manifestFileInfo.Delete();
                }
                throw;
            }
        }

        protected virtual void Write()
        {
            using (Stream stream = this.manifestFileInfo.Create(FileOptions.SequentialScan))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { 0x6D, 0x62, 0x64, 0x62, 0x05, 0x00 });
                int index = 0;
                foreach (MBFileRecord record in this.records)
                {
                    if (this.IsCancelled)
                    {
                        return;
                    }
                    WriteRecord(writer, record);
                    this.OnProgress(++index * 100 / Math.Max(1, this.records.Count));
                }
            }
        }

        private static void WriteRecord(BinaryWriter writer, MBFileRecord record)
        {
            WriteString(writer, record.Domain);
            WriteString(writer, record.Path);
            WriteString(writer, record.LinkTarget);
            WriteData(writer, record.hashData);
            WriteString(writer, record.alwaysNull);
            writer.Write(BEBitConverter.GetBytes(record.Mode));
            writer.Write(BEBitConverter.GetBytes((uint)record.alwaysZero));
            writer.Write(BEBitConverter.GetBytes(record.inode));
            writer.Write(BEBitConverter.GetBytes(record.UserId));
            writer.Write(BEBitConverter.GetBytes(record.GroupId));
            writer.Write(BEBitConverter.GetBytes(ToEpochSeconds(record.TimeModified)));
            writer.Write(BEBitConverter.GetBytes(ToEpochSeconds(record.TimeAccess)));
            writer.Write(BEBitConverter.GetBytes(ToEpochSeconds(record.TimeCreated)));
            writer.Write(BEBitConverter.GetBytes((ulong)record.FileLength));
            writer.Write((byte)record.ProtectionClass);
            MBFileRecord.Property[] properties = record.Properties ?? new MBFileRecord.Property[0];
            int count = Math.Min(properties.Length, byte.MaxValue);
            writer.Write((byte)count);
            for (int i = 0; i < count; i++)
            {
                WriteString(writer, properties[i].Name);
                WriteData(writer, properties[i].Value);
            }
        }

        private static uint ToEpochSeconds(DateTime time)
        {
            if (time <= new DateTime(1970, 1, 2))
            {
                return 0;
            }
            return (uint)time.ToEpoch1970();
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            WriteData(writer, value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// A 2-byte big-endian length and the bytes; 0xFFFF marks null.
        /// </summary>
        private static void WriteData(BinaryWriter writer, byte[] value)
        {
            if (value == null)
            {
                writer.Write(BEBitConverter.GetBytes((ushort)0xFFFF));
                return;
            }
            int length = Math.Min(ushort.MaxValue - 1, value.Length);
            writer.Write(BEBitConverter.GetBytes((ushort)length));
            writer.Write(value, 0, length);
        }
    }

    /// <summary>
    /// Writes the SQLite manifest (Manifest.db) of the records.
    /// </summary>
    internal class MdbFileRebuildTask : MbdbFileRebuildTask
    {
        private static readonly string[] schema =
        {
            "CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)",
            "CREATE INDEX FilesDomainIdx ON Files(domain)",
            "CREATE INDEX FilesRelativePathIdx ON Files(relativePath)",
            "CREATE INDEX FilesFlagsIdx ON Files(flags)",
            "CREATE TABLE Properties (key TEXT PRIMARY KEY, value BLOB)",
        };

        public MdbFileRebuildTask(IMutableFileInfo manifestFileInfo, IEnumerable<MBFileRecord> records, bool needNSData)
            : base(manifestFileInfo, records, needNSData)
        {
        }

        protected override void Write()
        {
            if (!this.manifestFileInfo.IsHosted)
            {
                // SQLite needs a file on disk: the manifest is written to a temporary file first.
                string temp = Path.GetTempFileName();
                try
                {
                    WriteDatabase(temp);
                    new MutableFileInfo(temp).CopyTo(this.manifestFileInfo, true);
                }
                finally
                {
                    File.Delete(temp);
                }
                return;
            }
            WriteDatabase(this.manifestFileInfo.FullName);
        }

        private void WriteDatabase(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (SqliteHelper helper = new SqliteHelper(path))
            {
                helper.Open();
                helper.ExecuteNonQuery(schema);
                using (SQLiteTransaction transaction = helper.Connection.BeginTransaction())
                {
                    int index = 0;
                    foreach (MBFileRecord record in this.records)
                    {
                        if (this.IsCancelled)
                        {
                            break;
                        }
                        record.NeedNSData = this.needNSData;
                        helper.ExecuteNonQuery("INSERT OR REPLACE INTO Files (fileID, domain, relativePath, flags, file) VALUES (@fileID, @domain, @relativePath, @flags, @file)",
                            new SQLiteParameter("@fileID", record.Key),
                            new SQLiteParameter("@domain", record.Domain),
                            new SQLiteParameter("@relativePath", record.Path ?? string.Empty),
                            new SQLiteParameter("@flags", (int)record.FileType),
                            new SQLiteParameter("@file", (object)record.GetProperties() ?? DBNull.Value));
                        this.OnProgress(++index * 100 / Math.Max(1, this.records.Count));
                    }
                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Builds a new Manifest.db the way MbdbFileBuildTask builds Manifest.mbdb (the camera roll
    /// entries read from the device, or an empty manifest): the records are made in the mbdb
    /// format first and then written to the database.
    /// </summary>
    internal class MdbFileBuildTask : AsyncTask
    {
        private readonly AMDevice device;
        private readonly IMutableFileInfo manifestDbFileInfo;
        private readonly bool buildEmptydb;

        public MdbFileBuildTask(AMDevice device, IMutableFileInfo manifestDbFileInfo, bool buildEmptydb)
        {
            this.device = device;
            this.manifestDbFileInfo = manifestDbFileInfo;
            this.buildEmptydb = buildEmptydb;
        }

        protected override bool OnWork(object workUserState)
        {
            string tempDir = Path.Combine(Path.GetTempPath(), "mbdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                string mbdbPath = Path.Combine(tempDir, MbdbFileParser.ManifestmbdbFileName);
                if (!this.ExecuteTask(new MbdbFileBuildTask(this.device, new MutableFileInfo(mbdbPath), this.buildEmptydb), 0.5))
                {
                    return false;
                }
                MbdbFileParser parser = new MbdbFileParser(mbdbPath);
                return this.ExecuteTask(new MdbFileRebuildTask(this.manifestDbFileInfo, parser.Files.Values, false), 0.5);
            }
            finally
            {
                try
                {
                    Directory.Delete(tempDir, true);
                }
                catch (IOException ex)
                {
                    Loger.WriteLine("Delete temporary manifest folder error: ", ex);
                }
            }
        }
    }
}
