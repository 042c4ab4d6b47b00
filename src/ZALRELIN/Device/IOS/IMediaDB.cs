/*
 * Declares the media database contract. IBatchDB covers refresh, sync suspension and read locking;
 * IMediaDB adds queries, edits, uploads and playlists; IPlayListInfo describes one playlist.
 * Adding media takes three calls: BeginAddMedia hands out an id, UploadMedia takes that id with
 * the file source, and EndAddMedia takes it back and returns a fixedId. Playlists use the same
 * Begin, Add, End shape. Long-running calls take an IProgress for percentage and abort.
 */
using System;

using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// DB支持批处理吗,必须是单线程的
    /// </summary>
    internal interface IBatchDB
    {
        bool Refresh(IProgress progress);
        bool Refresh(bool force, IProgress progress);

        /// <summary>
        /// 挂起同步操作
        /// </summary>
        void SuspendSync();

        void PerformSync();

        bool HasOperation { get; }

        /// <summary>
        /// 锁定DB进行读操作，一定要保证EndRead调用
        /// </summary>
        void BeginRead();
        void EndRead();
    }

    /// <summary>
    /// extensionId类型的标识
    /// </summary>
    [Flags]
    internal enum MediaDBCategoryType
    {
        None = 0,
        /// <summary>
        /// All is every flag except None and Tones: 0x1FF = 511, so (category &amp; All) is 0 for
        /// Tones alone (0x200).
        /// </summary>
        All = Music | Movie | Podcast | Audiobook | iTunesU | MusicVideo | TVShow | Unknown | HomeVideos,

        Music = 0x00000001,
        Movie = 0x00000002,
        Podcast = 0x00000004,
        Audiobook = 0x00000008,
        iTunesU = 0x00000010,
        MusicVideo = 0x00000020,
        TVShow = 0x00000040,
        Unknown = 0x00000080,
        HomeVideos = 0x00000100,
        Tones = 0x00000200,
    }

    /// <summary>
    /// iPod中可以进行手动管理的媒体类型
    /// </summary>
    internal enum MediaDBType
    {
        /// <summary>
        /// The values are single bits, yet this enum has no Flags attribute, so ToString prints a
        /// combined value as a number.
        /// </summary>
        None = 0,
        Audio = 0x00000001,
        Video = 0x00000002,
        Photo = 0x00000004,
        Text = 0x00000008,
    }

    internal interface IMediaDB : IBatchDB, IDisposable
    {
        /// <summary>
        /// The category may combine several MediaDBCategoryType flags; the count comes back through
        /// the out parameter, and the bool reports success.
        /// </summary>
        bool GetMediaCount(out int count, MediaDBCategoryType category);
        bool GetMediaSize(out long size, MediaDBCategoryType category, IProgress progress);

        /// <summary>
        /// 清楚指定类型的媒体
        /// </summary>
        bool Clear(MediaDBCategoryType category, IProgress progress);

        /// <summary>
        /// 获取指定类型的媒体
        /// </summary>
        Media[] GetMedias(MediaDBCategoryType category);
        /// <summary>
        /// 获取指定类型的媒体
        /// </summary>
        Media[] GetMedias(MediaDBType mediatype);
        /// <summary>
        /// 获取一首歌曲
        /// </summary>
        Media GetMedia(long id);
        bool EditMedia(Media media, IProgress progress);

        bool DeleteMedia(long id, IProgress progress);

        /// <summary>
        /// 读取某一媒体的图片
        /// </summary>
        bool ReadArtwork(long id, IFileConsumer destStream, int height, int width, IProgress progress);

        /// <summary>
        /// 下载文件到指定文件流
        /// </summary>
        /// <param name="id">媒体id</param>
        /// <returns>成功失败(媒体不存在亦或下载失败会返回false)</returns>
        bool DownloadMedia(long id, IFileConsumer destStream, IProgress progress);

        bool BeginAddMedia(out long mediaId, MediaDBCategoryType category);

        /// <summary>
        /// 添加媒体
        /// </summary>
        /// <param name="mediaId">刚才收到的mediaId</param>
        /// <param name="title">要添加媒体的标题名</param>
        /// <param name="source">文件数据来源</param>
        /// <returns>添加成功吗</returns>
        bool UploadMedia(long mediaId, string title, string fileName, string filepath, IFileProvider source, MediaDBCategoryType category, IProgress progress);

        /// <summary>
        /// uploadId is the id received from BeginAddMedia; the call returns a separate fixedId.
        /// </summary>
        bool EndAddMedia(long uploadId, MediaDBCategoryType category, out long fixedId);


        IPlayListInfo[] GetPlaylists();

        IPlayListInfo GetPlaylist(long id);

        long[] GetPlaylistMedias(long id, MediaDBCategoryType category);

        bool BeginAddPlaylist(out long id);
        bool AddPlaylist(long id, string title, out IPlayListInfo playlist, IProgress progress);
        /// <summary>
        /// Takes the id from BeginAddPlaylist and returns a separate fixedId, as EndAddMedia does.
        /// </summary>
        bool EndAddPlaylist(long id, out long fixedId);

        bool DeletePlaylist(long id, IProgress progress);
        bool EditPlaylist(long id, string title, IProgress progress);
        bool AddMediaToPlaylist(long id, long mediaId, IProgress progress);
        bool RemoveMediaFromPlaylist(long id, long mediaId, IProgress progress);

        /// <summary>
        /// 存在实效性问题，用完公共属性后直接调用EndRepair()，如果打开多次只会修复一次。
        /// </summary>
        bool BeginRepair();
        bool EndRepair();

        /// <summary>
        /// Returns a MediaDBCategoryType value, which may combine several flags.
        /// </summary>
        MediaDBCategoryType GetSupportCategory();

        /// <summary>
        /// 获取媒体库的同步方式
        /// </summary>
        /// <returns>如果该DB没有同步功能,None/返回</returns>
        MobileSyncMethods SyncMethods { get; }

        /// <summary>
        /// 获取媒体库支持的同步自动功能
        /// </summary>
        MobileSyncSupports SyncSupports { get; }
    }

    internal interface IPlayListInfo
    {
        long Id { get; }
        string Title { get; }
        string Description { get; }
        DateTime CreateTime { get; }
        DateTime ModifiedTime { get; }
        /// <summary>
        /// The smart criteria are exposed as raw bytes, with Smart as a separate flag.
        /// </summary>
        byte[] SmartCriteria { get; }
        bool Smart { get; }
        bool Hidden { get; }

        bool IsMaster { get; }
        int PlayOrder { get; }

        bool Shuffled { get; }
        bool ShuffleItems { get; }

        /// <summary>
        /// Kind of a built-in playlist; Common is 0, and the other values are not contiguous.
        /// </summary>
        DistinguishedKind DistinguishedKind { get; }

        long StoreCloudId { get; }
    }
}
