/*
 * Drives one data transfer from a source mobile device to a destination device and reports it in a
 * Mac UI. StartTransfer builds one list item per selected content type and registers their groups
 * and tasks with the UI. It then queues TransferWork on a thread pool thread and blocks in a modal
 * loop on the connect window until the transfer sheet ends, returning endCode. The worker thread
 * checks storage, runs each item's Transfer in list order and posts UI changes to the main thread,
 * while item and sub-item events feed progress back through the handlers here. curState, curTask
 * and the counters are shared by the worker thread, the main thread and the cancel methods.
 * Reboots the destination requests during the run are held back and carried out afterwards unless
 * the run was cancelled.
 */
using MobileTrans;
using MobileTrans.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Syromex.CBS;
using ZALRELIN.Common;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device;

namespace MobileTrans
{
  /// <summary>
  /// Each list item is constructed with a reference to this instance; public members such as
  /// UpdateProgress, CheckDestDeviceFreeSpace(long) and TransferCachePath are not called from
  /// within this class.
  /// </summary>
  public class TransferController : MonoMac.Foundation.NSObject, IRootTransferTask
  {
    private IMobileDevice destDevice;
    private IMobileDevice sourceDevice;
    /// <summary>
    /// Copied from the parameters; when true, CheckDestDeviceFreeSpace adds the groups'
    /// DestTotalSize back to the free space before comparing.
    /// </summary>
    private bool cleanBeforeTransfer;
    private TransferParam transferParams;
    /// <summary>
    /// int.MaxValue means the full version; any other value makes IsTrialVersion true, which limits
    /// the list to contacts and skips the storage checks.
    /// </summary>
    private int trialTransferCount;
    /// <summary>
    /// TotalCount is the sum of all items' TotalCount, and transedCount accumulates UpdateProgress
    /// steps; their ratio is the overall progress fraction.
    /// </summary>
    private int TotalCount;
    private int transedCount;
    /// <summary>
    /// Environment.TickCount taken in StartTransfer; Close subtracts it to report the elapsed
    /// minutes.
    /// </summary>
    private int transferStartTick;
    private string transferCachePath;
    /// <summary>
    /// While true, reboot requests from the destination are cancelled and remembered in
    /// destDeviceNeedReboot; DoTransfer clears it once the run ends without a cancel.
    /// </summary>
    private bool blockingReboot = true;
    /// <summary>
    /// The asynchronous device task the worker thread is currently waiting on, or null;
    /// CancelTransfer cancels this task so that wait ends early.
    /// </summary>
    private IAsyncTask curTask;
    /// <summary>
    /// Moves from None to Working and then to Completed, Failed or Canceled; written by the worker
    /// thread and the cancel methods and read through IsCompleted, IsFailed and IsCanceled.
    /// </summary>
    private TransferWorkState curState;
    private bool isCompleted;
    private bool isWorking;
    /// <summary>
    /// Set from each item's Transfer result in DoTransfer and cleared by the state handler when a
    /// sub-item fails or is cancelled.
    /// </summary>
    private bool isTransSuccess;
    private bool cancelledByUser;
    /// <summary>
    /// Bytes the destination is taken to have available; reduced as space is claimed, and
    /// long.MaxValue when storage information could not be loaded.
    /// </summary>
    private long destFreeSpace;
    /// <summary>
    /// Ensures the no-space message is requested at most once per controller.
    /// </summary>
    private bool alreadyShowNoSpaceMsgBox;
    private int MaxProgressValue = 100;
    private IList<TransferListItem> transferItems;
    /// <summary>
    /// Returned by StartTransfer: 1 when the transfer finished without a user cancel, 0 after a
    /// cancel or a failed space check.
    /// </summary>
    private int endCode;
    /// <summary>
    /// Set through TransferTipInfo; the value "reboot" switches the UI into the reboot state from
    /// the progress handler.
    /// </summary>
    private string tipInfo;
    private Transface transUI;
    /// <summary>
    /// Static, so group and task IDs keep increasing across every controller in the process instead
    /// of restarting with each transfer.
    /// </summary>
    private static int initialID;
    /// <summary>
    /// Remembers that a calendar or reminder progress event put the UI in the reboot state, so the
    /// next progress event of another group can set it back to Normal.
    /// </summary>
    private bool isIOSRebootState;
    /// <summary>
    /// Set when a destination reboot was held back; drives the deferred reboot in DoTransfer and
    /// the reconnect in Close.
    /// </summary>
    private bool destDeviceNeedReboot;
    /// <summary>
    /// The SMS item, kept so the space check can compare its TotalSize against the destination's
    /// memory.
    /// </summary>
    private TransferListItem smsItem;
    public TransMode currentMode;

    public TransferController(IMobileDevice destDevice, IMobileDevice sourceDevice, TransferParam param, int trialTransferCount, Transface ui)
    {
      // The autorelease pool drains the Objective-C objects created while the constructor runs.
      using (new MonoMac.Foundation.NSAutoreleasePool())
      {
        this.destDevice = destDevice;
        this.sourceDevice = sourceDevice;
        this.cleanBeforeTransfer = param.CleanBeforeTransfer;
        this.transferParams = param;
        this.transferItems = new List<TransferListItem>();
        this.trialTransferCount = trialTransferCount;
        this.transUI = ui;
        // The statistics and the device event subscriptions need both devices; Close removes the
        // subscriptions with a separate null check for each device.
        if (destDevice != null && sourceDevice != null)
        {
          ProductClient.AutoCreatedIncreaseDataCollect("SourcePhone", sourceDevice.DeviceInfo.Manufacturer.ToLower() + "_" + sourceDevice.DeviceInfo.Model.ToLower());
          ProductClient.AutoCreatedIncreaseDataCollect("DestinationPhone", destDevice.DeviceInfo.Manufacturer.ToLower() + "_" + destDevice.DeviceInfo.Model.ToLower());
          ProductClient.AutoCreatedIncreaseDataCollect("Source_Destination", sourceDevice.DeviceInfo.Manufacturer.ToLower() + "_" + sourceDevice.DeviceInfo.Model.ToLower() + "___" + destDevice.DeviceInfo.Manufacturer + "_" + destDevice.DeviceInfo.Model.ToLower());
          // Shutdowning lets the controller intercept destination reboots; see
          // DestDeviceShutdowning.
          this.destDevice.Connection.Shutdowning += new DeviceShutdowningEventHandler(this.DestDeviceShutdowning);
          this.destDevice.Connection.DisConnected += new EventHandler(this.destDisConnected);
          this.sourceDevice.Connection.DisConnected += new EventHandler(this.sourceDisConnected);
        }
        this.Initialize();
      }
    }

    private void Initialize()
    {
      // Reports how many whole days have passed since the previous transfer, then stamps the
      // current time for the next one.
      DateTime lastPhoneTransferTime = ZalrelinConfig.AppConfig.PhoneTransfer.LastPhoneTransferTime;
      TimeSpan timeSpan = DateTime.Now - lastPhoneTransferTime;
      // A negative span, from a stored time that lies in the future, is not reported.
      if (timeSpan.Days >= 0)
        ProductClient.AutoCreatedIncreaseDataCollect("TransDay", timeSpan.Days.ToString());
      ZalrelinConfig.AppConfig.PhoneTransfer.LastPhoneTransferTime = DateTime.Now;
    }

