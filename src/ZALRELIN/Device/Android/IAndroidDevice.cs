/*
 * Declares the Android device contracts: version codes, device-info queries, file transfer,
 * default SMS app control and directory user-id updates. Long-running operations return an
 * IAsyncTask and take a SyncCompletedHandler callback together with a caller-supplied userState
 * object.
 */
using System;
using System.IO;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Android 设备版本号
    /// </summary>
    public enum AndroidVersionCode
    {
        /// <summary>
        /// Members take the values 0, 1, 2 and so on in declaration order, so later releases
        /// compare greater. Unknown is 16.
        /// </summary>
        First,
        PetitFour,
        Cupcake,
        Donut,
        Eclair,
        Froyo,
        Gingerbread,
        Honeycomb,
        IceCreamSandwich,
        JellyBean,
        KitKat,
        Lollipop,
        Marshmallow,
        Nougat,
        Oreo,
        Pie,
        Unknown,
        /// <summary>
        /// An alias with the same value as IceCreamSandwich (8), so the two compare equal.
        /// </summary>
        Android4_0 = IceCreamSandwich
    }

    internal enum DaemonType
	{
		/// <summary>
		/// Explicit values fix each number regardless of the order of the members.
		/// </summary>
		Default = 0,
		MGC = 1,
		MGA = 2,
		User = 3
	}

    /// <summary>
    /// Maps a data item to an IQPacket.
    /// </summary>
    internal delegate IQPacket GetIQQueryHandler(IDataItem dataItem);

    public delegate void ScreenStatusChangedEventHandler(ScreenStatus screenStatus);

    /// <summary>
    /// Android IMobile接口
    /// </summary>
    public interface IAndroidDeviceInfo
    {
        AndroidVersionCode AndroidVersionCode { get; }

        bool HasRoot { get; }

        string AndroidId { get; }

        string GoogleAccount { get; }

        /// <summary>
		/// 取得Android型号
		/// </summary>
		string Processor { get; }

		/// <summary>
		/// 获得存储卡大小
		/// </summary>
		string MemoryCapacity { get; }

		/// <summary>
		/// 可用存储卡大小
		/// </summary>
		string AvailableMemory { get; }

		bool Haspermanent { get; }

        ScreenRotation ScreenRotation { get; }

        event ScreenStatusChangedEventHandler ScreenStatusChanged;

        event EventHandler NotifySeviceStatusChanged;
        bool IsNotifySeviceRuning { get; }

        Version EmuiVersionCode { get; }

        /// <summary>
        /// Each of these starts an operation and returns its task handle, reporting completion
        /// through the completed callback.
        /// </summary>
        IAsyncTask CheckScreenRotation(SyncCompletedHandler completed, object userState);

        IAsyncTask CheckNotifySevice(SyncCompletedHandler completed, object userState);

        IAsyncTask OpenNotifyView(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 文件管理器
    /// </summary>
    public interface IAndroidFileManager
    {
        IAsyncTask PutMediaFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState);

        IAsyncTask PutAppFile(string deviceFile, IFileProvider source, AppInstallLocation instalLocation, SyncCompletedHandler completed, object userState);

        IAsyncTask PutFileAddList(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState);

        Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options, bool uriMode);
    }
    
    internal interface IAndroidFileMedia : IFileMedia, IBaseMedia, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IMobileItemSync, IThumbnailMedia, IMediaFileProvidable
    {
        /// <summary>
		/// 文件大小
		/// </summary>
		long Size { get; set; }

        string MimeType { get; }

        IAsyncTask Scan(SyncCompletedHandler completed, object userState);
    }

    public interface IDefaultSMSAppManager
    {
        bool SupportDefaultSmsApp { get; }

        /// <summary>
        /// 是否是默认短信应用程序
        /// </summary>
        bool IsDefaultSmsApp { get; set; }

        /// <summary>
        /// 默认短信应用程序的包名
        /// </summary>
        String DefaultSmsApp { get; set; }
    }

    public interface IUpdateDirectoryUserID
	{
		bool UpdateDirectoryUserId(int uid, string path);
	}
}
