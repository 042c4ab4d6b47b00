/*
 * Implements the Transface delegate callbacks by forwarding UI requests, such as starting,
 * stopping or swapping a transfer, reconnecting devices, changing restore mode and iCloud backup
 * actions, to the MainController given at construction. Registration, trial and product-URL
 * requests go to the shared AppDelegate instead. Business-limit queries read the stored email and
 * AppConfig values directly. The class holds no transfer state of its own, and IsRegistered
 * reports 1 only after a register manager has been supplied through RegisterManager.
 */
using System;
using MobileTrans.UI;
using ZALRELIN.Configuration.MT;
using MonoMac.Foundation;
using ZALRELIN.Helper;
using Product.Registration.Manager;
using static ZALRELIN.Configuration.MT.ZalrelinConfig;
using MonoMac.AppKit;

using MonoMac.CoreGraphics;

namespace MobileTrans
{
	public class MobileTransController:TransfaceDelegate
	{
		/// <summary>
		/// Target of nearly every forwarded call; assigned only in the constructor, though only
		/// some methods check it for null before use.
		/// </summary>
		private MainController mainCtrl;
		/// <summary>
		/// Set only through the write-only RegisterManager property; while it stays null,
		/// IsRegistered reports 0.
		/// </summary>
		private IMRegisterMgr registerManager;
		public MobileTransController (MainController controller)
		{
			mainCtrl = controller;
		}

		#region TransfaceDelegate implementation
		public override void setClearDestination (bool bClear)
		{
			if (mainCtrl != null) {
					mainCtrl.SetClearDestination (bClear);
			}
		}

		public override void CancelTransfer ()
		{
			mainCtrl.StopTransfer ();
		}
		
		public override void RandomReplaceMobile ()
		{
			mainCtrl.lbMorethanTwoPhone_DoubleClick (null, EventArgs.Empty);
		}

		public override void ReadSupportedList ()
		{
			// Does nothing until the app delegate has a registerController; the URL comes from its
			// SupportDeviceListURL key.
			AppDelegate app = (AppDelegate)NSApplication.SharedApplication.Delegate;
			if (app.registerController != null) {
				string url =app.registerController.objectForKey("SupportDeviceListURL");
				 app.OpenProductURL (url);                               
			}
		}

		public override void StartTransfer ()
		{
			AppDelegate app = (AppDelegate)NSApplication.SharedApplication.Delegate;
			// The flag is set before the copy handler is invoked, so anything reading it during
			// that call already sees true.
			app.IsCopyBtnClicked = true;
			mainCtrl.btnCopy_Click (this, EventArgs.Empty);
		}

		public override void SwapSourceAndDestination ()
		{
			mainCtrl.btnExchange_Click(this, EventArgs.Empty);
		}

		public override void SetContentTransfering (TransferContent nContent, bool bTransfer)
		{
			if (mainCtrl != null) {
				mainCtrl.SetTransContentEnabled (nContent, bTransfer);
			}
		}
		
		public override void RetryConnectDevice (MobileIdentifier nMobileID)
		{
			// Only Source reconnects the source; any other identifier reconnects the destination.
			if (nMobileID == MobileIdentifier.Source) {
				mainCtrl.ReConnectDevice (DeviceTypes.Source);
			} else {
				mainCtrl.ReConnectDevice (DeviceTypes.Destination);
			}
		}

		public override void StopConnectDevice (MobileIdentifier nMobileID)
		{
			// The test is reversed here: only Destination cancels the destination, and any other
			// identifier cancels the source.
			if (nMobileID == MobileIdentifier.Destination) { 
				
				mainCtrl.CancelConnectDevice (DeviceTypes.Destination); 
			} else {
				mainCtrl.CancelConnectDevice (DeviceTypes.Source);
			}
		}

		public override MobileSystemType GetDeviceType (MobileIdentifier nMobileID)
		{
			return mainCtrl.GetDeviceType (nMobileID);
		}

		public override void TrialRegist ()
		{
			AppDelegate app = (AppDelegate)NSApplication.SharedApplication.Delegate;
			app.ProcessTrialRegistWndSheet ();
		}

		public override void ShowRegisteSheet ()
		{
			AppDelegate app = (AppDelegate)NSApplication.SharedApplication.Delegate;
			app.showReegisterSheet ();
		}

		public override void EnterTransferPage (TransMode modeType, RestoreMode restoreType)
		{
			// TransMode.None leaves the transfer page instead; otherwise the restore mode is set
			// before the work mode changes.
			if (modeType != TransMode.None) {
				mainCtrl.setRestoreMode (restoreType);
				mainCtrl.ChangeWorkMode (modeType);
			} else {
				mainCtrl.ExitTranferPage ();
			}
		}

		public override void ExitTranferPage ()
		{
			mainCtrl.ExitTranferPage ();
		}

		public override void ChangeRestoreMode (RestoreMode restoreType)
		{
			mainCtrl.ChangeRestoreMode (restoreType);
		}

		public override NSArray GetDevices ()
		{
			return mainCtrl.getOtherDevice ();
		}

		public override void ChangeConnectDevice (NSDictionary deviceInfo, MobileIdentifier nMobileID)
		{
			mainCtrl.DeviceSelectChanged (deviceInfo, nMobileID);
		}

		public override void ChangeSelectRestore (NSDictionary restoreInfo)
		{
			mainCtrl.ChangeSelectRestore (restoreInfo);
		}

