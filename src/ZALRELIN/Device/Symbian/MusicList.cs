/*
 * Wraps audio files found on the device as in-memory music items. MusicList collects Music objects
 * built from device file listings. Each Music copies the name, extension, path, size and times
 * from the listing into its MusicRecord, and guesses the storage medium from the path. Put, Get
 * and Open go through the FileManager held by each item, addressed by the recorded path. Tag-style
 * properties such as artist, album, genre, year and duration return fixed empty values, and their
 * setters have no effect.
 */
using System;

namespace ZALRELIN.Device.Symbian
{
    internal class MusicList : DataItemList<Music, IAudio>, IAudioList
    {
        #region IAudioList Members


        /// <summary>
        /// Builds the item from the listing before adding it, so the record is already filled when
        /// the list receives it. No check for an existing entry with the same path is made, so
        /// listing one file twice yields two items.
        /// </summary>
        public IAudio AddMusic(IDeviceFileInfo fileInfo, FileManager fileManager)
        {
            Music music = new Music(fileManager, fileInfo);
            this.Add(music);
            return music;
        }

        /// <summary>
        /// Delegates to the category overload with StoreFile as the category.
        /// </summary>
        public IAudio Add(string fileName)
        {
            return this.Add(fileName, MediaCategoryType.StoreFile);
        }

        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            throw new NotImplementedException();
        }

        public IAudio Add(string sMusicPath, string destFileName)
        {
            return null;
        }

        public IAudio Find(string path)
        {
            throw new NotImplementedException();
        }

        public IAudio Find(object id)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Keeps its data in a MusicRecord, reached through Record. The properties below read from or
    /// write to that record, apart from the ones returning fixed values.
    /// </summary>
    internal class Music : DataItem<Music.MusicRecord>, IAudio
    {
        public class MusicRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public StoreMedium storeMedium = StoreMedium.BuildInStorage;
            public MediaType type = MediaType.Music;
            public DateTime addedTime;
            public DateTime modifiedTime;

            /// <summary>
            /// Shared by every MusicRecord and never reset here, so ids keep rising across reloads
            /// instead of restarting at 1.
            /// </summary>
            private static int lastId = 0;

            /// <summary>
            /// Fills the record from one listing entry. Example: a name "Song.MP3" with path
            /// "E:\Sounds\Song.MP3" gives name "Song", filename "Song.MP3", extension "MP3" (case
            /// kept, leading dot removed) and ExternalStorage. Added and modified times both take
            /// the listing's last write time.
            /// </summary>
            public void FromFileInfo(IDeviceFileInfo fileInfo)
            {
                // Each music file built from a listing gets its own id.
                this.id = System.Threading.Interlocked.Increment(ref lastId);
                this.name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                this.filename = fileInfo.Name;
                this.extension = System.IO.Path.GetExtension(fileInfo.Name).TrimStart('.');
                this.path = fileInfo.Path;
                this.filesize = fileInfo.Length;
                this.addedTime = fileInfo.LastWriteTime;
                this.modifiedTime = fileInfo.LastWriteTime;
                // Contains is a case-sensitive match anywhere in the path. Only an upper-case "C:"
                // marks built-in storage; every other path counts as external.
                this.storeMedium = fileInfo.Path.Contains("C:") ? StoreMedium.BuildInStorage : StoreMedium.ExternalStorage;
            }
        }

        private FileManager fileManager;
        /// <summary>
        /// The file manager is kept for the later Put, Get and Open calls.
        /// </summary>
        public Music(FileManager fileManager, IDeviceFileInfo fileInfo)
        {
            this.fileManager = fileManager;
            this.Record.FromFileInfo(fileInfo);
        }

        #region IPlayableMedia Members

        public IAsyncTask Put(IFileProvider stream, SyncCompletedHandler completed, object userState)
        {
            // Writes the provider's content to the device at this item's recorded path; the
            // returned task reports through completed.
            return this.fileManager.PutFile(this.Path, stream, completed, userState);
        }

        public IAsyncTask Get(IFileConsumer destStream, SyncCompletedHandler completed, object userState)
        {
            return this.fileManager.GetFile(this.Path, destStream, completed, userState);
        }

        #endregion

        #region IRenamableTitledObject Members

        public string Title
        {
            get { return this.Record.name; }
            // Changes only the in-memory name; the file on the device and FileName keep their old
            // values.
            set { this.Record.name = value; }
        }

        #endregion

        #region IFileMedia Members

        public string FileName
        {
            get { return this.Record.filename; }
        }

        public string Extension
        {
            get { return this.Record.extension; }
        }

        public string Path
        {
            get { return this.Record.path; }
        }

        public long Size
        {
            get { return this.Record.filesize; }
        }

        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }

        #endregion

        #region IBaseMedia Members

        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        public MediaType MediaType
        {
            get { return this.Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public MediaCategoryType Category
        {
            get { return MediaCategoryType.StoreFile; }
        }

        public object Id
        {
            // Returns the int id boxed, so a lookup using object.Equals must pass an int to match.
            get { return this.Record.id; }
        }

        #endregion

        #region IPlayableMedia Members

        public double Duration
        {
            get { return 0d; }
        }

        public string MimeType
        {
            get { return string.Empty; }
        }

        public string Artist
        {
            get { return string.Empty; }
            set { }
        }

        public string Album
        {
            get { return string.Empty; }
            set { }
        }

        public string Genre
        {
            get { return string.Empty; }
            set { }
        }

        public int Year
        {
            get { return 0; }
            set { }
        }

        #endregion


        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new System.NotImplementedException();
        }


        public IAsyncTask MediaScanner(string destPath, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }


        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer destStream, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // No thumbnail is read; a DummyAsyncTask built with false plus the caller's handler
            // and state is returned instead.
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IMedia Members

        public System.IO.Stream Open(FileStreamAccess access, System.IO.FileOptions options)
        {
            // Opens a stream on the device file at the recorded path with the requested access and
            // options.
            return fileManager.Open(Path, access, options);
        }

        #endregion
    }

}
