/*
 * Starts the desktop application and connects its startup services. Main allows one run through
 * AppMutex, registers a Program with AddinClient and calls RunApp. RunApp sets up config files,
 * logging, languages, skin, customization, registration, licensing and crash reporting in a fixed
 * order, then runs TransferMainForm on the UI thread. The licensing helpers wrap WAF calls keyed
 * by PurchaseId. StartWAF turns an existing WSProductReg registration into a WAF login, after
 * which UpdateDeviceIMEI replays device identifiers kept in the registry. Static state set during
 * startup (Config, mainForm, mainDispatcher, currentLanguage) is read later by event handlers that
 * marshal crash and activation events back to the UI thread.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Globalization;
using System.Runtime.InteropServices;

using DORLAVIO.Globalization;
using DORLAVIO.Configuration;
using DORLAVIO.Encryption;
using DORLAVIO.Engine;
using DORLAVIO.Reg;
using DORLAVIO.Threading;
using DORLAVIO.Localization;
using DORLAVIO.IO;
using DORLAVIO.Forms;

using ZALRELIN.Common;
using ZALRELIN.Addins;
using ZALRELIN.Addins.Routing;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Transfer;
using ZALRELIN.Device.Backup;
using ZALRELIN.UI.Main;
using ZALRELIN.UI.MessageBoxes;

using ME = SyroMex.DraveBexBackpMac.DraveBexConKit;

namespace ZALRELIN.UI.Main
{
    /// <summary>
    /// Carries an entry type and a backup file type as one event payload; both are fixed by the
    /// constructor and exposed read-only.
    /// </summary>
    class MainEntryEventArgs : EventArgs
    {
        private MainEntryType entryType;
        private BackupFileType backupType;

        public MainEntryEventArgs(MainEntryType entryType,BackupFileType backupType)
        {
            this.entryType = entryType;
            this.backupType = backupType;
        }

        public MainEntryType EntryType
        {
            get { return this.entryType; }
        }

        public BackupFileType BackupType
        {
            get { return this.backupType; }
        }
    }


    /// <summary>
    /// Acts as the AddinProgram instance handed to AddinClient in Main; every other member is
    /// static and shared for the life of the process.
    /// </summary>
    class Program : AddinProgram
    {
        private const int productId = 3360;
        private const string productShortName = "dr.rallalin-Switch";
        private const string productFullName = "dr.rallalin-Switch";
        /// <summary>
        /// keyn, keyd, defaultGuid and tryDays are passed unchanged to WSProductReg.Init, including
        /// its retry in InitRegisterModule.
        /// </summary>
        private static UInt32 keyn = 0;
        private static UInt32 keyd = 0;
        private static string defaultGuid = "{25D3A794-DD3D-43EF-A221-ECA82093C33E}";
        private static int tryDays = 0;
        /// <summary>
        /// Made of productShortName followed by the decimal digits of productId; the same key is
        /// used to load language .dat files and to change the skin.
        /// </summary>
        private static readonly string encryptkey = "dr.rallalin-Switch" + productId;
        private static string googleTrackingID = "UA-00000000-1";

        /// <summary>
        /// ProductName is the identifier passed to WAF.OnStart, while PurchaseId is the key for
        /// every license and authorization query in this class.
        /// </summary>
        public static readonly string ProductName = "com.syromex.drfonemac.clone";
        public static readonly string PurchaseId = "com.syromex.drfonemac.iosclone";

        /// <summary>
        /// A path under HKEY_CURRENT_USER; GetDeviceIMEIs and SaveDeviceRecords both use it, and
        /// both do nothing when the key does not exist.
        /// </summary>
        private static string RegistryPath
        {
            get
            {
                return @"Software\Syromex\MobileTrans\";
            }
        }

        public static ZalrelinConfig Config;
        public static string LogFileName;
        public static TransferMainForm mainForm;
        /// <summary>
        /// Captured on the UI thread in RunApp so that crash callbacks from any thread can run
        /// ShowExceptionForm synchronously on that thread.
        /// </summary>
        private static Dispatcher mainDispatcher;
        private static string currentLanguage;
        private static bool isShowFeedBackForm;

        /// <summary>
        /// True only when WAF reports Trial for PurchaseId with no device identifier.
        /// </summary>
        public static bool IsTrialVersion()
        {
            return CheckAuthorizationStatus() == Syromex.AppFramework.Services.AuthorizationStatus.Trial;
        }

        /// <summary>
        /// Asks WAF about a specific device identifier, not the general status, and is true only
        /// for Authorized.
        /// </summary>
        public static bool CheckAuthor(string psn)
        {
            return Syromex.AppFramework.Foundation.WAF.CheckAuth(PurchaseId, psn) == Syromex.AppFramework.Services.AuthorizationStatus.Authorized;
        }

        /// <summary>
        /// Treats both Expired and Not_Match as expired; GetAuthExpired counts only Not_Match.
        /// </summary>
        public static bool CheckAuthorExpired()
        {
            Syromex.AppFramework.Services.AuthorizationStatus wsStatus = CheckAuthorizationStatus();
            return wsStatus == Syromex.AppFramework.Services.AuthorizationStatus.Expired ||
                wsStatus == Syromex.AppFramework.Services.AuthorizationStatus.Not_Match;
        }

        public static Syromex.AppFramework.Services.AuthorizationStatus CheckAuthorizationStatus()
        {
            return Syromex.AppFramework.Foundation.WAF.CheckAuth(PurchaseId,null);
        }

        /// <summary>
        /// A missing license overrides whatever CheckAuth reported and counts as Trial, so the
        /// result is false. Authorized, Expired and Not_Match all give true, and every other status
        /// gives false.
        /// </summary>
        public static bool CheckWafAuth()
        {
            Syromex.AppFramework.Services.AuthorizationStatus wafStatus = Syromex.AppFramework.Services.AuthorizationStatus.Trial;
            wafStatus = Syromex.AppFramework.Foundation.WAF.CheckAuth(PurchaseId, null);
            if (Syromex.AppFramework.Foundation.WAF.GetLicense(PurchaseId) == null)
            {
                wafStatus = Syromex.AppFramework.Services.AuthorizationStatus.Trial;
            }
            switch (wafStatus)
            {
                case Syromex.AppFramework.Services.AuthorizationStatus.Authorized:
                case Syromex.AppFramework.Services.AuthorizationStatus.Expired:
                    return true;
                case Syromex.AppFramework.Services.AuthorizationStatus.Not_Match:
                    return true;
                default:
                    return false;
            }
        }

        public static bool GetAuthExpired()
        {
            if (!String.IsNullOrEmpty(PurchaseId))
            {
                Syromex.AppFramework.Services.AuthorizationStatus wsStatus = Syromex.AppFramework.Foundation.WAF.CheckAuth(PurchaseId, null);
                return wsStatus == Syromex.AppFramework.Services.AuthorizationStatus.Not_Match;
            }

            return false;
        }

        /// <summary>
        /// Subscription licenses return true at once, with no per-device check. Otherwise the
        /// device must be Authorized; then UpdateAuth runs, wafLicenseInfo is re-read so the caller
        /// sees the state after the update, and UpdateAuth's result is returned.
        /// </summary>
        public static bool GetDeviceLimit(string deviceID, out Syromex.AppFramework.Foundation.WAFLicenseInfo wafLicenseInfo)
        {
            bool result = true;
            string purchageId = PurchaseId;
            wafLicenseInfo = Syromex.AppFramework.Foundation.WAF.GetLicense(purchageId);
            if (wafLicenseInfo != null)
            {
                if (wafLicenseInfo.LicenseType == Syromex.AppFramework.Services.LicenseType.Subscription)
                {
                    return result;
                }
            }
            result = Syromex.AppFramework.Foundation.WAF.CheckAuth(purchageId, deviceID) == Syromex.AppFramework.Services.AuthorizationStatus.Authorized;
            if (result)
            {
                bool updateState=Syromex.AppFramework.Foundation.WAF.UpdateAuth(purchageId, deviceID);
                wafLicenseInfo=Syromex.AppFramework.Foundation.WAF.GetLicense(purchageId);
                return updateState;
            }
            return result;
        }

        /// <summary>
        /// The stored value is Base64 text of big-endian UTF-16 bytes and is decoded in that order.
        /// A missing key or value, or any decoding error, yields an empty string; errors are
        /// traced.
        /// </summary>
        public static string GetDeviceIMEIs()
        {
            string imeis = string.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey rkSzSWW = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath, true))
                {
                    if (rkSzSWW != null)
                    {
                        Object objValue = rkSzSWW.GetValue("DeviceInfos");
                        if (objValue != null)
                        {
                            // An empty stored value decodes to zero bytes and so to an empty
                            // string. This is how a record cleared by SaveDeviceRecords("") reads
                            // back.
                            imeis = System.Text.Encoding.BigEndianUnicode.GetString(System.Convert.FromBase64String(System.Convert.ToString(objValue)));
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("GetDeviceInfoError:" + ex);
            }
            return imeis;
        }

        /// <summary>
        /// Writes the string as given, with no Base64 step; the only caller passes an empty string
        /// to clear the stored records. Failures are logged and swallowed.
        /// </summary>
        private static void SaveDeviceRecords(string info)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey rkSzSWW = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath, true))
                {
                    if (rkSzSWW != null)
                    {
                        rkSzSWW.SetValue("DeviceInfos", info);
                        rkSzSWW.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ZALRELIN.Common.Loger.Error(ex);
            }
        }

        #region WAF Notify events
        /// <summary>
        /// Forwards the function id and the buy type, cast to int, from WAF's feature prompt to ME.
        /// </summary>
        static void OnFeatureShow(object sender,Syromex.AppFramework.Foundation.FeatureShowingEventArgs e)
        {
            ME.BuyClickedFuctionID(e.FunctionId, (int)e.BuyType);
        }
        #endregion


        /// <summary>
        /// Windows Forms and the clipboard and dialog APIs need the UI thread to be single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // When Enter returns true, the process exits before any initialization or window is
            // created.
            if (AppMutex.Enter("Syromex_DraveBex_Clone"))
                return;

            AddinClient.InitClient(new Program());
            RunApp();

            AppMutex.Exit();
        }

        /// <summary>
        /// The order matters. Config must exist before logging, languages and skin read it.
        /// CustomizeClient is initialized in InitCustomize before StartWAF reads its Language.
        /// InitRegisterModule must run before StartWAF checks WSProductReg.Registered. InitBugSplat
        /// reads the WAF logon member, so it comes after StartWAF.
        /// </summary>
        static void RunApp()
        {
            InitConfig();
            InitApp();
            mainDispatcher = Dispatcher.CurrentDispatcher;
            InitLog();
            InitGA();
            LogSysInfo();
            LoadLanguages();
            SkinEngine.ChangeSkin(Config.System.DefaultSkin, encryptkey);
            InitCustomize();
            Syromex.DraveBex.USBDebugGuide.USBDebugResUpdateHelper.Check();
            InitRegisterModule();
            StartWAF();
            InitBugSplat();
            InitDraveBex();
            mainForm = new TransferMainForm();
            Trace.Flush();
            // Blocks until the main form closes; everything after it is shutdown work.
            Application.Run(mainForm);

            // Cleared only after a normal return from the message loop, so the next launch no
            // longer sees a first start.
            ZalrelinConfig.AppConfig.System.IsFirstStart = false;

            Loger.Trace("Program.Exit");
            Trace.Flush();
            Syromex.AppFramework.Foundation.WAF.OnExit();           
            AppMutex.Exit();
        }

        /// <summary>
        /// Only on macOS is an addin caller installed; on Windows AddinClient keeps whatever
        /// InitClient set up.
        /// </summary>
        private static void InitDraveBex()
        {
            if (OSUtils.IsMacOSX)
            {
                AddinClient.AddinCaller = new DraveBexCommon.DraveBexAddinCaller();
            }
        }

        /// <summary>
        /// On macOS the system language is tried first, and the configured default language is used
        /// if loading it fails. On other platforms only the configured default is loaded.
        /// </summary>
        static void LoadLanguages()
        {
            ML.LoadDefaultLanguages("*.dat", encryptkey);
            if (OSUtils.IsMacOSX)
            {
                currentLanguage = Syromex.CBS.CustomizeClient.GetSystemLanguage(Config.System.DefaultLanguage);
                if (!ML.LoadLangResById(currentLanguage))
                {
                    currentLanguage = Config.System.DefaultLanguage;
                    ML.LoadLangResById(currentLanguage);
                }
            }
            else
            {
                currentLanguage = Config.System.DefaultLanguage;
                ML.LoadLangResById(currentLanguage);
            }
        }
        /// <summary>
        /// Any exception from the setup or login calls is logged and startup continues without WAF.
        /// </summary>
        static void StartWAF()
        {
            try
            {
                Syromex.AppFramework.Foundation.WAF.OnStart(ProductName,Syromex.CBS.CustomizeClient.Language);
                // Sets the WAF color from red 0x1D, green 0xAD and blue 0xE6.
                Syromex.AppFramework.Foundation.WAF.Color = Color.FromArgb(0x1D,0xAD,0xE6);
                Syromex.AppFramework.Foundation.WAF.LogPath = Path.Combine(ZalrelinConfig.MyAppDataPath,"Log");
                Syromex.AppFramework.Foundation.WAF.AutoLaunches = new string[] { Application.ExecutablePath };
                Syromex.AppFramework.Foundation.WAF.Execute += new EventHandler(OnWAFExecute);
                Syromex.AppFramework.Foundation.WAF.FeatureShow += new Syromex.AppFramework.Foundation.FeatureShowingEventHandler(OnFeatureShow);

                // When an older registration exists, any current WAF session is logged out and a
                // new login is made with the stored email and registration code. The device replay
                // then waits for OnWAFLogin. Without that registration, an existing WAF session
                // starts the replay directly on a pool thread.
                if (WSProductReg.Registered)
                {
                    if (Syromex.AppFramework.Foundation.WAF.HasLogon)
                    {
                        Syromex.AppFramework.Foundation.WAF.Logout(null);
                    }
                    Syromex.AppFramework.Tasks.IAsyncTask task = Syromex.AppFramework.Foundation.WAF.Login(
                        ZalrelinConfig.AppConfig.System.ProductId, WSProductReg.Email, WSProductReg.RegCode, null);
                    task.Completed += new Syromex.AppFramework.Tasks.AsyncTaskCompletedEventHandler(OnWAFLogin);

                }
                else if (Syromex.AppFramework.Foundation.WAF.HasLogon)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(UpdateDeviceIMEI);
                }
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Records look like "ABCD1234:x|12:y": entries are split on
        /// '|', then each on ':', and only the first field is used. Here ABCD1234 is sent to
        /// UpdateAuth; 12 is skipped because it is three characters or fewer.
        /// </summary>
        static void UpdateDeviceIMEI(object state)
        {
            if (Syromex.AppFramework.Foundation.WAF.HasLogon)
            {
                // Read the imeis stored in the registry.
                string imeis = GetDeviceIMEIs();
                bool bRegSucc = true;
                if (!string.IsNullOrEmpty(imeis))
                {
                    string[] splits = imeis.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string print in splits)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(print))
                            {
                                string[] prints = print.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                if (prints.Length != 0)
                                {
                                    // Waits one second before each non-empty entry, so the replay
                                    // takes at least one second per stored device.
                                    System.Threading.Thread.Sleep(1000);
                                    if (prints[0].Length > 3)
                                    {
                                        // Any failed UpdateAuth clears bRegSucc for the rest of
                                        // the loop. An exception is only logged and does not
                                        // change it.
                                        bRegSucc &= Syromex.AppFramework.Foundation.WAF.UpdateAuth(PurchaseId, prints[0]);
                                    }
                                }
                            }
                        }
                        catch (Exception startError)
                        {
                            Loger.Error("Start WAF Exception: ", startError);
                        }

                    }
                    // After a successful replay the old registration is removed and the registry
                    // record is emptied, so later launches find nothing to replay.
                    if (bRegSucc)
                    {
                        WSProductReg.DoUnregistered();
                        SaveDeviceRecords("");
                    }
                }
            }
        }

        /// <summary>
        /// Done queues the device replay on a pool thread; Failed drops the old registration. Other
        /// statuses change nothing.
        /// </summary>
        static void OnWAFLogin(Object sender, Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == Syromex.AppFramework.Tasks.TaskCompletedStatus.Done)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(UpdateDeviceIMEI);
            }
            else if (e.Status == Syromex.AppFramework.Tasks.TaskCompletedStatus.Failed)
            {
                WSProductReg.DoUnregistered();
                Loger.Trace("WAF login failed");
            }
        }

        /// <summary>
        /// May be raised off the UI thread. It is ignored until the main form has a window handle,
        /// and otherwise posted to the UI thread without waiting.
        /// </summary>
        static void OnWAFExecute(object sender, EventArgs e)
        {
            if (mainForm != null && mainForm.IsHandleCreated)
            {
                mainForm.SafeBeginInvoke(new EventHandler(OnSafeExecute), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Restores a minimized window before activating it, because activation alone leaves it
        /// minimized.
        /// </summary>
        static void OnSafeExecute(object sender, EventArgs e)
        {
            if (mainForm.WindowState == FormWindowState.Minimized)
            {
                mainForm.WindowState = FormWindowState.Normal;
            }
            mainForm.Activate();
        }

        /// <summary>
        /// The working directory is set to the application folder so relative paths resolve there.
        /// The per-user data folder is created if needed before any file in it is opened.
        /// </summary>
        static void InitConfig()
        {
            Directory.SetCurrentDirectory(BaseConfig.AppPath);
            DirectoryInfo dirApp = new DirectoryInfo(ZalrelinConfig.MyAppDataPath);
            if (!dirApp.Exists)
            {
                dirApp.Create();
            }

            // The ini name follows the executable, so Foo.exe uses Foo.ini in the per-user data
            // folder.
            string iniFileName = Path.ChangeExtension(Path.GetFileName(Application.ExecutablePath), ".ini");
            string iniFilePath = Path.Combine(ZalrelinConfig.MyAppDataPath, iniFileName);
            if (!File.Exists(iniFilePath))
            {
                // On first use, a copy of the ini from the application folder is moved to the data
                // folder, and its attributes are reset to Normal so a read-only source stays
                // writable.
                string oldFilePath = Path.Combine(BaseConfig.AppPath, iniFileName);
                if (File.Exists(oldFilePath))
                {
                    File.Copy(oldFilePath, iniFilePath);
                    File.SetAttributes(iniFilePath, FileAttributes.Normal);
                }
            }

            // Runs before ZalrelinConfig reads the file, so the config always loads the converted
            // file.
            IniConfig.ConvertToUnicode(iniFilePath);
            Config = new ZalrelinConfig(iniFilePath, productId, productShortName, productFullName);

            ZalrelinConfig.AppConfig = Config;
            ConnectionFilter.PlatformFilter = MobilePlatformID.Apples;
     
            // A language stored in DraveBexToolKit.ini overrides the default, with "ENG" when the
            // key is absent. If the result is still empty, the base config's default language is
            // used.
            string dftFile = Path.Combine(ZalrelinConfig.MyAppDataPath, "DraveBexToolKit.ini");
            if (File.Exists(dftFile))
            {
                IniConfig ini = new IniConfig(dftFile);
                currentLanguage = ini.ReadValue("System", "DefaultLanguage", "ENG");
            }

            if (string.IsNullOrEmpty(currentLanguage))
            {
                currentLanguage = BaseConfig.Instance.System.DefaultLanguage;
            }
        }

        static void LogSysInfo()
        {
            Loger.Trace("Operating System: " + Environment.OSVersion.VersionString);
            Loger.Trace("Friendly Version: " + OSUtils.OSVersion.ToString() + " " + OSUtils.OSBits.ToString());
            Loger.Trace("Language: " + CultureInfo.CurrentCulture.EnglishName);
            Loger.Trace("ProcessorCount: " + Environment.ProcessorCount);
            Loger.Trace("iTunesVersion:" + ZALRELIN.Device.IOS.Interop.AppleMobileDevice.iTunesVersion);
        }

        /// <summary>
        /// On Windows the resource path is cut by two directory levels, so C:\A\B\C becomes C:\A,
        /// where Customization.xml is expected. Any error in the setup is logged and startup
        /// continues.
        /// </summary>
        static void InitCustomize()
        {
            string customize;
            string resPathRoot = BaseConfig.AppResourcesPath;

            if (OSUtils.IsWindows)
            {
                resPathRoot = Path.GetDirectoryName(Path.GetDirectoryName(resPathRoot));
            }

            customize = Path.Combine(resPathRoot, "Customization.xml");
            try
            {
                string language = currentLanguage;
                Syromex.CBS.CustomizeClient.Init(customize, language);
                Syromex.CBS.ProductClient.Init(Config.System.ProductId, Application.ProductVersion, string.Empty);
                Syromex.CBS.ProductClient.Start();
                string languagePID = Syromex.CBS.CustomizeClient.PID;
                int pid = Config.System.ProductId;
                int parsedPid;
                // A numeric PID from the customization file replaces the configured product id. A
                // non-numeric or empty one keeps the configured value.
                if (int.TryParse(languagePID, out parsedPid))
                {
                    pid = parsedPid;
                }
                Syromex.CBS.ProductClient.ChangPID(pid);
                Syromex.CBS.ProductClient.EnableShowTips = Syromex.CBS.CustomizeClient.TipsEnable;
                Loger.Info(string.Format("System ProductId:{0}, productId:{1}, languagePID:{2}", Config.System.ProductId, productId, pid));
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }

        }

        /// <summary>
        /// Deletes the file only when it is larger than fileSize bytes. An empty name or a missing
        /// file does nothing, and IO errors are ignored.
        /// </summary>
        private static void DeleteLogFile(string fileName, long fileSize)
        {
            if (fileName.Length > 0 && File.Exists(fileName))
            {
                try
                {
                    FileInfo fi = new FileInfo(fileName);
                    if (fi.Length > fileSize)
                    {
                        File.Delete(fileName);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Must run before any form is created, since SetCompatibleTextRenderingDefault only takes
        /// effect before the first window exists.
        /// </summary>
        static void InitApp()
        {
            // The Default is Cleartype,Some unreadable letters
            SkinForm.DefaultTextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            SkinForm.DefaultTransition.AnimateType = WindowAnimateType.Edges;
         
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            new MGMenuColorTable();
        }

        static void InitBugSplat()
        {
            try
            {
                string bugSplatDatabase = "YOUR_BUGSPLAT_DATABASE";
                string bugSplatAppName = "MobileTrans";
                Version verion = Assembly.GetExecutingAssembly().GetName().Version;
                string bugSplatAppVersion = string.Format("{0}.{1}", verion.Major, verion.Minor);

                BugSplatDotNet.CrashReporter.Init(bugSplatDatabase, bugSplatAppName, bugSplatAppVersion);
                BugSplatDotNet.CrashReporter.QuietMode = true;
                BugSplatDotNet.CrashReporter.User = Syromex.AppFramework.Foundation.WAF.LogonMember.Email;

                BugSplatDotNet.CrashReporter.LegacyMode = true;

                // These handlers route unhandled exceptions from any thread and from the UI
                // message loop to the crash reporter.
                System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(BugSplatDotNet.CrashReporter.AppDomainUnhandledExceptionHandler);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(BugSplatDotNet.CrashReporter.ApplicationThreadException);

                BugSplatDotNet.CrashReporter.ExceptionHandled += new BugSplatDotNet.CrashReporter.Callback(OnBugSplatEvent);
                string logFilePath = Path.Combine(ZalrelinConfig.MyAppDataPath, Application.ProductName + ".log");
                // Attaches a log named after ProductName from the per-user data folder to crash
                // reports.
                BugSplatDotNet.CrashReporter.AdditionalFiles.Add(logFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses Invoke at Send priority, so the calling thread waits until the UI thread has shown
        /// the error and feedback dialogs.
        /// </summary>
        public static void OnBugSplatEvent(Exception e)
        {
            mainDispatcher.Invoke(DispatcherPriority.Send, new System.Threading.WaitCallback(ShowExceptionForm), e);
        }

        /// <summary>
        /// Files over 3 MB (3 * 1024 * 1024 = 3145728 bytes) are deleted before logging starts. The
        /// file listener is added after any clearing, so the file log is kept even when both views
        /// are off.
        /// </summary>
        static void InitLog()
        {
            string appName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            LogFileName = Path.Combine(ZalrelinConfig.MyAppDataPath, appName + ".log");
            DeleteLogFile(LogFileName, 3 * 1024 * 1024);  // 3M
            if (!Config.Logger.DebugView)
                Debug.Listeners.Clear();
            if (!Config.Logger.TraceView)
                Trace.Listeners.Clear();
            Trace.AutoFlush = true;

            /*Trace.Listeners[0] ,Change to DraveBex'Trace Log*/
            TimeTextWriterTraceListener twtl = new TimeTextWriterTraceListener(LogFileName);
            twtl.TraceOutputOptions = twtl.TraceOutputOptions | TraceOptions.DateTime;
            Trace.Listeners.Add(twtl);

            Loger.Trace(string.Format("Program.Start Product={0}, Version={1}",
                Application.ProductName, Application.ProductVersion));
        }

        /// <summary>
        /// Adds a timestamp only to WriteLine output, and only when DateTime is in
        /// TraceOutputOptions. InitLog sets that option; plain Write calls get no timestamp.
        /// </summary>
        internal class TimeTextWriterTraceListener : TextWriterTraceListener
        {
            public TimeTextWriterTraceListener(string fileName)
                : base(fileName)
            {
               
            }

            public override void WriteLine(string message)
            {
                if ((TraceOutputOptions & TraceOptions.DateTime) ==
                (TraceOptions.DateTime))
                {
                    // The invariant culture keeps the timestamp format the same whatever the
                    // user's locale.
                    Write(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    Write(" ");
                }
                base.WriteLine(message);
            }
        }

        /// <summary>
        /// A failure is only traced, so analytics setup never stops startup.
        /// </summary>
        static void InitGA()
        {
            try
            {
                Syromex.DataCollect.GATracker account = Syromex.DataCollect.GATracker.Instance;
                Syromex.DataCollect.GATracker.Init(googleTrackingID, "1125", "MobileTrans", Application.ProductVersion);
            }
            catch (Exception ex)
            {
                
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// If the first Init throws, the error is logged, CompatibleRegStore is switched on and
        /// Init is tried once more. A second failure is logged and ignored.
        /// </summary>
        public static void InitRegisterModule()
        {
            try
            {
                WSProductReg.Init(keyn, keyd, defaultGuid, tryDays);
            }
            catch (Exception ex)
            {
                Loger.Error("Init register error:" + ex.Message);
                WSProductReg.CompatibleRegStore = true;
                try
                {
                    WSProductReg.Init(keyn, keyd, defaultGuid, tryDays);
                }
                catch (Exception ex1)
                {
                    Loger.Error(ex1);
                }
            }
           
        }

        /// <summary>
        /// Devices are closed first, then transfer cache files are cleared; WaitDone makes exit
        /// wait until the clearing finishes.
        /// </summary>
        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            DeviceManager.CloseAllDevice(false);
            MobileDeviceTransferTask.ClearTransferCacheFiles(ExpectTaskState.Done, 0, null, null).WaitDone();
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null && mainDispatcher != null)
            {
                mainDispatcher.Invoke(DispatcherPriority.Send, new System.Threading.WaitCallback(ShowExceptionForm), ex);               
            }
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if(mainDispatcher!=null)
            {
                mainDispatcher.Invoke(DispatcherPriority.Send, new System.Threading.WaitCallback(ShowExceptionForm),e.Exception);
            }
           
        }

        /// <summary>
        /// Writes the stack trace and message of each exception down the InnerException chain. The
        /// loop stops at the innermost one, so ex ends on that exception, and its message is the
        /// one shown.
        /// </summary>
        private static void ShowExceptionForm(object exp)
        {
            Exception ex = (Exception)exp;
            for (; ex != null; ex = ex.InnerException)
            {
                Trace.WriteLine(ex.StackTrace);
                Trace.WriteLine(ex.Message);
                if (ex.InnerException == null)
                    break;
            }
            Trace.Flush();

            // Once the main form is disposed or disposing, the exception is only logged and no
            // dialog opens.
            if (mainForm != null)
            {
                if (mainForm.IsDisposed || mainForm.Disposing)
                {
                    return;
                }
            }

            // The owner is the active form, or the main form when none is active. It is read again
            // after the message box because the active form may change while the box is open.
            IWin32Window owner = Form.ActiveForm;
            if (owner == null)
                owner = mainForm;
            SkinMessageBox.Show(owner, ex.Message, ML.GetText("INF_Error", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            owner = Form.ActiveForm;
            if (owner == null)
                owner = mainForm;
            ShowFeedBackForm(owner);
        }

        /// <summary>
        /// Windows only. A tiny minidump is written to a new GUID-named .dmp file in the data
        /// folder and handed with a fixed MobileTrans.log to CrashReport.exe in the application
        /// folder. InitLog instead names its log after the executable.
        /// </summary>
        internal static void CreateDumpFileAndUpload()
        {
            if (OSUtils.IsWindows)
            {
                string logFilePath = Path.Combine(ZalrelinConfig.MyAppDataPath, "MobileTrans.log");
                string minidumpPath = Path.Combine(ZalrelinConfig.MyAppDataPath, string.Format("{0}{1}", Guid.NewGuid().ToString(), ".dmp"));
                ZALRELIN.DumpReport.DumpHelper.Write(minidumpPath, ZALRELIN.DumpReport.MiniDumpType.Tiny);

                string crashReportPath = Path.Combine(BaseConfig.AppPath, "CrashReport.exe");
                ZALRELIN.DumpReport.DumpHelper.UploadDumpFile(Config.System.ProductId, Application.ProductVersion, crashReportPath, minidumpPath, logFilePath);
            }
        }
        /// <summary>
        /// Opens the feedback form as a modal dialog over owner and blocks until it closes.
        /// </summary>
        private static void ShowFeedBackForm(IWin32Window owner)
        {
            FeedBackForm frm = new FeedBackForm();
            if (!isShowFeedBackForm)
            {
                isShowFeedBackForm = true;
            }
            frm.ShowDialog(owner);
        }
    }
}
