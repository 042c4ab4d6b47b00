/*
 * Callbacks a RestoreControl makes on its delegate. They cover playlist selection and music-state
 * changes, alerts, restore data, statistics resets and reloads, and results of BlackBerry and BB10
 * password checks, iCloud login, download and parsing, and backup decryption. Every method gets
 * the calling RestoreControl first, so one delegate can serve several controls. The Will and Did
 * pairs come before and after the same change.
 */
using System;
using MonoMac.Foundation;
using MobileTrans.UI;

namespace MobileTrans
{
    public interface IRestoreDelegate
    {
        void SelectedPlaylistItemWillChange(RestoreControl ctl);
        void SelectedPlaylistItemDidChange(RestoreControl ctl, int count, long size);
        void MusicStateWillReset(RestoreControl ctl);
        void MusicStateDidReset(RestoreControl ctl);
        void ShowBackupFileEncryptedAlert(RestoreControl ctl, BackupFileType type);
        void ShowiTunesOpenedAlert(RestoreControl ctl);
        void UpdateRestoreData(RestoreControl ctl, NSArray restoreData);
        void ResetStatisticsInformation(RestoreControl ctl);
        void ReloadStatisticsInformation(RestoreControl ctl);
        /// <summary>
        /// The forceReload overload lets the caller ask for a reload even when statistics are
        /// already present.
        /// </summary>
        void ReloadStatisticsInformation(RestoreControl ctl, bool forceReload);
        void ReloadMusicStatisticsInformation(RestoreControl ctl, bool forceReload);
        void GetBlackBerryPasswordWithAccount(RestoreControl ctl, String account, string Password);
        //provide for bb10
        void BB10PasswordValidOrBackupDecryptFinished(RestoreControl ctl, int errorCode, bool pwIsValid, string key); 

        //provide for icloud
        void iCloudLoginResult(RestoreControl ctl, LogoinAuthResult Result);
        void iCloudDownloadResult(RestoreControl ctl, DownloadBackupResult Result);
        void iCloudDownloadProgress(RestoreControl ctl, long progress,long size);
        void ParseiCloudBackupInfoResult(RestoreControl ctl,ParseBackupInfoResult Result,NSArray fileinfos);

        //provide for decryptBackupFile
        void decryptBackupFileResult(RestoreControl ctl,bool success);

    }

}
