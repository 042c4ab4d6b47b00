/*
 * Drives a phone erase for iPhone and Android as a chain of asynchronous wipe stages, each started
 * through the device's IWipeManager.FullWipe with a completion callback that reports the finished
 * item to the Transface UI and starts the next stage. SEControl_setPara must run first to supply
 * the device, UI and wipe level; prepareWipeData then builds the platform wipe device and opens
 * the confirm window, and SEControl_WipeData starts the chain. On iPhone the order is the Find My
 * iPhone check, then apps, media, photos and reset settings, after which the phone restarts and
 * SEControl_WipingDeviceConnect finishes with fill-blank data. On Android the order is apps,
 * media, photos, fill-blank data and a factory reset confirmed through a restore window. Shared
 * flags (isCancel, isWiping, isWorking, isComplete), currentWipeStep and currentWorkItem tie the
 * callbacks, disconnect handling and progress reporting together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MonoMac.Foundation;
using MobileTrans.UI;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.SEAndroid;
using ZALRELIN.Device.SEIOS;

namespace ZALRELIN.Control.SE
{
    public class SEControl : NSObject
    {
        public SEControl()
        {
            // WipeNote acts as the "no item in progress" marker: the disconnect and progress
            // handlers do nothing while currentWorkItem holds it.
            wipeLevel = WipeLevel.DEFAULT;
            currentWipeStep = WipeStep.NONE;
            currentWorkItem = WipeListItem.WipeNote;
        }

        //Destructors
        ~SEControl()
        {
            // Finalizer path: only the base cleanup runs here, because the device event and the
            // Android device are released only by the public Dispose.
            Dispose(false);
        }

        public void Dispose()
        {
            if (device != null)
            {
                // Unhooks the disconnect handler so a later disconnect cannot call ForceClose on a
                // disposed controller.
                device.Connection.DisConnected -= source_DisConnected;
            }
            if(currentDevice != null && currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
            {
                SEAndroidDevice currentSeAndroidDevice = currentDevice as SEAndroidDevice;
                // The as-cast follows the platform check, so it relies on an Android device always
                // being an SEAndroidDevice, which prepareWipeData ensures.
                currentSeAndroidDevice.Dispose();
            }  
            currentDevice = null;
            // Runs NSObject's own disposal; SuppressFinalize then keeps the finalizer from
            // disposing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        } 

        private WipeLevel wipeLevel;
        private IMobileDevice device;
        private IWipeDevice currentDevice;
        private bool isComplete;
        private bool isCancel;
        private bool isWiping;
        private bool isWorking;
        /// <summary>
        /// Set only while the Android restore window loop runs, so the disconnect the reset causes
        /// does not raise a connection-lost alert.
        /// </summary>
        private bool isResetWinodow = false;
        /// <summary>
        /// Last step reported through WipeStepChanged; WipeItemCompleted switches on it to pick the
        /// next stage, and SHUTDOWN marks the expected iPhone restart.
        /// </summary>
        private WipeStep currentWipeStep;
        /// <summary>
        /// The one running wipe task; every cancel path cancels it and sets it to null, and
        /// callbacks replace it when they start the next stage.
        /// </summary>
        private IAsyncTask wipeTask;
        private WipeListItem currentWorkItem;
        public Transface transUI;
        /// <summary>
        /// Passed with every UI update so the UI can route progress to the right erase task.
        /// </summary>
        public int eraseTaskID;

        //when erasing at wipe,disconnect the phone, Android has alert and iOS has no alert
        public void deviceDisConnectWhenWipe()
        {
            // Android case: an item is in progress and the restore window is not open, so the drop
            // is unexpected; remaining items are failed and the user is alerted.
            if ((currentWorkItem != WipeListItem.WipeNote) && (device.DeviceInfo.OSPlatform == MobilePlatformID.Android) && !isResetWinodow)
            {
                // The UI update and alert run on the main thread; currentWorkItem is reset there
                // too, so a second disconnect event does not alert again.
                InvokeOnMainThread(() =>
                {
                    this.updateUIFailState();
                    transUI.CommonAlert(TransferAlertID.ANDROID_WIPING_CONNECT_LOST);
                    currentWorkItem = WipeListItem.WipeNote;
                });

            }      
                //when finish ios, disconnect, no alert. To make it, if currentWipeStep==WipeStep.SHUTDOWN, test when OS<=5
            else if ((currentWipeStep != WipeStep.SHUTDOWN) && (currentWorkItem != WipeListItem.WipeNote) && (device.DeviceInfo.OSPlatform == MobilePlatformID.iPhone))
            {
                InvokeOnMainThread(() =>
                {
                    this.updateUIFailState();
                    // Both platforms use the same connection-lost alert ID.
                    transUI.CommonAlert(TransferAlertID.ANDROID_WIPING_CONNECT_LOST);
                    currentWorkItem = WipeListItem.WipeNote;
                });
            }
        }

        //After disconnect,under process interrupt, not process should be fail
        private void updateUIFailState()
        {
            //common process
            int[] failItems = { (int)WipeListItem.WipeApp, (int)WipeListItem.WipeMedia, (int)WipeListItem.WipePhoto, (int)WipeListItem.WipePersonalData, (int)WipeListItem.WipeFillBlankData };
            // Each listed item whose enum value is at or above the current item's is marked
            // failed; if the enum follows the listed order, a drop during WipeMedia fails media,
            // photos, personal data and fill-blank data and leaves apps as already reported.
            int count = failItems.GetLength(0);
            for (int i = 0; i < count; i++)
            {
                int tempItem = failItems[i];
                if (tempItem >= (int)currentWorkItem)
                {
                    UpdateUIState(tempItem, WipeStatus.FAILED, 100); 
                }
            }
            //Android special, when wiping personal data or fillblank,pop restore reset setting windows.At that time,cannot found device.So wipewindow will update this.
            if(device.DeviceInfo.OSPlatform==MobilePlatformID.Android)
            {
                if(currentWorkItem==WipeListItem.WipeFillBlankData){
                    UpdateUIState((int)WipeListItem.WipeFillBlankData, WipeStatus.FAILED, 100);
                    UpdateUIState((int)WipeListItem.WipePersonalData,WipeStatus.FAILED, 100);
                }
                else if(currentWorkItem ==WipeListItem.WipePersonalData){
                    UpdateUIState((int)WipeListItem.WipePersonalData, WipeStatus.FAILED, 100);
                }
            }
        }

        //Check IOS17 action state,After action,iPhone reboot.When first deviceconnecting,if now is reboot, should alert disconnet message.
        public bool getDeviceisWipeState()
        {
            // isWiping becomes true once the apps stage finishes, so this is true only for a
            // controller that got past apps and sent the iPhone into its restart.
            if (currentWipeStep == WipeStep.SHUTDOWN && isWiping)
            {
                return true;
            }
            return false;
        }
        private void source_DisConnected(object sender, EventArgs e)
        {
            // After WipeComplete_success or WipeComplete_failed set isComplete, a disconnect no
            // longer stops anything.
            if (!isComplete)
            {
                ForceClose();
            }
        }
        
        public void ForceClose()
        {
            if (currentDevice == null)
            {
                return;
            }
            if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
            {
                // During SHUTDOWN the iPhone is expected to drop off while it restarts, so the
                // wipe is left running for SEControl_WipingDeviceConnect to resume.
                if (currentWipeStep != WipeStep.SHUTDOWN)
                {
                    StopWork();
                }
            }
            else if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
            {
                StopWork();
            }

        }

        public void OnClosed(EventArgs e)
        {
            // Resets the step and cancels the task but leaves isCancel unchanged, unlike StopWork.
            currentWipeStep = WipeStep.NONE;
            if (wipeTask != null)
            {
                wipeTask.Cancel();
                wipeTask = null;
            }

        }

        public void prepareWipeData()
        {
            try
            {
                // Requires SEControl_setPara to have set device; otherwise the null device throws
                // and the catch below logs it.
                if (device.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    // Records the start click under a platform-specific event name.
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("ClickStartEraseAllData", "iOSClickStartEraseAllData");
                    currentDevice = new SEIOSDevice(device);
                }
                else if (device.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                {
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("ClickStartEraseAllData", "AndroidClickStartEraseAllData");
                    bool isEmptyOSVersion = String.IsNullOrEmpty(device.DeviceInfo.OSVersion);
                    bool isFourKitkat = false;//4.4
                    try{
                        // Version throws on strings without at least a major and minor part or
                        // with non-numeric parts; "4.4.2" gives true, while "10" or an empty
                        // string throws and leaves the flag false.
                        isFourKitkat = new Version(device.DeviceInfo.OSVersion)>= new Version("4.4");
                    }catch(Exception)
                    {

                    }

                    bool isSDCardEmpty = String.IsNullOrEmpty(device.StorageInfos.ExternalCard.RootPath);
                    // The SD card alert is only a notice: the Android wipe device is still created
                    // and the confirm window still opens.
                    if (!isEmptyOSVersion && isFourKitkat && !isSDCardEmpty)
                    {
                        this.InvokeOnMainThread(() =>
                        {
                            transUI.CommonAlert(TransferAlertID.SDCARD_UNMOUNT);
                        });
                    }

                    currentDevice = new SEAndroidDevice(device);
                }
                InvokeOnMainThread(() =>
                {
                    // The confirm window is the next step; SEControl_WipeData's handler signature
                    // suggests it is wired to that window's confirmation.
                    transUI.openConfirmWipeWindow();
                });
            }
            catch (Exception ex)
            {
                // On any failure the confirm window is not opened and currentDevice may stay null,
                // which makes StartWork_WipeData do nothing.
                isWiping = false;
                Loger.WriteLine("prepare erase exception :" + ex, LogLevel.ERR); 
            }
            finally { }
        }

        public void SEControl_WipeData(object sender, EventArgs e)
        {
            StartWork_WipeData();
        }

        private void StartWork_WipeData()
        {
            // Without a device from prepareWipeData nothing starts and isWorking stays false.
            if (currentDevice != null)
            {
                isWorking = true;
                if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    //Backup Encry Settings
                    bool hasBackupSet = true;
                    bool userCanceled = false;
                    // When the device is missing, offline or not an iPhone the check is skipped
                    // with hasBackupSet true, which means the wipe does not start.
                    if (device == null || !device.Connection.IsOnline || device.DeviceInfo.OSPlatform != MobilePlatformID.iPhone)
                    {
                        hasBackupSet = true;
                    }
                    else
                    {
                        // Blocks on user alerts until the backup encryption, Find My iPhone and
                        // passcode conditions are cleared or the user gives up.
                        hasBackupSet = CheckBackupiSEnryption(out userCanceled);
                    }

                    // Starts only when the user did not cancel and no condition is still set;
                    // otherwise the method returns with isWorking left true.
                    if (!userCanceled && !hasBackupSet)
                    {
                        IWipeManager t = currentDevice.WipeManager;
                        if (t == null)
                        {
                            return;
                        }
                        // The iPhone chain begins with the Find My iPhone check; the erase window
                        // opens only after FindiPhoneCompleted sees it succeed.
                        wipeTask = t.FullWipe(wipeLevel, WipeCategory.FindIPhone, new SyncCompletedHandler(FindiPhoneCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                    }
                    else
                    {
                        return;
                    }
                }
                else if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                {
                    currentWorkItem = WipeListItem.WipeApp;
                    isWorking = true;
                    IWipeManager t = currentDevice.WipeManager;
                    if (t == null)
                    {
                        return;
                    }
                    // Android skips that check, so the erase window opens and apps are shown as
                    // started before the first stage runs.
                    this.InvokeOnMainThread(() =>
                    {
                        transUI.openWipeWindowforSE();
                        UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                    });

                    wipeTask = t.FullWipe(wipeLevel, WipeCategory.Apps, new SyncCompletedHandler(WipeItemCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                    // Progress is hooked after FullWipe returns, so any progress raised during
                    // that call is not seen.
                    wipeTask.ProgressChanged += wipeTask_ProgressChanged;

                }
            }
        }

        /// <summary>
        /// return value is not for using, just indicate the condition that user has set or not.
        /// </summary>
        /// <returns></returns>
        private bool CheckBackupiSEnryption(out bool userCanceled)
        {
            bool isCanceled = false;

            IIOSDeviceInfo backup = device.DeviceInfo as IIOSDeviceInfo;

            int nEncry = 0;
            if (backup != null)
            {
                // check the setting items about iphone backup
                nEncry = GetiTunesBackupiSEncry(backup);
                // Zero means no blocking condition and no alerts are shown.
                if (nEncry != 0)
                {
                    bool retry = false;
                    int nret = 0; // 0: retry
                    while (nEncry != 0)
                    {
                        retry = false;
                        nret = 0;
                        // InvokeOnMainThread waits for the block, so nret, retry and isCanceled
                        // are set before the checks below read them.
                        this.InvokeOnMainThread(() =>
                        {                            
                            // The code -35 is the passcode case and -37 the Find My iPhone case.
                            // Other non-zero codes show the backup encryption alert only when
                            // encryption is still on.
                            if (nEncry == -35)
                            {
                                nret = transUI.CommonAlert(TransferAlertID.PASSWORD_SETTING_IPHONE);
                            }
                            else if (nEncry == -37)
                            {
                                nret = transUI.CommonAlert(TransferAlertID.FIND_MY_PHONE_IPHONE);
                            }
                            else if (backup.BackupWillEncrypt)
                            {
                                nret = transUI.CommonAlert(TransferAlertID.BACKUP_ENCRYPT_IPHONE);
                            }

                            // A non-zero alert result means the user wants to check again; zero
                            // ends the loop as a cancel. If none of the three alerts is shown, for
                            // example -31 after encryption was turned off, nret stays 0 and this
                            // also counts as a cancel.
                            if (nret != 0)
                            {
                                retry = true;
                            }

                            isCanceled = !retry;
                        });
                        
                        if (retry)
                        {
                            // Rechecks the device info, so the loop ends as soon as every
                            // condition is cleared.
                            nEncry = GetiTunesBackupiSEncry(backup);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            userCanceled = isCanceled;
            // True while some condition is still set after the loop, whether the user gave up or
            // not.
            return (nEncry == 0) ? false : true;
        }

        private int GetiTunesBackupiSEncry(IIOSDeviceInfo deviceInfo)
        {
            int nRet = 0;           
            // iphone backup is not protected
            if (deviceInfo.BackupWillEncrypt)
            {// backup is encrypted but the password is set
                nRet = -31;
            }
            else if (deviceInfo.FindMyiPhone)
            {
                // display find my iphone alert
                nRet = -37;
            }
            else if (deviceInfo.PasswordProtected)
            {
                nRet = -35;
            }
            else
            {
                nRet = 0;
            }
            return nRet;
        }

        private void UpdateUIState(int cate, WipeStatus status, int value)
        {
            // With no UI attached, state updates are dropped quietly.
            if (transUI != null)
            {
                transUI.transferTaskForSE(cate, status, value, eraseTaskID);
            }
        }

        private void BackUpEncryCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The callback may arrive off the main thread; its handling is queued onto the main
            // thread and returns at once.
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // After StopWork the task is cancelled instead of continuing the chain.
                    if (isCancel)
                    {
                        if (wipeTask != null)
                        {
                            wipeTask.Cancel();
                            wipeTask = null;
                        }
                    }
                    else
                    {
                        wipeTask = null;
                        switch (e.Result)
                        {
                            case SyncResult.Success:
                                IWipeManager wipeManager = currentDevice.WipeManager;

                                if (wipeManager == null)
                                {
                                    return;
                                }

                                // A cleared backup check moves on to the Find My iPhone stage, the
                                // same one StartWork_WipeData starts directly.
                                wipeTask = wipeManager.FullWipe(wipeLevel, WipeCategory.FindIPhone, new SyncCompletedHandler
                                    (
                                        FindiPhoneCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                                break;
                            case SyncResult.Fail:
                                {
                                    int nEnRet = -1;
                                    // Error codes match those from GetiTunesBackupiSEncry: -35 is
                                    // the passcode case and -31 the backup encryption case.
                                    if (e.ErrorCode == -35)
                                    { // password
                                        this.InvokeOnMainThread(() =>
                                        {
                                            transUI.CommonAlert(TransferAlertID.PASSWORD_SETTING_IPHONE);
                                        });
                                        
                                        // Both known codes set nEnRet to 0, which reruns the check
                                        // below with this method as its callback, so the alert
                                        // repeats until the condition clears.
                                        nEnRet = 0;
                                    }
                                    else if (e.ErrorCode == -31)
                                    {//backup encrypt
                                        this.InvokeOnMainThread(() =>
                                        {
                                            transUI.CommonAlert(TransferAlertID.BACKUP_ENCRYPT_IPHONE);
                                        });
                                        nEnRet = 0;
                                    }
                                    else
                                    {
                                        if (wipeTask != null)
                                        {
                                            wipeTask.Cancel();
                                            wipeTask = null;
                                        }
                                        isWorking = false;
                                        // Any other error ends the whole erase: the task is
                                        // dropped, isCancel stops later callbacks, and every item
                                        // is marked failed.
                                        isCancel = true;
                                        this.InvokeOnMainThread(() =>
                                        {
                                            UpdateUIState((int)WipeListItem.WipeApp, WipeStatus.FAILED, 100);
                                            UpdateUIState((int)WipeListItem.WipeMedia, WipeStatus.FAILED, 100);
                                            UpdateUIState((int)WipeListItem.WipePhoto, WipeStatus.FAILED, 100);
                                            UpdateUIState((int)WipeListItem.WipeFillBlankData, WipeStatus.FAILED, 100);
                                            UpdateUIState((int)WipeListItem.WipePersonalData, WipeStatus.FAILED, 100);
                                        });

                                        return;
                                    }

                                    if (nEnRet == -1)
                                    {
                                        isWorking = false;
                                    }
                                    else
                                    {
                                        IWipeManager manager = currentDevice.WipeManager;

                                        if (manager == null)
                                        {
                                            return;
                                        }

                                        // WipeCategory.NONE reruns only the check, without erasing
                                        // a category.
                                        wipeTask = manager.FullWipe(wipeLevel, WipeCategory.NONE, new SyncCompletedHandler(
                                            BackUpEncryCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                                    }
                                }
                                break;
                            case SyncResult.Canceled:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// iPhone 开启了FindMyiPhone功能并且未输入账号密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FindiPhoneCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Runs on the main thread like BackUpEncryCompleted, so alerts and window calls here
            // are on the UI thread.
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (isCancel)
                    {
                        if (wipeTask != null)
                        {
                            wipeTask.Cancel();
                            wipeTask = null;
                        }
                    }
                    else
                    {
                        wipeTask = null;
                        switch (e.Result)
                        {
                            case SyncResult.Success:
                                {
                                    // Apps become the current item so the progress and disconnect
                                    // handlers start reporting against it.
                                    currentWorkItem = WipeListItem.WipeApp;
                                    IWipeManager t = currentDevice.WipeManager;

                                    if (t == null)
                                    {
                                        return;
                                    }

                                    // The erase window opens only at this point on iPhone, after
                                    // Find My iPhone is known to be off.
                                    transUI.openWipeWindowforSE();
                                    UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);

                                    wipeTask = t.FullWipe(wipeLevel, WipeCategory.Apps, new SyncCompletedHandler(
                                        WipeItemCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                                    wipeTask.ProgressChanged += wipeTask_ProgressChanged;

                                }
                                break;
                            case SyncResult.Fail:
                                {
                                    int bRet = -1;
                                    this.InvokeOnMainThread(() =>
                                    {
                                        // The alert result decides the next step: 0 stops the
                                        // erase, anything else reruns the check with this same
                                        // callback.
                                        bRet = transUI.CommonAlert(TransferAlertID.FIND_MY_PHONE_IPHONE);
                                    });

                                    if (bRet == 0)
                                    {
                                        return;
                                    }

                                    IWipeManager t = currentDevice.WipeManager;
                                    if (t == null)
                                    {
                                        return;
                                    }
                                    wipeTask = t.FullWipe(wipeLevel, WipeCategory.FindIPhone, new SyncCompletedHandler(FindiPhoneCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                                }

                                break;
                            case SyncResult.Canceled:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void StopWork()
        {
            // isCancel stays set after this, and every callback that checks it cancels or ignores
            // later work, so a stopped controller does not resume.
            if (wipeTask != null)
            {
                wipeTask.Cancel();
                wipeTask = null;
            }
            isWorking = false;
            isWiping = false;
            isCancel = true;
        }

        public void SEControl_setPara(IMobileDevice dev, Transface TransUI, WipeLevel level)
        {
            device = dev;
            wipeLevel = level;
            transUI = TransUI;
            // Removing before adding keeps a repeated call from subscribing the handler twice to
            // the same connection.
            device.Connection.DisConnected -= source_DisConnected;
            device.Connection.DisConnected += source_DisConnected;

        }

        public void SEControl_WipingDeviceConnect(object sender, EventArgs e)
        {
            // Only a reconnect after the iPhone restart (step SHUTDOWN) resumes the erase; other
            // reconnects are ignored.
            if (currentWipeStep == WipeStep.SHUTDOWN)
            {
                // The personal data item, whose reset caused the restart, is reported done only
                // when the phone comes back.
                UpdateUIState((int)currentWorkItem, WipeStatus.COMPLETED, 100);
                currentWorkItem = WipeListItem.WipeFillBlankData;
                UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                // A new SEIOSDevice is built over the reconnected device so the final stage uses a
                // fresh wipe manager.
                currentDevice = new SEIOSDevice(device);
                wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.FillBlankData, new SyncCompletedHandler(WipeFillBlankDataComplete), new WipeStepChangedEventHandler(WipeStepChanged), null);
                wipeTask.ProgressChanged += wipeTask_ProgressChanged;

            }
        }

        private void CheckWipeActionCondition()
        {
            // Running processes whose lowercased name appears in this list are killed.
            List<String> processList = new List<String>();
            processList.Add("Syromex DraveBex for iOS");
            processList.Add("mobilego");

            Dictionary<string, Process> setActivateProcessMap = new Dictionary<string, Process>();
            foreach (Process t in Process.GetProcesses())
            {
                if (processList.Contains(t.ProcessName.ToLower()))
                {
                    setActivateProcessMap.Add(t.ProcessName, t);
                }
            }

            if (setActivateProcessMap.Count > 0)
            {
                foreach (KeyValuePair<string, Process> kvp in setActivateProcessMap)
                {
                    kvp.Value.Kill();
                }
            }
        }

        public void SEControl_WipeDatastop(EventArgs e)
        {
            // Same as OnClosed: resets the step and cancels the task without setting isCancel.
            currentWipeStep = WipeStep.NONE;
            if (wipeTask != null)
            {
                wipeTask.Cancel();
                wipeTask = null;
            }
        }

        void wipeTask_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // A progress event arriving after StopWork cancels the task instead of updating the
            // UI.
            if (isCancel)
            {
                if (wipeTask != null)
                {
                    wipeTask.Cancel();
                    wipeTask = null;
                }
                return;
            }

            // Progress is shown only while an item is in progress.
            if (currentWorkItem != WipeListItem.WipeNote)
            {
                this.InvokeOnMainThread(() =>
                {
                    // Android personal data (the reset) stays at 99 even at 100, since completion
                    // is decided by the restore window in AndroidResetComplete.
                    if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android && currentWorkItem == WipeListItem.WipePersonalData && e.ProgressPercentage == 100)
                    {
                        UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 99);
                    }
                    else
                    {
                        // Values of 0 and 1 are skipped because the stage start already showed 1;
                        // 57 is shown as 57 and 100 as 99, leaving 100 for the COMPLETED update
                        // sent when the stage finishes.
                        if (e.ProgressPercentage > 1 && e.ProgressPercentage < 100)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.DOING, e.ProgressPercentage);
                        }
                        else if (e.ProgressPercentage >= 100)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 99);
                        }
                    }
                });
            }
        }

        private void WipeStepChanged(object sender, WipeStepChangedEventArgs e)
        {
            // The step is recorded before the cancel check, so WipeItemCompleted can still see it.
            currentWipeStep = e.Step;
            if (isCancel)
            {
                if (wipeTask != null)
                {
                    wipeTask.Cancel();
                    wipeTask = null;
                }
                return;
            }
        }

        private void WipeItemCompleted(object sender, SyncCompletedEventArgs e)
        {       
            try
            {
                // The finished task is unhooked and dropped before anything else, so a canceled
                // erase leaves no task behind.
                wipeTask.ProgressChanged -= wipeTask_ProgressChanged;
                wipeTask = null;

                if (isCancel)
                {
                    return;
                }
                // The next stage is chosen from the last reported step, not the category started,
                // so the step callback must arrive before completion; an unexpected step starts
                // nothing and the chain stops.
                switch (currentWipeStep)
                {
                    case WipeStep.APPLICATIONS:
                        // Apps finishing is the point from which getDeviceisWipeState can report a
                        // restart in progress.
                        isWiping = true;
                        // A failed item is marked failed but the chain still moves on to the next
                        // category.
                        if (e.Result == SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.COMPLETED, 100);
                        }
                        else if (e.Result != SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                        }
                        currentWorkItem = WipeListItem.WipeMedia;
                        UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                        wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.Media, new SyncCompletedHandler(WipeItemCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                        break;
                    case WipeStep.MEDIAFILES:
                        if (e.Result == SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.COMPLETED, 100);
                        }
                        else if (e.Result != SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                        }
                        currentWorkItem = WipeListItem.WipePhoto;
                        UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                        wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.Photo, new SyncCompletedHandler(WipeItemCompleted), new WipeStepChangedEventHandler(WipeStepChanged), null);
                        break;
                    case WipeStep.PHOTOS:
                        if (e.Result == SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.COMPLETED, 100);
                        }
                        else if (e.Result != SyncResult.Success)
                        {
                            UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                        }

                        // From photos the platforms split: iPhone resets settings (which restarts
                        // the phone), Android fills free space before its reset.
                        if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                        {
                            currentWorkItem = WipeListItem.WipePersonalData;
                            UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                            wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.ResetSettings, new SyncCompletedHandler(WipePersonalDataComplete), new WipeStepChangedEventHandler(WipeStepChanged), null);
                        }
                        else if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                        {
                            currentWorkItem = WipeListItem.WipeFillBlankData;
                            UpdateUIState((int)currentWorkItem, WipeStatus.DOING, 1);
                            wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.FillBlankData, new SyncCompletedHandler(AndroidFillBlankDataComplete), new WipeStepChangedEventHandler(WipeStepChanged), null);
                        }
                        break;
                }
                // One subscription here covers whichever stage the switch started.
                if (wipeTask != null)
                {
                    wipeTask.ProgressChanged += wipeTask_ProgressChanged;
                }
            }
            catch (Exception)
            {
            }
        }
        
        private void WipePersonalDataComplete(object sender, SyncCompletedEventArgs e)
        {
            // A null task means it was already dropped, for example by StopWork; only a failure is
            // still reported.
            if (wipeTask == null)
            {
                if (e.Result != SyncResult.Success)
                {
                    UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                    WipeComplete_failed();
                }
                return;
            }
            wipeTask.ProgressChanged -= wipeTask_ProgressChanged;
            wipeTask = null;

            if (e.Result == SyncResult.Success)
            {
                // SHUTDOWN tells ForceClose, deviceDisConnectWhenWipe and
                // SEControl_WipingDeviceConnect that the coming disconnect is the expected
                // restart.
                currentWipeStep = WipeStep.SHUTDOWN;
                if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        transUI.wipeDeviceWillRestartForSE();
                    });
                    
                }
            }
            else if (e.Result != SyncResult.Success)
            {
                UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                WipeComplete_failed();
            }
        }

        private void WipeComplete_success()
        {
            // isComplete is set only if work was started by StartWork_WipeData, and it stops
            // source_DisConnected from forcing a close afterwards.
            if (isWorking)
            {
                isWorking = false;
                isComplete = true;
            }
            currentWorkItem = WipeListItem.WipeNote;
            isWiping = false;
            this.InvokeOnMainThread(() =>
            {
                // The last item differs by platform: fill-blank data on iPhone, personal data (the
                // reset) on Android.
                if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    UpdateUIState((int)WipeListItem.WipeFillBlankData, WipeStatus.COMPLETED, 100);
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("EraseAllDataComplete", "iOSEraseAllDataComplete");
                }
                else
                {
                    UpdateUIState((int)WipeListItem.WipePersonalData, WipeStatus.COMPLETED, 100);
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("EraseAllDataComplete", "AndroidEraseAllDataComplete");
                }
            });
        }

        private void WipeComplete_failed()
        {
            // Ends the erase like WipeComplete_success but marks the platform's last item failed
            // and records no completion event.
            if (isWorking)
            {
                isWorking = false;
                isComplete = true;
            }
            isWiping = false;
            currentWorkItem = WipeListItem.WipeNote;
            this.InvokeOnMainThread(() =>
            {
                if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    UpdateUIState((int)WipeListItem.WipeFillBlankData, WipeStatus.FAILED, 100);
                }
                else
                {
                    UpdateUIState((int)WipeListItem.WipePersonalData, WipeStatus.FAILED, 100);
                }
            });
        }
        
        // After erasing,************************************************************************************************replace FillBlank
        private void AndroidFillBlankDataComplete(object sender, SyncCompletedEventArgs e)
        {
            if (isCancel)
            {
                if (wipeTask != null)
                {
                    wipeTask.Cancel();
                    wipeTask = null;
                }
                return;
            }
            if (e.Result == SyncResult.Success)
            {
                UpdateUIState((int)currentWorkItem, WipeStatus.COMPLETED, 100);
                // The reset is shown under personal data; no DOING update is sent here, so the
                // item's first visible state comes from progress events.
                currentWorkItem = WipeListItem.WipePersonalData;
                wipeTask = currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.Reset, new SyncCompletedHandler(AndroidResetComplete), new WipeStepChangedEventHandler(WipeStepChanged), null);
                wipeTask.ProgressChanged += wipeTask_ProgressChanged;
            }
            else if (e.Result != SyncResult.Success)
            {
                UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                WipeComplete_failed();
            }
        }


        /// <summary>
        /// Android sends restore factory settings reset command, app pops up reset alert window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AndroidResetComplete(object sender, SyncCompletedEventArgs e)
        {
            // The restore window loop below blocks, so it is queued onto the main thread.
            BeginInvokeOnMainThread(() =>
            {
                if (e.Result != SyncResult.Success)
                {
                    UpdateUIState((int)currentWorkItem, WipeStatus.FAILED, 100);
                    WipeComplete_failed();
                    return;
                }
                // If the device is already offline when the reset finishes, nothing is reported
                // and the erase neither completes nor fails here.
                if (device != null && device.Connection.IsOnline)
                {
                    // The reset is expected to drop the connection, so the handler is removed to
                    // keep ForceClose from running while the window is open.
                    device.Connection.DisConnected -= source_DisConnected;
                    isResetWinodow = true;
                    int manyTimes = -1;
                    manyTimes = transUI.openRestoreWindow();
                    // openRestoreWindow returning 0 while the phone is still online resends the
                    // reset without callbacks and shows the window again; any other result, or the
                    // phone going offline, ends the loop.
                    while (currentDevice.Connection.IsOnline && manyTimes == 0)
                    {
                        currentDevice.WipeManager.FullWipe(wipeLevel, WipeCategory.Reset, null, null, null);
                        manyTimes = transUI.openRestoreWindow();
                    }

                    isResetWinodow = false;
                    device.Connection.DisConnected += source_DisConnected;
                    // Reached whenever the loop ends, so the Android erase is reported complete
                    // whether the phone disconnected or the user closed the window.
                    WipeComplete_success();
                }
            });
        }

        private void WipeFillBlankDataComplete(object sender, SyncCompletedEventArgs e)
        {
            // Final iPhone stage: e.Result is not consulted, and the erase is reported complete in
            // the same way as WipeComplete_success.
            if (isWorking)
            {
                isWorking = false;
                isComplete = true;
            }
            currentWorkItem = WipeListItem.WipeNote;
            isWiping = false;
            this.InvokeOnMainThread(() =>
            {
                if (currentDevice.DeviceInfo.OSPlatform == MobilePlatformID.iPhone)
                {
                    UpdateUIState((int)WipeListItem.WipeFillBlankData, WipeStatus.COMPLETED, 100);
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("EraseAllDataComplete", "iOSEraseAllDataComplete");
                }
                else
                {
                    UpdateUIState((int)WipeListItem.WipePersonalData, WipeStatus.COMPLETED, 100);
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("EraseAllDataComplete", "AndroidEraseAllDataComplete");
                }
            });
        }
    }
}
