using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Control.SE
{
    /// <summary>
    /// Erases a phone through its content managers: user apps are uninstalled, music, videos and
    /// photos deleted, and free space overwritten with random data. The platform's own parts
    /// (checks, resets) come from the subclass. Each FullWipe runs one category as a task.
    /// </summary>
    public abstract class DeviceWipeManager : IWipeManager, IDisposable
    {
        /// <summary>
        /// Space left free while filling, so the phone keeps working.
        /// </summary>
        private const long FillReserve = 16L * 1024 * 1024;
        private const int FillBlockSize = 1024 * 1024;
        private const string FillFileName = ".wipe_fill.bin";

        private readonly object taskLock = new object();
        private readonly List<IAsyncTask> running = new List<IAsyncTask>();

        protected DeviceWipeManager(IMobileDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            Device = device;
        }

        protected IMobileDevice Device { get; private set; }

        public IAsyncTask FullWipe(WipeLevel level, WipeCategory category, SyncCompletedHandler completed, WipeStepChangedEventHandler stepChanged, object userState)
        {
            WipeRequest request = new WipeRequest(level, category, stepChanged);
            AsyncTask task = new AsyncTask("Wipe " + category, Work, request, completed, userState);
            task.Completed += OnTaskCompleted;
            lock (taskLock)
            {
                running.Add(task);
            }
            task.Start();
            return task;
        }

        /// <summary>
        /// Cancels the parts still running.
        /// </summary>
        public void Dispose()
        {
            IAsyncTask[] tasks;
            lock (taskLock)
            {
                tasks = running.ToArray();
                running.Clear();
            }
            foreach (IAsyncTask task in tasks)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// The platform's categories (checks, personal data, reset); false when it fails.
        /// </summary>
        protected abstract bool WipePlatformCategory(AsyncTask task, WipeLevel level, WipeCategory category);

        protected static WipeStep StepOf(WipeCategory category)
        {
            switch (category)
            {
                case WipeCategory.Apps:
                    return WipeStep.APPLICATIONS;
                case WipeCategory.Media:
                    return WipeStep.MEDIAFILES;
                case WipeCategory.Photo:
                    return WipeStep.PHOTOS;
                case WipeCategory.ResetSettings:
                case WipeCategory.Reset:
                    return WipeStep.PERSONALDATA;
                case WipeCategory.FillBlankData:
                    return WipeStep.FILLBLANKDATA;
                default:
                    return WipeStep.CHECKING;
            }
        }

        private bool Work(AsyncTask task, object workUserState)
        {
            WipeRequest request = (WipeRequest)workUserState;
            if (request.StepChanged != null)
            {
                request.StepChanged(this, new WipeStepChangedEventArgs(StepOf(request.Category)));
            }
            switch (request.Category)
            {
                case WipeCategory.Apps:
                    return WipeApps(task);
                case WipeCategory.Media:
                    return WipeMedia(task);
                case WipeCategory.Photo:
                    return WipePhotos(task);
                case WipeCategory.FillBlankData:
                    return FillBlankData(task, request.Level);
                default:
                    return WipePlatformCategory(task, request.Level, request.Category);
            }
        }

        private void OnTaskCompleted(object sender, SyncCompletedEventArgs e)
        {
            lock (taskLock)
            {
                running.Remove(sender as IAsyncTask);
            }
        }

        /// <summary>
        /// Runs a device task as a part of the work; false when it failed or the work was
        /// cancelled. A missing task (nothing to do) succeeds.
        /// </summary>
        protected static bool Run(AsyncTask task, IAsyncTask step)
        {
            if (step == null)
            {
                return !task.IsCancelled;
            }
            return task.WaitTaskDone(step) && step.IsSuccess && !task.IsCancelled;
        }

        /// <summary>
        /// Reads the content from the phone unless it is read already.
        /// </summary>
        protected static bool Load(AsyncTask task, IMobileReadSync content)
        {
            if (content == null || IMobileReadSyncHelper.IsLoaded(content.SyncState))
            {
                return !task.IsCancelled;
            }
            return Run(task, content.Load(null, null));
        }

        /// <summary>
        /// Deletes the items and writes the deletions to the phone item by item where the items
        /// save themselves; deletions of other items are written when the content holding them
        /// is saved (saveContainer).
        /// </summary>
        private static bool DeleteItems<T>(AsyncTask task, IList<T> items, int doneBefore, int total, out bool saveContainer) where T : class, IDataItem
        {
            List<T> toDelete = new List<T>(items);
            bool ok = true;
            saveContainer = false;
            int done = doneBefore;
            foreach (T item in toDelete)
            {
                if (task.IsCancelled)
                {
                    return false;
                }
                item.Delete();
                IMobileItemSync itemSync = item as IMobileItemSync;
                if (itemSync != null)
                {
                    ok &= Run(task, itemSync.Save(null, null));
                }
                else
                {
                    saveContainer = true;
                }
                done++;
                task.OnProgress(total == 0 ? 100D : done * 100D / total);
            }
            return ok;
        }

        /// <summary>
        /// Writes the content holding deleted items to the phone.
        /// </summary>
        private static bool SaveContent(AsyncTask task, object content)
        {
            IMobileWriteSync writeSync = content as IMobileWriteSync;
            if (writeSync == null)
            {
                Loger.WriteLine("The deletions can't be written to the phone: " + content.GetType().Name, LogLevel.Warning);
                return false;
            }
            return Run(task, writeSync.Save(null, null));
        }

        /// <summary>
        /// Uninstalls every app that is not part of the system.
        /// </summary>
        private bool WipeApps(AsyncTask task)
        {
            IAppManager manager = Device.AppManager;
            if (manager == null || manager.Applications == null)
            {
                return true;
            }
            IAppItemList apps = manager.Applications;
            if (!Load(task, apps))
            {
                return false;
            }
            List<IDeviceAppItem> userApps = new List<IDeviceAppItem>();
            foreach (IDeviceAppItem app in apps)
            {
                if (!app.IsSystem)
                {
                    userApps.Add(app);
                }
            }
            bool saveList;
            bool ok = DeleteItems(task, userApps, 0, userApps.Count, out saveList);
            return saveList ? ok & SaveContent(task, apps) : ok;
        }

        /// <summary>
        /// Deletes the music and the videos.
        /// </summary>
        private bool WipeMedia(AsyncTask task)
        {
            bool ok = true;
            List<IAudio> songs = new List<IAudio>();
            IMusicManager music = Device.MusicManager;
            if (music != null)
            {
                if (!Load(task, music))
                {
                    return false;
                }
                songs.AddRange(music.Musics);
            }
            List<IVideoFolder> folders = new List<IVideoFolder>();
            int videoCount = 0;
            IVideoManager videos = Device.VideoManager;
            if (videos != null)
            {
                if (!Load(task, videos))
                {
                    return false;
                }
                foreach (IVideoFolder folder in videos.Folders)
                {
                    folders.Add(folder);
                    videoCount += folder.Items.Count;
                }
            }
            int total = songs.Count + videoCount;
            if (songs.Count > 0)
            {
                bool saveMusic;
                ok &= DeleteItems(task, songs, 0, total, out saveMusic);
                if (saveMusic)
                {
                    ok &= SaveContent(task, music);
                }
            }
            int done = songs.Count;
            foreach (IVideoFolder folder in folders)
            {
                int count = folder.Items.Count;
                if (count == 0)
                {
                    continue;
                }
                bool saveFolder;
                ok &= DeleteItems(task, new List<IVideo>(folder.Items), done, total, out saveFolder);
                if (saveFolder)
                {
                    ok &= Run(task, folder.Save(null, null));
                }
                done += count;
            }
            return ok && !task.IsCancelled;
        }

        /// <summary>
        /// Deletes the photos of every album.
        /// </summary>
        private bool WipePhotos(AsyncTask task)
        {
            IPhotoManager photos = Device.PhotoManager;
            if (photos == null)
            {
                return true;
            }
            if (!Load(task, photos))
            {
                return false;
            }
            List<IPhotoFolder> folders = new List<IPhotoFolder>(photos.Folders);
            int total = 0;
            foreach (IPhotoFolder folder in folders)
            {
                total += folder.Items.Count;
            }
            bool ok = true;
            int done = 0;
            foreach (IPhotoFolder folder in folders)
            {
                int count = folder.Items.Count;
                if (count == 0)
                {
                    continue;
                }
                bool saveFolder;
                ok &= DeleteItems(task, new List<IPhoto>(folder.Items), done, total, out saveFolder);
                if (saveFolder)
                {
                    ok &= Run(task, folder.Save(null, null));
                }
                done += count;
            }
            return ok && !task.IsCancelled;
        }

        /// <summary>
        /// Overwrites the free space of each storage with random data (once, or three times at
        /// High), keeping FillReserve free, then empties the fill file again.
        /// </summary>
        private bool FillBlankData(AsyncTask task, WipeLevel level)
        {
            IStorageSpaceInfos infos = Device.StorageInfos;
            if (infos == null || Device.FileManager == null)
            {
                return true;
            }
            IMobileReadSync infosSync = infos as IMobileReadSync;
            if (infosSync != null && !Run(task, infosSync.Load(null, null)))
            {
                return false;
            }
            List<IStorageSpaceInfo> storages = new List<IStorageSpaceInfo>();
            foreach (IStorageSpaceInfo storage in new IStorageSpaceInfo[] { infos.Memory, infos.Card, infos.ExternalCard })
            {
                if (storage != null && !string.IsNullOrEmpty(storage.RootPath) && storage.Available > FillReserve
                    && storages.FindIndex(s => s.RootPath == storage.RootPath) < 0)
                {
                    storages.Add(storage);
                }
            }
            int passes = level == WipeLevel.High ? 3 : 1;
            long total = 0;
            foreach (IStorageSpaceInfo storage in storages)
            {
                total += (storage.Available - FillReserve) * passes;
            }
            long written = 0;
            Random random = new Random();
            byte[] block = new byte[FillBlockSize];
            foreach (IStorageSpaceInfo storage in storages)
            {
                string fillFile = Device.FileManager.Path.Combine(storage.RootPath, FillFileName);
                long size = storage.Available - FillReserve;
                try
                {
                    for (int pass = 0; pass < passes; pass++)
                    {
                        using (Stream stream = Device.FileManager.Open(fillFile, FileStreamAccess.Create, FileOptions.None))
                        {
                            for (long left = size; left > 0; left -= block.Length)
                            {
                                if (task.IsCancelled)
                                {
                                    return false;
                                }
                                random.NextBytes(block);
                                int count = (int)Math.Min(block.Length, left);
                                stream.Write(block, 0, count);
                                written += count;
                                task.OnProgress(total == 0 ? 100D : written * 100D / total);
                            }
                        }
                    }
                }
                finally
                {
                    using (Device.FileManager.Open(fillFile, FileStreamAccess.Create, FileOptions.None))
                    {
                    }
                }
            }
            return true;
        }

        private sealed class WipeRequest
        {
            public WipeRequest(WipeLevel level, WipeCategory category, WipeStepChangedEventHandler stepChanged)
            {
                Level = level;
                Category = category;
                StepChanged = stepChanged;
            }

            public WipeLevel Level { get; private set; }
            public WipeCategory Category { get; private set; }
            public WipeStepChangedEventHandler StepChanged { get; private set; }
        }
    }
}
