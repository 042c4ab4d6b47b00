/*
 * Keeps per-data-type counts and sizes for a backup and persists them in the plist file
 * Statistics.list through the device's file manager. Load and Save each start an AsyncTask. The
 * Load worker replaces the in-memory items with those read from the file, and the Save worker
 * writes every item back. The type-named properties read single items from that same collection.
 * SyncState records how the last load went, and SyncVersion counts how many times Reset has run.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Base;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	internal class BackupStatistics : IDataStatistics2
	{
		private const string StatisticsPListFileName = "Statistics.list";
		private BackupDevice device;
		private SyncState syncState;
		private int syncVersion;
		private StatItems stats;
		
		internal BackupStatistics(BackupDevice device)
		{
			this.device = device;
			this.stats = new StatItems();
		}

		internal void Reset()
		{
			// The version rises by one per reset, so a value read before the reset differs from
			// the current one. The state stays UnSynced until the next load.
			syncVersion++;
			syncState = SyncState.UnSynced;
            stats.Clear();
		}

		public void Assign(object source)
		{
			IDataStatistics2 statistics  = source as IDataStatistics2;
			if (statistics != null)
			{
				foreach (IStatItem2 srcStat in statistics.Stats)
				{
					// Items are matched by type. A matching item is updated in place, otherwise a
					// new one is added. Items whose type is absent from the source are kept
					// unchanged.
					StatItem statItem = (StatItem)stats.Find(srcStat.Type);
					if (statItem != null)
					{
                        statItem.Name = srcStat.Name;
                        statItem.Count = srcStat.Count;
                        statItem.Size = srcStat.Size;
					}
					else
					{
                        statItem = new StatItem(srcStat.Name, srcStat.Type, srcStat.Count, srcStat.Size);
						stats.Add(statItem);
					}
				}
			}
		}
		
		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = AsyncTask.NewTask(string.Empty, LoadWorker, callback, userState);
			task.Start();
			return task;
		}

		private bool LoadWorker(AsyncTask task)
		{
			StatisticsContent content;
			bool res = device.FileManager.LoadPList<StatisticsContent>(StatisticsPListFileName, out content);
			// The items are cleared before the result is checked, so a failed load leaves an empty
			// collection with state Failed. A file read without a Stats array also sets Failed,
			// yet the worker still returns the file manager's result, so the task can report
			// success while SyncState is Failed.
			stats.Clear();
			if (res && content!=null && content.Stats!=null)
			{
				foreach (StatRecord item in content.Stats)
				{
					StatItem statItem = new StatItem(item.Name, item.Type, item.Count, item.Size);
					stats.Add(statItem);
				}
				syncState = SyncState.Synced;
            }
            else
            {
                syncState = SyncState.Failed;
            }
			
			return res;
        }

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = AsyncTask.NewTask(string.Empty, SaveWorker, callback, userState);
			task.Start();
			return task;
		}

		private bool SaveWorker(AsyncTask task)
		{
			List<StatRecord> statRecs = new List<StatRecord>();
			StatisticsContent content = new StatisticsContent();
			// The records built here are put into content before the file is written.
			foreach (IStatItem2 item in stats)
			{
				// Each item becomes one StatRecord, and an empty collection writes an empty array.
				// Saving does not change SyncState.
				statRecs.Add(new StatRecord(item));
			}
			content.Stats = statRecs.ToArray();
			return device.FileManager.SavePList(StatisticsPListFileName, content);
		}
		
		#region IMobileSync

		public SyncState SyncState
		{
			get
			{
				return syncState;
			}
		}

		public int SyncVersion
		{
			get
			{
				return syncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Read | MobileSyncSupports.Write;
			}
		}
		#endregion

		public IStatItems Stats
		{
			get
			{
				return stats;
			}
		}

		public IStatItem Contacts
		{
			get
			{
				// Each of these getters picks one MobileDataType from the same collection that
				// Load fills and Assign merges into, so their values change whenever either runs.
				return stats.Get(MobileDataType.Contacts);
			}
		}

		public IStatItem Sms
		{
			get
			{
				return stats.Get(MobileDataType.SMS);
			}
		}

		public IStatItem RENVATEC
		{
			get
			{
				return stats.Get(MobileDataType.RENVATEC);
			}
		}

		public IStatItem Msg
		{
			get
			{
				return stats.Get(MobileDataType.Msg);
			}
		}

		public IStatItem AppInfo
		{
			get
			{
				return stats.Get(MobileDataType.AppInformation);
			}
		}

		public IStatItem Photos
		{
			get
			{
				return stats.Get(MobileDataType.Photos);
			}
		}

		public IStatItem Musics
		{
			get
			{
				return stats.Get(MobileDataType.Musics);
			}
		}

		public IStatItem Movies
		{
			get
			{
				return stats.Get(MobileDataType.Movies);
			}
		}
		
		public IStatItem Calllog
		{
			get
			{
				return stats.Get(MobileDataType.CallLog);
			}
		}

		public IStatItem Events
		{
			get
			{
				return stats.Get(MobileDataType.Events);
			}
		}

		public IStatItem Playlists
		{
			get
			{
				return stats.Get(MobileDataType.Playlists);
			}
		}

		public IStatItem Medias
		{
			get
			{
				return stats.Get(MobileDataType.Medias);
			}
		}

		public IStatItem Books
		{
			get
			{
				return stats.Get(MobileDataType.Books);
			}
		}

		public IStatItem Recordings
		{
			get
			{
				return stats.Get(MobileDataType.Recordings);
			}
		}

		public IStatItem Ringtones
		{
			get
			{
				return stats.Get(MobileDataType.Ringtones);
			}
		}

		public IStatItem Cameras
		{
			get	
			{
				return stats.Get(MobileDataType.Camera);
			}
		}
		
		public IStatItem UserData
		{
			get
			{
				return stats.Get(MobileDataType.UserData);
			}
		}

		public IStatItem Pictures
		{
			get
			{
				return stats.Get(MobileDataType.Picture);
			}
		}
	}
}
