// Namespaces that files import but that hold no types the program uses; declared here so the
// using directives compile. One line per namespace.

namespace ElvoVex.Device { } // imported by 017's ZALRELIN/Device/Backup base classes (another version's name)
namespace ElvoVex.Interface.Device.IO { } // imported by 017's ZALRELIN/Device/Backup base classes
namespace ZALRELIN.Connection { } // imported by 23 of 017's database readers
namespace ZALRELIN.Device.Functional { } // imported by 017's ContactDB
namespace ZALRELIN.ExtensionMethods { } // imported by 017's IVoicemailDB
namespace ZALRELIN.Tasks { } // imported by 017's SMSDB6, NotesDB9 (and 006, 010, 011, 014, 018)
namespace ZALRELIN.Multimedia { } // imported by 017's CallLogDB7
namespace ZALRELIN.Conversion { } // imported by 017's PhotoDB5
namespace VFSLib { } // imported by 017's Whatsapp (outside code; no type of it is used)
namespace ZALRELIN.Utilities { } // imported by 013's SMSManager, PIMItem, Movie (and 001, 007, 010, 014, 018, 020)
namespace ZALRELIN.Common.Compare { } // imported by 013's FileInfo
namespace ZALRELIN.Device.Symbian.Connection { } // imported by 013's SMSManager
namespace ZALRELIN.Device.Symbian.Connection.Universal { } // imported by 013's SMSManager
namespace ZALRELIN.Device.Symbian.S60 { } // imported by 013's SMSManager
namespace ZALRELIN.Device.Symbian.RegisteryDevice { } // imported by 013's SMSManager
namespace MELVAVEL.ForSymbian { } // imported by 013's ContactList (outside code; no type of it is used)
namespace MELVAVEL.ForSymbian.PBDataTypeDeclaration { } // imported by 013's ContactList, ContactManager, ContactSupportType (outside code; no type of it is used)
namespace MELVAVEL.ForSymbian.DMCodecCommon { } // imported by 013's ContactList (outside code; no type of it is used)
namespace ZALRELIN.Utilities { } // imported by 007's MTP and Mac interop files
namespace ZALRELIN.Utilities.Interop { } // imported by 007's WM_DeviceMapping
namespace ZALRELIN.IO { } // imported by 007's WM_DeviceMapping
namespace ZALRELIN.Device.Platform { } // imported by 007's MTP files
namespace ZALRELIN.Device.Info { } // imported by 007's MtpDevice, MtpDeviceHelper
namespace ZALRELIN.Device.Helper { } // imported by 007's libmtp
namespace ZALRELIN.Device.VirtualFS { } // imported by 006's Android/WirelessConnection
namespace ZALRELIN.Common.VFS { } // imported by 006's IDeviceConnectionInner
namespace ZALRELIN.Common.DeviceHelper { } // imported by 006's PreferredDriverLocation
namespace CoreFoundation { } // imported by 007's USBHardware, libmtp (another version's name of 008's wrappers)
namespace MediaTagLib { } // imported by 007's LibMtpApi (outside code; no type of it is used)
namespace VirtualFS { } // imported by 007's PlatformAdapter (outside code; no type of it is used)
namespace VFS { } // imported by 006's IDeviceConnectionInner (outside code; no type of it is used)
namespace ZALRELIN.Design { } // imported by 004's Playlist, PlaylistItem, IOSMovieManager
namespace ZALRELIN.Media { } // imported by 004's MediaManage, PlayableMediaList (and 020's WeChatManager)
namespace ZALRELIN.Device.IOS.MobileDevice { } // imported by 004's CamDBHelper, Sorter, iPodPlayListInfo
namespace ZALRELIN.Device.IOS.DB { } // imported by 004's IDevice
namespace MobileDevice { } // imported by 004's iPodDevice (and 014's MobileTrans TransferItemController; outside code, no type of it is used)
namespace MediaTag { } // imported by 004's iPodDevice (outside code; no type of it is used)
namespace WsMedia { } // imported by 004's StorageSpaceInfos (outside code; no type of it is used)
namespace ZALRELIN.Device.Notify { } // imported by 012's SymbianUSBConnection
namespace ZALRELIN.Common.Helpers { } // imported by 009's AVDefine
namespace ZALRELIN.Device.Backup.Utility { } // imported by 020's Attachment, SoundSettingManager
namespace ZALRELIN.Device.Backup.Entity { } // imported by 020's Serialization/Serialization.cs
namespace ZALRELIN.Device.Backup.WeChat { } // imported by 020's WeChatContactAndDocuments
namespace DORLAVIO.Multimedia { } // imported by 020's Attachment (outside code; no type of it is used)
namespace DORLAVIO.VirtualFileSystem { } // imported by 020's WeChatManager (outside code; no type of it is used)
namespace ZALRELIN.Utility { } // imported by 020's AppDataItem and 018's ADBConnectTask
namespace DORLAVIO.Zip.Multidisk { } // imported by 006's DriverInstallerTask (outside code; no type of it is used)
namespace Syromex.Utilities { } // imported by 006's DriverInstallTask, DriverInstallerTask, 007's PlatformAdapter (outside code; no type of it is used there)
namespace Syromex.Collections { } // imported by 006's DriverInstallerTask (outside code; no type of it is used)
namespace Syromex.Crypto.FileCrypto { } // imported by 006's DriverInstallerTask (outside code; no type of it is used)
namespace ZALRELIN.Device.Android.AndroidExtendProtocal { } // imported by 006's Android/WirelessConnection
namespace AssemblyLoader { } // imported by 016's AppDataItemTransferTask, AppDataTransferTask, AlarmClockTransferTask and others (outside code; no type of it is used)
namespace ZALRELIN.Device.Connection.Device { } // imported by 016's BookmarkTransferTask, RemindersTransferTask, WallpaperSettingTransfer and others
namespace ZALRELIN.Device.Utility { } // imported by 001's BackupConnection (and 018)
namespace ZALRELIN.Utilities.Hardware { } // imported by 001's PhotoManager
namespace ZALRELIN.Device.Iphone { } // imported by 016's MobileDeviceTransferTask
namespace ZALRELIN.Res { } // imported by 016's MobileDeviceTransferTask
namespace ZALRELIN.Device.Transfer.Properties { } // imported by 016's MobileDeviceTransferTask
namespace ZALRELIN.Common.Properties { } // imported by 016's MobileDeviceTransferTask
namespace DORLAVIO.Native { } // imported by 016's MobileDeviceTransferTask (outside code; no type of it is used)
namespace DORLAVIO.Core { } // imported by 014's SetupAuthForm, USBDebugGuide controls, SupportCenterForm (outside code; no type of it is used)
namespace DORLAVIO.Core.Models { } // imported by 014's SetupAuthForm (outside code; no type of it is used)
namespace DORLAVIO.Common { } // imported by 014's DumpReport, IConnectControl, ConnectAs, BackupFileType, IAsyncLogger (outside code; no type of it is used)
namespace DORLAVIO.Security { } // imported by 014's DumpReport, IConnectControl, ConnectAs, IAsyncLogger (outside code; no type of it is used)
namespace DORLAVIO.Drawing { } // imported by 014's BackupFileType (outside code; no type of it is used)
namespace DORLAVIO.Globalization { } // imported by 014's Main (outside code; no type of it is used)
namespace DORLAVIO.Encryption { } // imported by 014's Main (outside code; no type of it is used)
namespace DORLAVIO.IO { } // imported by 014's Main (outside code; no type of it is used)
namespace Syromex.Common.Foundation { } // imported by 014's SuitTrialItem (outside code; no type of it is used)
namespace Syromex.Common.GUI { } // imported by 014's PhoneTransferMainControl (outside code; no type of it is used)
namespace Syromex.CBS.SupportCenter { } // imported by 014's FeedbackPage (outside code; no type of it is used)
namespace System.IO.VirtualFileSystem { } // imported by 010's AMDevice
namespace ZALRELIN.Common.Async { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Common.Device.Data { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Common.Device.Data.DevicePower { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Common.Security { } // imported by 010's MDKBackupBuildTask
namespace ZALRELIN.Common.Utilities { } // imported by 010's CustomRestoreMbdbBuildTask
namespace ZALRELIN.Crypto { } // imported by 010's AMDevice
namespace ZALRELIN.Data.Plist { } // imported by 010's IOSUSBConnection
namespace ZALRELIN.Device.Content { } // imported by 010's IOSUSBConnection
namespace ZALRELIN.Device.Data { } // imported by 010's CustomRestoreFilter, CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.Calendar { } // imported by 010's CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.Contacts { } // imported by 010's CustomRestoreMbdbBuildTask
namespace ZALRELIN.Device.IOS.DeviceData { } // imported by 010's IOSUSBConnection
namespace ZALRELIN.Device.IOS.MT.Video { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Device.IOS.Protocols.Data { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Device.Version3.Power { } // imported by 010's WaitReadyTask
namespace ZALRELIN.Extensions { } // imported by 010's LockdownClient
namespace ZALRELIN.IO.VFS { } // imported by 010's MDKBackupBuildTask
namespace ZALRELIN.Networking { } // imported by 010's LockdownClient
namespace ZALRELIN.Tasks.Data { } // imported by 010's BackupErrorCode
namespace ZALRELIN.Virtual.Mobile { } // imported by 010's LockdownClient
namespace ZALRELIN.VirtualFS { } // imported by 010's MBFileRecord
namespace ZALRELIN.Common.Utility { } // imported by 018's BaseFolder
namespace ZALRELIN.Device.Android.AppLinks { } // imported by 018's FileManager
namespace ZALRELIN.Device.Android.BackupRestore { } // imported by 018's FileManager
namespace ZALRELIN.Device.Android.Data { } // imported by 018's AppItem
namespace ZALRELIN.Device.Android.Exceptions { } // imported by 018's IQQueryTasksAndMusicManager
namespace ZALRELIN.Device.Android.Protocols.Debugging { } // imported by 018's Attachment, SmsThread
namespace ZALRELIN.Device.Android.Protocols.Query { } // imported by 018's SmsItem, SmsItemList, SmsThreadList (the query classes live in ZALRELIN.Device.Android.Protocols)
namespace ZALRELIN.Device.Android.Utility { } // imported by 018's DaemonManager
namespace ZALRELIN.Device.Android.Utils { } // imported by 018's AlarmClockManager, AppItem
namespace ZALRELIN.Device.Channel { } // imported by 018's ADBConnectTask
namespace ZALRELIN.Device.IO { } // imported by 018's AndroidDirectoryInfo, AndroidFileInfo2, AndroidFileInfoList, DeviceObject, FileMediaConsumer, SendAppDataItem, ThumbnailMedia
namespace ZALRELIN.Device.Interop.DBT { } // imported by 011's USBADBConnection
namespace ZALRELIN.Device.Interop.DeviceTools { } // imported by 011's USBADBConnection
namespace ZALRELIN.Device.Interop.MarsUsbNotification { } // imported by 011's USBADBConnection
namespace ZALRELIN.Device.Interop.Tdi { } // imported by 011's USBADBConnection
namespace ZALRELIN.Device.Interop2 { } // imported by 011's USBADBConnection
namespace ZALRELIN.Device.Localization { } // imported by 018's ADBConnectTask, VideoManager
namespace ZALRELIN.Device.Protocols { } // imported by 018's AndroidDeviceInfo, SessionManager
namespace ZALRELIN.Device.Serialization { } // imported by 018's AppDataItem
namespace ZALRELIN.Device.UI { } // imported by 011's USBADBConnection
namespace ZALRELIN.FileFormats { } // imported by 011's USBADBConnection
namespace ZALRELIN.Localization { } // imported by 018's AndroidDeviceInfo, RingtoneList
namespace ZALRELIN.Net { } // imported by 018's ThumbnailMedia
namespace ZALRELIN.Resource { } // imported by 011's ADB*Task files (ADBCreateDirectoryTask, ADBInstallTask, ADBStorageInfoTask, ...)
namespace ZALRELIN.Settings { } // imported by 018's packet files CallLog, Contact, ContactGroupResponse, File
namespace ZALRELIN.Threading { } // imported by 018's IQQueryTasksAndMusicManager (016's "Threading.X" names mean types now in ZALRELIN.Tasks)
namespace ZALRELIN.Properties.Localization { } // imported by 011's StartUpResult, WaitForDeviceTask, WirelessADBConnection
namespace ZALRELIN.Utilities.IO { } // imported by 018's IQQueryTasksAndMusicManager
namespace ZALRELIN.Utilities.CA { } // imported by 018's IQQueryTasksAndMusicManager
namespace ZALRELIN.Collections.Generic { } // imported by 018's IQQueryTasksAndMusicManager
namespace ZALRELIN.Core.Conversion { } // imported by 018's SendAppDataItem
namespace ZALRELIN.Device.Utilities.Logs { } // imported by 018's CheckDefaultSmsTask
namespace ZALRELIN.Suite.iTunes.DeviceConnection { } // imported by 018's VoicemailManager, WallpaperSettingManager
namespace ZALRELIN.Key { } // imported by 014's OpenUSBDebugForm (no type of it is used)
namespace ZALRELIN.Common.Util { } // imported by 014's RestoreListItem (no type of it is used)
namespace ZALRELIN.UI.Resource { } // imported by 014's SetupAuthForm, SetupSleepForm (no type of it is used)
namespace ZALRELIN.UI.GA { } // imported by 014's Transfer*ListItem files (no type of it is used)
namespace ZALRELIN.UI.Widget.UIItems { } // imported by 014's Transfer*ListItem files, TransferAppItem (no type of it is used)
namespace ZALRELIN.Forms { } // imported by 014's AddinProgram (no type of it is used)
namespace ZALRELIN.Addins.Routing { } // imported by 014's Main (no type of it is used)
namespace PermissionAuthority.Util.Config { } // imported by 014's ZalrelinConfig (outside code; no type of it is used)
namespace Utilities { } // imported by 014's TrialInfoItem (outside code; no type of it is used)
namespace DORLAVIO.Utilities { } // imported by 014's NavigaterControl (outside code; its BackupFileType is 014's own ZALRELIN.UI.Main.BackupFileType)
namespace ZALRELIN.AssemblyContext { } // alias target in 018's AppItem ("using AssemblyContext = ZALRELIN.AssemblyContext;", not used there)
namespace ZALRELIN.Device.Android.BaseDevice { } // imported by 018's Music, MusicCategory ("using BaseDevice;" inside namespace ZALRELIN.Device.Android)
