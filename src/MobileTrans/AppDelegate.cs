/*
 * Application delegate for the desktop app, driving launch and shutdown. At launch it deletes or
 * empties leftover cache folders, loads the configuration, localizes and retitles the main menu,
 * starts the trace log, builds the UI and registration objects, and shows the connect window. At
 * termination it clears the caches again, restores power saving and stops the helper. The launch
 * order matters: initConfig sets the static Config that InitLog reads, and SetupUserInterface
 * creates the controllers that SetupRegistration and the window calls use. Menu actions are routed
 * to transUI, registerController or Info.plist URLs, and most of them return quietly while their
 * target is still null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using MonoMac.AppKit;
using MonoMac.CoreAnimation;
using MonoMac.CoreFoundation;
using MonoMac.CoreGraphics;
using MonoMac.CoreImage;
using MonoMac.CoreLocation;
using MonoMac.CoreText;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AudioUnit;
using MonoMac.AudioToolbox;
using MonoMac.CoreMedia;
using MonoMac.AVFoundation;
using MonoMac.CoreMidi;
using MonoMac.Security;
using MonoMac.PreferencePanes;
using MonoMac.InstantMessage;
using MonoMac.Quartz;
using MonoMac.QTKit;
using MonoMac.QuartzComposer;

using System.Text;

using Product.Registration.Manager;
using Product.Sparkle;
using MobileTrans.UI;
using Syromex.Forms;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;
using Syromex.CBS;

using Product.Helper;
using Product.Registration;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;


namespace MobileTrans
{
	/// <summary>
	/// Registered with the Objective-C runtime under this name, so the runtime can find the class
	/// and reach its exported selectors.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Created in SetupRegistration and replaced by ResetupRegistration. It is null before
		/// that, which is why RegEmmail and _VerifyInItOwnThread test it.
		/// </summary>
		IMRegisterMgr registerManager;
		/// <summary>
		/// Created once in SetupRegistration. Its Delegate is repointed whenever registerManager is
		/// replaced.
		/// </summary>
		public RegisterCtl registerController;
		/// <summary>
		/// Drives the Check Update menu item; clickCheckUpdateMenuItem does nothing while this is
		/// null.
		/// </summary>
		SUUpdater updater;
		/// <summary>
		/// Performs the registration check and local email reset; WillTerminate stops it only when
		/// it is non-null.
		/// </summary>
		WSHPHelper helper;

		/// <summary>
		/// Created in SetupUserInterface; the auth queries and menu actions test it for null
		/// because they can be reached before that.
		/// </summary>
		Transface transUI;
		MobileTransController transController;
		MobileTransDataCollect collector;
		/// <summary>
		/// Static, set by initConfig and mirrored into ZalrelinConfig.AppConfig; InitLog reads its
		/// Logger flags, so initConfig must run first.
		/// </summary>
		public static ZalrelinConfig Config;

		MainController mainCtrl;
		/// <summary>
		/// Guards the one-time mainCtrl.InitializeComponent call, which either FinishedLaunching or
		/// a closing registration window can trigger first.
		/// </summary>
		bool hasIntializeMainController;

		/// <summary>
		/// Static so ApplicationShouldTerminateAfterLastWindowClosed can detach the file listener
		/// that InitLog attached.
		/// </summary>
		static TextWriterTraceListener traceLister;
		public AppDelegate ()
		{
		}

		/// <summary>
		/// Runs before FinishedLaunching, so the single-instance check comes ahead of any cache
		/// cleanup or config work.
		/// </summary>
		public override void WillFinishLaunching(NSNotification notification)
		{
			TransUtils.RunOneInstance ();
		}

		public override void FinishedLaunching (NSObject notification)
		{	
			// The time-zone converter and URL coder are installed before every other launch step,
			// so later code in this method can already rely on them.
			ZALRELIN.Common.TimeZoneConvert.InitializeConverter( new OCTimeZoneConverter());
			ZALRELIN.Common.CocoaBag.InitializeURLCoder( new OCURLCoder());
			
			
			String strAppDataPath = ZALRELIN.Configuration.BaseConfig.MyAppDataPath;
			// Cache folders are removed at launch as well as in WillTerminate, so leftovers from a
			// run that never reached WillTerminate are cleared too.
			CleanupCacheFolder(Path.Combine(strAppDataPath, "ConverterTemp"));
			CleanupCacheFolder(Path.Combine(strAppDataPath, "TransferCache"));
			
			
			// The backup temp folder is first emptied through rsync. Only when that returns false
			// (nonzero exit or exception) is it deleted outright. A missing folder, or one without
			// subfolders, counts as success, so nothing more happens.
			if(!CleanupCacheFolderByApp(strAppDataPath))
			{
				CleanupCacheFolder (Path.Combine (strAppDataPath, "MT_Backup_Temp"));
			}
						
			// Same empty-first, delete-on-failure pattern, applied to a folder under the system
			// temp path.
			if(!FastCleanupFolder(Path.Combine(Path.GetTempPath(), "Syromex MobileTrans"), "iCloudBackup"))
			{
				CleanupCacheFolder(Path.Combine(Path.GetTempPath(), "Syromex MobileTrans/iCloudBackup"));
			}
			
			// Must precede InitLog and anything that reads ZalrelinConfig.AppConfig.
			initConfig();
			hasIntializeMainController = false;

			// Localization runs first; CustomizeMainMenu then overwrites the Hide, Quit and
			// application menu titles with strings that include the app name.
			localizeMenu(NSApplication.SharedApplication.MainMenu);
			CustomizeMainMenu();

			TunesUtils.CloseiTunesAutoSync ();
			initUserDefaults();
			InitLog();
			// SetupUserInterface must come before SetupRegistration, which assigns
			// transController.RegisterManager, and before the ConnectWindow calls below.
			SetupUserInterface();
			SetupRegistration();

			transUI.ConnectWindow.Center();
			transUI.ConnectWindow.MakeKeyAndOrderFront(this);
			
			// The connect window is handed to the register controller after it has been centered
			// and shown.
			registerController.FirstWindow = transUI.ConnectWindow;
			
			// 程序启动的时候打开日志收集程序

			Product.Helper.CheckUp.runCrashReporter ();

			// Without authorization, the buy and register places are reset to Unknown. Closing
			// either registration window then finishes main controller setup through
			// RegisterWindowWillClose.
			if( !IsAuth())
			{
				SetRegisterPlace(FunctionOrderFrontPlace.Unknown);
				SetBuyPlace(FunctionOrderFrontPlace.Unknown);

				registerController.RegWnd.WillClose +=new EventHandler(RegisterWindowWillClose);
				registerController.LaunchWnd.WillClose +=new EventHandler(RegisterWindowWillClose);
			}

			// Skipped if a window-close handler already did it; IniatializeMaincontrol also checks
			// the flag itself, so a double call is harmless.
			if (!hasIntializeMainController)
			{
				IniatializeMaincontrol();
			}

			// Cleared so that later menu order and register actions record In_Menu until something
			// sets this to true.
			IsCopyBtnClicked = false;
			transController.EnterTransferPage(MobileTrans.UI.TransMode.Unknown , RestoreMode.Unknown );
		}
		/// <summary>
		/// Reports false before transUI exists rather than throwing.
		/// </summary>
		public bool IsAuth()
		{
			if (transUI != null)
				return transUI.isAuth();
			return false;
		}
		/// <summary>
		/// Returns 0 while transUI is null; authWithDeviceID follows the same rule.
		/// </summary>
		public int authStatusDevice(NSString deviceID)
		{
			if (transUI != null)
				return transUI.authStatus(deviceID);
			return 0;
		}
		public int authWithDeviceID(NSString deviceID )
		{
			if (transUI != null)
				return transUI.authWithDeviceid(deviceID );
			return 0;
		}
		/// <summary>
		/// Returns null until SetupRegistration has created the manager.
		/// </summary>
		public string RegEmmail ()
		{
			if (registerManager != null)
				return registerManager.RegEmail();
			return null;
		}

		/// <summary>
		/// Attached to both registration windows only when the app is unauthorized. It completes
		/// main controller setup if launch has not done so and clears IsForlaunch.
		/// </summary>
		public void RegisterWindowWillClose(object sender, EventArgs e)
		{
			if (!hasIntializeMainController)
			{
				IniatializeMaincontrol();
			}
			registerController.IsForlaunch = false;
		}
		
		public void RegistrationDidChanged (NSNotification notification)
		{
			
		}
		
		/// <summary>
		/// Decides whether the order and register menu actions record CopyBtn or In_Menu as the
		/// place.
		/// </summary>
		public bool IsCopyBtnClicked { get; set; }
		void VerifyRegistration(CBSRegCheckType nType)
		{
			this.PerformSelector (new Selector("_VerifyInItOwnThread:"), transUI.RegistVerifyThread(), new NSNumber(((int)nType)), false);
		}

		/// <summary>
		/// Exported selector run through PerformSelector. It reads PID and CFBundleVersion from
		/// Info.plist, picks an email, then calls helper.RegCheck with a fixed "en_us" locale.
		/// </summary>
		[Export("_VerifyInItOwnThread:")]
		void _VerifyInItOwnThread(NSNumber type)
		{
			// The check type arrives boxed as NSNumber because PerformSelector passes a single
			// object argument; here it is converted back to the enum.
			CBSRegCheckType nType = (CBSRegCheckType)((NSNumber)type).IntValue;
			String pid = MonoMac.Foundation.NSBundle.MainBundle.ObjectForInfoDictionary ("PID").ToString ();
			String ver = MonoMac.Foundation.NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString ();
			String regEmail = null;
			if (registerManager != null) 
			{
				// The manager's email is used when it reports registered, or when it holds both an
				// email and a serial number.
				if (registerManager.IsRegistered() || (registerManager.RegEmail() != null && registerManager.RegSN()!=null))
				{
					regEmail = registerManager.RegEmail();					
				}
			}
			// Fallback to the stored RegEmail default, kept only while a non-empty RegInfo blob is
			// also stored; otherwise the email is discarded.
			if (regEmail == null) {
				regEmail = NSUserDefaults.StandardUserDefaults.StringForKey("RegEmail"); 
				
				var regInfoData = NSUserDefaults.StandardUserDefaults.DataForKey("RegInfo"); 
				if (regInfoData == null || regInfoData.Length == 0) {
					regEmail = null;
				}
			}
			
			// Null becomes an empty string, so RegCheck always receives a non-null email.
			if (regEmail == null)
				regEmail = string.Empty;

			helper.RegCheck (pid, ver, regEmail, "en_us",nType);
		}

		/// <summary>
		/// A network error gives a warning with a false flag. An invalid public key wipes the
		/// stored registration, rebuilds the manager, clears the helper's local email, and warns
		/// with a true flag. Other results take no action here.
		/// </summary>
		public void RegistVerifyDidFinish(CBSRegCheckResult result ,String message)
		{
			if (result == CBSRegCheckResult.NoError)
			{
			}
			else if (result == CBSRegCheckResult.NetWorkError)
			{
				TransUtils.WarnRegistration (message, false);
			}
			else if (result == CBSRegCheckResult.InvalidPublicKey)
			{
				// Removing both keys also makes the fallback in _VerifyInItOwnThread produce an
				// empty email on the next check.
				NSUserDefaults.StandardUserDefaults.RemoveObject ("RegEmail"); 
				NSUserDefaults.StandardUserDefaults.RemoveObject ("RegInfo"); 
				NSUserDefaults.ResetStandardUserDefaults ();
				// The manager is rebuilt with the bundle's PubKey before the helper's local email
				// is cleared.
				ResetupRegistration();
				helper.LocalRegisterEmail(String.Empty);
				TransUtils.WarnRegistration (message, true);
			}
		}
		
		/// <summary>
		/// Idempotent: the first call initializes mainCtrl with transUI, and every later call only
		/// re-sets the flag.
		/// </summary>
		void IniatializeMaincontrol()
		{
			if (!hasIntializeMainController)
			{
				mainCtrl.InitializeComponent(transUI);
			}
			hasIntializeMainController = true;
		}
		
		/// <summary>
		/// Sheet-end callback that ends the modal session started for the registration sheet.
		/// </summary>
		[Export("RegistWndDidEndSheet:returnCode:contextInfo:")]
		public void RegistWndDidEndSheet(NSWindow sheet, int retCode,  IntPtr contextInfo)
		{
			
			NSApplication.SharedApplication.StopModal();
		}

		/// <summary>
		/// Shuts down the product client first, then deletes the cache folders. Unlike launch,
		/// these paths come from the loaded config rather than fixed names.
		/// </summary>
		public override void WillTerminate(NSNotification notification)
		{ 
			Syromex.CBS.ProductClient.Unitialize();


			// Each of these is a recursive delete whose exceptions are ignored, so shutdown
			// continues even if one of them fails.
			CleanupCacheFolder(ZalrelinConfig.AppConfig.Converter.OutputDir);
			CleanupCacheFolder(ZalrelinConfig.AppConfig.WorkingDirectory.TransferCachePath);
			CleanupCacheFolder(ZalrelinConfig.AppConfig.WorkingDirectory.iOSCachePath);
			
			// Same rsync-then-delete sequence as at launch.
			if(!CleanupCacheFolderByApp(BaseConfig.MyAppDataPath))
			{
				CleanupCacheFolder (Path.Combine(BaseConfig.MyAppDataPath, "MT_Backup_Temp"));
			}
		
			if(!FastCleanupFolder(Path.Combine(Path.GetTempPath(), "Syromex MobileTrans"), "iCloudBackup"))
			{
				CleanupCacheFolder(Path.Combine(Path.GetTempPath(), "Syromex MobileTrans/iCloudBackup"));
			}
            
            //blackBerry的临时路径也存储在myAppDataPath下的MT_BB中
            if (!FastCleanupFolder(BaseConfig.MyAppDataPath, "MT_BB"))
            {
                CleanupCacheFolder(Path.Combine(BaseConfig.MyAppDataPath, "MT_BB"));
            }

			// Power saving is turned back on when the app exits.
			TransferUtils.EnabledPowersave(true);

			// The helper is only stopped when one exists.
			if (helper != null)
				helper.StopHelper();
		}
		
		/// <summary>
		/// The register controller's state is refreshed before its window is handed to mainCtrl to
		/// show.
		/// </summary>
		public void ProcessTrialRegistWndSheet()
		{
			Register.UpdateState();
			mainCtrl.ShowTrialRegistWindow (Register.RegWnd);
		}
		
		/// <summary>
		/// Requires transController, so it must run after SetupUserInterface. The register
		/// controller and transController end up sharing one manager.
		/// </summary>
		void SetupRegistration()
		{
			registerManager = new IMRegisterMgr ();
			registerController = new RegisterCtl ();
			registerController.Delegate = registerManager;
			
			// transController receives the same manager instance that the register controller
			// delegates to.
			transController.RegisterManager = registerManager;
			NSNotificationCenter.DefaultCenter.AddObserver("RegistrationDidChangeNotification", RegistrationDidChanged);
		}
		
		/// <summary>
		/// Replaces only the manager, reusing registerController. Unlike SetupRegistration, it also
		/// loads the bundle's PubKey into the new manager.
		/// </summary>
		void ResetupRegistration()
		{
			registerManager = null;
			registerManager = new IMRegisterMgr ();
			// ToString on the result requires Info.plist to contain a PubKey entry.
			NSObject pubkey = NSBundle.MainBundle.ObjectForInfoDictionary("PubKey");
			registerManager.LoadKey (pubkey.ToString(), String.Empty);

			// Both holders are repointed, so neither keeps the discarded manager.
			registerController.Delegate = registerManager;
			transController.RegisterManager = registerManager;
		}

		[Export("updater:willInstallUpdate:")]
		void UpdaterWillInstallApplication(SUUpdater aUpdater, NSObject aItem)
		{
		}

		[Export("updaterWillRelaunchApplication:")]
		void UpdaterWillRelaunchApplication(SUUpdater aUpdater)
		{
		}

		/// <summary>
		/// Creates the UI objects but does not initialize mainCtrl; that waits for
		/// IniatializeMaincontrol.
		/// </summary>
		public void SetupUserInterface()
		{
			transUI = new Transface();
			mainCtrl = new MainController ();
			// mainCtrl is built first because the transfer controller takes it in its constructor.
			transController = new MobileTransController (mainCtrl);
			collector = new MobileTransDataCollect ();

			// UI events from transUI are delivered to transController.
			transUI.Delegate = transController;
		}

		public RegisterCtl Register 
		{
			get { return registerController; }
		}
		/// <summary>
		/// Needs collector, which is created in SetupUserInterface; FinishedLaunching calls this
		/// only after that step.
		/// </summary>
		public void SetBuyPlace(FunctionOrderFrontPlace place)
		{
			collector.BuyPlace = place;
		}
		public void SetRegisterPlace(FunctionOrderFrontPlace place)
		{
			collector.RegisterPlace = place;
		}
		
		/// <summary>
		/// Recursive delete in which any exception is swallowed, so a folder that cannot be fully
		/// removed is left in place and the caller carries on.
		/// </summary>
		static void CleanupCacheFolder(String path)
		{       
			try {
				if (Directory.Exists(path))
					Directory.Delete(path, true);
			} catch (Exception) { }
		}
		
		/// <summary>
		/// Empties workDir/cleanupFolderName without removing the folder itself, by rsyncing an
		/// empty _temp sibling over it with --delete. It returns true only for exit code 0. For
		/// example, workDir /D with name MT_BB runs "rsync -a --delete ./_temp/ ./MT_BB/" inside
		/// /D.
		/// </summary>
		bool FastCleanupFolder(String workDir, String cleanupFolderName)
		{
			String destDir = Path.Combine(workDir, cleanupFolderName);
			if( Directory.Exists( destDir) == false)
				return true;
		
			// Only subdirectories are counted: a folder holding just files returns true and is
			// left untouched.
			if( Directory.GetDirectories(destDir).Length == 0)
				return true;	
			
            //执行命令 rsync -a --delete ./_temp/ ./cleanupFileName/ #清理非当前产生的文件.
			String cmd = "rsync";

			// _temp serves as the empty source directory and is created if missing.
			String tmpDir = Path.Combine(workDir, "_temp");
			if(! Directory.Exists(tmpDir))
				Directory.CreateDirectory(tmpDir);
			

			// The trailing slashes make rsync match the contents of the target folder to the
			// contents of _temp, rather than copying _temp into it.
			String arguments = String.Format(" -a --delete ./_temp/ ./{0}/", cleanupFolderName);
			
			try
			{
				var startInfo = new ProcessStartInfo(cmd, arguments);
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				// The arguments are relative paths, so the process must start in workDir.
				startInfo.WorkingDirectory = workDir; 
				startInfo.UseShellExecute = true;
								
				Process process = Process.Start(startInfo);
				// Blocks until rsync exits, so launch and shutdown wait for the cleanup to finish.
				process.WaitForExit();
				int runstate = process.ExitCode;
		
				
				ZALRELIN.Common.Loger.WriteLine("clearup exitcode:"+runstate.ToString(), ZALRELIN.Common.LogLevel.TRANSFER);
				
				// Any nonzero exit sends the caller to its delete fallback.
				return runstate == 0;
			}
			catch (Exception ex)
			{
				if(Directory.Exists(tmpDir)) 
					Directory.Delete(tmpDir);
				
				ZALRELIN.Common.Loger.WriteLine("clearup failed:"+ex.Message, ZALRELIN.Common.LogLevel.TRANSFER);
				return false;
			}
			finally
			{	
				if(Directory.Exists(tmpDir)) 
					Directory.Delete(tmpDir);
			}     
		}				
		/// <summary>
		/// Same steps as FastCleanupFolder, with the folder name fixed to MT_Backup_Temp; callers
		/// fall back to a recursive delete when it returns false.
		/// </summary>
		bool CleanupCacheFolderByApp(String workDir)
		{
			String destDir = Path.Combine(workDir, "MT_Backup_Temp");
			if( Directory.Exists( destDir) == false)
				return true;
		
			if( Directory.GetDirectories(destDir).Length == 0)
				return true;	
			
            //执行命令 rsync -a --delete ./_temp/ ./cleanupFileName/ #清理非当前产生的文件.
			String cmd = "rsync";

			String tmpDir = Path.Combine(workDir, "_temp");
			if(! Directory.Exists(tmpDir))
				Directory.CreateDirectory(tmpDir);
			

			// The fixed name yields "rsync -a --delete ./_temp/ ./MT_Backup_Temp/" run inside
			// workDir.
			String arguments = String.Format(" -a --delete ./_temp/ ./{0}/", "MT_Backup_Temp");
			
			try
			{
				var startInfo = new ProcessStartInfo(cmd, arguments);
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				startInfo.WorkingDirectory = workDir; 
				startInfo.UseShellExecute = true;
								
				Process process = Process.Start(startInfo);
				process.WaitForExit();
				int runstate = process.ExitCode;
		
				
				ZALRELIN.Common.Loger.WriteLine("clearup exitcode:"+runstate.ToString(), ZALRELIN.Common.LogLevel.TRANSFER);
				
				return runstate == 0;
			}
			catch (Exception ex)
			{
				
				ZALRELIN.Common.Loger.WriteLine("clearup failed:"+ex.Message, ZALRELIN.Common.LogLevel.TRANSFER);
				return false;
			}
		}
		
		void InitAppDataCollect()
		{
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunDate" , DateTime.Now.ToString("yyyyMMdd"));
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunWeek" , DateTime.Today.DayOfWeek.ToString());
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunHour" , DateTime.Now.ToString("HH"));

			DateTime last=ZalrelinConfig.AppConfig.System.LastStartTime;
			DateTime current=ZalrelinConfig.AppConfig.System.CurrentStartTime;
						
			int daysSinceLastStart = (current - last).Days;
			
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("LastRunTime" , daysSinceLastStart.ToString());
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("LastRunDate" , last.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			
			
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunYearWeek" , 
			                                                             string.Format("{0}W{1}", DateTime.Today.ToString("yyyy"), WeekOfYear(DateTime.Today)));
			if(!ZalrelinConfig.AppConfig.System.IsFirstStart)
			{
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunYearWeekOld" , 
				                                                             string.Format("{0}W{1}", DateTime.Today.ToString("yyyy"), WeekOfYear(DateTime.Today)));
				
			}
			
			int count = ZalrelinConfig.AppConfig.System.RunTimeCount;
			count++;
			ZalrelinConfig.AppConfig.System.RunTimeCount = count;
			
			
			if(count == 2)                                                        
			{	
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime2");
			}
			else if(count > 2 && count <6)
			{
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime3_5");
			}
			else if(count > 5 && count < 11)
			{	
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime5_10");
			}
			else if( count > 10 && count <21)
			{
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime11_20");
			}
			else if( count >20 && count <31)
			{
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime21_30");
			}
			else if(count >30)
			{
				Syromex.CBS.ProductClient.CommIncreaseDataCollect("RunTimeCountTotal","RunTime30_above");
			}
			
			Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RunTimeCount",count.ToString());
			
			
			ZalrelinConfig.AppConfig.System.LastStartTime = ZalrelinConfig.AppConfig.System.CurrentStartTime;
		}
		
		int WeekOfYear(DateTime dt)
		{
			                                                             
			String cvstr = dt.Year.ToString() + "-01-01";
			DateTime dtfirstday = Convert.ToDateTime(cvstr);

			int firstDayofWeek = (int)dtfirstday.DayOfWeek;
			int weekNum = (dt.DayOfYear + firstDayofWeek - 2) / 7 + 1;
			return weekNum;
		}

		/// <summary>
		/// Brings up the transfer window and fills it with sample groups, tasks and states through
		/// TestTaskProgress.
		/// </summary>
		public void RunUITester()
		{
			transUI.TransferWindow.MakeKeyAndOrderFront(this);
			TestTaskProgress();
		}

		public void TestDeviceConnect ()
		{
			transUI.ChangeMobileName (MobileIdentifier.Source, "source name");
			transUI.ChangeMobileName (MobileIdentifier.Target, "target name");
			
			transUI.ChangeMobileState(MobileIdentifier.Source, MobileState.Disconnected);
			transUI.ChangeMobileState(MobileIdentifier.Target, MobileState.Connected);
			transUI.ChangeMobileConnectProgress(MobileIdentifier.Target, 0.3f);
			transUI.ChangeMobileState(MobileIdentifier.Source, MobileState.AuthorizeError);
			transUI.ChangeMobileState(MobileIdentifier.Target, MobileState.Profiling);
			
			transUI.ChangeMobieConnectCount(3);
		}

		public void TestTransferContent ()
		{
			transUI.SetContentState( TransferContent.Address , TransferContentState.Disable);
			transUI.SetContentState(TransferContent.Bookmark , TransferContentState.Ready);
			transUI.SetContentState(TransferContent.Video, TransferContentState.Scanning);
			transUI.SetContentState(TransferContent.Music, TransferContentState.Scanned);
			transUI.SetContentState(TransferContent.Notes, TransferContentState.DisableScan);
			transUI.SetContentItemCount(TransferContent.Notes, 31);
			
			transUI.SetContentState(TransferContent.Calendar, TransferContentState.Scanned);
			transUI.SetContentState(TransferContent.History, TransferContentState.Scanned);
			
			transUI.SetContentItemCount(TransferContent.Calendar, 25);
			transUI.SetContentItemCount(TransferContent.History, 15);
			
			transUI.SetContentEnable(TransferContent.Calendar, false);
			transUI.SetContentEnable(TransferContent.History, true);
			transUI.SetContentChecked(TransferContent.History, true);
		}

		/// <summary>
		/// Each group is added before the tasks that name it. The third argument of AddTransferTask
		/// is the group id, so tasks 2000 and 2001 belong to group 16.
		/// </summary>
		public void TestTaskProgress ()
		{
			transUI.TransferWillStart ( MobileTrans.UI.TransMode.Cross);			
			
			// Group ids (1, 16, 2) and task ids (1000s, 2000s, 3000s) are separate number ranges
			// used later by SetTaskState and SetGroupState.
			transUI.AddTransferGroup (1, TransferContent.Address, 1);
			transUI.AddTransferTask (1000, "张三1", 1);
			transUI.AddTransferTask (1001, "张三2", 1);
			transUI.AddTransferTask (1002, "张三3", 1);	
			transUI.AddTransferTask (1003, "张三4", 1);
			transUI.AddTransferTask (1004, "张三5", 1);
			transUI.AddTransferTask (1005, "张三6", 1);
			
			transUI.AddTransferGroup (16, TransferContent.Notes, 2);
			transUI.AddTransferTask (2000, "a.png", 16);
			transUI.AddTransferTask (2001, "风.jpg", 16);
			
			transUI.AddTransferGroup (2, TransferContent.Bookmark, 2);
			transUI.AddTransferTask (3000, "去哪", 2);
			transUI.AddTransferTask (3001, "home1", 2);
			transUI.AddTransferTask (3002, "home2", 2);
			transUI.AddTransferTask (3003, "home3", 2);
			transUI.AddTransferTask (3004, "home4", 2);
			transUI.AddTransferTask (3005, "home5", 2);
			transUI.AddTransferTask (3006, "home6", 2);
			transUI.AddTransferTask (3007, "home7", 2);
			transUI.AddTransferTask (3008, "home8", 2);
			
			transUI.TransferDidStart ();
			transUI.TransferWindow.MakeKeyAndOrderFront(this);
			
			// Progress and task states are set only after TransferDidStart.
			transUI.SetTransferProgress (0.5f);
			

			
			transUI.SetTaskState (1000, TransferTaskState.Ready);
			transUI.SetTaskState (2000, TransferTaskState.Transfering);
			transUI.SetTaskState (2001, TransferTaskState.WaitingToDone);
			transUI.SetTaskState (3000, TransferTaskState.Transfered);				

			transUI.SetTaskProgress(2000, 0.32f);
			transUI.SetTaskState(2000, TransferTaskState.WaitingToDone);
			transUI.SetGroupState(16, TransferGroupState.WaitingToDone);			
		}

		void TestDataCollect ()
		{
			helper.CommIncreaseDataCollect("commTarget","commKey");
			helper.AutoCreatedIncreaseDataCollect("autoTarget","autoKey");
			helper.CustomStringDataCollect("customStringTarget","1.22 is good day!");
		}

		void TestTunesUtil ()
		{
			bool isOpened = TunesUtils.IsiTunesAutoSyncOpened ();
			Console.WriteLine (string.Format ("iTunes is auto sync :{0}", isOpened));

			if(isOpened)
			{
				TunesUtils.CloseiTunesAutoSync ();
				isOpened = TunesUtils.IsiTunesAutoSyncOpened ();
				Console.WriteLine (string.Format ("iTunes is auto sync :{0} (should close)", isOpened));
				
				TunesUtils.OpeniTunesAutoSync ();
				isOpened = TunesUtils.IsiTunesAutoSyncOpened ();
				Console.WriteLine (string.Format ("iTunes is auto sync :{0} (should open)", isOpened));
			}
			else
			{
				TunesUtils.OpeniTunesAutoSync ();
				isOpened = TunesUtils.IsiTunesAutoSyncOpened ();
				Console.WriteLine (string.Format ("iTunes is auto sync :{0} (should open)", isOpened));
				
				TunesUtils.CloseiTunesAutoSync ();
				isOpened = TunesUtils.IsiTunesAutoSyncOpened ();
				Console.WriteLine (string.Format ("iTunes is auto sync :{0} (should close)", isOpened));
			}
		}

		/// <summary>
		/// Detaches the log file listener and stops the crash reporter, then returns true so the
		/// app quits once its last window closes.
		/// </summary>
		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			if(traceLister != null)
				Trace.Listeners.Remove (traceLister);

			Product.Helper.CheckUp.stopCrashReporter ();

			return true;
		}

		 /// <summary>
		 /// Reopening the app always brings the connect window forward, whether or not any window
		 /// is visible.
		 /// </summary>
		 public override bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows)
		{
			transUI.ConnectWindow.MakeKeyAndOrderFront (null);
			return true;
		}

		/// <summary>
		/// Deletes the file only when its size is strictly above the limit; empty names are skipped
		/// and errors are ignored. With InitLog's 3 MB (3,145,728 bytes), a 3,145,729-byte log is
		/// deleted and one of exactly 3,145,728 bytes is kept.
		/// </summary>
		static void DeleteLogFile(string fileName, long fileSize)
		{
			if (fileName.Length > 0 && File.Exists(fileName)) 
			{
				try 
				{
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName); //C#取得文件大小
					long ls = fileInfo.Length;
					if (ls > fileSize)
					{
						File.Delete(fileName);
					}
				}
				catch
				{
					
				}
			}
			
		}

		/// <summary>
		/// Climbs three levels from the base directory. If that directory ends with a separator,
		/// the first step only strips it: "/A/X.app/Contents/Resources/" gives
		/// "/A/X.app/Contents/Resources", then "/A/X.app/Contents", then "/A/X.app", and the log
		/// becomes "/A/X.app/iMobileDevice.log".
		/// </summary>
		public static string CocoaLogPath()
		{ 
			String sBasePath = System.AppDomain.CurrentDomain.BaseDirectory;
			
			//for MacOS it is : /***/iMobileDevice.log
			
			int i;
			// Exactly three GetDirectoryName steps.
			for( i = 0; i < 3; i++)
			{
				sBasePath = Path.GetDirectoryName( sBasePath );
			}
			String sLogFile = Path.Combine( sBasePath, "iMobileDevice.log");
		
			return sLogFile;
		}
		
		/// <summary>
		/// Names the log after the last segment of the app data path, with any extension removed.
		/// For example, ".../Data.localized" yields ".../Data.localized/Data.log".
		/// </summary>
		public static string TransLowLogPath()
		{ 
			String sBasePath = BaseConfig.MyAppDataPath;
			
			//for MacOS it is : /***/.localized/MobileTrans.log
			
			String fileName = Path.GetFileNameWithoutExtension( sBasePath );
			// The log file sits inside the app data folder itself.
			String sLogFile = Path.Combine( sBasePath, fileName + ".log");
			
			return sLogFile;
		}

		/// <summary>
		/// Same naming rule as TransLowLogPath, with a .db extension.
		/// </summary>
		public static string DeviceDbLogPath ()
		{
			String sBasePath = BaseConfig.MyAppDataPath;
			
			String fileName = Path.GetFileNameWithoutExtension( sBasePath );
			String sLogFile = Path.Combine( sBasePath, fileName + ".db");
			
			return sLogFile;
		}
		
		//用户理重做 Device 依赖的设备
		public void ForceReload ()
		{
			// Needs mainCtrl, which exists only after SetupUserInterface.
			mainCtrl.ForceReloadDevice ();
		}
		/// <summary>
		/// Trims an oversized log first, then clears the Debug and Trace listeners unless the
		/// config enables them, and finally attaches the file listener. Because the clearing comes
		/// before the add, the file always receives traces.
		/// </summary>
		static void InitLog ()
		{
			string strLogPath= TransLowLogPath();
			DeleteLogFile(strLogPath, 1024 * 1024 * 3);
			
			// Config must already be set by initConfig, or this line throws.
			if (!Config.Logger.DebugView) {
				Debug.Listeners.Clear ();
			}
			if (!Config.Logger.TraceView)
			{
				Trace.Listeners.Clear ();
			}
			
			Trace.AutoFlush = true;
			
			// With AutoFlush on, each trace write reaches the file without an explicit Flush.
			traceLister = new TextWriterTraceListener (strLogPath);
			traceLister.TraceOutputOptions |= TraceOptions.DateTime;
			Trace.Listeners.Add (traceLister);
			
			PhoneTransferTrace.Log (string.Format ("Program.Start Product={0}, Version={1}",
			                                       Syromex.Forms.SimpleApplication.ProductName, 
			                                       "3.0.0"));
		}

		string GetMD5HashFromFile(string fileName)
		{
			try
			{
				FileStream file = new FileStream(fileName, FileMode.Open);
				System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
				byte[] retVal = md5.ComputeHash(file);
				file.Close();
				
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < retVal.Length; i++)
				{
					sb.Append(retVal[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{	
				Console.WriteLine("GetMD5HashFromFile() fail,error:" + ex.Message);
			}
			
			return string.Empty;
		}

		/// <summary>
		/// Ensures the app data folder exists and copies the default ini from the resources only
		/// when no copy exists yet, so an existing file is never overwritten. It then builds the
		/// config from that file.
		/// </summary>
		void initConfig()
		{
			String strAppPath = BaseConfig.MyAppDataPath;
			if( Directory.Exists( strAppPath) == false )
			{
				Directory.CreateDirectory( strAppPath );
			}
			
				
			//prepare config file path
			String strConfigFile = Path.ChangeExtension( Path.GetFileName( SimpleApplication.ExecutablePath ), "ini");

			
			// The ini name is the executable's file name with its extension set to "ini", e.g.
			// "App" or "App.exe" becomes "App.ini".
			String str_DestFile =Path.Combine( strAppPath, strConfigFile );
			String strSourFile = Path.Combine( BaseConfig.AppResourcesPath, strConfigFile );
			// If neither file exists, nothing is copied and the config is still constructed from
			// the destination path.
			if( File.Exists(str_DestFile) == false &&  File.Exists(strSourFile) == true)
			{
				File.Copy( strSourFile,str_DestFile);
			}

			// The same platform value is used both for the config and for
			// ConnectionFilter.PlatformFilter.
			MobilePlatformID platform = (MobilePlatformID)11;
			Config = new ZalrelinConfig (str_DestFile, platform, 1125, "dr.rallalin-Clone", "dr.rallalin-Clone");

			// WillTerminate and other code read the static AppConfig, so it is set here as well as
			// Config.
			ZalrelinConfig.AppConfig = Config;
			ConnectionFilter.PlatformFilter = platform ;
		}

		/// <summary>
		/// Sets the app's AppleShowScrollBars default to "Always", so scroll bars stay visible in
		/// this app.
		/// </summary>
		void initUserDefaults()
		{
			int major = TransUtils.MacOSXVersionMajor();
			int minor = TransUtils.MacOSXVersionMinor();
			if (major >= 10 && minor >= 7)
			{
			}
			NSUserDefaults.StandardUserDefaults.SetString("Always", "AppleShowScrollBars");
		}
		/// <summary>
		/// Depth-first search. Items with submenus are searched but never matched themselves, a
		/// null target matches any item target, and the first match wins; it returns null if
		/// nothing matches.
		/// </summary>
		MonoMac.AppKit.NSMenuItem FindMenuItem(NSMenu menu, NSObject target, MonoMac.ObjCRuntime.Selector actionSelector)
		{
			foreach (NSMenuItem mi in menu.ItemArray())
			{
				if (!mi.HasSubmenu)
				{
					// Targets and actions are compared with ==, so a match needs the same target
					// object.
					if (mi.Target == target || target == null)
					{
						if (mi.Action == actionSelector)
						{
							return mi;
						}
					}
				}
				else
				{
					// A match found in a submenu stops the whole search.
					NSMenuItem fi = FindMenuItem(mi.Submenu, target, actionSelector);
					if (fi != null)
					{
						return fi;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Recursively replaces each menu and item title with its localized string, using the
		/// current title as the lookup key.
		/// </summary>
		void localizeMenu(NSMenu menu)
		{
			if (menu.Title != null)
			{
				// A title with no entry in the strings table comes back unchanged from
				// LocalizedString.
				menu.Title = NSBundle.MainBundle.LocalizedString(menu.Title, "");
			}
			for (int i = 0; i < menu.Count; ++i)
			{
				NSMenuItem mi = menu.ItemAt(i);
				mi.Title = NSBundle.MainBundle.LocalizedString(mi.Title, "");
				if (mi.HasSubmenu)
				{
					localizeMenu(mi.Submenu);
				}
			}
		}
		
		/// <summary>
		/// Assumes the main menu contains a hide: item (with any target) and a terminate: item
		/// targeting NSApplication. Setting a title on a null result would throw.
		/// </summary>
		void CustomizeMainMenu ()
		{
			NSString appName = (NSString)MonoMac.Foundation.NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleDisplayName");
			NSBundle localizedBundle = NSBundle.MainBundle;
			
			// Hide is matched with any target, while Quit must target the shared application.
			NSMenuItem hiMenu = FindMenuItem(NSApplication.SharedApplication.MainMenu, null, new MonoMac.ObjCRuntime.Selector("hide:"));
			NSMenuItem quMenu = FindMenuItem(NSApplication.SharedApplication.MainMenu, NSApplication.SharedApplication, new MonoMac.ObjCRuntime.Selector("terminate:"));
			
			// The localized format strings take the display name, e.g. "Hide {0}" with name "Foo"
			// becomes "Hide Foo".
			hiMenu.Title = string.Format(MonoMac.Foundation.NSBundle.MainBundle.LocalizedString("Hide {0}",""), appName);
			quMenu.Title = string.Format(MonoMac.Foundation.NSBundle.MainBundle.LocalizedString("Quit {0}",""), appName);
			
			// The first top-level item is the application menu; both it and its submenu take the
			// display name.
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Title = appName;
			NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.Title = appName;
		}
		
		/// <summary>
		/// Looks up a URL string in Info.plist under strKey and opens it. Nothing happens when
		/// registerController is null or the key is missing.
		/// </summary>
		public void OpenProductURL(string strKey)
		{
			if (registerController != null)
			{
				
				// The Info.plist value is cast to NSString, so the key must hold a string.
				NSString url = (NSString)MonoMac.Foundation.NSBundle.MainBundle.ObjectForInfoDictionary (strKey);
				if (url != null) 
				{
					var nsurl = new MonoMac.Foundation.NSUrl (url);
					if (nsurl != null)
					{
						NSWorkspace.SharedWorkspace.OpenUrl (new MonoMac.Foundation.NSUrl (url));
					}
				} 
			}

		}
		
		
		
		#region appstore related
		/// <summary>
		/// This build reports itself as not an App Store product, and the two exported data-collect
		/// selectors accept calls without acting on them.
		/// </summary>
		[Export("isAppstoreProduct")]
		public bool isAppstoreProduct() { return false; }
		[Export("commIncreaseDataCollect:key:")]
		public void commIncreaseDataCollect(IntPtr val, IntPtr key) { }
		[Export("autoCreatedIncreaseDataCollect:key:")]
		public void autoCreatedIncreaseDataCollect(IntPtr val, IntPtr key) { }

		#endregion
		
		#region MainMenu Action

		/// <summary>
		/// Shows the About panel only once transUI exists.
		/// </summary>
		[Action ("clickAboutMenuItem:")]
		void clickAboutMenuItem (NSObject sender)
		{
			if (transUI != null) 
			{
				transUI.ShowAboutPanel();
			}
		}

		/// <summary>
		/// Opens the URL stored under this Info.plist key.
		/// </summary>
		[Action ("clickBecomeTwitterFansMenuItem:")]
		void clickBecomeTwitterFansMenuItem (NSObject sender)
		{
			OpenProductURL ("FollowUsOnTwitterURL");
		}
		[Action ("clickCheckUpdateMenuItem:")]
		void clickCheckUpdateMenuItem (NSObject sender)
		{
			if (updater != null) 
			{
				updater.CheckForUpdates(sender);
			}
		}
		/// <summary>
		/// The FAQ item and the Support Center item both open the support URL.
		/// </summary>
		[Action ("clickFAQMenuItem:")]
		void clickFAQMenuItem (NSObject sender)
		{
			if (registerController != null) 
			{
				registerController.ClickSupportURL(sender);
			}
		}
		[Action ("clickSupportCenterMenuItem:")]
		void clickSupportCenterMenuItem (NSObject sender)
		{
			if (registerController != null) 
			{
				registerController.ClickSupportURL(sender);
			}
		}
		/// <summary>
		/// Collects the two log paths plus every SMS database found in app-data subfolders, then
		/// opens the feedback window prefilled with the member email.
		/// </summary>
		[Action ("clickFeedbackMenuItem:")]
		void clickFeedbackMenuItem (NSObject sender)
		{
			if (transUI != null) 
			{
				NSMutableArray logFiles = new NSMutableArray();
				string lowLogPath = TransLowLogPath();
				if (lowLogPath != null)
				{
					logFiles.Add(new NSString(lowLogPath));
				}
				string cocoaLogPath = CocoaLogPath();
				if (cocoaLogPath != null)
				{
					logFiles.Add(new NSString(cocoaLogPath));
				}
				
				//get database file
				foreach( DirectoryInfo dirItem in new DirectoryInfo(BaseConfig.MyAppDataPath).GetDirectories())
				{
					// Subfolders with names shorter than 36 characters are skipped.
					if( dirItem.Name.Length < 36)
						continue;
				
					String dbfile = Path.Combine(dirItem.FullName, "UserDatabases/SMS/sms.db");
					if(NSFileManager.DefaultManager.FileExists(dbfile))
					{
						logFiles.Add( new NSString(dbfile));
					}
				}
				
				{
					// The member email is passed to InitializeFeedback even when it is null.
					string strEmailAddress = null;
					if( transUI != null ) 
					{
						strEmailAddress = transUI.memberEmail();
					}
				
					transUI.InitializeFeedback(logFiles, strEmailAddress);
					transUI.FeedbackWindow.MakeKeyAndOrderFront(sender);
				}
			}
		}
		[Action ("clickOnlineHelpMenuItem:")]
		void clickOnlineHelpMenuItem (NSObject sender)
		{
			if (registerController != null) 
			{
				registerController.ClickHelpOnlineURL(sender);
			}
		}
		/// <summary>
		/// Records whether the order came through the copy button or the menu, then opens the buy
		/// URL.
		/// </summary>
		[Action ("clickOrderMenuItem:")]
		void clickOrderMenuItem (NSObject sender)
		{
			if (registerController != null) 
			{
				// IsCopyBtnClicked is false after launch, so In_Menu is recorded until something
				// sets it.
				if( IsCopyBtnClicked)
					SetBuyPlace(FunctionOrderFrontPlace.CopyBtn);
				else
					SetBuyPlace(FunctionOrderFrontPlace.In_Menu);
				registerController.ClickBuyURL(sender);
			}
		}

		[Action ("clickPreferencesMenuItem:")]
		void clickPreferencesMenuItem (NSObject sender)
		{
		}

		/// <summary>
		/// Records both the buy and register places according to IsCopyBtnClicked before showing
		/// the sheet.
		/// </summary>
		[Action ("clickRegisterMenuItem:")]
		void clickRegisterMenuItem (NSObject sender)
		{
			if (IsCopyBtnClicked)
			{
				SetBuyPlace(FunctionOrderFrontPlace.CopyBtn);
				SetRegisterPlace(FunctionOrderFrontPlace.CopyBtn);
			}
			else
			{
				SetBuyPlace(FunctionOrderFrontPlace.In_Menu);
				SetRegisterPlace(FunctionOrderFrontPlace.In_Menu);
			}
			
			registerController.ShowRegisterSheet(this);
		}
		
		/// <summary>
		/// Shows the register sheet without recording a place, so the collector keeps whichever
		/// places were set earlier.
		/// </summary>
		public void showReegisterSheet()
		{
			registerController.ShowRegisterSheet(this);
		}
		
		[Action ("clickReviewMenuItem:")]
		void clickReviewMenuItem (NSObject sender)
		{
			OpenProductURL ("ReviewProductURL");
		}
		[Action ("clickViewFacebookMenuItem:")]
		void clickViewFacebookMenuItem (NSObject sender)
		{
			OpenProductURL ("ViewFacebookFanPageURL");
		}
		
		#endregion

		
		void ReleaseDesignerOutlets ()
		{
			
		}
		
		//store the google analytic ID for different dr.rallalin project
		static string googleTrackingID = "UA-00000000-0";
	}
}
