// Stand-in for the native transfer screen (Transface) of the macOS program. It draws nothing: it
// keeps what the controllers set on it (phones, content counts and states, transfer groups and
// tasks, restore and erase state) for whoever looks at the screen, runs its alerts and prompts as
// modal sessions on the main thread until they are answered (AnswerPrompt, as a click would), and
// passes mode changes on to its delegate. Licence state comes from the delegate, so nothing here
// lets a licence check pass.
using System;
using System.Collections.Generic;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MobileTrans.UI
{
	public class Transface : NSObject
	{
		/// <summary>
		/// What the screen shows for one phone.
		/// </summary>
		public sealed class MobileView
		{
			public MobileState State { get; internal set; }
			public string Name { get; internal set; }
			public DeviceSystem Icon { get; internal set; }
			public float ConnectProgress { get; internal set; }
			public long TotalCapacity { get; internal set; }
			public bool InstallingDaemon { get; internal set; }
		}

		/// <summary>
		/// What the screen shows for one kind of content.
		/// </summary>
		public sealed class ContentView
		{
			public TransferContentState State { get; internal set; }
			public bool Checked { get; internal set; }
			public bool Enabled { get; internal set; }
			public int ItemCount { get; internal set; }
		}

		/// <summary>
		/// One content group of the running transfer.
		/// </summary>
		public sealed class GroupView
		{
			public TransferContent Content { get; internal set; }
			public int TotalCount { get; internal set; }
			public int FinishedCount { get; internal set; }
			public TransferGroupState State { get; internal set; }
		}

		/// <summary>
		/// One item of the running transfer.
		/// </summary>
		public sealed class TaskView
		{
			public int GroupID { get; internal set; }
			public string Title { get; internal set; }
			public TransferTaskState State { get; internal set; }
			public float Progress { get; internal set; }
			public KnowedTaskErrorCode? ErrorCode { get; internal set; }
			public string ErrorDescription { get; internal set; }
		}

		/// <summary>
		/// An alert or prompt waiting for the user.
		/// </summary>
		public sealed class Prompt
		{
			public string Kind { get; internal set; }
			public string Text { get; internal set; }
		}

		private readonly object sync = new object();
		private readonly Dictionary<MobileIdentifier, MobileView> mobiles = new Dictionary<MobileIdentifier, MobileView>();
		private readonly Dictionary<TransferContent, ContentView> contents = new Dictionary<TransferContent, ContentView>();
		private readonly Dictionary<int, GroupView> groups = new Dictionary<int, GroupView>();
		private readonly Dictionary<int, TaskView> tasks = new Dictionary<int, TaskView>();
		private readonly Dictionary<int, KeyValuePair<WipeStatus, int>> wipeItems = new Dictionary<int, KeyValuePair<WipeStatus, int>>();
		private readonly List<string[]> collected = new List<string[]>();
		private readonly List<string> boundDevices = new List<string>();
		private readonly NSWindow alertWindow = new NSWindow { Title = "Alert" };
		private readonly NSWindow promptWindow = new NSWindow { Title = "Prompt" };
		private readonly NSWindow aboutPanel = new NSWindow { Title = "About" };
		private readonly NSWindow recoveryModeWindow = new NSWindow { Title = "Recovery mode" };
		private readonly NSWindow confirmWipeWindow = new NSWindow { Title = "Confirm erase" };
		private readonly NSWindow wipeWindow = new NSWindow { Title = "Erase" };
		private NSThread verifyThread;
		private Prompt currentPrompt;
		private string promptAnswer;
		private int trialLimitStatus;

		public Transface()
		{
			ConnectWindow = new NSWindow { Title = "Connect" };
			TransferWindow = new NSWindow { Title = "Transfer" };
			FeedbackWindow = new NSWindow { Title = "Feedback" };
			TrialLimitWindow = new NSWindow { Title = "Trial limit" };
			InstallDeamonWindow = new NSWindow { Title = "Install helper" };
			AndroidAuthorizeTipWindow = new NSWindow { Title = "Android authorization" };
			USBDebugTipWindow = new NSWindow { Title = "USB debugging" };
			LGPTPWindow = new NSWindow { Title = "LG PTP mode" };
			AndroidRecommendationWindow = new NSWindow { Title = "Android recommendation" };
			iOSRecommendationWindow = new NSWindow { Title = "iOS recommendation" };
			AndroidReconnectTipWindow = new NSWindow { Title = "Android reconnect" };
		}

		public TransfaceDelegate Delegate { get; set; }

		public NSWindow ConnectWindow { get; private set; }
		public NSWindow TransferWindow { get; private set; }
		public NSWindow FeedbackWindow { get; private set; }
		public NSWindow TrialLimitWindow { get; private set; }
		public NSWindow InstallDeamonWindow { get; private set; }
		public NSWindow AndroidAuthorizeTipWindow { get; private set; }
		public NSWindow USBDebugTipWindow { get; private set; }
		public NSWindow LGPTPWindow { get; private set; }
		public NSWindow AndroidRecommendationWindow { get; private set; }
		public NSWindow iOSRecommendationWindow { get; private set; }
		public NSWindow AndroidReconnectTipWindow { get; private set; }

		#region What the screen shows

		public int MobileConnectCount { get; private set; }
		public bool FlipEnabled { get; private set; }
		public bool StartCopyEnabled { get; private set; }
		public bool DestinationClearState { get; private set; }
		public TransMode CurrentMode { get; private set; }
		public RestoreMode CurrentRestoreMode { get; private set; }
		public TransMode TransferMode { get; private set; }
		public bool TransferStarted { get; private set; }
		public TransferState CurrentTransferState { get; private set; }
		public float TransferProgress { get; private set; }
		public bool ChildItemsShown { get; private set; }
		public NSArray RestoreData { get; private set; }
		public string iTunesMusicSelectSize { get; private set; }
		public NSArray ClearDataContents { get; private set; }
		public NSArray FeedbackLogFiles { get; private set; }
		public string FeedbackEmail { get; private set; }
		public int RecoveryMode { get; private set; }
		public bool WipeDeviceRestarting { get; private set; }
		public int EraseTaskID { get; private set; }
		public object iCloudLoginResultValue { get; private set; }
		public object iCloudDownloadResultValue { get; private set; }
		public int iCloudDownloadedBytes { get; private set; }
		public int iCloudDownloadSize { get; private set; }
		public object iCloudParseResultValue { get; private set; }
		public NSArray iCloudBackupFileInfos { get; private set; }
		public bool? DecryptBackupFileSucceeded { get; private set; }
		public string BlackBerryAccount { get; private set; }
		public string BlackBerryPassword { get; private set; }
		public int BB10ErrorCode { get; private set; }
		public bool BB10PasswordValid { get; private set; }
		public string BB10Key { get; private set; }

		public MobileView Mobile(MobileIdentifier id)
		{
			lock (sync)
			{
				MobileView view;
				if (!mobiles.TryGetValue(id, out view))
				{
					view = new MobileView();
					mobiles.Add(id, view);
				}
				return view;
			}
		}

		public ContentView Content(TransferContent content)
		{
			lock (sync)
			{
				ContentView view;
				if (!contents.TryGetValue(content, out view))
				{
					view = new ContentView();
					contents.Add(content, view);
				}
				return view;
			}
		}

		public IDictionary<int, GroupView> Groups
		{
			get
			{
				lock (sync)
				{
					return new Dictionary<int, GroupView>(groups);
				}
			}
		}

		public IDictionary<int, TaskView> Tasks
		{
			get
			{
				lock (sync)
				{
					return new Dictionary<int, TaskView>(tasks);
				}
			}
		}

		/// <summary>
		/// The state and value of each erase category, by category number.
		/// </summary>
		public IDictionary<int, KeyValuePair<WipeStatus, int>> WipeItems
		{
			get
			{
				lock (sync)
				{
					return new Dictionary<int, KeyValuePair<WipeStatus, int>>(wipeItems);
				}
			}
		}

		/// <summary>
		/// The usage events reported through collect (category, key, value); none leaves the
		/// program.
		/// </summary>
		public IList<string[]> Collected
		{
			get
			{
				lock (sync)
				{
					return collected.ToArray();
				}
			}
		}

		/// <summary>
		/// The alert or prompt that is open, or null.
		/// </summary>
		public Prompt CurrentPrompt
		{
			get { return currentPrompt; }
		}

		#endregion

		#region What the user does

		/// <summary>
		/// Answers the open alert or prompt with a button code (and, for a prompt that asks for
		/// text, the text typed).
		/// </summary>
		public void AnswerPrompt(int code, string text)
		{
			NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
			{
				if (currentPrompt == null)
					return;
				promptAnswer = text;
				NSApplication.SharedApplication.StopModalWithCode(code);
			});
		}

		/// <summary>
		/// Picks a button of the trial-limit window, which then closes.
		/// </summary>
		public void ChooseTrialLimit(int statusCode)
		{
			NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
			{
				trialLimitStatus = statusCode;
				TrialLimitWindow.Close();
			});
		}

		#endregion

		#region Licence

		/// <summary>
		/// Registered when the delegate says so.
		/// </summary>
		public bool isAuth()
		{
			TransfaceDelegate del = Delegate;
			return del != null && del.IsRegistered() == 1;
		}

		/// <summary>
		/// 1 when the registered account may use the device, 4 when it already holds its limit of
		/// devices, 0 when the program is not registered.
		/// </summary>
		public int authStatus(NSString deviceID)
		{
			if (!isAuth())
				return 0;
			lock (sync)
			{
				if (deviceID == null || boundDevices.Contains(deviceID.ToString()) || boundDevices.Count < Delegate.limitCount())
					return 1;
				return 4;
			}
		}

		/// <summary>
		/// Binds the device to the registered account; the result is as authStatus.
		/// </summary>
		public int authWithDeviceid(NSString deviceID)
		{
			int status = authStatus(deviceID);
			if (status == 1 && deviceID != null)
			{
				lock (sync)
				{
					if (!boundDevices.Contains(deviceID.ToString()))
						boundDevices.Add(deviceID.ToString());
				}
			}
			return status;
		}

		public string memberEmail()
		{
			TransfaceDelegate del = Delegate;
			NSString email = del == null ? null : del.usedEmail();
			return email == null ? null : email.ToString();
		}

		public int TransferLimitTimes()
		{
			TransfaceDelegate del = Delegate;
			return del == null ? 0 : del.limitCount();
		}

		public int TrialLimitWindowStatusCode()
		{
			return trialLimitStatus;
		}

		/// <summary>
		/// The thread the licence check runs on; its run loop serves selectors performed on it.
		/// </summary>
		public NSThread RegistVerifyThread()
		{
			lock (sync)
			{
				if (verifyThread == null)
				{
					verifyThread = new NSThread();
					verifyThread.Start();
				}
				return verifyThread;
			}
		}

		public void runWAFLimitAlert(TransferAlertID alertID)
		{
			RunPrompt(alertWindow, alertID.ToString(), null);
		}

		#endregion

		#region Phones

		public void ChangeMobieConnectCount(int count)
		{
			MobileConnectCount = count;
		}

		public void ChangeFlipEnabled(bool enabled)
		{
			FlipEnabled = enabled;
		}

		public void ChangeMobileState(MobileIdentifier nMobileID, MobileState state)
		{
			Mobile(nMobileID).State = state;
		}

		public void ChangeMobileName(MobileIdentifier nMobileID, string name)
		{
			Mobile(nMobileID).Name = name;
		}

		public void ChangeMobileIcon(MobileIdentifier nMobileID, DeviceSystem system)
		{
			Mobile(nMobileID).Icon = system;
		}

		public void ChangeMobileConnectProgress(MobileIdentifier nMobileID, float progress)
		{
			Mobile(nMobileID).ConnectProgress = progress;
		}

		public void ChangeMobileInstallDeamon(MobileIdentifier nMobileID, bool installing)
		{
			Mobile(nMobileID).InstallingDaemon = installing;
		}

		public void ChangeMobileTotalCapacity(MobileIdentifier nMobileID, long capacity)
		{
			Mobile(nMobileID).TotalCapacity = capacity;
		}

		/// <summary>
		/// The recovery-mode tip for DFU (1) or recovery (0) mode.
		/// </summary>
		public NSWindow displayiOSRecoveryModeView(int mode)
		{
			RecoveryMode = mode;
			recoveryModeWindow.Title = mode == 1 ? "DFU mode" : "Recovery mode";
			return recoveryModeWindow;
		}

		#endregion

		#region Mode and content

		/// <summary>
		/// Switches the screen to the mode's page; the page change reaches the delegate from the
		/// main thread's run loop, as a page change does.
		/// </summary>
		public void modeChanged(TransMode mode, RestoreMode restoreMode)
		{
			CurrentMode = mode;
			CurrentRestoreMode = restoreMode;
			BeginInvokeOnMainThread(() =>
			{
				TransfaceDelegate del = Delegate;
				if (del != null)
					del.EnterTransferPage(mode, restoreMode);
			});
		}

		public void ChangeStartCopyEnabled(bool enabled)
		{
			StartCopyEnabled = enabled;
		}

		public void ChangeDestinationClearState(bool clear)
		{
			DestinationClearState = clear;
		}

		public void SetContentState(TransferContent content, TransferContentState state)
		{
			Content(content).State = state;
		}

		public void SetContentChecked(TransferContent content, bool isChecked)
		{
			Content(content).Checked = isChecked;
		}

		public void SetContentEnable(TransferContent content, bool enabled)
		{
			Content(content).Enabled = enabled;
		}

		public void SetContentItemCount(TransferContent content, int count)
		{
			Content(content).ItemCount = count;
		}

		public void SetRestoreData(NSArray restoreData)
		{
			RestoreData = restoreData;
		}

		public void SetiTunesMusicSelectSize(string size)
		{
			iTunesMusicSelectSize = size;
		}

		/// <summary>
		/// Asks whether the listed content (TransferContent numbers) may be cleared from the
		/// device first; 1 means yes.
		/// </summary>
		public int ClearDataAlert(NSArray contents, string deviceName)
		{
			ClearDataContents = contents;
			return RunPrompt(alertWindow, "ClearDataAlert", deviceName);
		}

		/// <summary>
		/// Asks to confirm the transfer from one device to the other; 1 means go on.
		/// </summary>
		public int ConfirmContentAlert(string sourceName, string destinationName)
		{
			return RunPrompt(alertWindow, "ConfirmContentAlert", sourceName + " -> " + destinationName);
		}

		public int CommonAlert(TransferAlertID alertID)
		{
			return RunPrompt(alertWindow, alertID.ToString(), null);
		}

		public int CommonAlertWithString(TransferAlertID alertID, string text)
		{
			return RunPrompt(alertWindow, alertID.ToString(), text);
		}

		#endregion

		#region Transfer

		/// <summary>
		/// Clears the previous transfer's groups and tasks for a transfer in the mode.
		/// </summary>
		public void TransferWillStart(TransMode mode)
		{
			lock (sync)
			{
				groups.Clear();
				tasks.Clear();
			}
			TransferMode = mode;
			TransferStarted = false;
			TransferProgress = 0;
			CurrentTransferState = TransferState.Normal;
		}

		public void TransferDidStart()
		{
			TransferStarted = true;
		}

		public void DisplayChildItem(bool display)
		{
			ChildItemsShown = display;
		}

		public void AddTransferGroup(int groupID, TransferContent content, int totalCount)
		{
			lock (sync)
			{
				groups[groupID] = new GroupView { Content = content, TotalCount = totalCount };
			}
		}

		public void AddTransferTask(int taskID, string title, int groupID)
		{
			lock (sync)
			{
				tasks[taskID] = new TaskView { GroupID = groupID, Title = title };
			}
		}

		public void SetGroupState(int groupID, TransferGroupState state)
		{
			Group(groupID).State = state;
		}

		public void SetGroupFinishItemCount(int groupID, int count)
		{
			Group(groupID).FinishedCount = count;
		}

		public void AddGroupFinishItemCount(int groupID)
		{
			lock (sync)
			{
				Group(groupID).FinishedCount++;
			}
		}

		public void SetTaskState(int taskID, TransferTaskState state)
		{
			Task(taskID).State = state;
		}

		public void SetTaskProgress(int taskID, float progress)
		{
			Task(taskID).Progress = progress;
		}

		public void SetTaskFailErrorCode(int taskID, KnowedTaskErrorCode code)
		{
			Task(taskID).ErrorCode = code;
		}

		public void SetTaskFailErrorDescription(int taskID, string description)
		{
			Task(taskID).ErrorDescription = description;
		}

		public void SetTransferProgress(float progress)
		{
			TransferProgress = progress;
		}

		public void SetTranferState(TransferState state)
		{
			CurrentTransferState = state;
		}

		/// <summary>
		/// Asks for the password to encrypt an iPhone backup with; null when the prompt is not
		/// answered with OK (1).
		/// </summary>
		public string PassWordFromiOSBackupEncryWindow()
		{
			int code = RunPrompt(promptWindow, "PassWordFromiOSBackupEncryWindow", null);
			return code == 1 ? promptAnswer : null;
		}

		#endregion

		#region Restore

		public void iCloudLoginResult(LogoinAuthResult result)
		{
			iCloudLoginResultValue = result;
		}

		public void iCloudDownloadProgress(int progress, int size)
		{
			iCloudDownloadedBytes = progress;
			iCloudDownloadSize = size;
		}

		public void iCloudDownloadResult(DownloadBackupResult result)
		{
			iCloudDownloadResultValue = result;
		}

		public void ParseiCloudBackupInfoResult(ParseBackupInfoResult result, NSArray fileinfos)
		{
			iCloudParseResultValue = result;
			iCloudBackupFileInfos = fileinfos;
		}

		public void decryptBackupFileResult(bool success)
		{
			DecryptBackupFileSucceeded = success;
		}

		/// <summary>
		/// Shows the BlackBerry sign-in for the account; the user's answer goes to the delegate's
		/// SendBlackBerry10KeyWithAccount.
		/// </summary>
		public void getBlackBerryPasswordWithAccount(string account, string password)
		{
			BlackBerryAccount = account;
			BlackBerryPassword = password;
		}

		public void BB10PasswordValidOrBackupDecryptFinished(int errorCode, bool pwIsValid, string key)
		{
			BB10ErrorCode = errorCode;
			BB10PasswordValid = pwIsValid;
			BB10Key = key;
		}

		#endregion

		#region Erase

		public void openConfirmWipeWindow()
		{
			confirmWipeWindow.MakeKeyAndOrderFront(this);
		}

		public void openWipeWindowforSE()
		{
			lock (sync)
			{
				wipeItems.Clear();
			}
			WipeDeviceRestarting = false;
			confirmWipeWindow.OrderOut(this);
			wipeWindow.MakeKeyAndOrderFront(this);
		}

		public void transferTaskForSE(int category, WipeStatus status, int value, int taskID)
		{
			lock (sync)
			{
				wipeItems[category] = new KeyValuePair<WipeStatus, int>(status, value);
			}
			EraseTaskID = taskID;
		}

		public void wipeDeviceWillRestartForSE()
		{
			WipeDeviceRestarting = true;
		}

		/// <summary>
		/// Asks the user to finish the factory reset on the phone; 0 asks to send it again.
		/// </summary>
		public int openRestoreWindow()
		{
			return RunPrompt(promptWindow, "openRestoreWindow", null);
		}

		#endregion

		#region Menu windows and usage

		public void ShowAboutPanel()
		{
			aboutPanel.MakeKeyAndOrderFront(this);
		}

		public void InitializeFeedback(NSArray logFiles, string email)
		{
			FeedbackLogFiles = logFiles;
			FeedbackEmail = email;
		}

		public void collect(string category, string key, string value, NSNumber number)
		{
			lock (sync)
			{
				collected.Add(new[] { category, key, value });
			}
		}

		#endregion

		private GroupView Group(int groupID)
		{
			lock (sync)
			{
				GroupView view;
				if (!groups.TryGetValue(groupID, out view))
				{
					view = new GroupView();
					groups.Add(groupID, view);
				}
				return view;
			}
		}

		private TaskView Task(int taskID)
		{
			lock (sync)
			{
				TaskView view;
				if (!tasks.TryGetValue(taskID, out view))
				{
					view = new TaskView();
					tasks.Add(taskID, view);
				}
				return view;
			}
		}

		/// <summary>
		/// Shows the window modally with the prompt until AnswerPrompt stops it; returns the
		/// button code.
		/// </summary>
		private int RunPrompt(NSWindow window, string kind, string text)
		{
			int code = 0;
			InvokeOnMainThread(() =>
			{
				Prompt outer = currentPrompt;
				currentPrompt = new Prompt { Kind = kind, Text = text };
				promptAnswer = null;
				try
				{
					code = NSApplication.SharedApplication.RunModalForWindow(window);
				}
				finally
				{
					window.OrderOut(this);
					currentPrompt = outer;
				}
			});
			return code;
		}
	}
}
