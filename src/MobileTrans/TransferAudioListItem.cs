/*
 * Lists the source phone's music as one transfer group and copies each track, with its playlist
 * memberships, to the destination device. Init builds one sub-item per source track and sums their
 * sizes. PrepareTransfer must run before Transfer: it readies and loads the destination music
 * manager and measures what cleaning would free. Transfer prepares the destination, then copies
 * tracks one by one, inside batched transactions when the destination supports them, renaming or
 * re-encoding as needed and adding each copy to matching destination playlists. Pending changes
 * are rejected unless the step reaches Finish.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using MobileTrans.UI;
using ZALRELIN.Device;
using DORLAVIO.Localization;

namespace MobileTrans
{
	[DesignerCategory("Code")]
	public class TransferAudioListItem : TransferMediaListItem
	{
		/// <summary>
		/// Total size of destination tracks, summed in PrepareTransfer only when cleaning before
		/// transfer and otherwise zero.
		/// </summary>
		private long destReleasSpace;

		public TransferAudioListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice,
			IRootTransferTask rootTask) : base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.Music;
		}

		protected override void Init()
		{
			GroupName = ML.GetText("INF_BACKUP_MUSIC", "Musics");

			// Without a source music manager the count is zero and there are no items to list.
			TotalCount = sourceDevice.MusicManager == null ? 0 : sourceDevice.MusicManager.Musics.Count;
			if (sourceDevice.MusicManager == null)
				return;

			var needFixAlbumList = new List<TransferMediaDetailItem>();
			var subId = groupID + 1;
			foreach (IAudio item in sourceDevice.MusicManager.Musics)
			{
				// The caption is Title + '.' + Extension; sub-ids start at groupID + 1.
				var subItem = new TransferMediaDetailItem(this, subId, item.Title + '.' + item.Extension, groupID, item);
				needSpace += item.Size;

				var needFixAlbum = false;
				try
				{
					// Any exception while checking the destination's supported extensions leaves
					// the track marked as not needing the fix.
					needFixAlbum = !TransferUtils.IsSupportFile(destDevice.MusicManager.SupportFileExtensions, item.FileName);
				}
				catch (System.Exception)
				{
				}

				if (needFixAlbum)
					needFixAlbumList.Add(subItem);
				SubItems.Add(subItem);
				subId++;
			}
		}

		public override bool Transfer()
		{
			if (rootTask.IsCanceled)
				return false;

			// Runs the destination's PrepareSave, cleaning or plain, before any track is copied.
			CleanSourceMusic();
			TransferMusic();
			return true;
		}

		public override void PrepareTransfer()
		{
			StepState = StepStates.Loading;

			var prepareSave = destDevice.MusicManager as IMobilePrepareSaveSync;
			if (prepareSave != null)
			{
				var purpose = PurposeOfPrepareSave.PrepareSave;
				if (rootTask.CleanBeforeTransfer)
					purpose = PurposeOfPrepareSave.CleanBeforeRestore;

				curTask = prepareSave.CheckSave(purpose, null);
				if (curTask != null)
				{
					curTask.StepChanged += OnCheckSaveStepChanged;
					curTask.WaitDone();
					curTask = null;
				}
			}

			destReleasSpace = 0;
			IMusicManager destMusicMgr = destDevice.MusicManager;
			if (destMusicMgr.SyncState != SyncState.Loaded)
			{
				PhoneTransferTrace.Log("[PT]  destDevice.PhotoManager.Load");
				curTask = destMusicMgr.Load();
				curTask.WaitDone();
				curTask = null;
			}

			// Sizes are counted only when cleaning, since only then is destination music freed.
			if (rootTask.CleanBeforeTransfer)
			{
				foreach (IAudio item in destMusicMgr.Musics)
				{
					destReleasSpace += item.Size;
				}
			}

			StepState = StepStates.Loaded;
		}

		private void CleanSourceMusic()
		{
			IMusicManager destMusicMgr = destDevice.MusicManager;
			PhoneTransferTrace.Log("[PT] TransferAudio: sourceMusicMgr.Load");
			var destReleaseSpace = DestTotalSize;

			if (rootTask.IsCanceled)
				return;

			var prepare = destDevice.MusicManager as IMobilePrepareSaveSync;
			if (prepare != null)
			{
				PurposeOfPrepareSave purpose;
				if (rootTask.CleanBeforeTransfer)
				{
					purpose = PurposeOfPrepareSave.CleanBeforeRestore;
				}
				else
				{
					purpose = PurposeOfPrepareSave.PrepareSave;
				}

				// PrepareSave, not the CheckSave used in PrepareTransfer, is issued here with the
				// same choice of purpose and waited on synchronously.
				curTask = prepare.PrepareSave(purpose);
				if (curTask != null)
				{
					curTask.WaitDone();
				}
				curTask = null;
			}
				StepState = StepStates.Loaded;
		}

		private void TransferMusic()
		{
			StepState = StepStates.Start;

			var destMusicMgr = destDevice.MusicManager;

			// Transactions are used only if the manager both advertises Transaction and implements
			// IMobileTransaction.
			var batchTrans = (destMusicMgr.SupportSyncMethods & SyncMethod.Transaction) == SyncMethod.Transaction;
			IMobileTransaction trans = null;
			if (batchTrans)
			{
				trans = destMusicMgr as IMobileTransaction;
				batchTrans = (trans != null);
			}

			var transing = false;
			var batchCount = 50;
			if (batchTrans)
			{
				batchCount = trans.BatchCount;
				// transing records whether a transaction is really open; if BeginTransaction
				// returns false, items run unbatched.
				transing = trans.BeginTransaction();
			}

			var transactionCount = 0;
			try
			{
				foreach (TransferMediaDetailItem item in SubItems)
				{
					if (rootTask.IsCanceled)
						return;

					curItem = item;
					item.IsBatch = transing;
					item.Step = DetialStepStates.Start;
					var sourceMedia = (IPlayableMedia) item.TransferObject;
					var destMedia = TransSingleMusic(sourceMedia, transing);
					if (destMedia != null)
					{
						TransMusicPlayList(sourceMedia, destMedia, transing);
						transactionCount++;
					}
					// Outside a transaction progress advances per copied track; a failed copy
					// returns null and adds no progress.
					if (!transing && destMedia!=null)
						ShowProgressStep(1, true);

					if (rootTask.IsCanceled)
						return;

					// Commits after every batchCount copied tracks and opens a new transaction,
					// e.g. with BatchCount 20 and 45 tracks, commits follow tracks 20 and 40 and
					// the last 5 are committed in finally.
					if (transing && transactionCount >= batchCount)
					{
						curTask = trans.Commit();
						curTask.WaitDone();
						curTask = null;
						transactionCount = 0;
						transing = trans.BeginTransaction();
					}
				}

				{
					IAsyncTask task = destDevice.MusicManager.Playlists.Save();
					// The playlist save is waited on here only when no transaction is open.
					if (task != null && !transing)
					{
						curTask = task;
						task.WaitDone();
						curTask = null;
					}

					// WriteOnly destinations need a final batch save; Finish is set when it
					// succeeds or when no save task is returned.
					if ((destDevice.MusicManager.SupportSyncMethods & SyncMethod.WriteFlags) == SyncMethod.WriteOnly)
					{
						task = destDevice.MusicManager.Save(OnBatchSave);
						if (task != null)
						{
							curTask = task;
							if (task.WaitDone())
								StepState = StepStates.Finish;
							curTask = null;
						}
						else
							StepState = StepStates.Finish;
					}
					else
						if (!transing)
						StepState = StepStates.Finish;
				}
			}
			finally
			{
				if (transing)
				{
					// The early returns on cancellation also arrive here, so an open transaction
					// is rolled back rather than committed.
					if (rootTask.IsCanceled)
					{
						trans.Rollback();
					}
					else
					{
						curTask = trans.Commit();
						curTask.WaitDone();
						curTask = null;
						transactionCount = 0;
					}
				}

				// Any path that did not reach Finish discards pending track and playlist changes
				// on the destination.
				if (StepState != StepStates.Finish)
				{
					destDevice.MusicManager.Musics.RejectChanges();
					destDevice.MusicManager.Playlists.RejectChanges();
				}
			}
		}

		/// <summary>
		/// Hides the base member of the same name. Adds dstMedia to each destination playlist,
		/// matched by case-insensitive title, whose source playlist contains srcMedia, creating the
		/// playlist when missing; empty source playlists are recreated empty.
		/// </summary>
		private new void TransMusicPlayList(IPlayableMedia srcMedia, IPlayableMedia dstMedia, bool inTransaction)
		{
			IMusicManager destDeviceMusic = destDevice.MusicManager;
			if (srcMedia == null || dstMedia == null)
				return;

			IPlaylists destPlayLists = null;
			if (destDeviceMusic != null)
			{
				destPlayLists = destDeviceMusic.Playlists;
				if (destDeviceMusic.Playlists.SyncState != SyncState.Loaded)
				{
					curTask = destDeviceMusic.Playlists.Load();
					curTask.WaitDone();
					curTask = null;
				}
			}

			if (destPlayLists == null)
				return;

			IPlaylists srcPlayLists = null;
			if (sourceDevice.MusicManager.Playlists != null)
			{
				srcPlayLists = sourceDevice.MusicManager.Playlists;
				if (sourceDevice.MusicManager.Playlists.SyncState != SyncState.Loaded)
				{
					curTask = sourceDevice.MusicManager.Playlists.Load();
					curTask.WaitDone();
					curTask = null;
				}
			}

			if (srcPlayLists == null)
				return;

			// True when the playlist collection has any write mode besides WriteOnly; only then is
			// a new playlist saved before songs are added.
			var canMoveMediaIntoPlaylist = ((destPlayLists.SupportSyncMethods & SyncMethod.WriteFlags) & ~SyncMethod.WriteOnly) != 0;
			foreach (IPlaylist srcItem in srcPlayLists)
			{
				//add media to playlist
				IPlaylist dest = null;
				var title = string.Empty;
				var addMediaToExistedPlayList = true; //加到已存在的播放列表中
				// A non-empty source playlist without srcMedia leaves title empty and dest null,
				// so nothing is created or added for it.
				if (srcItem.Items != null && srcItem.Items.Count > 0)
				{
					foreach (object obj in srcItem.Items)
					{
						//play list add music file relation
						var item = (IPlaylistItem) obj;
						// Ids match by Equals or else by their string forms, so ids of different
						// types with the same text still match.
						if (srcMedia.Id.Equals(item.MediaId) || (srcMedia.Id != null && item.MediaId != null &&
						                                         srcMedia.Id.ToString().Equals(item.MediaId.ToString())))
						{
							// Found Media and add It.
							title = srcItem.Title;
							foreach (IPlaylist destPlaylist in destPlayLists)
							{
								if (string.Compare(srcItem.Title, destPlaylist.Title, true) == 0)
								{
									dest = destPlaylist;
									title = srcItem.Title;
									break;
								}
							}
							break;
						}
					}
				}
				else
				{
					//新建空的播放列表
					addMediaToExistedPlayList = false;
					title = srcItem.Title;
					foreach (IPlaylist destPlaylist in destPlayLists)
					{
						if (string.Compare(srcItem.Title, destPlaylist.Title, true) == 0)
						{
							dest = destPlaylist;
							break;
						}
					}
				}

				//创建播放列表
				if (dest == null && !string.IsNullOrEmpty(title))
				{
					dest = destPlayLists.Add(title);
					if (canMoveMediaIntoPlaylist)
					{
						//播放列表直接保存成功, 才可以添加歌曲
						curTask = dest.Save();
						// Inside a transaction the save is not waited on.
						if (curTask != null && !inTransaction)
							curTask.WaitDone();
						curTask = null;
					}
				}

				if (dest != null)
				{
					if (addMediaToExistedPlayList)
					{
						//添加歌曲到播放列表
						dest.Items.Add(dstMedia.Id);
					}
				}
			}
		}

		#region media
		/// <summary>
		/// Returns fileName unchanged for a null list; names are compared without case.
		/// </summary>
		private string CheckDestMusicExistModifyFilename(IAudioList destlist, string fileName)
		{
			var tempFileName = fileName;
			if (destlist != null)
			{
				var renamed = true;
				while (renamed)
				{
					renamed = false;
					foreach (IAudio destItem in destlist)
					{
						// Each name clash renames and the scan is repeated, so every entry is
						// checked against the new name.
						if (string.Compare(destItem.FileName, tempFileName, true) == 0)
						{
							tempFileName = TransferUtils.AutoIncreaceFileName(tempFileName);
							renamed = true;
						}
					}
				}
			}
			return tempFileName;
		}

		private IPlayableMedia TransSingleMusic(IPlayableMedia sourceMedia, bool inTransaction)
		{
			IMusicManager src = sourceDevice.MusicManager;
			IMusicManager dst = destDevice.MusicManager;
			var fileName = sourceMedia.FileName;

			var dstFileName = fileName;
			var srcExtFileName = Path.GetExtension(sourceMedia.Path);
			var destVideoMan = ((destDevice.VideoManager.Capacitabilities & MediaCapacitabilities.Add) == MediaCapacitabilities.Add);
			var srcVideoMan = ((sourceDevice.VideoManager.Capacitabilities & MediaCapacitabilities.Add) == MediaCapacitabilities.Add);

			// The original file name is kept only when both devices' video managers support Add;
			// otherwise the name becomes Title plus the source path's extension.
			var fixAlbumWithVideo = (srcVideoMan && destVideoMan);
			if (!fixAlbumWithVideo)
				dstFileName = sourceMedia.Title + srcExtFileName;

			dstFileName = PathUtils.ReplaceFileNameInvalidChars(dstFileName, '_');

			// Support is judged on the original file name; an unsupported format gets the
			// encoder's extension, e.g. Song.flac becomes Song.mp3 when FormatExt is mp3.
			var needEncode = !TransferUtils.IsSupportFile(dst.SupportFileExtensions, fileName);
			if (needEncode)
			{
				dstFileName = Path.ChangeExtension(dstFileName, dst.EncodeParams.FormatExt);
			}

			dstFileName = CheckDestMusicExistModifyFilename(dst.Musics, dstFileName);

			// Returns null if Add fails or TransferMedia reports failure, which TransferMusic
			// treats as a skipped track.
			var destMedia = dst.Musics.Add(dstFileName, sourceMedia.Category);
			if (destMedia != null)
			{
				if (!TransferMedia(sourceMedia, destMedia, fileName, dstFileName, src, dst, needEncode, inTransaction))
					return null;
			}
			return destMedia;
		}
		#endregion

		public override long TotalSize
		{
			get { return needSpace; }
		}

		public override long DestTotalSize
		{
			get { return destReleasSpace; }
		}
	}
}
