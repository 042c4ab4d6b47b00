/*
 * Represents one audio file on the phone as a data item backed either by an MTP file object found
 * during loading or by a path-derived record for a file still to be uploaded. Reads stream the MTP
 * file into a caller's consumer, uploads place the file in the Music folder of the first storage,
 * and saving deletes the device file for items marked Deleted. Most media properties read the live
 * MTP object when one is attached and fall back to the record otherwise. The file also holds a
 * simple list type and an id/title pair for audio categories.
 */
namespace ZALRELIN.Device.WinPhone  
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Diagnostics;
    using System.Drawing;
    using ZALRELIN.Device.MTP;



    /// <summary>
    /// The record holds the stored values; the MTP object, when present, takes precedence for name,
    /// path, extension, size and id.
    /// </summary>
    class Music : DataItem<Music.MusicRecord>, IAudio
    {
        MediaAttributes attrs;
        MusicList parent;
        MtpFileObject wpdMusicObject;

        public class MusicRecord : DataRecord
        {
            public long id;
            public string title;
            public string filename;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string mimeType = String.Empty;
            public StoreMedium storeMedium = StoreMedium.Internal;
            public MediaType type = MediaType.Audio;
            public MediaCategoryType category = MediaCategoryType.Item;
            public string album;
            public string artist;
            public string genre;
            public int year;

            public MusicRecord()
            {
            }

            /// <summary>
            /// Derives title, file name and extension from the path; for "/Phone/Music/song.mp3"
            /// that gives title "song", filename "song.mp3" and extension "mp3" with the dot
            /// trimmed.
            /// </summary>
            public MusicRecord(string path, long id)
            {
                this.id = id;
                this.title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.path = path;
                this.filename = System.IO.Path.GetFileName(path);
                this.extension = System.IO.Path.GetExtension(path).TrimStart(new char[] { '.' });
            }
        }

        public Music(MusicList parent, string path, int id)
        {
            this.parent = parent;
            this.Record = new MusicRecord(path, id);    
        }

        /// <summary>
        /// A null MTP object leaves the record with only its field defaults, and every property
        /// that prefers the MTP object then reads the record.
        /// </summary>
        public Music(MusicList parent, MtpFileObject wpd)
        {
            this.parent = parent;
            this.wpdMusicObject = wpd;
            this.Record = new MusicRecord();
            if(wpd!=null)
            {
                this.Record.filename = wpd.Name;
                this.Record.path = wpd.FullPath;
            }
        }



        /// <summary>
        /// Runs as the work of the task from Get; userState must be the IFileConsumer to fill.
        /// Returns false when the MTP read stream is null or any exception occurs, and true once
        /// the whole stream has been copied.
        /// </summary>
        bool OnReadWork(AsyncTask task, object userState)
        {
            bool result = false;
            IFileConsumer storage = (IFileConsumer)userState;

            UInt32 readOffset = 0x42400;
            Stream iOStream = this.wpdMusicObject.readMtpFile(task);
            if (iOStream != null)
            {
                try
                {
                    using (Stream stream = storage.Create(FileOptions.None))
                    {
                        // The buffer holds twice readOffset bytes, and each Read requests that
                        // full length.
                        byte[] block = new byte[readOffset * 2];
                        int lenghtRead;
                        do
                        {
                            lenghtRead = iOStream.Read(block, 0, (int)readOffset*2);
                            stream.Write(block, 0, lenghtRead);
                        } while (lenghtRead > 0);
                        stream.Close();
                        iOStream.Dispose();
                        result = true;
                    }
                }
                catch (Exception _ex)
                {
                    String strError = _ex.ToString();
                    Trace.WriteLine("Music::OnReadWork error=" + strError);
                }
            }

            return result;
        }



   
        /// <summary>
        /// Runs as the work of the task from Put; userState must be the IFileProvider holding the
        /// content. It needs an MTP device and a non-empty record file name, otherwise it returns
        /// false without touching the device.
        /// </summary>
        bool OnWriteWork(AsyncTask task, object userState)
        {
            bool result = false;
            IFileProvider source = (IFileProvider)userState;
            MtpDevice device = this.parent.MusicManager.Device.MTPDevice;
            if (this.parent.MusicManager.Device.MTPDevice != null && Record.filename.Length > 0)
            {
                // The destination is always the Music folder under the first storage, created when
                // it does not exist yet; the record's path is not used here.
                string strPath = device.StorageMtpObjects[0].FullPath + "/"+ "Music";
                MtpFileObject music = device.GetMtpFolderByPath(strPath);
                if (music == null)
                    music = device.CreateFolder(strPath);
                if (music != null)
                {
                    using (Stream stream = source.OpenRead(FileOptions.None))
                    {
                        // The new MTP object is stored before the write, so Title, FileName, Path
                        // and Id read from it whether or not the write succeeds.
                        this.wpdMusicObject = new MtpFileObject(music.MTPDevice, music, Record.filename, null, MTP_File_Type.MTP_music);
                        result = wpdMusicObject.writeMtpFile(task, stream);
                    }
                }
           
                // Changes are accepted only after a successful write.
                if (result == true) AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// For a Deleted item the device file is deleted; a Created item is accepted as it is.
        /// Every other state is a no-op that reports success.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState) {
            DataItemState state = ItemState;
            switch (state) {
                case DataItemState.Created:
                    break;
                case DataItemState.Deleted:
                    wpdMusicObject.deleteMtpFile(false);
                    break;
                default:
                    return true;
            }

            AcceptChanges();
            return true;
        }

        /// <summary>
        /// Runs when the save task completes and accepts changes again on success, repeating what
        /// OnSaveWork already did for Created and Deleted items.
        /// </summary>
        void OnSaveCompleted(object sender, SyncCompletedEventArgs e) {
            if (e.Result == SyncResult.Succeeded)
                AcceptChanges();
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            // The item itself is handed to the task along with the item callback; OnSaveWork
            // receives null as its user state and the task starts at once.
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
            task.Start();
            return task;
        }
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState) {
            // The provider is passed as the work's user state, which OnWriteWork casts back to
            // IFileProvider.
            AsyncTask task = new AsyncTask(OnWriteWork, source, completed, userState);            
            task.Start();
            return task;
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            // The consumer becomes the work's user state for OnReadWork; this method does not call
            // Start on the task.
            return new AsyncTask(OnReadWork, storage, completed, userState);           
        }

        public System.IO.Stream Open(FileStreamAccess access, FileOptions options) {
            // Only read access is served, straight from the MTP object with no task; every other
            // access value yields null.
            if (access == FileStreamAccess.Read)
                return this.wpdMusicObject.readMtpFile(null);
            return null;
        }

        #region IAudio interface
        public double Duration
        {
            // The stored duration is divided by 1000, so a record value of 215000 is reported as
            // 215.0.
            get { return this.Record.duration / 1000.0; }
        }

        public string MimeType
        {
            get { return this.Record.mimeType; }
        }

        public string Artist
        {
            get {
            return null;
            }
            set {
                this.Record.artist = value;
            }
        }

        public string Album
        {
            get
            {
                return null;
            }
            set { this.Record.album = value; }
        }

        public string Genre
        {
            get {
                return null;
            }
            set { this.Record.genre = value; }
        }

        public int Year
        {
            get { return this.Record.year; }
            set { this.Record.year = value; }
        }

        #endregion

        #region IMedia interface
        public string Title
        {
            get {
                // Title is the MTP object's name without extension, e.g. "song.mp3" gives "song";
                // the setter only changes the record, so it has no visible effect while an MTP
                // object is attached.
                if (this.wpdMusicObject != null)
                    return System.IO.Path.GetFileNameWithoutExtension(this.wpdMusicObject.Name);
                else
                    return Record.title; 
            }
            set { this.Record.title = value; }
        }

        public string FileName
        {
            get { 
                 if (this.wpdMusicObject != null)
                    return this.wpdMusicObject.Name;
                 else
                    return Record.filename; 
            }
            set { this.Record.filename = value; }
        }

        public string Path
        {
            get { 
                 if (this.wpdMusicObject != null)
                    return this.wpdMusicObject.FullPath;
                 else
                    return Record.path; 
            }
            set { this.Record.path = value; }
        }

        public string Extension
        {
            get { 
                // The dot is turned into a space and the empty-array TrimStart strips leading
                // whitespace, so ".mp3" becomes "mp3"; a name with no extension gives an empty
                // string.
                if (this.wpdMusicObject != null && !String.IsNullOrEmpty(this.wpdMusicObject.Name))
                    return System.IO.Path.GetExtension(this.wpdMusicObject.Name).Replace('.', ' ').TrimStart(new char[0]);
                else
                    return Record.extension; 
            }
        }

        public long Size
        {
            get {
            // Items without an MTP object report size 0; the record's fileSize is not consulted.
            if (this.wpdMusicObject != null)
                return this.wpdMusicObject.FileSize;
            return 0;
            }
        }

        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }
        public MediaAttributes Attributes
        {
            get { return attrs; }
        }
        #endregion

        public MediaCategoryType Category {
            get { return Record.category; }
        }

        /// <summary>
        /// The MTP object ID is the key; items created from a path have no id until an upload
        /// attaches an MTP object.
        /// </summary>
        public String Id {
            get { if (this.wpdMusicObject != null) return this.wpdMusicObject.ObjectID; return null; }
        }
         Object IObjectIdKeyDataItem.Id {
            get { if (this.wpdMusicObject != null) return this.wpdMusicObject.ObjectID; return null; }
        }
        public MusicManager MusicManager {
            get { return parent.MusicManager; }
        }

        public MusicList Parent {
            get { return parent; }
            internal set { parent = value; }
        }
    }


    /// <summary>
    /// Wraps a List of MusicCategory behind the IAudioCategoryList interface; entries are kept in
    /// insertion order.
    /// </summary>
    class MusicCategoryList : IAudioCategoryList
    {
        private List<MusicCategory> list;
        public MusicCategoryList()
        {
            list = new List<MusicCategory>();
        }

        public int Add(MusicCategory value)
        {
            // Returns the index the new entry will occupy, e.g. 3 when the list already holds
            // three entries.
            int result = list.Count;
            list.Add(value);
            return result;
        }

        public void Clear()
        {
            list.Clear();
        }


        public void Remove(IAudioCategory value)
        {
            // The cast requires a MusicCategory; another IAudioCategory implementation throws
            // InvalidCastException, while null passes the cast.
            list.Remove((MusicCategory)value);
        }


        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public IAudioCategory this[int index]
        {
            get { return list[index]; }
        }

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)list).CopyTo(array, index);
        }



        public System.Collections.IEnumerator GetEnumerator()
        {
            return (System.Collections.IEnumerator)list.GetEnumerator();
        }

        public bool Contains(IAudioCategory value)
        {
            return list.Contains((MusicCategory)value);
        }

        public IAudioCategory Find(string title)
        {
            // Matches the title exactly and returns the first match, or null when none has it.
            return list.Find(c => c.Title == title);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((System.Collections.ICollection)list).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)list).SyncRoot; }
        }
    }



    /// <summary>
    /// Immutable pair of a numeric id and a title, set only through the constructor.
    /// </summary>
    class MusicCategory : IAudioCategory {
        private int id;
        private string title;

        public MusicCategory(int id, string title) {
            this.id = id;
            this.title = title;
        }

        public string Title {
            get { return title; }
        }

        public int Id {
            get { return id; }
        }
    }
}
