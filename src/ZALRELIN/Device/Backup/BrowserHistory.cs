/*
 * Gives a browser history record an object interface whose properties read and write the record
 * directly, so the wrapper keeps no copy of its own. Entries reach files through their owning
 * manager's device. Assign layers the history fields from another entry over the base copy.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class BrowserHistory
		: ThumbnailMedia<BrowserHistoryRecord>, IBrowserHistory
	{
        /// <summary>
        /// The owning manager. FileManager goes through it, so it must be non-null before
        /// FileManager is read.
        /// </summary>
        private BrowserHistoryManager owner;

        /// <summary>
        /// Wraps an existing record as it stands, keeping whatever Id the record already has.
        /// </summary>
        public BrowserHistory(BrowserHistoryManager owner, BrowserHistoryRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// This constructor leaves Id at its default; the list assigns one when the entry is added.
        /// </summary>
        public BrowserHistory(BrowserHistoryManager owner, string title, string url, DateTime visitTime)
        {
            this.owner = owner;

            // Only Title, Url and VisitTime are set here. VisitCount and LoadSuccessful are left
            // untouched.
            this.Record.Title = title;

            this.Record.Url = url;

            this.Record.VisitTime = visitTime;
        }

        public override void Assign(object src)
        {
            // The base copy runs first; the history fields are copied only when the source is a
            // browser history entry.
            base.Assign(src);
            IBrowserHistory history = src as IBrowserHistory;
            if (history != null)
            {
                // Id is not among the copied fields, so the target keeps its own identity.
                this.Title = history.Title;
                this.Url = history.Url;
                this.VisitTime = history.VisitTime;
                this.VisitCount = history.VisitCount;
                this.LoadSuccessful = history.LoadSuccessful;
            }
        }

        public override FileManager FileManager
        {
            // Resolved on each read, so it follows whatever file manager the device holds at that
            // moment.
            get { return owner.Device.FileManager; }
        }

        #region IBrowserHistory Members
        public int Id
        {
            get 
            {
                return Record.Id; 
            }
            set
            {
                Record.Id = value;
            }
        }

        public string Title 
        {
            get { return Record.Title; }
            set
            {
                Record.Title = value;
            }
        }

        public string Url 
        {
            get { return Record.Url; }
            set
            {
                Record.Url = value;
            }
        }

        public DateTime VisitTime 
        {
            get { return Record.VisitTime; }
            set
            {
                Record.VisitTime = value;
            }
        }

        public int VisitCount 
        {
            get { return Record.VisitCount; }
            set
            {
                Record.VisitCount = value;
            }
        }

        public bool LoadSuccessful 
        {
            get { return Record.LoadSuccessful; }
            set
            {
                Record.LoadSuccessful = value;
            }
        }
        #endregion
	}
}
