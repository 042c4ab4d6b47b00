/*
 * Keeps the device's playlists in memory, loads them from the media database and writes local
 * changes back. Load runs a LoadAsyncTask on the read connection, which rebuilds the list from the
 * database while keeping playlists that are marked New or PlistItemDl locally. Save gathers
 * per-playlist save tasks for the changed items into one MultiAsyncTask committed on the write
 * connection. syncState follows the load: Syncing while it runs, Have after success and Failure
 * otherwise. The database, both connections and the lock object all come from the media manager's
 * device.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
  internal class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists, IMobileListSync
  {
    IOSLibManageBase mediaMgr;

    public Playlists(IOSLibManageBase mediaMgr) { this.mediaMgr = mediaMgr; }

    /// <summary>
    /// Reserves an id in the database first, then builds the playlist with that id and adds it to
    /// the list.
    /// </summary>
    public IPlaylist Add(string name)
    {
      long objId;
      MediaDB.BeginAddPlaylist(out objId);
      Playlist list = new Playlist(objId, name);
      base.Add(list);
      return list;
    }

    #region IMobileListSync<IPlaylist,IPlaylist> 成员

    public IAsyncTask Load(SyncCompletedHandler callback, object userState)
    {
      syncState = SyncState.Syncing;
      LoadAsyncTask task = new LoadAsyncTask(this, callback, userState);
      ReadConn.Add(task);

      task.Start();
      return task;
    }

    public IAsyncTask Save(SyncCompletedHandler callback, object userState)
    {
      return Save(callback, null, userState);
    }

    #endregion

    #region IMobileWriteSync<IPlaylist,IPlaylist> 成员

    /// <summary>
    /// Playlists that are uploading or marked PlistItemDl are left out of this save. The combined
    /// task is queued with delayed commit even when it holds no subtasks.
    /// </summary>
    public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted,object userState)
    {
      MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);
      foreach (Playlist playlist in base.GetChanges())
      {
        if ((playlist.Attributes & MediaAttributes.Uploading) != MediaAttributes.Uploading
                &&(playlist.Attributes & MediaAttributes.PlistItemDl) != MediaAttributes.PlistItemDl)
          task.Add(playlist.GetSaveTask(itemCompleted,userState));
      }
      WriteConn.AddTaskDelayCommit(task);
      return task;
    }
    #endregion

    /// <summary>
    /// The id has to be a boxed long; any other type throws InvalidCastException.
    /// </summary>
    IPlaylist IPlaylists.Find(object id)
    {
      return Find((long)id);
    }
    /// <summary>
    /// Linear search that returns null when no playlist has the id.
    /// </summary>
    public Playlist Find(long id)
    {
      foreach (Playlist play in this)
        if (play.Id == id)
          return play;
      return null;
    }




    #region IMobileSync<IPlaylist,IPlaylist> 成员

    /// <summary>
    /// Only Write is reported, and nothing here changes it.
    /// </summary>
    MobileSyncMethods syncMethods = MobileSyncMethods.Write;
    public MobileSyncMethods SupportSyncMethods
    {
      get { return syncMethods; }
    }


    SyncState syncState;
    public SyncState SyncState
    {
      get
      {
        return syncState;
      }
    }

    #endregion

    #region IMobileListSync<IPlaylist,IPlaylist> 成员

    public MobileSyncSupports SyncSupports
    {
      get { return MobileSyncSupports.AutoSync | MobileSyncSupports.HandleSync; }
    }

    #endregion

    #region IMobileSync<IPlaylist,IPlaylist> 成员

    public object SyncRoot
    {
      get { return mediaMgr.Device.MediaReadSyncRoot; }
    }

    #endregion

    #region IDataItemList<IPlayList> 成员

    
    protected override void OnItemChanging(DataItemChangeEventArgs e)
    {
      base.OnItemChanging(e);
    }

    /// <summary>
    /// Added and deleted playlists alike get this list as Parent.
    /// </summary>
    protected override void OnItemChanged(DataItemChangeEventArgs e)
    {
      base.OnItemChanged(e);
      if (e.Action == DataItemAction.Added || e.Action == DataItemAction.Delete)
        ((Playlist)e.DataItem).Parent = this;
    }
    #endregion


    #region IMobileReadSync 成员

    public IMediaDB MediaDB
    {
      get { return mediaMgr.MediaDB; }
    }


    public IAsyncTaskScheduler ReadConn
    {
      get { return mediaMgr.Device.MediaReadConn; }
    }

    #endregion

    #region IMobileWriteSync 成员


    public Transaction WriteConn
    {
      get { return mediaMgr.Device.MediaWriteConn; }
    }

    #endregion


    #region LoadAsyncTask
    class LoadAsyncTask : AsyncExecuteTask
    {
      Playlists playlists;

      public LoadAsyncTask(Playlists playlists, SyncCompletedHandler callback, object userState)
        : base(playlists, userState, callback)
      {
        this.playlists = playlists;
      }

      /// <summary>
      /// When the database has an operation pending, it reports success and leaves the list as it
      /// is. Otherwise it sets aside local playlists marked New or PlistItemDl, clears the list,
      /// and adds the database's visible playlists with their media ids as unchanged. It then puts
      /// the set-aside playlists back.
      /// </summary>
      protected override void OnExecute()
      {
        // A true result from IProgressHelper.Async ends the load early; the finally block still
        // ends the read and turns a Syncing state into Failure.
        StepsProgress progress = new StepsProgress(this, 3);
        IMediaDB mdb = playlists.MediaDB;
        if (mdb.HasOperation)
        {
          this.SyncResult = SyncResult.Success;
          playlists.syncState = SyncState.Have;
          FireComplete();
          return;
        }
        playlists.syncState = SyncState.Syncing;
        try
        {

          List<Playlist> extList = new List<Playlist>();
          Dictionary<long, Playlist> editList = new Dictionary<long, Playlist>();
          // editList is keyed by id, so two PlistItemDl playlists with the same id make
          // Dictionary.Add throw.
          for (int i = playlists.Count - 1; i >= 0; i--)
          {
            Playlist playlist = (Playlist)playlists[i];
            if ((playlist.Attributes & MediaAttributes.New) == MediaAttributes.New)
              extList.Add(playlist);
            if ((playlist.Attributes & MediaAttributes.PlistItemDl) == MediaAttributes.PlistItemDl)
              editList.Add(playlist.Id, playlist);
          }
          // The list is cleared before the database read, so an early stop leaves only what was
          // added up to that point.
          playlists.ListClear();

          if (IProgressHelper.Async(progress, 20))
          {
            progress.FinalComplete();
            return;
          }

          IPlayListInfo[] infos = mdb.GetPlaylists();
          if (IProgressHelper.Async(progress, 50))
          {
            progress.FinalComplete();
            return;
          }
          int cout = infos.Length;
          int now = 0;
          progress.PerformStep();
          foreach (IPlayListInfo info in infos)
          {
            // Percentage of playlists handled so far, so 3 of 12 gives 25; an empty infos skips
            // the loop, so cout is never 0 here.
            if (IProgressHelper.Async(progress, now * 100 / cout))
            {
              progress.FinalComplete();
              return;
            }
            now++;
            if (info.Hidden)
              continue;
            // A playlist kept locally as PlistItemDl takes the place of the database copy with the
            // same id.
            if (editList.ContainsKey(info.Id))
              continue;
            Playlist playlist = new Playlist(info);
            int i = 0;
            MediaDBCategoryType flag = mdb.GetSupportCategory();
            foreach (long mediaId in mdb.GetPlaylistMedias(info.Id, flag))
            {
              // Items get positions 0, 1, 2… in database order and are accepted at once, so they
              // count as unchanged.
              PlaylistItem item = new PlaylistItem(playlist, mediaId, i++);
              playlist.Items.ListAdd(item);
              item.AcceptChanges();
            }
            playlists.ListAdd(playlist);
            playlist.Parent = playlists;
            playlist.AcceptChanges();
          }



          foreach (Playlist extPlaylist in extList)
          {
            // A new local playlist is put back only when no playlist with its id came from the
            // database.
            if (IsAdd(extPlaylist))
              continue;
            playlists.ListAdd(extPlaylist);
          }

          foreach (KeyValuePair<long,Playlist> editPlaylist in editList)
          {
            playlists.ListAdd(editPlaylist.Value);
          }

          this.SyncResult = SyncResult.Success;
          playlists.syncState = SyncState.Have;
        }
        finally
        {
          // EndRead runs on every way out of the try, including early stops and exceptions.
          if (mdb != null)
            mdb.EndRead();
          // A state still at Syncing means the try didn't reach its end, so it becomes Failure.
          if (playlists.syncState == SyncState.Syncing)
            playlists.syncState = SyncState.Failure;
          progress.FinalComplete();
        }

      }

      private bool IsAdd(Playlist playlist)
      {
        bool isAdded = false;
        foreach (Playlist item in playlists)
        {
          if (playlist.Id == item.Id)
          {
            isAdded = true;
            break;
          }
        }
        return isAdded;
      }
      protected override void OnComplete(EventArgs e)
      {
        // Any result other than Success marks the list Failure before the base completion runs.
        if (this.syncResult != SyncResult.Success)
          playlists.syncState = SyncState.Failure;
        base.OnComplete(e);
      }
    }
    #endregion
  }
}
