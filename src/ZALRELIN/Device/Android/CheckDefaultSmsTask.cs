/*
 * Brings the device's default SMS app to a requested package on Android 4.4 and later, either to
 * set it or to restore an earlier one. The worker loop reads the current default through an IQ
 * get, whose response handler stores the package name. If the name differs, it sends an IQ set and
 * reads again, repeating until the device reports the requested package or the task stops. On the
 * first read of a Set task, the handler copies the original package into the shared
 * SMSManager.saveSmsAppName. A later Restore task clears that field when it completes.
 */
using System.Diagnostics;
using Microsoft.Win32;
using ZALRELIN.Device.Android.Serialization;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Utilities.Logs;

namespace ZALRELIN.Device.Android
{
    internal class CheckDefaultSmsTask : AsyncTask
    {
        public enum SmsAppChangeType
        {
            Set = 0,
            Restore = 1
        }

        /// <summary>
        /// saveSmsAppName holds the package from the latest query; hasDoChange turns true once a
        /// set request has gone out, so later reads no longer touch the manager's saved name.
        /// </summary>
        private SMSManager smsManager;
        private string saveSmsAppName;
        private string newSmsAppName;
        private bool hasDoChange;
        private SmsAppChangeType changeType;

        public CheckDefaultSmsTask(SMSManager smsManager, string newSmsAppName, SmsAppChangeType changeType, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.smsManager = smsManager;
            this.newSmsAppName = newSmsAppName;
            this.changeType = changeType;
            if (string.IsNullOrEmpty(newSmsAppName))
                newSmsAppName = "com.android.renvatec";
        }

        /// <summary>
        /// Returns true at once on devices older than 4.4 or when no target name is held. Otherwise
        /// it returns true only after a query shows the target package as the default. It returns
        /// false if a query wait fails or the task stops first.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = true;
            if (smsManager.Device.DeviceInfo.AndroidVersionCode >= AndroidVersion.V44 && !string.IsNullOrEmpty(newSmsAppName))
            {
                result = false;
                while (base.CanContinue && !result)
                {
                    // The response arrives in OnGetDefaultSms, which refreshes saveSmsAppName
                    // before the comparison below.
                    IIQAsyncResult querySmsApp = smsManager.Device.Session.SendIQPacket(new IQPacket(IQPacketType.get,
                        new MediaIQQuery("installedappinfo", MediaAction.smsapp)), OnGetDefaultSms, null);
                    if (!base.WaitTaskDone(querySmsApp))
                        break;
                    // A failed query leaves saveSmsAppName as it was (null on the first round), so
                    // the names differ and a set request is still sent.
                    if (newSmsAppName != saveSmsAppName)
                    {
                        hasDoChange = true;
                        // 如果读取默认短信失败，会导致清空数据，所以需要保证设置最低短信的时长,防止并发启动多个设置task        
                        Stopwatch sw = Stopwatch.StartNew();
                        IIQAsyncResult asyncSmsApp = smsManager.Device.Session.SendIQPacket(new IQPacket(IQPacketType.set,
                            new AppInfoQuery(MediaAction.smsapp, newSmsAppName)), (IQResponseEventHandler)null, null);
                        // 通知外面，恢复短信应用程序
                        if (!OnStepChanging("ChangeSmsApp", default(TaskStep), newSmsAppName))
                            Cancel();
                        base.WaitTaskDone(asyncSmsApp);
                        // The sleep is a full 250 ms, not the remainder: a set that took 100 ms is
                        // followed by another 250 ms, about 350 ms in all.
                        if (sw.ElapsedMilliseconds < 250)
                            base.Sleep(250);
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            // Clearing the manager's saved name after a restore lets the next Set task record the
            // default that is current then.
            if (changeType == SmsAppChangeType.Restore)
                smsManager.saveSmsAppName = string.Empty;
        }

        /// <summary>
        /// 获取默认短信程序，不要触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetDefaultSms(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                InstallAppResponse smsAppInfo = e.GetResponse<InstallAppResponse>();
                saveSmsAppName = smsAppInfo.item.packagename;
                // Copies the original default only on a Set task's first read, before any change,
                // and only if the manager holds no name yet, so a second Set cannot overwrite the
                // name a Restore needs.
                if (!hasDoChange && changeType == SmsAppChangeType.Set && string.IsNullOrEmpty(smsManager.saveSmsAppName))
                    smsManager.saveSmsAppName = saveSmsAppName;
            }
        }

        /// <summary>
        /// After a successful run this equals the requested package, because it reflects the last
        /// query; the original default is kept in the manager's saveSmsAppName.
        /// </summary>
        public string OldSmsAppName
        {
            get { return saveSmsAppName; }
        }
    }
}
