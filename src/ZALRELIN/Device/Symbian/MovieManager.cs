/*
 * Builds the device's video library by walking the device file system from its root. Load starts
 * an AsyncTask whose worker, LoadMovies, empties the folder list, opens a file-system handle and
 * recurses through every subfolder. It adds a MovieFolder per folder and a Movie per qualifying
 * video file, while all camera-category folders are merged into one shared folder. MovieFolderList
 * holds the folders, and each MovieFolder owns a MovieList of its Movie items. SyncState and
 * SyncVersion report how each load ended, and the write-sync members throw NotSupportedException.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// 验证视频文件
    /// </summary>
    internal class MovieManager : IVideoManager
    {
        /// <summary>
        /// Entries are lower case without a dot, which is the form IsSupported reduces a file name
        /// to. SupportFileExtensions hands out this same array, so anything written into it changes
        /// what later loads accept.
        /// </summary>
        static string[] supportFileExtensions = new String[] { "mp4", "m4v", "3gp", "mpeg", "mpeg", "mpg", "avi", "mov", "asf", "wmv",
                "vob", "mkv", "flv", "3g2"};
        /// <summary>
        /// NonActive until the first load, set to Syncing when Load is called, then set to Synced
        /// or Failed by LoadMovies.
        /// </summary>
        private SyncState syncState;
        /// <summary>
        /// Incremented at the end of every LoadMovies run, failed runs included, so a watcher can
        /// tell that a new result is available.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Created once in the constructor and emptied rather than replaced on each load, so
        /// Folders always returns the same list object.
        /// </summary>
        private MovieFolderList folderList;
        /// <summary>
        /// Supplies file-system handles and directory listings. It is also exposed so
        /// MovieFolderList.CameraFolder can reach the card root path.
        /// </summary>
        private FileManager fileManager;

        public MovieManager(FileManager fileManager)
        {
            this.fileManager = fileManager;
            this.folderList = new MovieFolderList(this);
            this.syncState = SyncState.NonActive;            
        }

        #region IMobileSync

        /// <summary>
        /// Shorthand for the paged overload with a page size of 50 and no page callback.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return Load(50, null, callback, userState);
        }

        /// <summary>
        /// The state becomes Syncing before the task starts, so a caller polling SyncState sees
        /// Syncing even before the worker takes the lock. Completion is reported through completed
        /// with userState.
        /// </summary>
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted,
            SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Syncing;
            AsyncTask task = new AsyncTask(
                    new AsyncTaskWorkCallback(LoadMovies),
                    null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Worker run by the AsyncTask. Locking on the manager keeps two loads from emptying and
        /// filling the folder list at the same time. Returns true only when the walk finished and
        /// the state is Synced.
        /// </summary>
        private bool LoadMovies(AsyncTask task, object userState)
        {
            lock (this)
            {
                // The walk starts at this path; deeper levels use the Path values that the
                // directory listings return.
                string rootFolderPath = @"\\";

                // Called before the walk so that each load starts from an emptied list instead of
                // adding to the previous result.
                this.folderList.ListClear();

                // A zero handle is treated as failure below, but it is still passed to
                // CloseFileSystem in the finally block.
                IntPtr fsHandle = fileManager.OpenFileSystem();
                try
                {
                    if (fsHandle != IntPtr.Zero)
                    {
                        LoadFilesRecursive(rootFolderPath, fsHandle);
                        // Reached only if the whole recursion returned without throwing.
                        this.syncState = SyncState.Synced;
                    }
                    else
                    {
                        this.syncState = SyncState.Failed;
                    }
                }
                catch (Exception exp)
                {
                    // Any exception during the walk marks the load Failed. Folders and movies
                    // added before the exception stay in the list.
                    this.syncState = SyncState.Failed;
                    Trace.WriteLine(exp.Message);
                    Trace.WriteLine(exp.StackTrace);
                }
                finally
                {
                    fileManager.CloseFileSystem(fsHandle);
                }
                this.syncVersion++;
            }
            return this.syncState == SyncState.Synced;
        }

        /// <summary>
        /// Depth-first walk. For each subfolder of parentPath it picks or creates the target
        /// folder, adds the qualifying files, then recurses into that subfolder. Files lying
        /// directly in parentPath are not listed here, so files at the root are never added.
        /// </summary>
        internal void LoadFilesRecursive(string parentPath, IntPtr fsHanlde)
        {
            IDeviceFileInfo[] arrySubFolders = fileManager.GetDirectories(parentPath, fsHanlde);
            foreach (IDeviceFileInfo folderInfo in arrySubFolders)
            {
                string folderPath = folderInfo.Path;
                IVideoFolder folder;
                MediaFolderCategory category = GetFolderType(folderPath);
                // Every camera-category folder, including nested ones, shares one MovieFolder: the
                // first such folder found creates it and later ones reuse it.
                if (category == MediaFolderCategory.Camera)
                {
                    folder = this.folderList.FindCameraFolder();
                    if (folder == null)
                    {
                        string dataFolderPath = folderPath;
                        string[] seg = dataFolderPath.Split(@"\".ToCharArray(),
                            StringSplitOptions.RemoveEmptyEntries);
                        // A path with more than three segments is cut to its first three. For
                        // example, \\E:\Videos\Camera\Sub splits into E:, Videos, Camera and Sub,
                        // becomes \\E:\Videos\Camera, and GetFileName names it Camera. A path of
                        // three or fewer segments is kept whole.
                        if (seg.Length > 3)
                        {
                            dataFolderPath = @"\\" + string.Join(@"\", seg, 0, 3);
                        }
                        folder = this.folderList.AddFolder(System.IO.Path.GetFileName(dataFolderPath),
                            dataFolderPath, category);
                    }
                }
                else
                {
                    // Other categories get one folder per path. AddFolder returns the existing
                    // entry when the path is already listed, comparing without regard to case.
                    folder = this.folderList.AddFolder(folderInfo, category);
                }

                // Files are read from the real folder path even for camera folders, so their
                // videos land in the shared camera folder.
                IDeviceFileInfo[] fileInfos = fileManager.GetFiles(folderPath, fsHanlde);
                foreach (IDeviceFileInfo fileInfo in fileInfos)
                {
                    // A file is taken only if it is not a folder, has the Normal attribute bit, is
                    // longer than zero bytes and has a listed extension.
                    if (!fileInfo.IsFolder &&
                        (fileInfo.FileAttributes & FileAttribute.Normal) == FileAttribute.Normal
                        && fileInfo.Length > 0 && IsSupported(fileInfo.Name))
                    {
                        Trace.WriteLine("Symbian Video:" + fileInfo.Path);
                        // The cast holds because every folder in this list is created as a
                        // MovieFolder.
                        IVideo movie = ((MovieFolder)folder).Items.AddMovie(fileInfo, fileManager);
                        movie.AcceptChanges();
                    }
                }

                // Folders that ended up with items are accepted and empty ones rejected. For the
                // shared camera folder this runs again at each camera folder visited, using the
                // running total of items.
                if (folder.Items.Count > 0)
                {
                    folder.AcceptChanges();
                }
                else
                {
                    folder.RejectChanges();
                }

                // Recursion uses the real subfolder path, not the trimmed camera path, so nested
                // folders are still visited.
                LoadFilesRecursive(folderInfo.Path, fsHanlde);
            }
        }

        /// <summary>
        /// Takes the text after the last dot, lower-cases it and looks it up in
        /// supportFileExtensions. For example, clip.MP4 gives mp4, which matches, while a name with
        /// no extension gives an empty string, which matches nothing. Statistics also calls this to
        /// count videos.
        /// </summary>
        internal static bool IsSupported(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName).TrimStart(new char[] { '.' }).ToLower();
            return Array.Exists<string>(supportFileExtensions, delegate(string item)
            {
                return item == ext;
            });
        }

        /// <summary>
        /// Decides the category from the path alone, checking in order. A path ending in \download
        /// is Download, a path holding either camera segment anywhere is Camera, and anything else
        /// is System. Both checks are case-sensitive, so a path ending in \Download falls through
        /// to the later checks.
        /// </summary>
        private MediaFolderCategory GetFolderType(string folderName)
        {
            if (folderName.EndsWith(@"\download"))
            {
                return MediaFolderCategory.Download;
            }
            else
            {
                // The path, with a trailing backslash added, must contain the whole segment, so a
                // folder named exactly "…\Videos\Camera" (no trailing backslash) is also classed
                // as Camera.
                string CamerFolderEn = @"\Videos\Camera\";
                // A nested folder such as ...\Videos\Camera\Sub also contains the segment, so it
                // is classed Camera too.
                if ((folderName + @"\").Contains(CamerFolderEn))
                {
                    return MediaFolderCategory.Camera;
                }
                else
                {
                    string CamerFolderSN = @"\Videos\照相\";
                    if ((folderName + @"\").Contains(CamerFolderSN))
                    {
                        return MediaFolderCategory.Camera;
                    }
                    else
                    {
                        return MediaFolderCategory.System;
                    }
                }
            }

        }

        #endregion

        #region IArraySync members 接口

        /// <summary>
        /// 文件管理器
        /// </summary>
        public FileManager FileManager
        {
            get { return this.fileManager; }
        }

        /// <summary>
        /// 视频文件夹列表
        /// </summary>
        public IVideoFolderList Folders
        {
            get { return this.folderList; }
        }

        /// <summary>
        /// Recomputed on each read by summing the item counts of all folders. It does not take the
        /// load lock, so a read during a load sees the list as far as it has been filled.
        /// </summary>
        public int VideoCount
        {
            get 
            {
                int count = 0;
                foreach (MovieFolder folder in this.folderList)
                {
                    count += folder.Items.Count;
                }
                return count;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // None, in line with the write-sync members below, which all throw
            // NotSupportedException.
            get { return MobileSyncMethods.None; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ProgressReport; }
        }

        /// <summary>
        /// 支持的存储文件类型
        /// </summary>
        public string[] SupportFileExtensions
        {
            get
            {
                return MovieManager.supportFileExtensions;
            }
        }

        #endregion

        #region IMediaManager Members

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.All; }
        }

        #endregion

        #region IArraySync<IVideoFolder> Members

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        #endregion

        #region IVideoManager Members

        public IFavoriteFolders Favorites
        {
            get { return null; }
        }

        #endregion

        #region IMobileWriteSync Members
        /// <summary>
        /// Each of the write-sync operations in this region throws NotSupportedException.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// 文件夹列表
    /// </summary>    
    internal class MovieFolderList :
        DataItemList<MovieFolder, IVideoFolder>,
        IVideoFolderList
    {
        #region Variables

        /// <summary>
        /// Back reference, used only by CameraFolder to reach the file manager and the card root
        /// path.
        /// </summary>
        MovieManager movieManager;

        #endregion

        #region ctor

        public MovieFolderList(MovieManager movieManager)
        {
            this.movieManager = movieManager;
        }

        #endregion

        #region Interface

        /// <summary>
        /// 添加一个设备文件夹
        /// </summary>
        /// <param name="fileInfo">设备文件信息</param>
        /// <param name="category">文件夹分类</param>
        /// <returns>视频文件夹</returns>
        public IVideoFolder AddFolder(IDeviceFileInfo fileInfo,
            MediaFolderCategory category)
        {
            // Looks up by path first, so two calls for the same path return the same folder
            // instead of adding a duplicate.
            IVideoFolder folder = Find(fileInfo.Path);
            if (folder == null)
            {
                folder = new MovieFolder(fileInfo, category);
                base.Add(folder);
            }
            return folder;
        }

        /// <summary>
        /// 指定名称，路径，类型添加文件夹
        /// </summary>
        /// <param name="name">指定的文件名</param>
        /// <param name="path">文件夹路径</param>
        /// <param name="category"></param>
        /// <returns>文件夹实例</returns>
        public IVideoFolder AddFolder(String name, String path,
            MediaFolderCategory category)
        {
            // Unlike the other overload, this one does not look for an existing folder. Callers
            // check first, as LoadFilesRecursive does with FindCameraFolder.
            IVideoFolder folder = new MovieFolder(name, path, category);
            base.Add(folder);
            return folder;            
        }



        /// <summary>
        /// 相机目录
        /// </summary>
        public MovieFolder CameraFolder
        {
            get
            {
                // Reading this property can add a folder to the list. When no camera-category
                // folder exists, one is created under the card root path combined with
                // Images\Camera, added, and accepted at once.
                MovieFolder folder = FindCameraFolder();
                if (folder == null)
                {
                    string rootPath = movieManager.FileManager.Device.StorageInfos.Card.RootPath;
                    string folderPath = Utilities.PathCombile(rootPath, @"Images\Camera");
                    folder = new MovieFolder("Camera", folderPath, MediaFolderCategory.Camera);
                    base.Add(folder);
                    folder.AcceptChanges();
                }
                return folder;
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder
        {
            get { return this.CameraFolder as IVideoFolder; }
        }

        /// <summary>
        /// Linear scan that returns the first folder whose category is Camera, or null. Both the
        /// load and CameraFolder call it before creating a camera folder, so through them the list
        /// holds at most one.
        /// </summary>
        public MovieFolder FindCameraFolder()
        {
            foreach (MovieFolder folder in this)
            {
                if (folder.Category == MediaFolderCategory.Camera)
                {
                    return folder;
                }
            }
            return null;
        }

        IVideoFolder IVideoFolderList.Find(string path)
        {
            return this.Find(path);
        }

        /// <summary>
        /// Paths are compared ignoring case because String.Compare is called with ignoreCase true.
        /// Returns the first match, or null when none matches.
        /// </summary>
        public MovieFolder Find(string path)
        {
            foreach (MovieFolder folder in this)
            {
                if (String.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }

        #endregion

        #region IVideoFolderList接口成员
        /// <summary>
        /// Adding a folder by path is not offered here; folders come only from a load or from
        /// CameraFolder.
        /// </summary>
        public IVideoFolder Add(String path, MediaFolderCategory category)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    /// <summary>
    /// 视频文件夹
    /// </summary>
    internal class MovieFolder :
        DataItem<MovieFolder.FolderRecord>,
        IVideoFolder
    {
        #region Variables

        /// <summary>
        /// Created in both constructors with this folder as owner, so Items is never null.
        /// </summary>
        MovieList movies;
        MediaFolderCategory category;
        /// <summary>
        /// Set to None in both constructors and never changed afterwards.
        /// </summary>
        MediaAttributes attrs;

        #endregion

        #region ctor

        /// <summary>
        /// FromNode starts the id at 0, and it is then replaced according to the category. Only
        /// this constructor does that.
        /// </summary>
        public MovieFolder(IDeviceFileInfo fileInfo, MediaFolderCategory category)
        {
            Record.FromNode(0, fileInfo.Name, fileInfo.Path);
            this.category = category;
            switch (category)
            {
                case MediaFolderCategory.Camera:
                    Record.id = 3;
                    break;
                case MediaFolderCategory.Download:
                    Record.id = 4;
                    break;
                default:
                    Record.id = 0;
                    break;
            }
            movies = new MovieList(this);
            attrs = MediaAttributes.None;
        }

        /// <summary>
        /// Used for the shared camera folder and by CameraFolder. The id stays 0 whatever the
        /// category.
        /// </summary>
        public MovieFolder(string name, string path, MediaFolderCategory category)
        {
            Record.FromNode(0, name, path);
            this.category = category;
            movies = new MovieList(this);
            attrs = MediaAttributes.None;
        }

        #endregion

        #region IVideoFolder Members

        public MovieList Items
        {
            get { return this.movies; }
        }

        IVideoList IVideoFolder.Items
        {
            get { return this.movies as IVideoList; }
        }

        public string Title
        {
            get
            {
                return this.Record.title;
            }
            set
            {
                // Changing the title also replaces the last segment of Path with the new title,
                // keeping the parent directory from GetDirectoryName. An equal title leaves both
                // untouched.
                if (value != this.Record.title)
                {
                    this.Record.title = value;
                    this.Record.path = System.IO.Path.GetDirectoryName(this.Record.path) + @"/" + value;
                }
            }
        }

        public string Path
        {
            get { return this.Record.path; }
            // Setting Path does not change Title.
            set { this.Record.path = value; }
        }

        public MediaFolderCategory Category
        {
            get { return this.category; }
        }

        public MediaFolderKind Kind
        {
            get { return MediaFolderKind.FileSystem; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        #endregion

        #region IObjectIdKeyDataItem Members

        public object Id
        {
            get { return Record.id; }
            set
            {
                if (Record != null)
                {
                    // The value's string form is parsed, and TryParse writes 0 when the text is
                    // not an integer. An unparsable id therefore resets Id to 0.
                    int.TryParse(value.ToString(), out Record.id);
                }
            }
        }

        #endregion

        #region IMobileItemSync Members

        public IAsyncTask Save(SyncItemCompletedHandler callback, Object userState)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Plain holder for the folder's id, title and path; FromNode sets all three together.
        /// </summary>
        public class FolderRecord : DataRecord
        {
            public int id;
            public string title;
            public string path;

            public void FromNode(int id, string title, string path)
            {
                this.id = id;
                this.title = title;
                this.path = path;
            }
        }

        #region IMobileResManager members 接口

        public IAsyncTask GetThumbnail(IFileConsumer storage,
            System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// 视频文件列表
    /// </summary>
    internal class MovieList :
        DataItemList<Movie, IVideo>,
        IVideoList
    {
        #region Varibales

        /// <summary>
        /// Owning folder, passed to each Movie that AddMovie creates.
        /// </summary>
        private MovieFolder folder;

        #endregion

        #region ctor

        public MovieList(MovieFolder folder)
        {
            this.folder = folder;
        }

        #endregion

        public IVideo Find(object id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 添加新文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>视频文件</returns>
        public IVideo Add(string fileName)
        {
            // Forwards with the Camera category, so it throws NotSupportedException just like the
            // overload it calls.
            return Add(fileName, MediaCategoryType.Camera);
        }

        /// <summary>
        /// 枚举视频文件时添加
        /// </summary>
        /// <param name="fileInfo">确定的设备文件信息</param>
        /// <returns>视频文件</returns>
        public IVideo AddMovie(IDeviceFileInfo fileInfo,  FileManager fileManager)
        {
            // Adds a new Movie on every call without checking for an existing one. Repeated
            // entries are avoided only because LoadMovies empties the folder list before each
            // walk.
            Movie movie = new Movie(this.folder, fileManager, fileInfo);
            base.Add(movie);
            return movie;
        }

        #region IVideoList Members
        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            throw new NotSupportedException();
        }

        #endregion
    }   
}
