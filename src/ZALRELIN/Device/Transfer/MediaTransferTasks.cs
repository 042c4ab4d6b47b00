using System;
using System.Collections;
using System.Collections.Generic;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies the source's photo albums, each photo into the album of the same path on the
    /// destination (made there when missing); camera-roll photos go into the destination's camera
    /// roll. Camera videos kept by the video manager (as on Android) are copied with them into
    /// the destination's camera video folder. Photos of cloud and shared albums are not on the
    /// device and are left out.
    /// </summary>
    public class PhotosTransferTask : MediaTransferTask
    {
        private readonly Dictionary<IFileMedia, IMediaFolder> sourceFolders = new Dictionary<IFileMedia, IMediaFolder>();
        private readonly Dictionary<object, MediaTarget> destTargets = new Dictionary<object, MediaTarget>();

        public PhotosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, transferItems, TransferContentType.Photos, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_PHOTOS", "Photos");
        }

        public PhotosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected PhotosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, contentType, options, completed, userState)
        {
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.PhotoManager;
            }
        }

        /// <summary>
        /// Whether photos of this source album are copied.
        /// </summary>
        protected virtual bool IncludeFolder(IPhotoFolder folder, bool isCameraFolder)
        {
            return true;
        }

        /// <summary>
        /// Whether this photo-manager item is copied (photo or camera-roll video).
        /// </summary>
        protected virtual bool IncludeMedia(IPhoto photo)
        {
            return true;
        }

        /// <summary>
        /// Whether the camera videos of the video manager are copied too.
        /// </summary>
        protected virtual bool IncludeCameraVideos
        {
            get { return true; }
        }

        protected override IEnumerable<IFileMedia> GetSourceMedias()
        {
            List<IFileMedia> result = new List<IFileMedia>();
            lock (this.sourceFolders)
            {
                this.sourceFolders.Clear();
                IPhotoFolderList folders = this.sourceDevice.PhotoManager.Folders;
                IPhotoFolder cameraFolder = folders.CameraFolder;
                foreach (IPhotoFolder folder in folders)
                {
                    if (!IncludeFolder(folder, folder == cameraFolder))
                    {
                        continue;
                    }
                    foreach (IPhoto photo in folder.Items)
                    {
                        // A photo shown in several albums is copied once, into the first.
                        if (IncludeMedia(photo) && !this.sourceFolders.ContainsKey(photo))
                        {
                            this.sourceFolders[photo] = folder;
                            result.Add(photo);
                        }
                    }
                }
                if (this.IncludeCameraVideos && this.sourceDevice.VideoManager != null)
                {
                    IVideoFolder videoCamera = this.sourceDevice.VideoManager.Folders.CameraFolder;
                    if (videoCamera != null)
                    {
                        foreach (IVideo video in videoCamera.Items)
                        {
                            if (!this.sourceFolders.ContainsKey(video))
                            {
                                this.sourceFolders[video] = videoCamera;
                                result.Add(video);
                            }
                        }
                    }
                }
            }
            return result;
        }

        protected override IEnumerable<IFileMedia> GetAllDestMedias()
        {
            List<IFileMedia> result = new List<IFileMedia>();
            foreach (IPhotoFolder folder in this.destDevice.PhotoManager.Folders)
            {
                foreach (IPhoto photo in folder.Items)
                {
                    result.Add(photo);
                }
            }
            return result;
        }

        protected override bool IsCloudMedia(IFileMedia media)
        {
            IMediaFolder folder;
            lock (this.sourceFolders)
            {
                if (!this.sourceFolders.TryGetValue(media, out folder))
                {
                    return false;
                }
            }
            switch (folder.Category)
            {
                case MediaFolderCategory.Cloud:
                case MediaFolderCategory.iCloud:
                case MediaFolderCategory.PhotoStream:
                case MediaFolderCategory.LikePhotoStream:
                case MediaFolderCategory.Shared:
                    return true;
                default:
                    return false;
            }
        }

        protected override MediaTarget GetDestTarget(IFileMedia sourceMedia)
        {
            IMediaFolder sourceFolder;
            lock (this.sourceFolders)
            {
                if (!this.sourceFolders.TryGetValue(sourceMedia, out sourceFolder))
                {
                    GetSourceMedias();
                    if (!this.sourceFolders.TryGetValue(sourceMedia, out sourceFolder))
                    {
                        return null;
                    }
                }
            }
            IVideoFolder sourceVideoFolder = sourceFolder as IVideoFolder;
            if (sourceVideoFolder != null)
            {
                IVideoFolderList destVideoFolders = this.destDevice.VideoManager.Folders;
                IVideoFolder destVideoFolder = destVideoFolders.CameraFolder
                    ?? destVideoFolders.Find(sourceVideoFolder.Path)
                    ?? destVideoFolders.Add(sourceVideoFolder.Path, sourceVideoFolder.Category);
                return GetVideoTarget(destVideoFolder);
            }

            IPhotoFolder photoFolder = (IPhotoFolder)sourceFolder;
            IPhotoFolderList destFolders = this.destDevice.PhotoManager.Folders;
            IPhotoFolder destFolder;
            if (photoFolder == this.sourceDevice.PhotoManager.Folders.CameraFolder)
            {
                destFolder = destFolders.CameraFolder ?? destFolders.Add(photoFolder.Path, photoFolder.Category);
            }
            else
            {
                destFolder = destFolders.Find(photoFolder.Path) ?? destFolders.Add(photoFolder.Path, photoFolder.Category);
            }
            return GetPhotoTarget(destFolder);
        }

        private MediaTarget GetPhotoTarget(IPhotoFolder folder)
        {
            if (folder == null)
            {
                return null;
            }
            lock (this.destTargets)
            {
                MediaTarget target;
                if (!this.destTargets.TryGetValue(folder, out target))
                {
                    target = new MediaTarget(
                        () => ToMedias(folder.Items),
                        (source, fileName) => folder.Items.Add(fileName, source.MediaType, source.AddedTime, source.ModifiedTime),
                        () => folder.Save(null, null),
                        () => RejectListChanges(folder.Items));
                    this.destTargets[folder] = target;
                }
                return target;
            }
        }

        private MediaTarget GetVideoTarget(IVideoFolder folder)
        {
            if (folder == null)
            {
                return null;
            }
            lock (this.destTargets)
            {
                MediaTarget target;
                if (!this.destTargets.TryGetValue(folder, out target))
                {
                    target = new MediaTarget(
                        () => ToMedias(folder.Items),
                        (source, fileName) => folder.Items.Add(fileName),
                        () => folder.Save(null, null),
                        () => RejectListChanges(folder.Items));
                    this.destTargets[folder] = target;
                }
                return target;
            }
        }

        internal static IEnumerable<IFileMedia> ToMedias(IEnumerable items)
        {
            List<IFileMedia> result = new List<IFileMedia>();
            foreach (object item in items)
            {
                IFileMedia media = item as IFileMedia;
                if (media != null)
                {
                    result.Add(media);
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the destination's photo manager and, for camera videos, its video manager, each
        /// as a whole when it saves itself, else the folders written to.
        /// </summary>
        protected override IAsyncTask SaveDestChanges(ICollection<MediaTarget> targets)
        {
            MultiAsyncTask saveTask = new MultiAsyncTask();
            IMobileWriteSync photoSync = this.destDevice.PhotoManager as IMobileWriteSync;
            IMobileWriteSync videoSync = this.destDevice.VideoManager as IMobileWriteSync;
            bool videoTargets = false;
            lock (this.destTargets)
            {
                foreach (KeyValuePair<object, MediaTarget> pair in this.destTargets)
                {
                    if (!targets.Contains(pair.Value))
                    {
                        continue;
                    }
                    bool isVideo = pair.Key is IVideoFolder;
                    videoTargets |= isVideo;
                    if ((isVideo ? videoSync : photoSync) == null)
                    {
                        saveTask.Add(pair.Value.Save());
                    }
                }
            }
            if (photoSync != null)
            {
                saveTask.Add(photoSync.Save(null, null));
            }
            if (videoTargets && videoSync != null)
            {
                saveTask.Add(videoSync.Save(null, null));
            }
            return saveTask.Tasks.Count == 0 ? null : saveTask;
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.PhotoManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.PhotoManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.PhotoManager; }
        }
    }

    /// <summary>
    /// Copies the photos (not the videos) of the source's camera roll.
    /// </summary>
    public class CameraPhotosTransferTask : PhotosTransferTask
    {
        public CameraPhotosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.CameraPhotos, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_CAMERAPHOTOS", "Camera Photos");
        }

        public CameraPhotosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override bool IncludeFolder(IPhotoFolder folder, bool isCameraFolder)
        {
            return isCameraFolder;
        }

        protected override bool IncludeMedia(IPhoto photo)
        {
            return (photo.MediaType & MediaType.Video) != MediaType.Video;
        }

        protected override bool IncludeCameraVideos
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Copies the videos of the source's camera: those of the camera roll and those the video
    /// manager keeps in its camera folder.
    /// </summary>
    public class CameraVideosTransferTask : PhotosTransferTask
    {
        public CameraVideosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.CameraVideos, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_CAMERAVIDEOS", "Camera Videos");
        }

        public CameraVideosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override bool IncludeFolder(IPhotoFolder folder, bool isCameraFolder)
        {
            return isCameraFolder;
        }

        protected override bool IncludeMedia(IPhoto photo)
        {
            return (photo.MediaType & MediaType.Video) == MediaType.Video;
        }
    }

    /// <summary>
    /// Copies the source's video folders except the camera folder (camera videos go with the
    /// photos), each video into the folder of the same path on the destination.
    /// </summary>
    public class VideosTransferTask : MediaTransferTask
    {
        private readonly Dictionary<IFileMedia, IVideoFolder> sourceFolders = new Dictionary<IFileMedia, IVideoFolder>();
        private readonly Dictionary<IVideoFolder, MediaTarget> destTargets = new Dictionary<IVideoFolder, MediaTarget>();

        public VideosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Videos, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_VIDEOS", "Videos");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.VideoManager;
            }
        }

        public VideosTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override IEnumerable<IFileMedia> GetSourceMedias()
        {
            List<IFileMedia> result = new List<IFileMedia>();
            lock (this.sourceFolders)
            {
                this.sourceFolders.Clear();
                IVideoFolderList folders = this.sourceDevice.VideoManager.Folders;
                IVideoFolder cameraFolder = folders.CameraFolder;
                foreach (IVideoFolder folder in folders)
                {
                    if (folder == cameraFolder)
                    {
                        continue;
                    }
                    foreach (IVideo video in folder.Items)
                    {
                        if (!this.sourceFolders.ContainsKey(video))
                        {
                            this.sourceFolders[video] = folder;
                            result.Add(video);
                        }
                    }
                }
            }
            return result;
        }

        protected override IEnumerable<IFileMedia> GetAllDestMedias()
        {
            List<IFileMedia> result = new List<IFileMedia>();
            foreach (IVideoFolder folder in this.destDevice.VideoManager.Folders)
            {
                result.AddRange(PhotosTransferTask.ToMedias(folder.Items));
            }
            return result;
        }

        protected override MediaTarget GetDestTarget(IFileMedia sourceMedia)
        {
            IVideoFolder sourceFolder;
            lock (this.sourceFolders)
            {
                if (!this.sourceFolders.TryGetValue(sourceMedia, out sourceFolder))
                {
                    GetSourceMedias();
                    if (!this.sourceFolders.TryGetValue(sourceMedia, out sourceFolder))
                    {
                        return null;
                    }
                }
            }
            IVideoFolderList destFolders = this.destDevice.VideoManager.Folders;
            IVideoFolder destFolder = destFolders.Find(sourceFolder.Path) ?? destFolders.Add(sourceFolder.Path, sourceFolder.Category);
            if (destFolder == null)
            {
                return null;
            }
            lock (this.destTargets)
            {
                MediaTarget target;
                if (!this.destTargets.TryGetValue(destFolder, out target))
                {
                    target = new MediaTarget(
                        () => PhotosTransferTask.ToMedias(destFolder.Items),
                        (source, fileName) => destFolder.Items.Add(fileName),
                        () => destFolder.Save(null, null),
                        () => RejectListChanges(destFolder.Items));
                    this.destTargets[destFolder] = target;
                }
                return target;
            }
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.VideoManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.VideoManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.VideoManager; }
        }
    }

    /// <summary>
    /// A media transfer whose destination is one list (music, ringtones, recordings, voicemail).
    /// </summary>
    public abstract class MediaListTransferTask : MediaTransferTask
    {
        private MediaTarget target;
        private object targetList;

        protected MediaListTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, contentType, options, completed, userState)
        {
        }

        /// <summary>
        /// The source's list of this kind.
        /// </summary>
        protected abstract IEnumerable SourceList { get; }

        /// <summary>
        /// The destination's list of this kind.
        /// </summary>
        protected abstract IEnumerable DestList { get; }

        /// <summary>
        /// Adds the item sourceMedia is copied into to the destination list.
        /// </summary>
        protected abstract IFileMedia AddDestMedia(IFileMedia sourceMedia, string fileName);

        protected override IEnumerable<IFileMedia> GetSourceMedias()
        {
            return PhotosTransferTask.ToMedias(this.SourceList);
        }

        protected override IEnumerable<IFileMedia> GetAllDestMedias()
        {
            return PhotosTransferTask.ToMedias(this.DestList);
        }

        protected override MediaTarget GetDestTarget(IFileMedia sourceMedia)
        {
            IEnumerable list = this.DestList;
            if (list == null)
            {
                return null;
            }
            if (this.target == null || this.targetList != list)
            {
                IMobileWriteSync listSync = list as IMobileWriteSync;
                this.targetList = list;
                this.target = new MediaTarget(
                    () => PhotosTransferTask.ToMedias(list),
                    AddDestMedia,
                    () => listSync == null ? null : listSync.Save(null, null),
                    () => RejectListChanges(list));
            }
            return this.target;
        }
    }

    /// <summary>
    /// Copies the source's songs into the destination's music list; a copied song joins the
    /// destination's playlists of the titles of the source's playlists that hold it (a playlist
    /// the destination lacks is made there).
    /// </summary>
    public class MusicTransferTask : MediaListTransferTask
    {
        public MusicTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Music, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_MUSIC", "Music");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.MusicManager;
            }
        }

        public MusicTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override IEnumerable SourceList
        {
            get { return this.sourceDevice.MusicManager.Musics; }
        }

        protected override IEnumerable DestList
        {
            get { return this.destDevice.MusicManager.Musics; }
        }

        protected override IFileMedia AddDestMedia(IFileMedia sourceMedia, string fileName)
        {
            IAudio audio = this.destDevice.MusicManager.Musics.Add(fileName);
            IPlayableMedia source = sourceMedia as IPlayableMedia;
            if (audio != null && source != null)
            {
                audio.Title = source.Title;
                audio.Album = source.Album;
                audio.Artist = source.Artist;
                audio.Genre = source.Genre;
                audio.Year = source.Year;
                AddToPlaylists(source, audio);
            }
            return audio;
        }

        private void AddToPlaylists(IPlayableMedia source, IAudio copy)
        {
            IPlaylists sourceLists = this.sourceDevice.MusicManager.Playlists;
            IPlaylists destLists = this.destDevice.MusicManager.Playlists;
            if (sourceLists == null || destLists == null)
            {
                return;
            }
            foreach (IPlaylist list in sourceLists)
            {
                bool holds = false;
                foreach (IPlaylistItem item in list.Items)
                {
                    holds |= string.Equals(Convert.ToString(item.MediaId), Convert.ToString(source.Id));
                }
                if (!holds)
                {
                    continue;
                }
                IPlaylist dest = null;
                foreach (IPlaylist destList in destLists)
                {
                    if (string.Equals(destList.Title, list.Title, StringComparison.OrdinalIgnoreCase))
                    {
                        dest = destList;
                        break;
                    }
                }
                if (dest == null)
                {
                    dest = destLists.Add(list.Title);
                }
                dest.Items.Add(copy.Id);
            }
        }

        /// <summary>
        /// Both devices' playlists are read before the songs are copied.
        /// </summary>
        protected override bool Transfer()
        {
            foreach (IPlaylists lists in new[] { this.sourceDevice.MusicManager.Playlists, this.destDevice.MusicManager.Playlists })
            {
                if (lists != null && !ExecuteTask(lists.Load(null, null), 0))
                {
                    return false;
                }
            }
            return base.Transfer();
        }

        /// <summary>
        /// The songs, then the playlists they joined.
        /// </summary>
        protected override IAsyncTask SaveDestChanges(ICollection<MediaTarget> targets)
        {
            MultiAsyncTask saveTask = new MultiAsyncTask();
            IAsyncTask songs = base.SaveDestChanges(targets);
            if (songs != null)
            {
                saveTask.Add(songs);
            }
            if (this.destDevice.MusicManager.Playlists != null)
            {
                saveTask.Add(this.destDevice.MusicManager.Playlists.Save());
            }
            return saveTask.Tasks.Count == 0 ? null : saveTask;
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.MusicManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.MusicManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.MusicManager; }
        }
    }

    /// <summary>
    /// Copies the source's ringtones into the destination's ringtone list.
    /// </summary>
    public class RingtonesTransferTask : MediaListTransferTask
    {
        public RingtonesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Ringtones, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_RINGTONES", "Ringtones");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.RingtoneManager;
                this.sourceStatSync = sourceDevice.RingtoneManager as IMobileStatistics;
            }
        }

        public RingtonesTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override IEnumerable SourceList
        {
            get { return this.sourceDevice.RingtoneManager.Ringtones; }
        }

        protected override IEnumerable DestList
        {
            get { return this.destDevice.RingtoneManager.Ringtones; }
        }

        protected override IFileMedia AddDestMedia(IFileMedia sourceMedia, string fileName)
        {
            IRingtone ringtone = this.destDevice.RingtoneManager.Ringtones.Add(fileName);
            IRingtone source = sourceMedia as IRingtone;
            if (ringtone != null && source != null)
            {
                ringtone.Title = source.Title;
                ringtone.Type = source.Type;
            }
            return ringtone;
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.RingtoneManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.RingtoneManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.RingtoneManager; }
        }
    }

    /// <summary>
    /// Copies the source's voice recordings into the destination's recording list.
    /// </summary>
    public class RecordingsTransferTask : MediaListTransferTask
    {
        public RecordingsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Recordings, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_RECORDINGS", "Voice Memos");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.RecordingManager;
                this.sourceStatSync = sourceDevice.RecordingManager as IMobileStatistics;
            }
        }

        public RecordingsTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override IEnumerable SourceList
        {
            get { return this.sourceDevice.RecordingManager.Recordings; }
        }

        protected override IEnumerable DestList
        {
            get { return this.destDevice.RecordingManager.Recordings; }
        }

        protected override IFileMedia AddDestMedia(IFileMedia sourceMedia, string fileName)
        {
            IRecordingMedia recording = this.destDevice.RecordingManager.Recordings.Add(fileName);
            if (recording != null)
            {
                recording.Title = sourceMedia.Title;
            }
            return recording;
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.RecordingManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.RecordingManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.RecordingManager; }
        }
    }

    /// <summary>
    /// Copies the source's voicemails, with their caller, time, length and state, into the
    /// destination's voicemail list.
    /// </summary>
    public class VoicemailTransferTask : MediaListTransferTask
    {
        public VoicemailTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Voicemail, options, completed, userState)
        {
            this.Name = ML.GetText("INF_BACKUP_VOICEMAIL", "Voicemail");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.VoicemailManager as IMobileReadSync ?? sourceDevice.VoicemailManager.Voicemails as IMobileReadSync;
            }
        }

        public VoicemailTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as ICollection, options, completed, userState)
        {
        }

        protected override IEnumerable SourceList
        {
            get { return this.sourceDevice.VoicemailManager.Voicemails; }
        }

        protected override IEnumerable DestList
        {
            get { return this.destDevice.VoicemailManager.Voicemails; }
        }

        protected override IFileMedia AddDestMedia(IFileMedia sourceMedia, string fileName)
        {
            IVoicemail source = (IVoicemail)sourceMedia;
            IVoicemail voicemail = this.destDevice.VoicemailManager.Voicemails.Add(fileName, source.Number, source.AddedTime,
                source.Duration, source.State);
            if (voicemail != null)
            {
                voicemail.Name = source.Name;
            }
            return voicemail;
        }

        protected override string[] DestSupportFileExtensions
        {
            get { return this.destDevice.VoicemailManager.SupportFileExtensions; }
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.VoicemailManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.VoicemailManager; }
        }
    }
}
