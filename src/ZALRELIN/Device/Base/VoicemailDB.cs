using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A row of the phone's voicemail table: who called (sender, callback number), when (date,
    /// seconds since 1970), how long (duration, seconds) and its flags (bit 0: heard). Its audio
    /// is Library/Voicemail/&lt;ROWID&gt;.amr beside the database; fileName is that file on this
    /// computer.
    /// </summary>
    public class IOSVoicemailRecord : DataRecord
    {
        [Obfuscation]
        public int ROWID;
        [Obfuscation]
        public long remote_uid;
        [Obfuscation]
        public long date;
        [Obfuscation]
        public string token;
        [Obfuscation]
        public string sender;
        [Obfuscation]
        public string callback_num;
        [Obfuscation]
        public double duration;
        [Obfuscation]
        public long expiration;
        [Obfuscation]
        public int flags;
        public string name;
        public string title;
        public string fileName;
    }

    /// <summary>
    /// The phone's voicemail.db (Library/Voicemail): the voicemail table, trashed ones left out.
    /// A new voicemail gets its row (its record's ROWID is set, which names its audio file); a
    /// deleted one loses its row.
    /// </summary>
    internal class VoicemailDB : SqliteDatabase, IVoicemailDB
    {
        /// <summary>
        /// The voicemail has been heard.
        /// </summary>
        public const int FlagRead = 1;

        private const string SelectItems = "select ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, flags from voicemail where trashed_date is null or trashed_date = 0 order by date desc";
        private const string InsertItem = "insert into voicemail (remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags) values ((select ifnull(max(remote_uid), 0) + 1 from voicemail), @date, @token, @sender, @callback, @duration, 0, 0, @flags)";

        public VoicemailDB(string dbPath)
            : base(dbPath, null)
        {
        }

        public int GetCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from voicemail where trashed_date is null or trashed_date = 0");
        }

        public IList<IOSVoicemailRecord> GetItems()
        {
            List<IOSVoicemailRecord> items = new List<IOSVoicemailRecord>();
            if (this.Exists)
            {
                items.AddRange(this.helper.ExecuteDataList<IOSVoicemailRecord>(SelectItems));
            }
            return items;
        }

        /// <summary>
        /// Writes a new voicemail's row or removes a deleted one; the rows changed.
        /// </summary>
        public int UpdateItem(IVoicemail item)
        {
            IOSVoicemailRecord record = (IOSVoicemailRecord)item.Record;
            switch (item.ItemState)
            {
                case DataItemState.New:
                    {
                        int ret = this.helper.ExecuteNonQuery(InsertItem,
                            new SQLiteParameter("@date", (long)item.AddedTime.ToEpoch1970()),
                            new SQLiteParameter("@token", record.token ?? "Invalid"),
                            new SQLiteParameter("@sender", item.Number),
                            new SQLiteParameter("@callback", record.callback_num ?? item.Number),
                            new SQLiteParameter("@duration", (long)Math.Round(item.Duration)),
                            new SQLiteParameter("@flags", item.State == VoicemailState.Read ? FlagRead : 0));
                        if (ret > 0)
                        {
                            record.ROWID = (int)this.helper.GetLastInsertRowId();
                        }
                        return ret;
                    }
                case DataItemState.Deleted:
                    return this.helper.ExecuteNonQuery("delete from voicemail where ROWID = @id", new SQLiteParameter("@id", record.ROWID));
                default:
                    return 0;
            }
        }

        public int ClearAll()
        {
            return this.helper.ExecuteNonQuery("delete from voicemail");
        }

        public void Commit()
        {
            this.helper.Close();
        }
    }
}
