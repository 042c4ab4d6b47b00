using System;
using AssemblyLoader;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Transfers the data folders of one app to the same app on the destination device.
    /// </summary>
    public class AppDataItemTransferTask : ContentItemTransferTask
    {
        public AppDataItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IAppDataAppItem sourceItem, TransferOptions options)
            : base(sourceDevice, destDevice, sourceItem, TransferContentType.AppData, options)
        {
            base.Name = sourceItem.DisplayName;
        }

        /// <summary>
        /// Uploads each existing data folder of the source app into destAppItem, then saves the
        /// destination list; in a transaction that final save is left to the caller.
        /// </summary>
        public bool Transfer(bool inTransaction, IAppDataAppItem destAppItem)
        {
            this.StartWorking();

            bool success = true;
            IAppDataAppItem sourceApp = this.SourceApp;
            Loger.WriteLine("Transfer foreeach App Data");
            curTask = sourceApp.Appdatas.Load();
            // If the source data list fails to load no folder is copied, but the destination save
            // below still runs.
            if (ExecuteTask(curTask))
            {
                Loger.WriteLine(string.Format("appItem.AppDataList.Count: {0}", sourceApp.Appdatas.Count));
                foreach (IAppDataItem dataItem in sourceApp.Appdatas)
                {
                    // Entries without a directory are skipped, as are folders the file provider
                    // cannot find.
                    if (string.IsNullOrEmpty(dataItem.Directory) == false)
                    {
                        DeviceFileProvider fileProvider = new DeviceFileProvider(dataItem, false);

                        if (fileProvider.Exists)
                        {
                            IAppDataItem destDataItem = destAppItem.Appdatas.Add(
                                dataItem.Directory,
                                dataItem.Path,
                                dataItem.StoreMedium
                                );

                            curTask = destDataItem.Put(fileProvider, new SyncCompletedHandler(OnTransferCompleted), null);
                            if (curTask != null)
                            {
                                // Step progress is only reported inside a transaction.
                                if (inTransaction)
                                    curTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(OnUploadProgress);
                                success &= this.ExecuteTask(curTask, 1);
                            }
                            curTask = null;
                        }
                    }
                }
            }

            curTask = destAppItem.Appdatas.Save();
            if (curTask != null)
            {
                if (!inTransaction)
                    success &= this.ExecuteTask(curTask);
                curTask = null;
            }
            return success;
        }

        private void OnUploadProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.ReportStepProgress(e);
        }

        private void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            FireCompleted(e);
        }


        public override IMobileResManager SourceContentManager
        {
            get { return sourceDevice.AppManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return destDevice.AppManager; }
        }

        public IAppDataAppItem SourceApp
        {
            get { return (IAppDataAppItem)this.sourceItem; }
        }

        public IAppDataAppItem DestApp
        {
            get { return (IAppDataAppItem)this.destItem; }
            set { destItem = value; }
        }
	}
}
