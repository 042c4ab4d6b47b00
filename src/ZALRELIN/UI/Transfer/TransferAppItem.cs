/*
 * Represents one app in a transfer list and adds Android-specific failure reporting to the base
 * detail item. When the app's transfer completes and the destination runs Android, the static
 * AndroidAppInstallFailDetail turns the result code into localized text for the fail tool tip. If
 * the code means the app must be restored, a message box asks the user to approve the reinstall on
 * the phone. Codes that have no mapping fall back to the error text the transfer reported.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.UI.Widget.UIItems;
using DORLAVIO.Localization;
using ZALRELIN.Device.Android;

namespace ZALRELIN.UI.Transfer
{
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this class in the code editor instead of
    /// the designer.
    /// </summary>
    [DesignerCategory("Code")]
    internal class TransferAppItem : TransferDetailItem
    {
        public TransferAppItem(IContentItemTransferTask transferTask)
            : base(transferTask)
        {
        }

        /// <summary>
        /// OnTransferCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The base completion handling runs first, then the Android-specific tool tip and
            // prompt are applied.
            base.OnTransferCompleted(sender, e);

            // Destinations on other platforms keep only the base behaviour.
            if (curTask.DestDevice.DeviceInfo.OSPlatform == MobilePlatformID.Android)
            {
                // This runs on every Android completion. A code outside the mapped cases leaves
                // the tool tip holding e.ErrorText as given.
                this.FailToolTip = AndroidAppInstallFailDetail(e.ErrorCode, e.ErrorText);

                // APK需要重新安装
                if (e.ErrorCode == (int)AndroidAppInstallErrorCode.NeedRestoreApp)
                {
                    // The task's name fills the {0} slot, so the prompt names the app being
                    // reinstalled.
                    ShowAllowInstallMessageBox(this.curTask.Name);
                }
            }
        }

        private DialogResult ShowAllowInstallMessageBox(string appName)
        {
            string message = ML.GetText("INF_NeedRestoreMobileGoApp", "Please confirm the pop-up window on your phone by clicking \"Yes\" to enable reinstalling {0} app.");
            // Localized text can carry a literal backslash followed by n. Replace turns each one
            // into a real line break before the app name is inserted.
            return SkinMessageBox.Show(this, string.Format(message.Replace("\\n", "\n"), appName), ML.GetText("INF_Message", "Information"),
                              MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 根据错误代码返回具体的错误描述给前台显示
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string AndroidAppInstallFailDetail(int errorCode, string errorText)
        {
            string failDetail = string.Empty;
            // The int is cast to the enum without a check, so any number that matches no case,
            // including undefined ones, goes to default.
            switch ((AndroidAppInstallErrorCode) errorCode)
            {
                // Each case passes ML.GetText a resource key together with a second string of
                // text.
                case AndroidAppInstallErrorCode.InstallFailedInsufficientStorage:
                    failDetail = ML.GetText("INF_Failed_No_Space", "Failed_No_Space");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedMissingFeature:
                    failDetail = ML.GetText("INF_Failed_Miss_Component", "Failed_Miss_Component");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedContainerError:
                    failDetail = ML.GetText("INF_Failed_Container_Error", "Failed_Container_Error");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedOlderSdk:
                    failDetail = ML.GetText("INF_Failed_Older_Sdk", "Failed_Older_Sdk");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedSharedUserIncompatible:
                    failDetail = ML.GetText("INF_Failed_Shared_User_Incompatible", "Failed_Shared_User_Incompatible");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedUpdateIncompatible:
                    failDetail = ML.GetText("INF_Failed_Update_Incompatible", "Failed_Update_Incompatible");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedDexOpt:
                    failDetail = ML.GetText("INF_Failed_Dexopt", "Failed_Dexopt");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedAlreadyExists:
                    failDetail = ML.GetText("INF_Failed_Already_Exists", "Failed_Already_Exists");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedConflictingProvider:
                    failDetail = ML.GetText("INF_Failed_Conflicting_Provider", "Failed_Conflicting_Provider");
                    break;
                case AndroidAppInstallErrorCode.InstallParseFailedInconsistentCertificates:
                    failDetail = ML.GetText("INF_Failed_Inconsistent_Certificates", "Failed_Inconsistent_Certificates");
                    break;
                case AndroidAppInstallErrorCode.InstallParseFailedManifestMalformed:
                    failDetail = ML.GetText("INF_Failed_Manifest_Malformed", "Failed_Manifest_Malformed");
                    break;
                case AndroidAppInstallErrorCode.InstallParseFailedUnexpectedException:
                    failDetail = ML.GetText("INF_Failed_Unexpected_Exception", "Failed_Unexpected_Exception");
                    break;
                case AndroidAppInstallErrorCode.InstallParseFailedNoCertificates:
                    failDetail = ML.GetText("INF_Failed_No_Certificates", "Failed_No_Certificates");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedInvalidApk:
                    failDetail = ML.GetText("INF_Install_failed_invalid_apk", "install_failed_invalid_apk");
                    break;
                case AndroidAppInstallErrorCode.InstallFailedMediaUnavailable:
                    failDetail = ML.GetText("INF_Install_failed_media_unavalable", "install_failed_media_unavailable");
                    break;
                default:
                    // Unmapped codes show the transfer's own error text unchanged, so the result
                    // is whatever errorText holds, including null or empty.
                    failDetail = errorText;
                    break;
            }
            return failDetail;
        }
    }
}
