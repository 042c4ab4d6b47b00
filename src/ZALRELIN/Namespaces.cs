// Namespaces that files import but that hold no types the program uses; declared here so the
// using directives compile. One line per namespace.

namespace ElvoVex.Device { } // imported by ZALRELIN/Device/Backup base classes (another version's name)
namespace ElvoVex.Interface.Device.IO { } // imported by ZALRELIN/Device/Backup base classes
namespace ZALRELIN.Connection { } // imported by 23 of the iOS database readers
namespace ZALRELIN.Device.Functional { } // imported by ContactDB
namespace ZALRELIN.ExtensionMethods { } // imported by IVoicemailDB
namespace ZALRELIN.Tasks { } // imported by SMSDB6, NotesDB9 (and others)
namespace ZALRELIN.Multimedia { } // imported by CallLogDB7
namespace ZALRELIN.Conversion { } // imported by PhotoDB5
namespace VFSLib { } // imported by Whatsapp (outside code; no type of it is used)
namespace ZALRELIN.Utilities { } // imported by SMSManager, PIMItem, Movie (and others)
namespace ZALRELIN.Common.Compare { } // imported by FileInfo
namespace ZALRELIN.Device.Symbian.Connection { } // imported by SMSManager
namespace ZALRELIN.Device.Symbian.Connection.Universal { } // imported by SMSManager
namespace ZALRELIN.Device.Symbian.S60 { } // imported by SMSManager
namespace ZALRELIN.Device.Symbian.RegisteryDevice { } // imported by SMSManager
namespace MELVAVEL.ForSymbian { } // imported by ContactList (outside code; no type of it is used)
namespace MELVAVEL.ForSymbian.PBDataTypeDeclaration { } // imported by ContactList, ContactManager, ContactSupportType (outside code; no type of it is used)
namespace MELVAVEL.ForSymbian.DMCodecCommon { } // imported by ContactList (outside code; no type of it is used)
namespace ZALRELIN.Utilities { } // imported by MTP and Mac interop files
namespace ZALRELIN.Utilities.Interop { } // imported by WM_DeviceMapping
namespace ZALRELIN.IO { } // imported by WM_DeviceMapping
namespace ZALRELIN.Device.Platform { } // imported by MTP files
namespace ZALRELIN.Device.Info { } // imported by MtpDevice, MtpDeviceHelper
namespace ZALRELIN.Device.Helper { } // imported by libmtp
namespace ZALRELIN.Device.VirtualFS { } // imported by Android/WirelessConnection
namespace ZALRELIN.Common.VFS { } // imported by IDeviceConnectionInner
namespace ZALRELIN.Common.DeviceHelper { } // imported by PreferredDriverLocation
namespace CoreFoundation { } // imported by USBHardware, libmtp (another version's name of wrappers)
namespace MediaTagLib { } // imported by LibMtpApi (outside code; no type of it is used)
namespace VirtualFS { } // imported by PlatformAdapter (outside code; no type of it is used)
namespace VFS { } // imported by IDeviceConnectionInner (outside code; no type of it is used)
namespace ZALRELIN.Design { } // imported by Playlist, PlaylistItem, IOSMovieManager
namespace ZALRELIN.Media { } // imported by MediaManage, PlayableMediaList (and WeChatManager)
namespace ZALRELIN.Device.IOS.MobileDevice { } // imported by CamDBHelper, Sorter, iPodPlayListInfo
namespace ZALRELIN.Device.IOS.DB { } // imported by IDevice
namespace MobileDevice { } // imported by iPodDevice (and MobileTrans TransferItemController; outside code, no type of it is used)
namespace MediaTag { } // imported by iPodDevice (outside code; no type of it is used)
namespace WsMedia { } // imported by StorageSpaceInfos (outside code; no type of it is used)
namespace ZALRELIN.Device.Notify { } // imported by SymbianUSBConnection
namespace ZALRELIN.Common.Helpers { } // imported by AVDefine
namespace ZALRELIN.Device.Backup.Utility { } // imported by Attachment, SoundSettingManager
namespace ZALRELIN.Device.Backup.Entity { } // imported by Serialization/Serialization.cs
namespace ZALRELIN.Device.Backup.WeChat { } // imported by WeChatContactAndDocuments
namespace DORLAVIO.Multimedia { } // imported by Attachment (outside code; no type of it is used)
namespace DORLAVIO.VirtualFileSystem { } // imported by WeChatManager (outside code; no type of it is used)
namespace ZALRELIN.Utility { } // imported by AppDataItem and ADBConnectTask
namespace DORLAVIO.Zip.Multidisk { } // imported by DriverInstallerTask (outside code; no type of it is used)
namespace Syromex.Utilities { } // imported by DriverInstallTask, DriverInstallerTask, PlatformAdapter (outside code; no type of it is used there)
namespace Syromex.Collections { } // imported by DriverInstallerTask (outside code; no type of it is used)
namespace Syromex.Crypto.FileCrypto { } // imported by DriverInstallerTask (outside code; no type of it is used)
namespace ZALRELIN.Device.Android.AndroidExtendProtocal { } // imported by Android/WirelessConnection
namespace AssemblyLoader { } // imported by AppDataItemTransferTask, AppDataTransferTask, AlarmClockTransferTask and others (outside code; no type of it is used)
namespace ZALRELIN.Device.Connection.Device { } // imported by BookmarkTransferTask, RemindersTransferTask, WallpaperSettingTransfer and others
namespace ZALRELIN.Device.Utility { } // imported by BackupConnection (and others)
namespace ZALRELIN.Utilities.Hardware { } // imported by PhotoManager
namespace ZALRELIN.Device.Iphone { } // imported by MobileDeviceTransferTask
namespace ZALRELIN.Res { } // imported by MobileDeviceTransferTask
namespace ZALRELIN.Device.Transfer.Properties { } // imported by MobileDeviceTransferTask
namespace ZALRELIN.Common.Properties { } // imported by MobileDeviceTransferTask
namespace DORLAVIO.Native { } // imported by MobileDeviceTransferTask (outside code; no type of it is used)
namespace DORLAVIO.Core { } // imported by SetupAuthForm, USBDebugGuide controls, SupportCenterForm (outside code; no type of it is used)
namespace DORLAVIO.Core.Models { } // imported by SetupAuthForm (outside code; no type of it is used)
namespace DORLAVIO.Common { } // imported by DumpReport, IConnectControl, ConnectAs, BackupFileType, IAsyncLogger (outside code; no type of it is used)
namespace DORLAVIO.Security { } // imported by DumpReport, IConnectControl, ConnectAs, IAsyncLogger (outside code; no type of it is used)
namespace DORLAVIO.Drawing { } // imported by BackupFileType (outside code; no type of it is used)
namespace DORLAVIO.Globalization { } // imported by Main (outside code; no type of it is used)
namespace DORLAVIO.Encryption { } // imported by Main (outside code; no type of it is used)
namespace DORLAVIO.IO { } // imported by Main (outside code; no type of it is used)
namespace Syromex.Common.Foundation { } // imported by SuitTrialItem (outside code; no type of it is used)
namespace Syromex.Common.GUI { } // imported by PhoneTransferMainControl (outside code; no type of it is used)
namespace Syromex.CBS.SupportCenter { } // imported by FeedbackPage (outside code; no type of it is used)
namespace System.IO.VirtualFileSystem { } // imported by AMDevice
namespace ZALRELIN.Common.Async { } // imported by WaitReadyTask
namespace ZALRELIN.Common.Device.Data { } // imported by WaitReadyTask
namespace ZALRELIN.Common.Device.Data.DevicePower { } // imported by WaitReadyTask
namespace ZALRELIN.Common.Security { } // imported by MDKBackupBuildTask
namespace ZALRELIN.Common.Utilities { } // imported by CustomRestoreMbdbBuildTask
namespace ZALRELIN.Crypto { } // imported by AMDevice
namespace ZALRELIN.Data.Plist { } // imported by IOSUSBConnection
namespace ZALRELIN.Device.Content { } // imported by IOSUSBConnection
namespace ZALRELIN.Device.Data { } // imported by CustomRestoreFilter, CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.Calendar { } // imported by CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.Contacts { } // imported by CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.DeviceData { } // imported by IOSUSBConnection
namespace ZALRELIN.Device.IOS.MT.Video { } // imported by WaitReadyTask
namespace ZALRELIN.Device.IOS.Protocols.Data { } // imported by WaitReadyTask
namespace ZALRELIN.Device.Version3.Power { } // imported by WaitReadyTask
namespace ZALRELIN.Extensions { } // imported by LockdownClient
namespace ZALRELIN.IO.VFS { } // imported by MDKBackupBuildTask
namespace ZALRELIN.Networking { } // imported by LockdownClient
namespace ZALRELIN.Tasks.Data { } // imported by BackupErrorCode
namespace ZALRELIN.Virtual.Mobile { } // imported by LockdownClient
namespace ZALRELIN.VirtualFS { } // imported by MBFileRecord
namespace ZALRELIN.Common.Utility { } // imported by BaseFolder
namespace ZALRELIN.Device.Android.AppLinks { } // imported by FileManager
namespace ZALRELIN.Device.Android.BackupRestore { } // imported by FileManager
namespace ZALRELIN.Device.Android.Data { } // imported by AppItem
namespace ZALRELIN.Device.Android.Exceptions { } // imported by IQQueryTasksAndMusicManager
namespace ZALRELIN.Device.Android.Protocols.Debugging { } // imported by Attachment, SmsThread
namespace ZALRELIN.Device.Android.Protocols.Query { } // imported by SmsItem, SmsItemList, SmsThreadList (the query classes live in ZALRELIN.Device.Android.Protocols)
namespace ZALRELIN.Device.Android.Utility { } // imported by DaemonManager
namespace ZALRELIN.Device.Android.Utils { } // imported by AlarmClockManager, AppItem
namespace ZALRELIN.Device.Channel { } // imported by ADBConnectTask
namespace ZALRELIN.Device.IO { } // imported by AndroidDirectoryInfo, AndroidFileInfo2, AndroidFileInfoList, DeviceObject, FileMediaConsumer, SendAppDataItem, ThumbnailMedia
namespace ZALRELIN.Device.Interop.DBT { } // imported by USBADBConnection
namespace ZALRELIN.Device.Interop.DeviceTools { } // imported by USBADBConnection
namespace ZALRELIN.Device.Interop.MarsUsbNotification { } // imported by USBADBConnection
namespace ZALRELIN.Device.Interop.Tdi { } // imported by USBADBConnection
namespace ZALRELIN.Device.Interop2 { } // imported by USBADBConnection
namespace ZALRELIN.Device.Localization { } // imported by ADBConnectTask, VideoManager
namespace ZALRELIN.Device.Protocols { } // imported by AndroidDeviceInfo, SessionManager
namespace ZALRELIN.Device.Serialization { } // imported by AppDataItem
namespace ZALRELIN.Device.UI { } // imported by USBADBConnection
namespace ZALRELIN.FileFormats { } // imported by USBADBConnection
namespace ZALRELIN.Localization { } // imported by AndroidDeviceInfo, RingtoneList
namespace ZALRELIN.Net { } // imported by ThumbnailMedia
namespace ZALRELIN.Resource { } // imported by ADB*Task files (ADBCreateDirectoryTask, ADBInstallTask, ADBStorageInfoTask, ...)
namespace ZALRELIN.Settings { } // imported by packet files CallLog, Contact, ContactGroupResponse, File
namespace ZALRELIN.Threading { } // imported by IQQueryTasksAndMusicManager ("Threading.X" names mean types now in ZALRELIN.Tasks)
namespace ZALRELIN.Properties.Localization { } // imported by StartUpResult, WaitForDeviceTask, WirelessADBConnection
namespace ZALRELIN.Utilities.IO { } // imported by IQQueryTasksAndMusicManager
namespace ZALRELIN.Utilities.CA { } // imported by IQQueryTasksAndMusicManager
namespace ZALRELIN.Collections.Generic { } // imported by IQQueryTasksAndMusicManager
namespace ZALRELIN.Core.Conversion { } // imported by SendAppDataItem
namespace ZALRELIN.Device.Utilities.Logs { } // imported by CheckDefaultSmsTask
namespace ZALRELIN.Suite.iTunes.DeviceConnection { } // imported by VoicemailManager, WallpaperSettingManager
namespace ZALRELIN.Key { } // imported by OpenUSBDebugForm (no type of it is used)
namespace ZALRELIN.Common.Util { } // imported by RestoreListItem (no type of it is used)
namespace ZALRELIN.UI.Resource { } // imported by SetupAuthForm, SetupSleepForm (no type of it is used)
namespace ZALRELIN.UI.GA { } // imported by Transfer*ListItem files (no type of it is used)
namespace ZALRELIN.UI.Widget.UIItems { } // imported by Transfer*ListItem files, TransferAppItem (no type of it is used)
namespace ZALRELIN.Forms { } // imported by AddinProgram (no type of it is used)
namespace ZALRELIN.Addins.Routing { } // imported by Main (no type of it is used)
namespace PermissionAuthority.Util.Config { } // imported by ZalrelinConfig (outside code; no type of it is used)
namespace Utilities { } // imported by TrialInfoItem (outside code; no type of it is used)
namespace DORLAVIO.Utilities { } // imported by NavigaterControl (outside code; its BackupFileType is its own ZALRELIN.UI.Main.BackupFileType)
namespace ZALRELIN.AssemblyContext { } // alias target in AppItem ("using AssemblyContext = ZALRELIN.AssemblyContext;", not used there)
namespace ZALRELIN.Device.Android.BaseDevice { } // imported by Music, MusicCategory ("using BaseDevice;" inside namespace ZALRELIN.Device.Android)