    /// <summary>
    /// Detaches the device event handlers, reports the elapsed transfer time and, if a destination
    /// reboot was held back, starts a reconnect to the destination. Reached from Cancel and from
    /// TransferWindowWillClose.
    /// </summary>
    private void Close()
    {
      if (this.destDevice != null)
      {
        this.destDevice.Connection.Shutdowning -= new DeviceShutdowningEventHandler(this.DestDeviceShutdowning);
        this.destDevice.Connection.DisConnected -= new EventHandler(this.destDisConnected);
      }
      if (this.sourceDevice != null)
        this.sourceDevice.Connection.DisConnected -= new EventHandler(this.sourceDisConnected);
      // Elapsed milliseconds are divided by 1000 and then by 60 with integer division, so 185000
      // ms reports as 3 and anything under a minute reports as 0.
      int tickCount = Environment.TickCount;
      ProductClient.AutoCreatedIncreaseDataCollect("TransTime", "" + (tickCount - this.transferStartTick) / 1000 / 60);

      if (this.destDeviceNeedReboot)
        DeviceConnectionHelper.BeginConnect(this.destDevice.Connection, (SyncCompletedHandler) null, (object) null);
    }

    /// <summary>
    /// Only records which source model disconnected; the worker thread notices the lost connection
    /// when WaitConnectDevice runs before the next item.
    /// </summary>
    private void sourceDisConnected(object sender, EventArgs e)
    {
      using (new MonoMac.Foundation.NSAutoreleasePool())
      {
        if (this.sourceDevice == null)
          return;
        ProductClient.AutoCreatedIncreaseDataCollect("TransDisconnect", this.sourceDevice.DeviceInfo.Manufacturer + "_" + this.sourceDevice.DeviceInfo.Model);
      }
    }

    private void destDisConnected(object sender, EventArgs e)
    {
      using (new MonoMac.Foundation.NSAutoreleasePool())
      {
        if (this.destDevice == null)
          return;
        ProductClient.AutoCreatedIncreaseDataCollect("TransDisconnect", this.destDevice.DeviceInfo.Manufacturer + "_" + this.destDevice.DeviceInfo.Model);
      }
    }

    /// <summary>
    /// Holds back a destination reboot while the transfer runs: the request is cancelled through
    /// e.Cancel and remembered so DoTransfer can reboot the device afterwards. Other shutdown
    /// kinds, and any request once blockingReboot is false, pass through untouched.
    /// </summary>
    private void DestDeviceShutdowning(object sender, DeviceShutdowningEventArgs e)
    {
      if (!this.blockingReboot || e.Kind != DeviceShutdownKind.Reboot)
        return;
      this.destDeviceNeedReboot = true;
      e.Cancel = true;
    }

    private bool IsTrialVersion()
    {
      // Any count other than int.MaxValue counts as trial; for example 3 gives a run limited to
      // contacts.
      return this.trialTransferCount != int.MaxValue;
    }

    /// <summary>
    /// Marks the run cancelled and closes it without touching running tasks or items. A state that
    /// is already Completed, Failed or Canceled is left unchanged. InitTransferItems calls this
    /// when nothing was selected.
    /// </summary>
    public void Cancel()
    {
      switch (this.curState)
      {
        case TransferWorkState.None:
        case TransferWorkState.Working:
          this.curState = TransferWorkState.Canceled;
          break;
      }

      this.Close();
    }

    /// <summary>
    /// User-driven cancel: besides setting the state, it stops the task the worker is waiting on
    /// and every list item, and forces endCode to 0. Unlike Cancel it does not call Close.
    /// </summary>
    public void CancelTransfer()
    {
      switch (this.curState)
      {
        case TransferWorkState.None:
        case TransferWorkState.Working:
          this.curState = TransferWorkState.Canceled;
          break;
      }
      ProductClient.CommIncreaseDataCollect("TransStatus", "TransNormalFail");

      // Copies curTask into a local because the worker thread sets the field to null when its wait
      // ends; the local keeps Cancel and WaitDone on the same task.
      IAsyncTask curTask = this.curTask;
      if (curTask != null)
      {
        curTask.Cancel();
        // Blocks the caller until that task has finished cancelling.
        curTask.WaitDone();
      }

      foreach (TransferListItem transferItem in this.transferItems)
        transferItem.Cancel();

      // TransferCompleted reads this flag to show the Cancelled state instead of setting endCode
      // to 1.
      this.cancelledByUser = true;
      this.endCode = 0;
    }

    /// <summary>
    /// Runs the whole transfer and returns endCode. The worker is queued only while the state is
    /// still None, so a run cancelled during InitTransferItems shows the sheet but never reaches
    /// DoTransfer. The calling thread stays in the modal loop for the connect window until the
    /// sheet's end callback calls StopModal.
    /// </summary>
    public int StartTransfer()
    {
      TransferUtils.EnabledPowersave(false);
      this.transferStartTick = Environment.TickCount;
      this.InitTransferItems();
      this.InitialUITask();
      // Builds the platform pair for statistics from source then destination, with iOS as the
      // source default; an Android source and an iOS destination give "AndroidTOiOS". Any platform
      // other than Android or iOS counts as WinPhone.
      string platformPair = "iOSTO";
      if (this.sourceDevice != null)
      {
        switch (this.sourceDevice.DeviceInfo.OSPlatform)
        {
          case MobilePlatformID.Android:
            platformPair = "AndroidTO";
            break;
          case MobilePlatformID.iOS:
            platformPair = "iOSTO";
            break;
          default:
            platformPair = "WinPhoneTO";
            break;
        }
      }
      if (this.destDevice != null)
      {
        switch (this.destDevice.DeviceInfo.OSPlatform)
        {
          case MobilePlatformID.Android:
            platformPair = platformPair + "Android";
            break;
          case MobilePlatformID.iOS:
            platformPair = platformPair + "iOS";
            break;
          default:
            platformPair = platformPair + "WinPhone";
            break;
        }
      }
      this.transUI.collect("Do_Clone", "Clone_ClickTransfer", platformPair, (MonoMac.Foundation.NSNumber) null);
      if (this.curState == TransferWorkState.None)
        ThreadPool.QueueUserWorkItem(new WaitCallback(this.TransferWork));
      // WillClose is subscribed before the sheet opens and removed after the modal loop returns,
      // so TransferWindowWillClose only handles this run.
      this.transUI.TransferWindow.WillClose += new EventHandler(this.TransferWindowWillClose);
      MonoMac.AppKit.NSApplication sharedApplication = MonoMac.AppKit.NSApplication.SharedApplication;
      MonoMac.AppKit.NSWindow transferWindow = this.transUI.TransferWindow;
      MonoMac.AppKit.NSWindow connectWindow = this.transUI.ConnectWindow;
      // Ending the sheet, which TransferWindowWillClose does with EndSheet, runs this callback; it
      // stops the modal session so RunModalForWindow returns.
      MonoMac.Foundation.NSAction didEndCallback = 
          () => MonoMac.AppKit.NSApplication.SharedApplication.StopModal();
      
        sharedApplication.BeginSheet(transferWindow, connectWindow, didEndCallback);
      
      MonoMac.AppKit.NSApplication.SharedApplication.RunModalForWindow(this.transUI.ConnectWindow);
      Console.WriteLine("end runModalForWindow");
      this.transUI.TransferWindow.WillClose -= new EventHandler(this.TransferWindowWillClose);
      return this.endCode;
    }


