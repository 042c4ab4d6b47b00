// Stand-in for the native transfer screen's delegate protocols (TransfaceDelegate and
// TransfaceDataCollectDelegate): what the screen asks of the program when the user acts on it.
using MonoMac.Foundation;

namespace MobileTrans.UI
{
	public abstract class TransfaceDelegate : NSObject
	{
		// Work mode and page
		public abstract void EnterTransferPage(TransMode modeType, RestoreMode restoreType);
		public abstract void ExitTranferPage();
		public abstract void ChangeRestoreMode(RestoreMode restoreType);

		// Phones
		public abstract NSArray GetDevices();
		public abstract void ChangeConnectDevice(NSDictionary deviceInfo, MobileIdentifier nMobileID);
		public abstract MobileSystemType GetDeviceType(MobileIdentifier nMobileID);
		public abstract void RetryConnectDevice(MobileIdentifier nMobileID);
		public abstract void StopConnectDevice(MobileIdentifier nMobileID);
		public abstract void RandomReplaceMobile();
		public abstract void SwapSourceAndDestination();
		public abstract void ClickShowAgainButton();
		public abstract void RebootiOSdevice();
		public abstract void ForceReloadDevice();
		public abstract void ReadSupportedList();

		// Content and transfer
		public abstract void SetContentTransfering(TransferContent nContent, bool bTransfer);
		public abstract void setClearDestination(bool bClear);
		public abstract void StartTransfer();
		public abstract void CancelTransfer();

		// Restore sources
		public abstract void ChangeSelectRestore(NSDictionary restoreInfo);
		public abstract void AddBlackBerryBackupSearchPath(NSString searchPath);
		public abstract void DeleteBackupFile(NSDictionary deleteFile);
		public abstract void ChangeiTunesMusicSelects(NSArray selects);
		public abstract void ChangeoneDriveBackup(NSString strToken);
		public abstract void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey);
		public abstract void CancelBB10BackupDecrypt();
		public abstract NSString getBackupDirPath();

		// iCloud
		public abstract void ICloudLogin(NSString AppleID, NSString password);
		public abstract void iCloudSignOut();
		public abstract void iCloudBackupDownload(NSDictionary backupfileinfo);
		public abstract void canceliCloudDownload(NSDictionary backupfileinfo);
		public abstract void deleteiCloudBackup(NSDictionary backupfileinfo);
		public abstract void decryptBackupFile(NSDictionary backupfileinfo);
		public abstract void selectiCloudBackup(NSDictionary backupfileinfo);
		public abstract NSArray perDownloadedICloudBackupInfos();
		public abstract bool checkLocaliCloudPackage();
		public abstract void ParseiCloudBackupInfo();

		// Erase
		public abstract void prepareSEWipeData(int nTaskID);
		public abstract void startSEWipeData();
		public abstract void stopSEWipeData();

		// Licence
		public abstract int IsRegistered();
		public abstract void TrialRegist();
		public abstract void ShowRegisteSheet();
		public abstract int getIsDeviceLimit();
		public abstract NSArray usedDevieInfo();
		public abstract NSString usedEmail();
		public abstract int limitCount();
		public abstract void cleanLimitDevices();
	}

	public abstract class TransfaceDataCollectDelegate : NSObject
	{
		public abstract void CollectData(string target, string key, DataCollectType type);
		public abstract FunctionOrderFrontPlace RegisterOrderFrontPlace();
		public abstract FunctionOrderFrontPlace BuyOrderFrontPlace();
	}
}
