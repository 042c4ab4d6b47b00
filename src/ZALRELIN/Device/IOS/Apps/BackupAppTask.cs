using System;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Apps
{
    class BackupAppTask : AsyncTask
    {
        private AMDevice device;
        private string appId;
        private InstallationProxyService service;

        private bool alreadyArchived = false;
        private string appArchivesPath = null;

        public BackupAppTask(AMDevice device, string appId, 
            SyncCompletedHandler completed, object userState)
            :base(completed, userState)
        {
            this.device = device;
            this.appId = appId;

            this.alreadyArchived = false;
            // The archive path is fixed per app id; any archive already at this path is deleted
            // before a new backup starts.
            appArchivesPath = "/ApplicationArchives/" + appId + ".zip";
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;

            InstallationProxyService tmp = service = new InstallationProxyService(device);
            try
            {
                if (service.Start())
                {
                    if (this.device.FileService.FileExists(appArchivesPath))
                    {
                        this.device.FileService.DeleteFile(appArchivesPath);
                    }

                    // If the device reports the app as already archived, the old archive is
                    // removed and the backup tried once more, with the flag cleared so progress is
                    // reported again.
                    success = BackupApp();
                    if (!success && alreadyArchived)
                    {
                        if (RemoveArchive())
                        {
                            alreadyArchived = false;
                            success = BackupApp();
                        }
                    }
                }
            }
            finally
            {
                // Only the local copy is disposed; the service field still refers to the disposed
                // instance afterwards.
                if (tmp != null)
                {
                    tmp.Dispose();
                }
            }

            return success;
        }

        private bool RemoveArchive()
        {
            bool success = false;
            if (service != null && base.CanContinue && service.Started)
            {
                if (service.RemoveArchive(appId))
                {
                    success = AsyncRevice();
                }
            }

            return success;
        }


        private bool BackupApp()
        {
            bool success = false;
            if (service != null && base.CanContinue && service.Started)
            {
                if (service.BackupApp(appId))
                {
                    success = AsyncRevice();
                }
            }

            return success;
        }

        /// <summary>
        /// Reads status packets until Complete, an error, a failed or null read, or cancellation.
        /// Returns true only when a Complete status arrives.
        /// </summary>
        private bool AsyncRevice()
        {
            bool success = false;
            while (base.CanContinue && service.Started)
            {
                NSDictionary dict;
                if (!service.ReceivePacket(out dict))
                    break;

                if (dict == null)
                    break;

                if (dict.ContainsKey("PercentComplete"))
                {
                    int percent = dict.TryGetValue("PercentComplete", 0);

                    // Progress only moves forward, and is held back during the already-archived
                    // pass.
                    if (percent > base.LastPercent && !this.alreadyArchived)
                    {
                        base.OnProgress(percent);
                    }
                }
                else
                {
                    if (string.Equals(dict.TryGetValue("Status", string.Empty), "Complete", StringComparison.OrdinalIgnoreCase))
                    {
                        success = true;
                        break;
                    }
                    else if (dict.ContainsKey("Error"))
                    {
                        success = false;
                        string fromDeviceErrText = dict.TryGetString("Error");

                        string alreadyArchivedString = "AlreadyArchived";
                        // The AlreadyArchived error is matched case-insensitively and sets the
                        // flag instead of an error text, so the caller can retry.
                        if (fromDeviceErrText.ToLower().Contains(alreadyArchivedString.ToLower()) == false)
                        {
                            this.ErrorText = fromDeviceErrText;

                            string errDetail = dict.TryGetString("ErrorDescription", string.Empty);
                            if (!string.IsNullOrEmpty(errDetail))
                            {
                                this.ErrorText += errDetail;
                            }

                            // ErrorCode is -1 when the packet has no ErrorDetail.
                            base.ErrorCode = dict.TryGetValue("ErrorDetail", -1);
                            Loger.WriteLine(string.Format("BackupApp  failed, error is: {0}", dict), Common.LogLevel.ERROR);
                            break;
                        }
                        else
                        {
                            this.alreadyArchived = true;
                            break;
                        }
                    }
                }
            }

            return success;
        }

        public string AppArchivesPath
        {
            get { return this.appArchivesPath; }
        }
    }
}