    /// <summary>
    /// Builds transferItems from transferParams and sums their TotalCount. Each item gets the
    /// current static initialID, which then advances by that item's TotalCount plus one: starting
    /// from 1, a contacts item with 5 entries takes 1 and the next item takes 7. Every item's
    /// progress event is routed to OnTransSubItemProgressChanged.
    /// </summary>
    private void InitTransferItems()
    {
      this.TotalCount = 0;
      this.transedCount = 0;
      ++TransferController.initialID;
      try
      {
        // stateChangedNotify is static, so every sub-item state change reaches this controller
        // until DoTransfer unsubscribes.
        TransferDetailItem.stateChangedNotify += new StateChangedHandler(this.OnTransItemStateChanged);
        TransferParam transferParams = this.transferParams;

        if (transferParams.ContactNeedTransfer)
        {
          TransferListItem contactListItem = new TransferContactListItem(TransferController.initialID, sourceDevice, destDevice, this, trialTransferCount, IsTrialVersion());
          this.TotalCount += contactListItem.TotalCount;
          TransferController.initialID = TransferController.initialID + contactListItem.TotalCount + 1;
          contactListItem.ItemProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
          this.transferItems.Add(contactListItem);
        }
        // A trial run keeps only the contacts item, which is also the only item given the trial
        // count.
        if (this.IsTrialVersion())
        {
          Console.WriteLine("TrialVersion!!");
        }
        else
        {
          TransferListItem smsListItem = null;
          TransferListItem photoListItem = null;
          if (transferParams.SMSNeedTransfer)
          {
            TransferListItem transSmsListItem = new TransferSmsListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
            transSmsListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
            this.transferItems.Add(transSmsListItem);
            this.TotalCount += transSmsListItem.TotalCount;
            TransferController.initialID = TransferController.initialID + transSmsListItem.TotalCount + 1;
            smsListItem = transSmsListItem;
            this.smsItem = transSmsListItem;
          }
          if (transferParams.CalendarNeedTransfer)
          {
            TransferListItem transCalendarListItem = new TransferCalendarListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
            this.TotalCount += transCalendarListItem.TotalCount;
            TransferController.initialID = TransferController.initialID + transCalendarListItem.TotalCount + 1;
            transCalendarListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
            this.transferItems.Add(transCalendarListItem);
          }
          if (transferParams.CallLogNeedTransfer)
          {
            TransferListItem transCallLogListItem = new TransferCallLogListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
            this.TotalCount += transCallLogListItem.TotalCount;
            TransferController.initialID = TransferController.initialID + transCallLogListItem.TotalCount + 1;
            transCallLogListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
            this.transferItems.Add(transCallLogListItem);
          }
          if (transferParams.AppNeedTransfer)
          {
            TransferListItem transAppListItem = new TransferAppListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
            this.TotalCount += transAppListItem.TotalCount;
            TransferController.initialID = TransferController.initialID + transAppListItem.TotalCount + 1;
            transAppListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
            this.transferItems.Add(transAppListItem);
          }
          // When both photos and videos are selected and the destination is Android, the order
          // becomes music, video, photo; otherwise it is photo, music, video. Items transfer in
          // list order.
          if (transferParams.PhotoNeedTransfer && transferParams.VideoNeedTransfer && this.destDevice.DeviceInfo != null && this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
          {
            if (transferParams.MusicNeedTransfer)
            {
              TransferListItem transAudioListItem = new TransferAudioListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              this.TotalCount += transAudioListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transAudioListItem.TotalCount + 1;
              transAudioListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transAudioListItem);
            }
            if (transferParams.VideoNeedTransfer)
            {
              TransferListItem transVideoListItem = new TransferVideoListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              this.TotalCount += transVideoListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transVideoListItem.TotalCount + 1;
              transVideoListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transVideoListItem);
            }
            if (transferParams.PhotoNeedTransfer)
            {
              TransferListItem transPhotoListItem = new TransferPhotoListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              photoListItem = transPhotoListItem;
              this.TotalCount += transPhotoListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transPhotoListItem.TotalCount + 1;
              transPhotoListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transPhotoListItem);
            }
          }
          else
          {
            if (transferParams.PhotoNeedTransfer)
            {
              TransferListItem transPhotoListItem = new TransferPhotoListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              photoListItem = transPhotoListItem;
              this.TotalCount += transPhotoListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transPhotoListItem.TotalCount + 1;
              transPhotoListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transPhotoListItem);
            }
            if (transferParams.MusicNeedTransfer)
            {
              TransferListItem transAudioListItem = new TransferAudioListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              this.TotalCount += transAudioListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transAudioListItem.TotalCount + 1;
              transAudioListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transAudioListItem);
            }
            if (transferParams.VideoNeedTransfer)
            {
              TransferListItem transVideoListItem = new TransferVideoListItem(TransferController.initialID, this.sourceDevice, this.destDevice, this);
              this.TotalCount += transVideoListItem.TotalCount;
              TransferController.initialID = TransferController.initialID + transVideoListItem.TotalCount + 1;
              transVideoListItem.ItemProgressChanged += new ProgressChangedEventHandler(this.OnTransSubItemProgressChanged);
              this.transferItems.Add(transVideoListItem);
            }
          }
          // For an iOS destination the SMS item is moved to the end of the list, so it transfers
          // after everything else.
          if (smsListItem != null && this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
          {
            this.transferItems.Remove(smsListItem);
            this.transferItems.Add(smsListItem);
          }
          // Nothing selected means nothing to transfer, so the run is cancelled and StartTransfer
          // does not queue the worker. The trial branch never reaches this check.
          if (this.TotalCount > 0)
          {
            this.MaxProgressValue = this.TotalCount;
          }
          else
          {
            this.Cancel();
          }
        }
      }
      finally
      {
        // Runs on every path, the trial one included, so MaxProgressValue always ends equal to
        // TotalCount.
        this.MaxProgressValue = this.TotalCount;
      }
    }

    /// <summary>
    /// Tells the UI about each group and its sub-item tasks before any transfer starts, using the
    /// IDs assigned in InitTransferItems, and puts every group and the window into the Normal
    /// state.
    /// </summary>
    private void InitialUITask()
    {
      this.transUI.TransferWillStart(this.currentMode);
      foreach (TransferListItem transferItem in this.transferItems)
      {
        this.transUI.AddTransferGroup(transferItem.GroupID, transferItem.ListType, transferItem.TotalCount);
        foreach (TransferDetailItem subItem in transferItem.SubItems)
          this.transUI.AddTransferTask(subItem.ID, subItem.Title, transferItem.GroupID);
        this.transUI.SetGroupState(transferItem.GroupID, TransferGroupState.Normal);
      }
      this.transUI.TransferDidStart();
      this.transUI.SetTranferState(TransferState.Normal);
    }

    /// <summary>
    /// Counts the source's messages by type and their attachments by media type, then reports both
    /// as statistics strings. Threads are walked only when the SMS manager exists and reports a
    /// positive SMSCount; otherwise every count stays 0.
    /// </summary>
    private void CollectRenvatecRate()
    {
      string groupName = "RenvatecRate";

      int nSms = 0;
      int nRenvatec = 0;
      int nImessage = 0;

      int nTextCount = 0;
      int nPictureCount = 0;
      int nVideoCount = 0;
      int nVcardCount = 0;
      int nMusicCount = 0;
      int nOtherCount = 0;

      if (this.sourceDevice.SmsManager != null && this.sourceDevice.SmsManager.SMSCount > 0)
      {
        foreach (ISmsThread thread in (IEnumerable) this.sourceDevice.SmsManager.Threads)
        {
          foreach (ISmsItem smsItem in (IEnumerable) thread.Items)
          {
            switch (smsItem.SmsType)
            {
              case SmsType.Sms:
                ++nSms;
                break;
              case SmsType.RENVATEC:
                ++nRenvatec;
                break;
              case SmsType.IMessage:
                ++nImessage;
                break;
            }
            foreach (IAttachment attachment in (IEnumerable) smsItem.Attachments)
            {
              switch (attachment.MediaType)
              {
                case MediaType.Vcard:
                  ++nVcardCount;
                  break;
                case MediaType.Picture:
                  ++nPictureCount;
                  break;
                case MediaType.Text:
                  ++nTextCount;
                  break;
                case MediaType.Other:
                  ++nOtherCount;
                  break;
                case MediaType.Video:
                  ++nVideoCount;
                  break;
                case MediaType.Audio:
                  ++nMusicCount;
                  break;
              }
            }
          }
        }
      }

      // On an iOS source, the iMessage count is reported if there are any iMessages. Otherwise the
      // RENVATEC count takes its place.
      if (this.sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
      {
        int messageCount = 0;
        if (nImessage != 0)
          messageCount = nImessage;
        else
          messageCount = nRenvatec;
        // For example, an iOS source with no iMessages, 3 RENVATEC and 10 SMS reports
        // "iMessage3:SMS10".
        ProductClient.AutoCreatedIncreaseDataCollect(groupName, string.Format("iMessage{0}:SMS{1}", messageCount, nSms));
      }
      else
        ProductClient.AutoCreatedIncreaseDataCollect(groupName, string.Format("RENVATEC{0}:SMS{1}", nRenvatec, nSms));
      // Attachment counts keep a fixed order: 2 pictures and 1 vcard give
      // "0Text_2Picture_0Video_1Vcard_0Music_0Other".
      ProductClient.AutoCreatedIncreaseDataCollect("RenvatecAttachment", string.Format("{0}Text_{1}Picture_{2}Video_{3}Vcard_{4}Music_{5}Other", nTextCount, nPictureCount, nVideoCount, nVcardCount, nMusicCount, nOtherCount));
    }

    /// <summary>
    /// Maps the item's concrete type to a status group and a success or failure key and records one
    /// count. Types with no mapping, such as calendar items, leave the names empty and record
    /// nothing.
    /// </summary>
    private void CollectItemSuccessRate(TransferListItem item, bool Success)
    {
      string groupName = string.Empty;
      string itemName = string.Empty;

      if (item is TransferContactListItem)
      {
        groupName = "TransContactsStatus";
        itemName = Success ? "TransContactsSuccess" : "TransContactsFailed";
      }
      if (item is TransferSmsListItem)
      {
        groupName = "TransSMSStatus";
        itemName = Success ? "TransSMSSuccess" : "TransSMSFailed";
      }
      if (item is TransferPhotoListItem)
      {
        groupName = "TransPhotoStatus";
        itemName = Success ? "TransPhotoSuccess" : "TransPhotoFailed";
      }
      if (item is TransferAudioListItem)
      {
        groupName = "TransMusicStatus";
        itemName = Success ? "TransMusicSuccess" : "TransMusicFailed";
      }
      if (item is TransferVideoListItem)
      {
        groupName = "TransVideoStatus";
        itemName = Success ? "TransVideoSuccess" : "TransVideoFailed";
      }
      if (item is TransferCallLogListItem)
      {
        groupName = "TransCalllogStatus";
        itemName = Success ? "TransCalllogSuccess" : "TransCalllogFailed";
      }
      if (item is TransferAppListItem)
      {
        groupName = "TransAppsStatus";
        itemName = Success ? "TransAppsSuccess" : "TransAppsFailed";
      }
      if (string.IsNullOrEmpty(groupName) || string.IsNullOrEmpty(itemName))
        return;
      ProductClient.CommIncreaseDataCollect(groupName, itemName);

    }

    /// <summary>
    /// Entry point on the thread pool thread. A nonzero result from CheckTransfer sets the state
    /// back to None and skips DoTransfer; in that case CheckTransfer has already closed the
    /// transfer window.
    /// </summary>
    private void TransferWork(object state)
    {
      using (new MonoMac.Foundation.NSAutoreleasePool())
      {
        this.isWorking = true;
        if (this.curState == TransferWorkState.None)
          this.curState = TransferWorkState.Working;
        if (this.CheckTransfer() != 0)
          this.curState = TransferWorkState.None;
        else
          this.DoTransfer();
      }
    }

    /// <summary>
    /// Copies the source's device information onto the destination when the destination info
    /// supports assignment, and saves it when it also supports writing; the save is awaited through
    /// curTask so CancelTransfer can interrupt it.
    /// </summary>
    private void TransferBackupDeviceInfo()
    {
      if (!(this.destDevice.DeviceInfo is IMobileAssignable))
        return;
      ((IMobileAssignable) this.destDevice.DeviceInfo).Assign(this.sourceDevice.DeviceInfo);
      if (!(this.destDevice.DeviceInfo is IMobileWriteSync))
        return;
      this.curTask = ((IMobileWriteSync) this.destDevice.DeviceInfo).Save((SyncCompletedHandler) null, (object) null);
      if (this.curTask != null)
        this.curTask.WaitDone();
      this.curTask = null;
    }

    /// <summary>
    /// DoTransfer calls this when the run was cancelled before any item transferred: it resets each
    /// group's step state and marks every sub-item that has not finished as Failed, which the state
    /// handler shows as a failed task.
    /// </summary>
    private void cancelTaskBeforeExce()
    {
      foreach (TransferListItem transferItem in this.transferItems)
      {
        if (this.IsCanceled || this.IsFailed)
        {
          transferItem.StepState = StepStates.Normal;
          Console.WriteLine(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}, cancelledByUser:{2}", this.IsCanceled, this.IsFailed, this.cancelledByUser));
          PhoneTransferTrace.Log(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}", this.IsCanceled, this.IsFailed));
          foreach (TransferDetailItem subItem in transferItem.SubItems)
          {
            if (subItem.Step != DetialStepStates.Finish)
              subItem.Step = DetialStepStates.Failed;
          }
        }
      }
    }

    /// <summary>
    /// Runs the transfer on the worker thread. A run already cancelled fails every group and
    /// completes at once. Otherwise it may put the destination in restore mode and copies device
    /// info. It then transfers each item in order, waiting for both devices before each one and
    /// settling group and sub-item states after it. Finally it cleans up all items, leaves restore
    /// mode, performs any held-back reboot and posts completion.
    /// </summary>
    private void DoTransfer()
    {
      if (this.IsCanceled)
      {
        this.cancelTaskBeforeExce();
        this.curState = TransferWorkState.Canceled;
        // Unsubscribes before completing, so later sub-item state changes no longer reach this
        // controller.
        TransferDetailItem.stateChangedNotify -= new StateChangedHandler(this.OnTransItemStateChanged);
        foreach (TransferListItem transferItem in this.transferItems)
          transferItem.StepState = StepStates.Failed;
        this.TransferCompleted(true);
      }
      else
      {
        IMobileRestoreMode restoreMode = null;
        // When the destination reports the capability bit tested here and implements
        // IMobileRestoreMode, the transfer runs in restore mode, which the finally block leaves
        // again.
        if (((int) this.destDevice.Capacitabilities & 16777216) == 16777216)
        {
          restoreMode = this.destDevice as IMobileRestoreMode;
          if (restoreMode != null)
            IMobileRestoreModeHelper.EnterRestoreMode(restoreMode);
        }
        try
        {
          try
          {
            this.TransferBackupDeviceInfo();
            foreach (TransferListItem transferItem in this.transferItems)
            {
              if (!this.IsCanceled && !this.IsFailed)
              {
                // Reconnects either device if it went offline. A device that stays offline fails
                // the whole run unless it was cancelled meanwhile, and the checks below then skip
                // the transfer of this and every later item.
                bool flag = this.WaitConnectDevice(this.sourceDevice) && this.WaitConnectDevice(this.destDevice);
                if (!flag && !this.IsCanceled)
                  this.curState = TransferWorkState.Failed;
              }
              // Every item is marked Started, even one skipped because the run is already
              // cancelled or failed; the steps below then mark it failed.
              this.SafeSetGroupState(transferItem.GroupID, TransferGroupState.Started);
              if (!this.IsCanceled && !this.IsFailed)
              {
                this.isTransSuccess = true;
                try
                {
                  Loger.WriteLine(string.Format("Transfer {0} start", transferItem.GroupName), LogLevel.Debug);
                  Stopwatch stopwatch = Stopwatch.StartNew();
                  // Transfer runs synchronously on this thread and returns whether the group
                  // succeeded.
                  this.isTransSuccess = transferItem.Transfer();
                  stopwatch.Stop();
                  Loger.WriteLine(string.Format("Transfer {0} elapsed:{1}, total:{2}, size:{3}", transferItem.GroupName, stopwatch.Elapsed.ToString("hh\\:mm\\:ss"), transferItem.TotalCount, TransferUtils.GetFileSizeStr(transferItem.TotalSize, 1024L)), LogLevel.Debug);
                  if (this.isTransSuccess)
                    transferItem.StepState = StepStates.Finish;
                  else
                    transferItem.StepState = StepStates.Failed;

                  this.CollectItemSuccessRate(transferItem, this.isTransSuccess);

                    // Message statistics are gathered only after an SMS group from an Android or
                    // iOS source.
                    if (transferItem is TransferSmsListItem && (this.sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android || this.sourceDevice.DeviceInfo.OSPlatform == MobilePlatformID.iOS))
                      this.CollectRenvatecRate();
                    
                }
                catch (Exception ex)
                {
                  // An exception from Transfer is reported as a failure reason together with both
                  // device names and the macOS version, and the loop moves on to the next item.
                  transferItem.StepState = StepStates.Finish;
                  ProductClient.CustomStringDataCollect("TransFailedReason", transferItem.GroupName + ex.Message);
                  if (this.sourceDevice != null && this.destDevice.DeviceInfo != null && this.sourceDevice.DeviceInfo != null && this.destDevice.DeviceInfo != null)
                  {
                    string macOSVersion = string.Format("MacOSX{0}.{1}.{2}", TransUtils.MacOSXVersionMajor(), TransUtils.MacOSXVersionMinor(), TransUtils.MacOSXVersionBugFix());
                    ProductClient.AutoCreatedIncreaseDataCollect("TransCrash", string.Format("{0}__{1}__{2}", this.sourceDevice.DeviceInfo.DisplayName, this.destDevice.DeviceInfo.DisplayName, macOSVersion));
                  }
                }
              }
              // After a cancel or failure, sub-items that did not finish are marked Failed, and
              // those not already failed get a default tooltip when they have none. A failed run
              // always fails the group; a cancelled run fails it only if it had not finished.
              if (this.IsCanceled || this.IsFailed)
              {
                if (this.IsFailed)
                  transferItem.StepState = StepStates.Failed;
                else if (this.IsCanceled && transferItem.StepState != StepStates.Finish)
                  transferItem.StepState = StepStates.Failed;
                else
                  transferItem.StepState = StepStates.Normal;
                Console.WriteLine(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}, cancelledByUser:{2}", this.IsCanceled, this.IsFailed, this.cancelledByUser));
                PhoneTransferTrace.Log(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}", this.IsCanceled, this.IsFailed));
                bool flag = false;
                foreach (TransferDetailItem subItem in transferItem.SubItems)
                {
                  if (subItem.Step != DetialStepStates.Finish)
                  {
                    if (subItem.Step != DetialStepStates.Failed)
                    {
                      subItem.Step = DetialStepStates.Failed;
                      if (string.IsNullOrEmpty(subItem.FailToolTip))
                        subItem.FailToolTip = "Cancelled by user!";
                    }
                  }
                  else
                    flag = true;
                }
              }
              else
                transferItem.StepState = StepStates.Finish;
              // Unless the user cancelled, any sub-item still in an intermediate state is marked
              // Failed, so no task is left looking active.
              if (!this.cancelledByUser)
              {
                foreach (TransferDetailItem subItem in transferItem.SubItems)
                {
                  if (subItem.Step != DetialStepStates.Finish && subItem.Step != DetialStepStates.Failed)
                    subItem.Step = DetialStepStates.Failed;
                }
              }
              // Groups not in the Failed state are shown as Completed.
              if (transferItem.StepState != StepStates.Failed)
                this.SafeSetGroupState(transferItem.GroupID, TransferGroupState.Completed);
            }
            PhoneTransferTrace.Log("Transfer Cleanup...");
            // Cleanup runs for every item, and an exception from one is swallowed so the remaining
            // items still clean up.
            foreach (TransferListItem transferItem in this.transferItems)
            {
              try
              {
                transferItem.Cleanup();
              }
              catch (Exception ex)
              {
              }
            }
            PhoneTransferTrace.Log("Transfer Completed");
          }
          catch (Exception ex)
          {
            // Any other exception in the transfer loop fails a run that is still Working; a
            // cancelled run stays Canceled.
            if (this.curState == TransferWorkState.Working)
              this.curState = TransferWorkState.Failed;
          }
        }
        finally
        {
          // Runs even after an exception: a destination whose driver state reads DriverInstalled
          // is set back to DriverInstalling, and restore mode is left by waiting on the restore
          // task.
          IUSBDeviceBaseInfo deviceInfo = this.destDevice.Connection.DeviceInfo as IUSBDeviceBaseInfo;
          if (deviceInfo != null && deviceInfo.DriverInstallState == DeviceDriverInstallState.DriverInstalled)
            deviceInfo.DriverInstallState = DeviceDriverInstallState.DriverInstalling;
          if (restoreMode != null)
          {
            this.curTask = IMobileRestoreModeHelper.GetRestoreTask(restoreMode, true, (SyncCompletedHandler) null, (object) null);
            if (this.curTask != null)
            {
              this.curTask.WaitDone();
              this.curTask = null;
            }
          }
        }
        // Reboots are allowed again only when the run was not cancelled; a reboot held back during
        // the transfer is performed now.
        if (!this.IsCanceled)
        {
          this.blockingReboot = false;
          if (this.destDeviceNeedReboot)
          {
            this.blockingReboot = false;
            // Device events are suppressed while the destination reboots and restored in the
            // finally block, even if the shutdown or the wait throws.
            this.destDevice.Connection.BeginPreventEvents(PreventingEvents.All);
            try
            {
              this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
              {
                Console.WriteLine("iOSDevice is rebooting...");
                this.transUI.SetTranferState(TransferState.Reboot);
              }));
              this.curTask = this.destDevice.Connection.Shutdown(DeviceShutdownKind.Reboot, (SyncCompletedHandler) null, (object) null);
              // Only after the reboot task reports success does it wait for the connection to
              // reach the PassLock ready state.
              if (this.curTask.WaitDone())
              {
                IAsyncTask asyncTask = this.destDevice.Connection.WaitReady(WaitReadyState.PassLock, ConnectionOptions.None, (SyncCompletedHandler) null, (object) null);
                this.curTask = asyncTask;
                if (asyncTask != null)
                {
                  asyncTask.WaitDone();
                  this.curTask = null;
                }
              }
            }
            finally
            {
              this.destDevice.Connection.EndPreventEvents(false);
              this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
              {
                Console.WriteLine("iOSDevice is normal...");
                this.transUI.SetTranferState(TransferState.Normal);
              }));
            }
          }
        }
        
        using (new MonoMac.Foundation.NSAutoreleasePool())
        {
          ProductClient.CommIncreaseDataCollect("AllFunctions", "Transfer_View_Success");
          ProductClient.CommIncreaseDataCollect("TransStatus", "TransSuccess");
        }

        // Only a Working run becomes Completed; a Failed run keeps its state, though completion is
        // still posted.
        if (this.curState == TransferWorkState.Working)
          this.curState = TransferWorkState.Completed;
        this.isCompleted = true;
        this.isWorking = false;
        TransferDetailItem.stateChangedNotify -= new StateChangedHandler(this.OnTransItemStateChanged);
        this.TransferCompleted(true);
      }
    }

    /// <summary>
    /// Posts the final UI update to the main thread. Without a user cancel endCode becomes 1; with
    /// one the Cancelled state is shown first. Either way progress is set to full and the Completed
    /// state is shown. The argument is not read.
    /// </summary>
    private void TransferCompleted(object userState)
    {
      this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
      {
        if (!this.cancelledByUser)
          this.endCode = 1;
        else
          this.transUI.SetTranferState(TransferState.Cancelled);
        this.transUI.SetTransferProgress(1f);
        this.transUI.SetTranferState(TransferState.Completed);
      }));
    }

    /// <summary>
    /// Handles the WillClose notification registered by StartTransfer. Notifications for any other
    /// window are ignored; for the transfer window it ends the sheet, which ends the modal loop in
    /// StartTransfer through the sheet's callback, and calls Close.
    /// </summary>
    public void TransferWindowWillClose(object sender, EventArgs e)
    {
      if ((object) ((sender as MonoMac.Foundation.NSNotification).Object as MonoMac.AppKit.NSWindow) != (object) this.transUI.TransferWindow)
        return;
      Console.WriteLine("TransferWindowWillClose...");
      MonoMac.AppKit.NSApplication.SharedApplication.EndSheet(this.transUI.TransferWindow);
      this.Close();
    }

    /// <summary>
    /// Returns whether the device is online, trying a connect first when it is not. A null device
    /// gives false. A cancelled run skips the connect attempt but still reports the current state.
    /// The connect task sits in curTask while awaited, so CancelTransfer can stop it.
    /// </summary>
    private bool WaitConnectDevice(IMobileDevice device)
    {
      if (device != null)
      {
        if (!this.IsCanceled && !device.Connection.IsOnline)
        {
          IAsyncTask tmpCurTask = DeviceConnectionHelper.BeginConnect(device.Connection, (SyncCompletedHandler) null, (object) null);
          if (tmpCurTask != null)
          {
            this.curTask = tmpCurTask;
            bool succ = tmpCurTask.WaitDone();
            this.curTask = null;
          }
        }
        return device.Connection.IsOnline;
      }
      return false;
    }

    /// <summary>
    /// Loads the destination storage info if it is not loaded yet, retrying once when the first
    /// load ends in Error, and takes the card's available bytes as destFreeSpace. If loading still
    /// has not reached Done, destFreeSpace becomes long.MaxValue, so every later space comparison
    /// passes.
    /// </summary>
    private void LoadDestDeviceFreeSpace()
    {
      if (this.destDevice.StorageInfos.SyncState != SyncState.Done)
      {
        this.curTask = this.destDevice.StorageInfos.Load((SyncCompletedHandler) null, (object) null);
        this.curTask.WaitDone();
        this.curTask = null;
        if (this.destDevice.StorageInfos.SyncState == SyncState.Error)
        {
          PhoneTransferTrace.Log("First time to load device storage infos error, load again...");
          this.curTask = this.destDevice.StorageInfos.Load((SyncCompletedHandler) null, (object) null);
          this.curTask.WaitDone();
          this.curTask = null;
        }
      }
      if (this.destDevice.StorageInfos.SyncState == SyncState.Done)
      {
        this.destFreeSpace = this.destDevice.StorageInfos.Card.Available;
      }
      else
      {
        PhoneTransferTrace.Log("loading dest device storage infos error, transfering...");
        this.destFreeSpace = long.MaxValue;
      }
    }

    /// <summary>
    /// Claims needSpace bytes from the remaining free space. It succeeds only when free space is
    /// strictly greater: with 100 free, a request of 60 leaves 40, while a request of 100 fails and
    /// asks for the no-space message.
    /// </summary>
    public bool CheckDestDeviceFreeSpace(long needSpace)
    {
      if (this.destFreeSpace > needSpace)
      {
        this.destFreeSpace -= needSpace;
        return true;
      }
      this.ShowNoSpaceErrorMessageBox();
      return false;
    }

    /// <summary>
    /// Requests the no-space message only once per controller; InvokeOnMainThread waits until the
    /// main thread has run it.
    /// </summary>
    private void ShowNoSpaceErrorMessageBox()
    {
      if (this.alreadyShowNoSpaceMsgBox)
        return;
      this.alreadyShowNoSpaceMsgBox = true;
      this.InvokeOnMainThread((MonoMac.Foundation.NSAction) (() => this.SafeShowNoSpaceErrorMessageBox()));
    }

    private void SafeShowNoSpaceErrorMessageBox()
    {
    }

    /// <summary>
    /// Adds step to the transferred count and posts the overall fraction to the UI; 30 of 120 gives
    /// 0.25. The group ID is not used. The division is in float, so a TotalCount of 0 yields NaN or
    /// infinity instead of an exception.
    /// </summary>
    public void UpdateProgress(int nGroupID, int step)
    {
      this.transedCount += step;
      this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() => this.transUI.SetTransferProgress((float) this.transedCount / (float) this.TotalCount)));
    }



    private void btnResult_Click(object sender, EventArgs e)
    {
      if (!this.IsCompleted)
        this.Close();
      else
        this.Close();
    }

    /// <summary>
    /// Translates sub-item state changes, raised through the static stateChangedNotify, into UI
    /// task states on the main thread. Normal and Loading show as Normal; Start, Converting and
    /// Uploading show as transferring.
    /// </summary>
    private void OnTransItemStateChanged(object sender, ItemChangedEventArgs e)
    {
      this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
      {
        switch (e.ItemState)
        {
          case DetialStepStates.Normal:
          case DetialStepStates.Loading:
            this.transUI.SetTaskState(e.ItemID, TransferTaskState.Normal);
            break;
          case DetialStepStates.Start:
            this.transUI.SetTaskState(e.ItemID, TransferTaskState.Transfering);
            break;
          case DetialStepStates.Converting:
          case DetialStepStates.Uploading:
            this.transUI.SetTaskState(e.ItemID, TransferTaskState.Transfering);
            break;
          case DetialStepStates.Finish:
            this.transUI.SetTaskState(e.ItemID, TransferTaskState.TransNormalFinish);
            TransferDetailItem finishedItem = sender as TransferDetailItem;

            // ProgressFinished makes each sub-item add to its group's finished count only once,
            // even if Finish is raised again.
            if (!finishedItem.ProgressFinished)
            {
              finishedItem.ProgressFinished = true;
              this.transUI.AddGroupFinishItemCount(finishedItem.OwnerID);
              break;
            }
            break;
          case DetialStepStates.Failed:
          case DetialStepStates.Cancelled:
            // Any failed or cancelled sub-item clears isTransSuccess; a non-empty FailToolTip is
            // turned into an error code or an error text.
            this.isTransSuccess = false;
            this.transUI.SetTaskState(e.ItemID, TransferTaskState.TransFail);
            TransferDetailItem failedItem = sender as TransferDetailItem;
            if (failedItem.FailToolTip != null && failedItem.FailToolTip != string.Empty)
            {
              this.ProcessDetailError(failedItem.ID, failedItem.FailToolTip);
              break;
            }
            break;
        }
      }));
    }

    /// <summary>
    /// Turns a failure key into a known error code for the task; any unrecognized text is shown
    /// verbatim as the description. A null detail skips the switch and passes null as the
    /// description.
    /// </summary>
    private void ProcessDetailError(int nTaskID, string detail)
    {
      PhoneTransferTrace.Log(string.Format("ProcessDetailError nTaskID {0}, detail {1}", nTaskID, detail));
      Console.WriteLine("ProcessDetailError nTaskID {0}, detail {1}", nTaskID, detail);
      if (detail != null)
      {
        switch (detail)
        {
          case "INF_Transfer_Error_File":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailErrorFile);
            break;
          case "INF_PhoneTransferMain_NotSupportCopy":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.NotSupportTransfer);
            break;
          case "Failed_No_Space":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailNoSpace);
            break;
          case "Failed_Miss_Component":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailMissComponent);
            break;
          case "Failed_Container_Error":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailContainerError);
            break;
          case "Failed_Older_Sdk":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailOlderSdk);
            break;
          case "Failed_Shared_User_Incompatible":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailSharedUserIncompatible);
            break;
          case "Failed_Update_Incompatible":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailUpdateIncompatible);
            break;
          case "Failed_Dexopt":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailDexopt);
            break;
          case "Failed_Already_Exists":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailAlreadyExists);
            break;
          case "Failed_Conflicting_Provider":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailConflictingProvider);
            break;
          case "Failed_Inconsistent_Certificates":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailInconsistentCertificates);
            break;
          case "Failed_Manifest_Malformed":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailManifestMalformed);
            break;
          case "Failed_Unexpected_Exception":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailUnexpectedException);
            break;
          case "Failed_No_Certificates":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.FailNoCertificates);
            break;
          case "install_failed_invalid_apk":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.InstallFailedInvalidApk);
            break;
          case "install_failed_media_unavailable":
            this.transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.InstallFailedMediaUnavailable);
            break;
          default:
            this.transUI.SetTaskFailErrorDescription(nTaskID, detail);
            break;
        }
      }
      else
        this.transUI.SetTaskFailErrorDescription(nTaskID, detail);
    }

    /// <summary>
    /// Updates group and task progress on the main thread. Call log groups add one finished item
    /// per event. Calendar and reminder groups use ProgressPercentage as the finished count on iOS
    /// or WinPhone destinations and add one per event otherwise, and enter the reboot state when
    /// the tip is "reboot". Other groups set the task named by UserState to the percentage divided
    /// by 100, so 45 shows as 0.45.
    /// </summary>
    private void OnTransSubItemProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      this.BeginInvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
      {
        TransferListItem transferListItem = sender as TransferListItem;
        if (transferListItem.ListType == TransferContent.CallLog || transferListItem.ListType == TransferContent.Calendar || transferListItem.ListType == TransferContent.Reminder)
        {
          if (transferListItem.ListType == TransferContent.CallLog)
            this.transUI.AddGroupFinishItemCount(transferListItem.GroupID);
          else
          {
            if (this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.iOS || this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone)
              this.transUI.SetGroupFinishItemCount(transferListItem.GroupID, e.ProgressPercentage);
            else
              this.transUI.AddGroupFinishItemCount(transferListItem.GroupID);
            if (this.TransferTipInfo == "reboot")
            {
              Console.WriteLine("iOSDevice is rebooting...");
              this.transUI.SetTranferState(TransferState.Reboot);
              this.isIOSRebootState = true;
            }
          }
        }
        else
        {
          // The first progress event from any other group after a reboot state returns the UI to
          // Normal.
          if (this.isIOSRebootState)
          {
            this.transUI.SetTranferState(TransferState.Normal);
            this.isIOSRebootState = false;
          }
          TransferDetailItem userState = e.UserState as TransferDetailItem;
          if (userState != null)
            this.transUI.SetTaskProgress(userState.ID, (float) e.ProgressPercentage / 100f);
        }
       
      }));
    }

    /// <summary>
    /// Synchronous, unlike most UI updates here, so the group state is applied before the worker
    /// thread continues.
    /// </summary>
    private void SafeSetGroupState(int nGroupID, TransferGroupState state)
    {
      this.InvokeOnMainThread((MonoMac.Foundation.NSAction) (() => this.transUI.SetGroupState(nGroupID, state)));
    }

    /// <summary>
    /// Returns 0 to go ahead. A trial run skips every check. Otherwise each item prepares its
    /// transfer, the source storage info is loaded, and the space check runs on the main thread
    /// because it can show an alert; InvokeOnMainThread blocks, so nRet is set before it is
    /// returned. On failure endCode becomes 0 and the transfer window is closed.
    /// </summary>
    private int CheckTransfer()
    {
      int nRet = 0;
      if (this.IsTrialVersion())
        return nRet;
      this.transUI.DisplayChildItem(false);
      // Calls PrepareTransfer on every item before the space check reads each item's NeedSpace and
      // DestTotalSize.
      this.LoadDestDeivceStorageInfos();
      this.LoadSourceDeviceStorageInfos();

      this.transUI.DisplayChildItem(true);
      this.InvokeOnMainThread((MonoMac.Foundation.NSAction) (() =>
      {
        nRet = this.SafeCheckTransfer();
        if (nRet == 0)
          return;
        this.endCode = 0;
        this.transUI.TransferWindow.Close();
      }));
      return nRet;
    }

    private void LoadDestDeivceStorageInfos()
    {
      foreach (TransferListItem transferItem in this.transferItems)
        transferItem.PrepareTransfer();
    }

    private void LoadSourceDeviceStorageInfos()
    {
      // Loads the source storage info only when it is not already Done, waiting through curTask so
      // a cancel can interrupt it.
      if (this.sourceDevice.StorageInfos.SyncState == SyncState.Done)
        return;
      this.curTask = this.sourceDevice.StorageInfos.Load((SyncCompletedHandler) null, (object) null);
      this.curTask.WaitDone();
      this.curTask = null;
    }

    /// <summary>
    /// Converts the space check's verdict into the code CheckTransfer returns: 0 to continue, -1 to
    /// stop.
    /// </summary>
    private int SafeCheckTransfer()
    {
      if (this.CheckDestDeviceFreeSpace())
        return 0;
      PhoneTransferTrace.Log("dest device has no enough space, can not copy!");
      return -1;
    }

    /// <summary>
    /// Sum of every item's DestTotalSize; CheckDestDeviceFreeSpace adds it to the free space when
    /// cleaning before transfer.
    /// </summary>
    private long GetDestDeviceReleaseSpace()
    {
      long num = 0;
      foreach (TransferListItem transferItem in this.transferItems)
        num += transferItem.DestTotalSize;
      return num;
    }

    /// <summary>
    /// Checks that the destination has room for every selected group; returns true to go ahead. The
    /// do/while runs once only, because repeat is never set. An offline or null destination returns
    /// false without showing any alert. When cleaning before transfer, the sizes of the data the
    /// groups will remove are added back to the free space first.
    /// </summary>
    public bool CheckDestDeviceFreeSpace()
    {
      int alertResult = 0;
      bool canTransfer = false;
      bool repeat = false;
      do
      {
        if (this.destDevice == null || !this.destDevice.Connection.IsOnline)
        {
          Console.WriteLine("The destination device is offline before loading free space...");
          PhoneTransferTrace.Log("The destination device is offline before loading free space...");
          break;
        }
        this.LoadDestDeviceFreeSpace();
        // For example, 2 GB free plus 1 GB of destination data to be cleaned counts as 3 GB
        // available.
        if (this.cleanBeforeTransfer)
          this.destFreeSpace += this.GetDestDeviceReleaseSpace();

        long totalNeedSpace = 0;
        foreach (TransferListItem transferItem in this.transferItems)
        {
          long needSpace = transferItem.NeedSpace;
          
          totalNeedSpace += needSpace;
        }

        bool smsFits = false;
        if (this.transferParams.SMSNeedTransfer && this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
          smsFits = this.smsItem != null ? this.destDevice.StorageInfos.Memory.Available > this.smsItem.TotalSize : true;
        else
          smsFits = true;

        // A total need of 0 always passes, even with nothing free; otherwise free space must be
        // strictly greater, and the needed bytes are deducted from destFreeSpace.
        if (totalNeedSpace == 0L || this.destFreeSpace > totalNeedSpace)
        {
          this.destFreeSpace -= totalNeedSpace;
          canTransfer = true;
          break;
        }
        // Reported sizes are whole mebibytes taken from the card's raw available bytes rather than
        // from destFreeSpace, so 5368709120 bytes report as 5120.
        string spaceInfo = string.Format("FreeSpace{0}_NeedSpace{1}", this.destDevice.StorageInfos.Card.Available / 1048576L, totalNeedSpace / 1048576L);
        if (this.sourceDevice != null && this.destDevice.Connection.Mode == DeviceConnectionMode.Backup)
        {
          ProductClient.CommIncreaseDataCollect("PCNotEnoughSpace", "NotEnoughBackupPlace");
          ProductClient.AutoCreatedIncreaseDataCollect("PCNotEnoughSpace", spaceInfo);
        }
        else
          ProductClient.CommIncreaseDataCollect("PhoneNotEnoughSpace", spaceInfo);
        PhoneTransferTrace.Log(string.Format("destDevice space not enough with needSpace:{0}, destFreeSpace:{1}", totalNeedSpace, this.destFreeSpace));
        // A WinPhone destination gets a failure alert and the transfer stops; other platforms get
        // an alert whose result 0 lets the transfer go ahead despite the shortage.
        if (this.destDevice.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone)
        {
          alertResult = this.transUI.CommonAlertWithString(TransferAlertID.NoEnoughSpaceFail, "No enough space");
          canTransfer = false;
          break;
        }
        alertResult = this.transUI.CommonAlertWithString(TransferAlertID.NoEnoughSpace, "No enough space ");
        if (alertResult == 0)
          canTransfer = true;
      }
      while (repeat);
      return canTransfer;
    }

    /// <summary>
    /// Returns the alert's result when the items' total need exceeds the loaded free space, and 0
    /// when it fits. Unlike CheckDestDeviceFreeSpace it adds no cleaned space and does not check
    /// that the destination is online.
    /// </summary>
    private int CheckFreeSpace()
    {
      int alertResult = 0;
      this.LoadDestDeviceFreeSpace();
      long totalNeedSpace = 0;

      foreach (TransferListItem transferItem in this.transferItems)
        totalNeedSpace += transferItem.NeedSpace;
      
      if (totalNeedSpace > this.destFreeSpace)
      {
        PhoneTransferTrace.Log(string.Format("destDevice space not enough with needSpace:{0}, destFreeSpace:{1}", totalNeedSpace, this.destFreeSpace));
        alertResult = this.transUI.CommonAlertWithString(TransferAlertID.NoEnoughSpace, "No enough space ");
      }
      return alertResult;
    }

    public string TransferCachePath
    {
      get
      {
        // Read from configuration on first use, creating the directory if it is missing; later
        // reads return the cached path unless it is empty.
        if (string.IsNullOrEmpty(this.transferCachePath))
        {
          this.transferCachePath = ZalrelinConfig.AppConfig.WorkingDirectory.TransferCachePath;
          DirectoryInfo directoryInfo = new DirectoryInfo(this.transferCachePath);
          if (!directoryInfo.Exists)
            directoryInfo.Create();
        }
        return this.transferCachePath;
      }
    }

    public TransferWorkState CurrentState
    {
      get
      {
        return this.curState;
      }
    }

    /// <summary>
    /// The three flags are views of curState, so at most one of them is true at a time.
    /// </summary>
    [Browsable(false)]
    public bool IsCompleted
    {
      get
      {
        return this.curState == TransferWorkState.Completed;
      }
    }

    [Browsable(false)]
    public bool IsFailed
    {
      get
      {
        return this.curState == TransferWorkState.Failed;
      }
    }

    [Browsable(false)]
    public bool IsCanceled
    {
      get
      {
        return this.curState == TransferWorkState.Canceled;
      }
    }

    public bool CleanBeforeTransfer
    {
      get
      {
        return this.cleanBeforeTransfer;
      }
    }

    public string TransferTipInfo
    {
      get
      {
        return this.tipInfo;
      }
      set
      {
        // Null or empty values are ignored, so once set the tip can be replaced but never cleared.
        if (string.IsNullOrEmpty(value))
          return;
        this.tipInfo = value;
      }
    }

    public Transface TransferUI
    {
      get
      {
        return this.transUI;
      }
    }

    public bool IsDevicesOnline
    {
      get
      {
        // True only when both connections are online; both devices are dereferenced, so either
        // being null throws NullReferenceException.
        return this.sourceDevice.Connection.IsOnline && this.destDevice.Connection.IsOnline;
      }
    }
  }
}
