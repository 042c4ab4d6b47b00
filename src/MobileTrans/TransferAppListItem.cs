/*
 * Turns the source phone's user apps into one transfer group and installs each APK on the
 * destination device. Init collects the exchangeable, non-system source apps as sub-items and sums
 * their sizes. PrepareTransfer runs next: it readies and loads the destination app list, fills the
 * shared AppList with installed package names and versions, and measures what cleaning would free.
 * Transfer can then delete destination apps, installs the sub-items in order, and ends with a
 * batch save where the destination only writes that way. Install results arrive through a callback
 * that is marshalled to the main thread and updates the current item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MobileTrans.UI;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using DORLAVIO.Localization;

namespace MobileTrans
{
	[DesignerCategory("Code")]
	public class TransferAppListItem : TransferMediaListItem
	{
		/// <summary>
		/// Static, so every instance shares it: destination package name mapped to installed
		/// version, cleared and rebuilt on each PrepareTransfer.
		/// </summary>
		public static Dictionary<string, string> AppList = new Dictionary<string, string>();

		/// <summary>
		/// Bytes held by destination non-system exchangeable apps, summed only when the root task
		/// cleans before transfer and otherwise zero; reported through DestTotalSize.
		/// </summary>
		private long destReleaseSpace;

		private bool reInstall;
		/// <summary>
		/// Set by the install callback after an Android insufficient-storage failure; once true,
		/// each later sub-item is marked cancelled instead of installed.
		/// </summary>
		private bool cancelAllTask = false;

		//特殊处理
		private string MobileGoPackageName = "com.syromex.mobilego";

		public TransferAppListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice,
			IRootTransferTask rootTask) : base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.Apps;
		}

		protected override void Init()
		{
			GroupName = ML.GetText("INF_BACKUP_APP", "Apps");

			var totalCount = 0;
			var subId = groupID + 1;
			// The daemon client's own package replaces the default excluded name, so the helper
			// app on the source phone is not offered for transfer.
			if ((sourceDevice.Capacitabilities & MobileCapacitabilities.DaemonClient) == MobileCapacitabilities.DaemonClient && sourceDevice.DaemonManager != null)
			{
				MobileGoPackageName = sourceDevice.DaemonManager.PackageName;
			}
			if (sourceDevice.AppManager != null)
				foreach (IDeviceAppItem item in sourceDevice.AppManager.Applications)
				{
					var nonExchangeAble = ((item.AppAttributes & AppAttributes.NonExchange) == AppAttributes.NonExchange);
					// Skips system apps, apps flagged NonExchange and the helper package, compared
					// without case; sub-ids count up from groupID + 1 in list order.
					if (!item.IsSystem && !nonExchangeAble && !string.Equals(item.PackageName, MobileGoPackageName, System.StringComparison.OrdinalIgnoreCase))
					{
						var subItem = new TransferMediaDetailItem(this, subId, item.DisplayName, groupID, item);
						needSpace += item.Size;
						SubItems.Add(subItem);

						totalCount++;
						subId++;
					}
				}
			TotalCount = totalCount;
		}

		public override long TotalSize
		{
			get { return needSpace; }
		}

		public override void PrepareTransfer()
		{
			StepState = StepStates.Loading;

			var prepareSave = destDevice.AppManager as IMobilePrepareSaveSync;
			if (prepareSave != null)
			{
				var purpose = PurposeOfPrepareSave.PrepareSave;
				if (rootTask.CleanBeforeTransfer)
					purpose = PurposeOfPrepareSave.CleanBeforeRestore;

				// The purpose depends on whether the destination is wiped first; the task is
				// waited on synchronously, with progress forwarded through OnCheckSaveStepChanged.
				curTask = prepareSave.CheckSave(purpose, null);
				if (curTask != null)
				{
					curTask.StepChanged += OnCheckSaveStepChanged;
					curTask.WaitDone();
					curTask = null;
				}
			}

			// Returning here leaves StepState at Loading and AppList as the previous run left it.
			if (rootTask.IsCanceled)
				return;

			destReleaseSpace = 0;
			if (destDevice.AppManager.Applications.SyncState != SyncState.Loaded)
			{
				PhoneTransferTrace.Log("[PT]  destDevice.Applications.Load");
				curTask = destDevice.AppManager.Applications.Load();
				curTask.WaitDone();
				curTask = null;
			}

			//Load dest first, it for check dest exists install or not.
			IAppItemList destAppList = destDevice.AppManager.Applications;
			AppList.Clear();
			// Walked from the end, so for a duplicate package name the entry with the highest
			// index is stored and the others are ignored by the ContainsKey check.
			for (var i = destAppList.Count - 1; i >= 0; i--)
			{
				IDeviceAppItem destItem = destAppList[i];
				var nonExchangeAble = ((destItem.AppAttributes & AppAttributes.NonExchange) == AppAttributes.NonExchange);
				if (!destItem.IsSystem && !nonExchangeAble)
				{
					if (rootTask.CleanBeforeTransfer)
						destReleaseSpace += destItem.Size;
					//PackageName maybe empty...

					if (!AppList.ContainsKey(destItem.PackageName))
					{
						AppList.Add(destItem.PackageName, destItem.Version);
					}
				}
			}

			StepState = StepStates.Loaded;
		}

		public override bool Transfer()
		{
			long releaseSpace = 0;
			if (rootTask.CleanBeforeTransfer)
			{
				IAppItemList destAppList = destDevice.AppManager.Applications;
				// Each non-system exchangeable destination app is deleted and saved one at a time
				// before any install starts; walking from the end keeps unvisited indices stable
				// if a save drops the entry from the list.
				for (var i = destAppList.Count - 1; i >= 0; i--)
				{
					IDeviceAppItem _item = destAppList[i];
					var nonExchangeAble = (_item.AppAttributes & AppAttributes.NonExchange) == AppAttributes.NonExchange;
					if (!_item.IsSystem && !nonExchangeAble)
					{
						releaseSpace += _item.Size;
						_item.Delete();
						// for prepare save
						curTask = ((IMobileItemSync)_item).Save();
						curTask.WaitDone();
						curTask = null;
					}
				}
			}

			StepState = StepStates.Loaded;

			var tempDir = rootTask.TransferCachePath;
			StepState = StepStates.Start;
			foreach (var item in SubItems)
			{
				// A cancelled root task stops the loop at once and returns false, skipping the
				// final batch save and leaving StepState at Start.
				if (rootTask.IsCanceled)
					return false;

				curItem = (TransferMediaDetailItem) item;
				if (cancelAllTask)
				{
					curItem.Step = DetialStepStates.Cancelled;
				}
				else
				{
					curItem.Step = DetialStepStates.Start;
					curItem.stepCount = 1;
					curItem.currentStep = 0;
					var app = (IDeviceAppItem) curItem.TransferObject;
					var apkProvider = new DeviceFileProvider(app, false);
					curTask = null;
					// One install attempt per pass; the loop repeats only while reInstall is true
					// and the last attempt did not succeed.
					do
					{
						//重命名为apkname
						var file = System.IO.PathUtils.ReplaceFileNameInvalidChars(app.Title + "_" + app.PackageName, '_') + "." + app.Extension;
						// The destination name is Title_PackageName with invalid file-name
						// characters replaced by '_', then '.' and the source extension, e.g.
						// Title Maps and package a.b give Maps_a.b. followed by the extension.
						var destApp = destDevice.AppManager.Applications.Add(file);
						if (destApp == null)
							break;
						curTask = ((IDeviceAppItem) destApp).Put(apkProvider, AppInstallMedia.Auto, AppInstallOptions.OverWrite,
							OnAppInstallComplete);
						if (destApp == null || curTask == null)
							break;
						if (destApp is IMobileAssignable)
							((IMobileAssignable) destApp).Assign(app);
						curTask.ProgressChanged += OnMediaProgress;
						// A successful wait ends the attempts; on failure the pending add is
						// undone with RejectChanges before any retry.
						if (curTask.WaitDone())
						{
							curTask = null;
							break;
						}

						destApp.RejectChanges();
						curTask = null;
					} while (reInstall);

					curItem.currentStep++;
					curTask = null;
				}

				// Step is set by SafeOnInstallComplete, so progress advances only for installs the
				// callback reported as completed.
				if (curItem.Step == DetialStepStates.Finish)
					ShowProgressStep(1, true);
			}

			// Masking with WriteFlags and comparing to WriteOnly picks destinations whose only
			// write mode is a deferred batch save; there StepState reaches Finish only if that
			// save succeeds.
			if ((((IMobileSync) destDevice.AppManager.Applications).SupportSyncMethods & SyncMethod.WriteFlags) == SyncMethod.WriteOnly)
			{
				IAsyncTask task = ((IMobileWriteSync) destDevice.AppManager.Applications).Save(OnBatchSave);
				curTask = task;
				if (task != null && task.WaitDone()) StepState = StepStates.Finish;

				curTask = null;
			}
			else
			{
				StepState = StepStates.Finish;
			}

			return true;
		}

		private void OnAppInstallComplete(object sender, SyncCompletedEventArgs e)
		{
			InvokeOnMainThread(() => { SafeOnInstallComplete(sender, e); });
		}

		private void SafeOnInstallComplete(object sender, SyncCompletedEventArgs e)
		{
			//若任务失败
			var result = e.Result;
			// Any other result leaves the item's step unchanged.
			if (result == SyncResult.Completed)
				curItem.Step = DetialStepStates.Finish;
			else if (result == SyncResult.Cancelled)
				curItem.Step = DetialStepStates.Cancelled;
			else if (result == SyncResult.Failed)
			{
				curItem.Step = DetialStepStates.Failed;
				curItem.FailToolTip = AndroidAppInstallFailDetail(e.ErrorCode, e.ErrorText);
				//OutOfMemoryError
				if (destDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android &&
				    e.ErrorCode == (int) AndroidAppInstallErrorCode.InsufficientStorage)
				{
					var appName = string.Empty;
					if (curItem != null)
						appName = curItem.ItemCaption;
					// Storage ran out on an Android target, so unless a reinstall is pending the
					// remaining items are cancelled rather than attempted.
					cancelAllTask = !reInstall;
				}
			}
		}

		public static string AndroidAppInstallFailDetail(int errorCode, string errorText)
		{
			var reason = string.Empty;
			// Each listed Android install error maps to a localized message; any other code falls
			// through to the device-supplied errorText as is.
			switch ((AndroidAppInstallErrorCode) errorCode)
			{
				case AndroidAppInstallErrorCode.InsufficientStorage: //内存不足
					reason = ML.GetText("INF_Failed_No_Space", "Failed_No_Space");
					break;
				case AndroidAppInstallErrorCode.FailedMissingFeature:
					reason = ML.GetText("INF_Failed_Miss_Component", "Failed_Miss_Component");
					break;
				case AndroidAppInstallErrorCode.ContainerError:
					reason = ML.GetText("INF_Failed_Container_Error", "Failed_Container_Error");
					break;
				case AndroidAppInstallErrorCode.OlderSdk:
					reason = ML.GetText("INF_Failed_Older_Sdk", "Failed_Older_Sdk");
					break;
				case AndroidAppInstallErrorCode.SharedUserIncompatible:
					reason = ML.GetText("INF_Failed_Shared_User_Incompatible", "Failed_Shared_User_Incompatible");
					break;
				case AndroidAppInstallErrorCode.UpdateIncompatible:
					reason = ML.GetText("INF_Failed_Update_Incompatible", "Failed_Update_Incompatible");
					break;
				case AndroidAppInstallErrorCode.Dexopt:
					reason = ML.GetText("INF_Failed_Dexopt", "Failed_Dexopt");
					break;
				case AndroidAppInstallErrorCode.AlreadyExists:
					reason = ML.GetText("INF_Failed_Already_Exists", "Failed_Already_Exists");
					break;
				case AndroidAppInstallErrorCode.ConflictingProvider:
					reason = ML.GetText("INF_Failed_Conflicting_Provider", "Failed_Conflicting_Provider");
					break;
				case AndroidAppInstallErrorCode.InconsistentCertificate:
					reason = ML.GetText("INF_Failed_Inconsistent_Certificates", "Failed_Inconsistent_Certificates");
					break;
				case AndroidAppInstallErrorCode.ManifestMalformed:
					reason = ML.GetText("INF_Failed_Manifest_Malformed", "Failed_Manifest_Malformed");
					break;
				case AndroidAppInstallErrorCode.UnexpectedException:
					reason = ML.GetText("INF_Failed_Unexpected_Exception", "Failed_Unexpected_Exception");
					break;
				case AndroidAppInstallErrorCode.NoCertificates:
					reason = ML.GetText("INF_Failed_No_Certificates", "Failed_No_Certificates");
					break;
				case AndroidAppInstallErrorCode.InvalidApk:
					reason = ML.GetText("INF_Install_failed_invalid_apk", "install_failed_invalid_apk");
					break;
				case AndroidAppInstallErrorCode.MediaUnavailable:
					reason = ML.GetText("INF_Install_failed_media_unavalable", "install_failed_media_unavailable");
					break;
				default:
				{
					//unhandled error.
					reason = errorText;
				}
					break;
			}
			return reason;
		}

		public override long DestTotalSize
		{
			get { return destReleaseSpace; }
		}
	}
}
