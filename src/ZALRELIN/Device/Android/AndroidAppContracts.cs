using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// What an Android phone's app manager adds to IAppManager.
    /// </summary>
    public interface IAndroidAppManager
    {
        /// <summary>
        /// Raised for each notification an app shows on the phone.
        /// </summary>
        event AppMessageNotifyEventHandler AppMessageNotify;

        List<IDeviceAppItem> CurrentRunningApps { get; }

        IAsyncTask RunApp(string package, SyncCompletedHandler complete, object userState);

        IAsyncTask GetCurrentRunningApp(SyncCompletedHandler complete, object userState);

        IAsyncTask LoadBoot(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler completed, object userState);

        void CancelGetAllowUnMarket();
    }

    /// <summary>
    /// What an installed Android app adds to IDeviceAppItem.
    /// </summary>
    public interface IAndroidDeviceAppItem
    {
        event EventHandler WiFiInstallCompleted;
        event EventHandler WiFiUnInstallCompleted;

        bool IsDaemon { get; }

        bool IsRunning { get; }

        AppInstallMedia InstallMedia { get; }

        /// <summary>
        /// Moves the app between phone memory and the card.
        /// </summary>
        IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState);

        IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState);

        IAsyncTask ClearBoot(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Waits for an install, uninstall or move confirmed on the phone.
        /// </summary>
        bool WaitCompleted(int millisecondsTimeout);
    }

    public delegate void AppMessageNotifyEventHandler(object sender, AppMessageNotifyEventArgs e);

    /// <summary>
    /// One notification shown by an app on the phone.
    /// </summary>
    public class AppMessageNotifyEventArgs : EventArgs
    {
        private readonly string packageName;
        private readonly string title;
        private readonly string text;
        private readonly string tickerText;
        private readonly string summaryText;
        private readonly string textLines;
        private readonly DateTime time;

        public AppMessageNotifyEventArgs(string packageName, string title, string text, string tickerText, string summaryText, string textLines, DateTime time)
        {
            this.packageName = packageName;
            this.title = title;
            this.text = text;
            this.tickerText = tickerText;
            this.summaryText = summaryText;
            this.textLines = textLines;
            this.time = time;
        }

        public string PackageName
        {
            get { return packageName; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Text
        {
            get { return text; }
        }

        public string TickerText
        {
            get { return tickerText; }
        }

        public string SummaryText
        {
            get { return summaryText; }
        }

        public string TextLines
        {
            get { return textLines; }
        }

        public DateTime Time
        {
            get { return time; }
        }
    }
}