		public override void AddBlackBerryBackupSearchPath (NSString searchPath)
		{
			mainCtrl.AddBlackBerryBackupSearchPath (searchPath);
		}

		public override void DeleteBackupFile (NSDictionary deleteFile)
		{
			mainCtrl.DeleteBackupFile(deleteFile);
		}

		public override void ChangeiTunesMusicSelects (NSArray selects)
		{
			mainCtrl.ChangeiTunesMusicSelects(selects);
		}

		public override void prepareSEWipeData (int nTaskID)
		{
			// The task ID is passed to the prepare handler as an extra argument after the usual
			// sender and event args.
			mainCtrl.btnWipeData_prepare(this, EventArgs.Empty, nTaskID);
		}
		
		public override void startSEWipeData ()
		{
			mainCtrl.btnWipeData_start(this, EventArgs.Empty);
		}

		public override void stopSEWipeData ()
		{
			mainCtrl.btnWipeData_stop(this, EventArgs.Empty);
		}
		#endregion

		public IMRegisterMgr RegisterManager {
			set {
				registerManager = value;
			}
		}

		public override int IsRegistered ()
		{
			if (registerManager != null) {
				// Turns the manager's bool into 1 or 0 for the caller; with no manager set the
				// answer is 0.
				return registerManager.IsRegistered () == false ? 0 : 1;
			}
		
			return 0;
		}

		public override int getIsDeviceLimit ()
		{
			return mainCtrl.getDeviceLimit();
		}

		public override void ChangeoneDriveBackup (NSString strToken)
		{
			if (mainCtrl != null) {
				mainCtrl.ChangeOneDriveBackup(strToken);
			}
		}

		public override void ClickShowAgainButton ()
		{
			mainCtrl.androidUSBDebugShowAgain();
		}
		
		public override void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey) {
			mainCtrl.SendBlackBerry10KeyWithAccount(account, password, orSecrectKey);
		}

		
		public override void CancelBB10BackupDecrypt() {
			mainCtrl.CancelBB10BackupDecrypt();
		}
		
		public override void RebootiOSdevice() {
			mainCtrl.RebootiOSdevice();
		}
		
		public override void ForceReloadDevice() {
			mainCtrl.ForceReloadDevice();
		}

		#region Object-C to .net

		public override void ICloudLogin(NSString AppleID, NSString password)
		{
			// These iCloud forwarders do nothing when mainCtrl is null; those returning a value
			// give null, or false for checkLocaliCloudPackage.
			if (mainCtrl != null) {
				mainCtrl.ICloudLogin(AppleID, password);
			}
		}

		public override void iCloudSignOut()
		{
			if (mainCtrl != null) {
				mainCtrl.iCloudSignOut();
			}
		}

		public override void iCloudBackupDownload(NSDictionary backupfileinfo)
		{
			if (mainCtrl != null) {
				mainCtrl.iCloudBackupDownload(backupfileinfo);
			}
		}

		public override void canceliCloudDownload(NSDictionary backupfileinfo)
		{
			if (mainCtrl != null) {
				mainCtrl.canceliCloudDownload(backupfileinfo);
			} 
		}

		public override void deleteiCloudBackup(NSDictionary backupfileinfo)
		{
			if (mainCtrl != null) {
				mainCtrl.deleteiCloudBackup(backupfileinfo);
			}
		}

		public override void decryptBackupFile(NSDictionary backupfileinfo)
		{
			if( mainCtrl != null ) {
				mainCtrl.decryptBackupFile(backupfileinfo);
			}
		}

		public override void selectiCloudBackup(NSDictionary backupfileinfo)
		{
			if (mainCtrl != null) {
				mainCtrl.selectiCloudBackup(backupfileinfo);
			}
		}
		
		public override NSArray perDownloadedICloudBackupInfos()
		{
			if (mainCtrl != null) {
				return mainCtrl.perDownloadedICloudBackupInfos();
			}
			return null;
		}

		public override bool checkLocaliCloudPackage()
		{
			return (mainCtrl != null && mainCtrl.checkLocaliCloudPackage());
		}

		public override void ParseiCloudBackupInfo()
		{
			if( mainCtrl != null) {
				mainCtrl.ParseiCloudBackupInfo();
			}
		}

		public override NSString getBackupDirPath()
		{
			if (mainCtrl != null) {
				return mainCtrl.getBackupDirPath();
			}
			return null;
		}

		public override NSArray usedDevieInfo()
		{
			if( mainCtrl != null) {
				return mainCtrl.usedDevieInfo();
			}
			return null;
		}

		public override NSString usedEmail()
		{
			// A missing or empty stored email yields null, so the caller never receives an empty
			// NSString.
			String emailStr = LimitCommonUtil.GetBusinessEmailFromRegedit();
			if( !string.IsNullOrEmpty(emailStr))
			{
				return  new NSString(emailStr);
			}
			return null;
		}

		public override int limitCount()
		{
			// The configured count is parsed as an int, e.g. "3" gives 3; null or empty falls back
			// to 5. Int32.Parse throws on non-numeric text or values outside the int range.
			string limitCount = AppConfig.System.BusinesslimitDeviceNum;
			if( !string.IsNullOrEmpty(limitCount)) {
				return Int32.Parse(limitCount);
			}
			return 5;
		}
		
		public override void cleanLimitDevices()
		{
			// Clears the stored limited-device info by setting it to null.
			AppConfig.System.limitDeviceInfo = null;
		}

		#endregion
	}
}
