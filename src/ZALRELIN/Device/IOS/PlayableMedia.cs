/*
 * Represents one media item in the device's media database by wrapping a database Media node in a
 * record that also carries the file name, extension, MIME type and storage medium. Most properties
 * read and write the node's fields or its property dictionary directly, so edits stay in memory
 * until a save. Saves and uploads go through SaveAsyncTask on the manager's write connection. Put
 * starts an upload task and marks the item Uploading, and a later save hands back that same task
 * instead of building a new one. The commiting flag blocks a second save task until the running
 * one completes and clears it; thumbnails use a separate task on the read connection.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Common;
namespace ZALRELIN.Device.IOS
{
  internal class PlayableMedia : DataItem<PlayableMedia.MediaRecord>, IIOSMedia, IAudio
  {
    /// <summary>
    /// Per-item data record whose media field is the database node; when built from an existing
    /// node, filename and extension come from media.Path, so a/b/song.mp3 gives song.mp3 and mp3
    /// with no dot.
    /// </summary>
    public class MediaRecord : DataRecord
    {
      public Media media;
      public string filename;
      public string extension;
      public string mimeType = String.Empty;
      public StoreMedium storeMedium = StoreMedium.Syncd;

      /// <summary>
      /// Blank record for an item built from a local file name; its filename and extension are
      /// filled in afterwards through the item's properties.
      /// </summary>
      public MediaRecord() { media = new Media(); }
      public MediaRecord(Media media)
      {
        this.media = media;
        this.filename = System.IO.Path.GetFileName(media.Path);
        this.extension = System.IO.Path.GetExtension(media.Path).TrimStart('.');
      }
      /// <summary>
      /// Returns the same node whatever the state, so the edits made through the item's properties
      /// are what EditMedia receives.
      /// </summary>
      public Media ToNode(DataItemState state)
      {
        return this.media;
      }
    }

    /// <summary>
    /// Holds the item's New, Uploading and Delete markers; SaveAsyncTask.OnComplete clears all
    /// three.
    /// </summary>
    MediaAttributes attrs;
    /// <summary>
    /// Set by the owning list; MediaManager reads through it, so anything that needs the manager
    /// requires a parent first.
    /// </summary>
    PlayableMediaList parent;


    /// <summary>
    /// Creates an unsaved item for a local file: clip.mp4 gives title clip and extension mp4, while
    /// clip throws ArgumentException. The item is marked New.
    /// </summary>
    public PlayableMedia(String fileName, MediaCategoryType category)
    {
      String ext = System.IO.Path.GetExtension(fileName).TrimStart('.');
      if (String.IsNullOrEmpty(ext))
        throw new ArgumentException("Filename must have Extension(.mp3,.mp4,.avi)", "fileName");

      this.Record = new MediaRecord();
      // Title lives in the node's property dictionary, so Record has to be assigned before this
      // line.
      this.Title = System.IO.Path.GetFileNameWithoutExtension(fileName);
      this.Extension = ext;
      this.FileName = fileName;
      this.Category = category;
      attrs = MediaAttributes.New;
    }
    public PlayableMedia(Media mediaInfo)
    {
      Assign(mediaInfo);
    }

    public void Assign(Media mediaInfo)
    {
      this.Record = new MediaRecord(mediaInfo);
    }

    /// <summary>
    /// Changes only the id of the current node; file name, extension and all other fields stay.
    /// </summary>
    public void Assign(long id)
    {
      this.Record.media.Id = id;
    }

    /// <summary>
    /// A track added for another's takes its added time; its id and file stay its own (taking the
    /// other's record would enter it under the other's id).
    /// </summary>
    public override void Assign(object source)
    {
      IMedia media = source as IMedia;
      if (media != null)
        this.AddedTime = media.AddedTime;
    }

    /// <summary>
    /// Queues the chosen task on the write connection with delayed commit; when a save is already
    /// committing, it queues nothing and returns null.
    /// </summary>
    public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
    {
      AsyncTask task = GetSaveTask(callback, userState);
      if (task != null)
        MediaManager.WriteConn.AddTaskDelayCommit(task);
      return task;
    }
    /// <summary>
    /// Returns null while an earlier save is still committing. After Put has marked the item
    /// Uploading, it returns that pending upload task with itemCompleted attached; otherwise it
    /// returns a new SaveAsyncTask.
    /// </summary>
    internal AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
    {
      if (commiting)
        return null;
      // A deleted item gets the Delete marker before the task is chosen; OnComplete removes it
      // again.
      if (this.ItemState == DataItemState.Deleted)
        attrs |= MediaAttributes.Delete;
      if ((attrs & MediaAttributes.Uploading) == MediaAttributes.Uploading)
      {
        // commiting is set on both paths that return a task and stays true until
        // SaveAsyncTask.OnComplete clears it.
        commiting = true;
        uploadTask.ItemComplete += itemCompleted;
        return uploadTask;
      }
      commiting = true;
      return new SaveAsyncTask(this, itemCompleted, userState);
    }

    SaveAsyncTask uploadTask;
    bool commiting;
    /// <summary>
    /// Starts an upload of source into this item: it records source.Length as the size, sets
    /// Uploading and queues the upload task. A second call while Uploading is still set returns
    /// null.
    /// </summary>
    public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
    {
      if ((attrs & MediaAttributes.Uploading) == MediaAttributes.Uploading)
        return null;
      this.Size = source.Length;
      attrs |= MediaAttributes.Uploading;
      uploadTask = new SaveAsyncTask(this, source, completed, userState);
      MediaManager.WriteConn.AddTaskDelayCommit(uploadTask);
      return uploadTask;
    }

    /// <summary>
    /// Queues the artwork read on the read connection and starts it at once.
    /// </summary>
    public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
    {
      ThumbnailGetAsyncTask task = new ThumbnailGetAsyncTask(this, storage, completed, userState);
      MediaManager.ReadConn.Add(task);
      task.Start();
      return task;
    }

    public ZALRELIN.Device.IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
    {
      throw new NotSupportedException();
    }


    /// <summary>
    /// Copies the file at Path from the device file system into storage through IOSFileManager.
    /// </summary>
    public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
    {
      return IOSFileManager.GetFile(MediaManager.Device.BaseDevice.FileSystem, Path, storage, completed, userState);
    }

    public Stream Open(FileStreamAccess access, FileOptions options)
    {
      return MediaManager.Device.FileManager.Open(Path, access,options);
    }

    /// <summary>
    /// Gives String.Empty rather than null for any key missing from the node's property dictionary.
    /// </summary>
    protected String GetValue(MediaPropertyKind key)
    {
      string value = String.Empty;
      if (!Properties.TryGetValue(key, out value))
        value = String.Empty;
      return value;
    }
    protected void SetValue(MediaPropertyKind key, string value)
    {
      Properties[key] = value;
    }

    #region IIOSMedia

    public long Id { get { return Record.media.Id; } }
    public long SyncId { get { return Record.media.Id; } }
    Object IObjectIdKeyDataItem.Id { get { return Record.media.Id; } }
    public int Year { get { return Record.media.Year; } set { Record.media.Year = value; } }
    public int Season { get { return Record.media.Season; } set { Record.media.Season = value; } }
    public DateTime ReleasedDate { get { return Record.media.ReleasedDate; } set { Record.media.ReleasedDate = value; } }
    public int MediaKind { get { return Record.media.MediaKind; } set { Record.media.MediaKind = value; } }
    public int AlbumRating { get { return Record.media.AlbumRating; } set { Record.media.AlbumRating = value; } }
    /// <summary>
    /// The node keeps the duration in milliseconds and this returns seconds, so 215500 gives 215.5.
    /// </summary>
    public double Duration { get { return (double)Record.media.Duration / 1000; } }
    public int Rating { get { return Record.media.Rating; } set { Record.media.Rating = value; } }
    public long Size { get { return Record.media.FileSize; } set { Record.media.FileSize = value; } }
    public DateTime AddedTime { get { return Record.media.AddedTime; } set { Record.media.AddedTime = value; } }
    public DateTime ModifiedTime { get { return Record.media.ModifiedTime; } set { Record.media.ModifiedTime = value; } }
    public int PlayCountUser { get { return Record.media.PlayCountUser; } set { Record.media.PlayCountUser = value; } }
    public int SampleRate { get { return Record.media.SampleRate; } set { Record.media.SampleRate = value; } }
    public int BPM { get { return Record.media.BPM; } set { Record.media.BPM = value; } }
    public int Bitrate { get { return Record.media.Bitrate; } set { Record.media.Bitrate = value; } }
    public int TrackNumber { get { return Record.media.TrackNumber; } set { Record.media.TrackNumber = value; } }
    public int TrackCount { get { return Record.media.TrackCount; } set { Record.media.TrackCount = value; } }
    public DateTime PurchasedDate { get { return Record.media.PurchasedDate; } set { Record.media.PurchasedDate = value; } }
    public string MimeType { get { return Record.mimeType; } }

    public string Title
    {
      get { return this.GetValue(MediaPropertyKind.Title); }
      set { Properties[MediaPropertyKind.Title] = value; }
    }
    public string Artist
    {
      get { return GetValue(MediaPropertyKind.Artist); }
      set { SetValue(MediaPropertyKind.Artist, value); }
    }
    public string Album
    {
      get { return GetValue(MediaPropertyKind.Album); }
      set { SetValue(MediaPropertyKind.Album, value); }
    }
    public string AlbumArtist
    {
      get { return GetValue(MediaPropertyKind.AlbumArtist); }
      set { SetValue(MediaPropertyKind.AlbumArtist, value); }
    }
    public string Genre
    {
      get { return GetValue(MediaPropertyKind.Genre); }
      set { SetValue(MediaPropertyKind.Genre, value); }
    }
    public string Description
    {
      get { return GetValue(MediaPropertyKind.Description); }
      set { SetValue(MediaPropertyKind.Description, value); }
    }
    public string Composer
    {
      get { return GetValue(MediaPropertyKind.Composer); }
      set { SetValue(MediaPropertyKind.Composer, value); }
    }
    /// <summary>
    /// Only the file-name constructor sets FileName.
    /// </summary>
    public string FileName
    {
      get { return Record.filename; }
      private set { Record.filename = value; }
    }
    public String Path { get { return Record.media.Path; } }
    public String Extension
    {
      get { return Record.extension; }
      set { Record.extension = value; }
    }
    public StoreMedium StoreMedium { get { return Record.storeMedium; } }
    /// <summary>
    /// MediaType and Category both convert between the database's own codes and the device-level
    /// enums through IOSMediaManager.
    /// </summary>
    public MediaType MediaType { get { return IOSMediaManager.DBMediaTypeToMediaType(Record.media.MediaType); } }
    public MediaAttributes Attributes { get { return attrs; } }
    public MediaCategoryType Category 
    {
      get { return IOSMediaManager.DBCategoryToCategory(Record.media.Category); }
      set { Record.media.Category = IOSMediaManager.CategoryToDBCategory(value); }
    }
    /// <summary>
    /// With no Parent set, reading this throws NullReferenceException.
    /// </summary>
    public IOSMediaManager MediaManager { get { return parent.MediaManager; } }
    public PlayableMediaList Parent { get { return parent; } internal set { parent = value; } }

    public bool Compilation { get { return Record.media.Compilation; } set { Record.media.Compilation = value; } }

    public int DiscNumber { get { return Record.media.DiscNumber; } set { Record.media.DiscNumber = value; } }

    public int DiscCount { get { return Record.media.DiscCount; } set { Record.media.DiscCount = value; } }

    public int EpisodeNumber { get { return Record.media.EpisodeNumber; } set { Record.media.EpisodeNumber = value; } }

    public int SkipCountUser { get { return Record.media.SkipCountUser; } set { Record.media.SkipCountUser = value; } }

    public int SkipCountRecent { get { return Record.media.SkipCountRecent; } set { Record.media.SkipCountRecent = value; } }

    public int Volume
    {
      get
      { return Record.media.Volume; }
      set { Record.media.Volume = value; }
    }
    #endregion

    public DateTime LastPlayDate { get { return Record.media.LastPlayDate; } set { Record.media.LastPlayDate = value; } }

    public DateTime LastSkipDate { get { return Record.media.LastSkipDate; } set { Record.media.LastSkipDate = value; } }

    public int PlayCountRecent { get { return Record.media.PlayCountRecent; } set { Record.media.PlayCountRecent = value; } }

    public int SkipWhenShuffling { get { return Record.media.SkipWhenShuffling; } set { Record.media.SkipWhenShuffling = value; } }

    public int RememberPlaybackPosition { get { return Record.media.RememberPlaybackPosition; } set { Record.media.RememberPlaybackPosition = value; } }

    public SyncSource Source { get { return Record.media.Source; } }
    public bool IsSynced { get { return Record.media.IsSynced; } }

    public IMediaPropertyDictionary Properties { get { return this.Record.media.Properties; } }

    /// <summary>
    /// Reports no artwork without asking the database.
    /// </summary>
    public bool HasArtwork
    {
      get { return false; }
    }

    /// <summary>
    /// One task covers delete, edit and upload, chosen by ItemState when it runs. A failing
    /// database call sets the failure result and calls FireComplete, as the other branches do.
    /// </summary>
    private class SaveAsyncTask : AsyncExecuteTask, ITransactionAsyncTask
    {
      PlayableMedia media;
      IFileProvider source;
      SyncItemCompletedHandler itemComplete;
      /// <summary>
      /// Set only on the two paths that finish without a database call (Removed or Modified);
      /// WithCount reads it.
      /// </summary>
      SyncItemAction action;

      /// <summary>
      /// Upload constructor: it gets a source and an all-completed callback but no item callback,
      /// which GetSaveTask attaches later through ItemComplete.
      /// </summary>
      public SaveAsyncTask(PlayableMedia media, IFileProvider source,
        SyncCompletedHandler complete, object userState)
        : base(media, userState, complete)
      {
        this.media = media;
        this.source = source;
      }
      /// <summary>
      /// Plain save constructor: the item callback goes to itemComplete, and the base gets no
      /// all-completed callback.
      /// </summary>
      public SaveAsyncTask(PlayableMedia media, SyncItemCompletedHandler complete, object userState)
        : base(media, userState, null)
      {
        if (media == null)
          throw new ArgumentNullException("Music");
        this.media = media;
        this.itemComplete = complete;
      }

      /// <summary>
      /// Picks the database call from ItemState and passes this task to it; after a successful
      /// call, nothing here calls FireComplete, and only failures and the id-0 cases complete at
      /// once.
      /// </summary>
      protected override void OnExecute()
      {
        IMediaDB mdb = GetMediaDB();
        switch (media.ItemState)
        {
          case DataItemState.Deleted:
            // With id 0, no delete call is made and the task succeeds as Removed.
            if (media.Id != 0)
            {
              if (!mdb.DeleteMedia(media.Id, this))
              {
                this.errorText = "Delete Media Error";
                this.syncResult = Device.SyncResult.Failure;
                Loger.WriteLine("Delete media failed", LogLevel.Error);
                FireComplete();
              }
            }
            else
            {
              syncResult = SyncResult.Success;
              action = ZALRELIN.Device.SyncItemAction.Removed;
              FireComplete();
            }
            break;
          case DataItemState.Modified:
            // With id 0, no edit call is made and the task succeeds as Modified.
            if (media.Id != 0)
            {
              if (!mdb.EditMedia(this.media.Record.ToNode(media.ItemState), this))
              {
                this.errorText = "Delete Media Error";
                this.syncResult = Device.SyncResult.Failure;
                FireComplete();
              }
            }
            else
            {
              syncResult = SyncResult.Success;
              action = ZALRELIN.Device.SyncItemAction.Modified;
              FireComplete();
            }
            break;
          // A created item is stored only through an upload: without the Uploading marker, or when
          // UploadMedia returns false, the task fails at once.
          case DataItemState.Created:
            if ((media.attrs & MediaAttributes.Uploading) != MediaAttributes.Uploading
                || !mdb.UploadMedia(media.Id, media.Title, media.FileName, media.Path, source, IOSMediaManager.CategoryToDBCategory(media.Category), this))
            {
              this.SyncResult = SyncResult.Failure;
              this.ErrorText = "Media Format or AddMedia Error";
              FireComplete();
            }
            break;
          // Any other state completes with no database call and keeps the base's result.
          default:
            FireComplete();
            break;
        }
      }

      private IMediaDB GetMediaDB()
      {
        return media.MediaManager.MediaDB;
      }
      /// <summary>
      /// Runs on every path. It first clears New, Uploading and Delete, so a failed task also
      /// leaves the item unmarked. On success, a created item is finished with EndAddMedia, which
      /// yields the stored id, and its record is reloaded. The item callback then runs before the
      /// base completion, and commiting is cleared last, so a new save can start only after both.
      /// </summary>
      protected override void OnComplete(EventArgs e)
      {
        media.attrs &= ~(MediaAttributes.New | MediaAttributes.Uploading | MediaAttributes.Delete);
        if (this.SyncResult == Device.SyncResult.Success)
        {
          if (media.ItemState == DataItemState.Created)
          {
            IMediaDB mdb = GetMediaDB();
            long id;
            mdb.EndAddMedia(media.Id, IOSMediaManager.CategoryToDBCategory(media.Category), out id);
            // When GetMedia returns null, the record is kept as it was before EndAddMedia.
            Media info = mdb.GetMedia(id);
            if (info != null)
              media.Assign(info);
          }
          media.AcceptChanges();
        }
        if (itemComplete != null)
          itemComplete(media, new SyncItemCompletedEventArgs(this.AsyncState, media, syncResult, 0, errorText, action));
        base.OnComplete(e);
        media.commiting = false;
      }

      public SyncItemCompletedHandler ItemComplete
      {
        get { return itemComplete; }
        set { itemComplete = value; }
      }
      /// <summary>
      /// True only when action is Added.
      /// </summary>
      public bool WithCount { get { return action == SyncItemAction.Added; } }
    }


    /// <summary>
    /// Reads the item's artwork into storage, passing int.MaxValue for both size limits. SyncResult
    /// becomes Success only when ReadArtwork returns true, and completion is left to the base task.
    /// </summary>
    private class ThumbnailGetAsyncTask : AsyncExecuteTask
    {
      PlayableMedia media;
      IFileConsumer storage;

      public ThumbnailGetAsyncTask(PlayableMedia media, IFileConsumer storage,
        SyncCompletedHandler completed, object userState)
        : base(media, userState, completed)
      {
        if (media == null || storage == null)
          throw new ArgumentNullException();
        this.media = media;
        this.storage = storage;
      }

      protected override void OnExecute()
      {
        if (media.MediaManager.MediaDB.ReadArtwork(media.Id, storage, int.MaxValue, int.MaxValue, this))
        {
          syncResult = SyncResult.Success;
        }
      }
    }
  }
}
