using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A page of Safari's history: its address, how often it was visited, and the title and time
    /// of its last visit.
    /// </summary>
    public class BaseBrowserHistoryRecord : DataRecord
    {
        [Obfuscation]
        public int id;
        [Obfuscation]
        public string url;
        [Obfuscation]
        public string title;
        [Obfuscation]
        public int visit_count;
        [Obfuscation]
        public double visit_time;
        [Obfuscation]
        public bool load_successful;
    }

    /// <summary>
    /// A history entry over its record; how it is saved is the list's.
    /// </summary>
    public abstract class BaseBrowserHistory<T> : DataItem<T>, IBrowserHistory where T : BaseBrowserHistoryRecord, new()
    {
        protected BaseBrowserHistory()
        {
        }

        protected BaseBrowserHistory(T record)
            : base(record)
        {
        }

        public int Id { get { return this.Record.id; } set { this.Record.id = value; } }
        public bool LoadSuccessful { get { return this.Record.load_successful; } set { this.Record.load_successful = value; } }
        public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
        public string Url { get { return this.Record.url; } set { this.Record.url = value; } }
        public int VisitCount { get { return this.Record.visit_count; } set { this.Record.visit_count = value; } }

        /// <summary>
        /// The time of the last visit (kept as seconds since 2001).
        /// </summary>
        public DateTime VisitTime
        {
            get { return DateTimeUtils.DateTimeFrom2001(this.Record.visit_time); }
            set { this.Record.visit_time = value.ToEpoch2001(); }
        }

        public abstract IAsyncTask Save(SyncItemCompletedHandler completed, object userState);

        /// <summary>
        /// Takes the visits of an entry of any device; the entry keeps its own id.
        /// </summary>
        public override void Assign(object source)
        {
            IBrowserHistory item = source as IBrowserHistory;
            if (item == null || object.ReferenceEquals(item, this))
            {
                return;
            }
            this.Title = item.Title;
            this.Url = item.Url;
            this.VisitTime = item.VisitTime;
            this.VisitCount = item.VisitCount;
            this.LoadSuccessful = item.LoadSuccessful;
            this.OnItemChanged(DataItemAction.Modify);
        }
    }

    /// <summary>
    /// Safari's History.db (iOS 8 and later): a history_items row per address with its visit
    /// count, and its visits in history_visits (time, title, whether the page loaded). An entry
    /// is an address with its last visit; a new entry adds its address (when missing) and a visit.
    /// </summary>
    internal class BrowserHistoryDB : SqliteDatabase, IBrowserHistoryDB
    {
        private const string SelectItems = "select i.id as id, i.url as url, i.visit_count as visit_count, v.title as title, cast(v.visit_time as real) as visit_time, v.load_successful as load_successful from history_items as i join history_visits as v on v.id = (select id from history_visits where history_item = i.id order by visit_time desc limit 1) order by v.visit_time desc";
        private const string InsertItem = "insert or ignore into history_items (url, domain_expansion, visit_count, daily_visit_counts, should_recompute_derived_visit_counts, visit_count_score) values (@url, @domain, 0, x'', 1, 0)";
        private const string SelectItemId = "select id from history_items where url = @url";
        private const string AddVisits = "update history_items set visit_count = visit_count + @count, visit_count_score = visit_count_score + @count where id = @id";
        private const string InsertVisit = "insert into history_visits (history_item, visit_time, title, load_successful, http_non_get, synthesized, origin, generation, attributes, score) values (@item, @time, @title, @loaded, 0, 0, 0, 0, 0, 0)";

        public BrowserHistoryDB(string dbPath)
            : base(dbPath, null)
        {
        }

        public int GetBrowserHistoryCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from history_items");
        }

        public IList<BaseBrowserHistoryRecord> GetItems()
        {
            List<BaseBrowserHistoryRecord> items = new List<BaseBrowserHistoryRecord>();
            if (this.Exists)
            {
                items.AddRange(this.helper.ExecuteDataList<BaseBrowserHistoryRecord>(SelectItems));
            }
            return items;
        }

        /// <summary>
        /// The host of an address without its "www." (Safari's domain_expansion).
        /// </summary>
        private static string Domain(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                return null;
            }
            string host = uri.Host;
            return host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host.Substring(4) : host;
        }

        /// <summary>
        /// Adds the visit of a new entry (its id becomes its address's row) or removes a deleted
        /// entry with its visits; 1 when rows changed.
        /// </summary>
        public int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item)
        {
            switch (item.ItemState)
            {
                case DataItemState.New:
                    {
                        this.helper.ExecuteNonQuery(InsertItem, new SQLiteParameter("@url", item.Url), new SQLiteParameter("@domain", Domain(item.Url)));
                        int id = this.helper.ExecuteIntScalar(SelectItemId, new SQLiteParameter("@url", item.Url));
                        this.helper.ExecuteNonQuery(AddVisits, new SQLiteParameter("@count", Math.Max(1, item.VisitCount)), new SQLiteParameter("@id", id));
                        this.helper.ExecuteNonQuery(InsertVisit,
                            new SQLiteParameter("@item", id),
                            new SQLiteParameter("@time", item.Record.visit_time),
                            new SQLiteParameter("@title", item.Title),
                            new SQLiteParameter("@loaded", item.LoadSuccessful ? 1 : 0));
                        item.Id = id;
                        return 1;
                    }
                case DataItemState.Deleted:
                    this.helper.ExecuteNonQuery("delete from history_visits where history_item = @id", new SQLiteParameter("@id", item.Id));
                    return this.helper.ExecuteNonQuery("delete from history_items where id = @id", new SQLiteParameter("@id", item.Id));
                default:
                    return 0;
            }
        }

        public int ClearAll()
        {
            this.helper.ExecuteNonQuery("delete from history_visits");
            return this.helper.ExecuteNonQuery("delete from history_items");
        }

        public void BeginUpdate()
        {
            this.helper.ExecuteNonQuery("BEGIN");
        }

        public void EndUpdate()
        {
            this.helper.ExecuteNonQuery("COMMIT");
        }
    }
}
