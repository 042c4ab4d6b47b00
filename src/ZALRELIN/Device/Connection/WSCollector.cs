/*
 * Builds and posts connection reports for MTP-mode USB devices. PushConnect fills a new
 * WrapConnect with device, PC and product fields and posts it at once in the background, with
 * is_single set to true. It also keeps one pending WrapConnect per device Id in ConnectList, which
 * later pushes overwrite until its result is success. A pending entry is posted with is_single
 * false either when its own two-hour timer fires or, for each entry still listed, when the process
 * exits or the app domain unloads. Each report is sent as a form POST of the wrapper's string
 * dictionary.
 */
namespace ZALRELIN.Device.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.Collections.Specialized;
    using System.Text;
    using System.Timers;

    using ZALRELIN.Configuration;
    using ZALRELIN.Common;
    using ZALRELIN.Device;

    using Timer = System.Timers.Timer;

    /// <summary>
    /// Only created through GetInstance, since the constructor is private.
    /// </summary>
    internal class WSCollector
    {
        /// <summary>
        /// Member names become the posted result strings through ToString, so renaming a member
        /// changes the "result" field and the success check in PushConnect.
        /// </summary>
        [Obfuscation]
        private enum ConnectResult
        {
            success,
            fail,
            cancel,
        }

        private static WSCollector Instance;

        /// <summary>
        /// Pending aggregated reports keyed by device Id, guarded by locking the dictionary itself
        /// rather than locker.
        /// </summary>
        private Dictionary<string, WrapConnect> ConnectList = new Dictionary<string, WrapConnect>();
        /// <summary>
        /// Used only to guard singleton creation.
        /// </summary>
        private static readonly object locker = new object();

        const string url = "http://report.example/api/report_connection";
        /// <summary>
        /// Matches ReportConnectResult so that method can be started through BeginInvoke.
        /// </summary>
        private delegate void DelegateReportConnectResult(WrapConnect connect, bool single);
        /// <summary>
        /// ProcessExit is hooked in the default domain and DomainUnload otherwise, so pending
        /// entries reach OnProcessExit in either hosting case.
        /// </summary>
        private WSCollector()
        {
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
            }
            else
            {
                AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnProcessExit);
            }
        }

        /// <summary>
        /// The outer null check skips locking after creation, and the inner one stops two threads
        /// that both passed the outer check from building two instances.
        /// </summary>
        public static WSCollector GetInstance()
        {
            if (Instance == null)
            {
                lock (locker)
                {
                    if (Instance == null)
                    {
                        Instance = new WSCollector();
                    }
                }
            }

            return Instance;
        }

        /// <summary>
        /// Success means status and toStatus have the same underlying integer. Otherwise, isCancel
        /// or any listed status (None, the driver-signature variants, user cancel, manual stop,
        /// upgrade failure, disconnect) gives cancel, and anything else gives fail.
        /// </summary>
        private string GetConnectResult(ZALRELIN.Device.DeviceConnectionStatus status, DeviceConnectionToStatus toStatus, bool isCancel)
        {
            if ((int)status == (int)toStatus)
            {
                return ConnectResult.success.ToString();
            }
            else if (isCancel || status == ZALRELIN.Device.DeviceConnectionStatus.None || status == ZALRELIN.Device.DeviceConnectionStatus.UserDisableDriverSignature 
                || status == ZALRELIN.Device.DeviceConnectionStatus.UserDisableDriverSignatureAndiTunesNotInstalled || status == ZALRELIN.Device.DeviceConnectionStatus.UserDisableDriverSignatureFailed
                || status == ZALRELIN.Device.DeviceConnectionStatus.UserCancel || status == ZALRELIN.Device.DeviceConnectionStatus.StorageDriverSetupManualStopped || status == ZALRELIN.Device.DeviceConnectionStatus.UpgradeFailed || status == ZALRELIN.Device.DeviceConnectionStatus.Disconnected)
            {
                return ConnectResult.cancel.ToString();
            }
            else
            {
                return ConnectResult.fail.ToString();
            }
        }

        private string GetPCInfo()
        {
            // Maps OSBits to 16, 32 or 64, and to 0 for any other value, so a 64-bit system yields
            // "<OSVersion>_64".
            int nBits = OSUtils.OSBits == ZALRELIN.Common.OSBits._16 ? 16 : OSUtils.OSBits == ZALRELIN.Common.OSBits._32 ? 32 : OSUtils.OSBits == ZALRELIN.Common.OSBits._64 ? 64 : 0;
            string strPCInfo = string.Format("{0}_{1}", ZALRELIN.Common.OSUtils.OSVersion.ToString(), nBits);
            return strPCInfo;
        }

        /// <summary>
        /// SetDataValue ignores null values, so when a pending entry is refilled, a null model or
        /// serial keeps the earlier value for that key instead of clearing it.
        /// </summary>
        private void SetWrapData(WrapConnect wrap, IUSBDeviceBaseInfo deviceInfo, DeviceConnectionStatus status, DeviceConnectionToStatus toStatus, string lastStep, string errText, int errCode, bool isCancel)
        {
            wrap.SetDataValue("vid", string.Format("{0:X4}", deviceInfo.DeviceNode.VID));
            wrap.SetDataValue("pid", string.Format("{0:X4}", deviceInfo.DeviceNode.PID));
            wrap.SetDataValue("manufacturer", deviceInfo.OriginalManufacturer);
            wrap.SetDataValue("product", deviceInfo.OriginalProduct);
            wrap.SetDataValue("model", deviceInfo.Model);
            wrap.SetDataValue("serial", deviceInfo.DeviceNode.SerialNumber);
            wrap.SetDataValue("os_type", deviceInfo.OSPlatform.ToString());
            wrap.SetDataValue("os_version", deviceInfo.OSVersion.ToString());
            wrap.SetDataValue("pc_os_type", ZALRELIN.Common.OSUtils.OSType.ToString());
            wrap.SetDataValue("pc_info", GetPCInfo());
            wrap.SetDataValue("step", lastStep);
            wrap.SetDataValue("status", status.ToString());
            wrap.SetDataValue("result", GetConnectResult(status, toStatus, isCancel));
            // Strips line breaks and tabs so the error text stays on one line, e.g. "a\r\nb"
            // becomes "ab".
            string errMsg = errText.Replace("\n", "").Replace("\t", "").Replace("\r", "");
            wrap.SetDataValue("error_info", errMsg);
            wrap.SetDataValue("error_no", errCode);
            wrap.SetDataValue("product_version", Syromex.Forms.SimpleApplication.ProductVersion);
            wrap.SetDataValue("product_name", Syromex.Forms.SimpleApplication.ProductTitle);
            wrap.SetDataValue("product_id", BaseConfig.Instance.System.ProductId);
            wrap.SetDataValue("pc_name", Environment.MachineName);
            wrap.SetDataValue("user_name", Environment.UserName);
            wrap.SetDataValue("client_ip", IPHelper.GetIPAddress());

            // Kept outside the dictionary so PushConnect can test for success without reading
            // dicDatas.
            wrap.ConnectResult = GetConnectResult(status, toStatus, isCancel);
            // ID is the key RemoveConnect uses to drop the entry from ConnectList.
            wrap.ID = deviceInfo.Id;
        }

        /// <summary>
        /// Adds is_single as "True" or "False" and then posts synchronously on the calling thread.
        /// </summary>
        private void ReportConnectResult(WrapConnect wrap, bool isSingle)
        {
            wrap.SetDataValue("is_single", isSingle);
            DoReport(wrap);
        }

        /// <summary>
        /// BeginInvoke runs ReportConnectResult on a thread-pool thread with no callback, so the
        /// caller does not wait for the HTTP request.
        /// </summary>
        private void AsyncCall(WrapConnect connect, bool isSingle)
        {
            DelegateReportConnectResult asyncMethod = ReportConnectResult;
            asyncMethod.BeginInvoke(connect, isSingle, null, null);
        }
        /// <summary>
        /// Non-MTP devices and UpgradeFailed pushes return early, so they neither post nor touch
        /// ConnectList; every other push posts once now and updates the pending entry.
        /// </summary>
        public void PushConnect(IUSBDeviceBaseInfo deviceInfo, DeviceConnectionStatus status, DeviceConnectionToStatus toStatus, string lastStep, string errText, int errCode, bool isCancel)
        {
            if (deviceInfo.WorkingMode != DeviceWorkingMode.MTP)
            {
                return;
            }

            // ignore failed upgrade mode
            if (status == DeviceConnectionStatus.UpgradeFailed)
            {
                return;
            }

            // A plain wrapper with no timer, used only for the immediate report.
            WrapConnect wrap = new WrapConnect();
            SetWrapData(wrap, deviceInfo, status, toStatus, lastStep, errText, errCode, isCancel);
            AsyncCall(wrap, true);

            string udid = deviceInfo.Id;
            lock (ConnectList)
            {
                WrapConnect connect;
                if (ConnectList.TryGetValue(udid, out connect))
                {
                    // Once a device's pending entry holds success, later failures or cancels leave
                    // it unchanged, so the aggregated report keeps the success.
                    if (connect.ConnectResult != ConnectResult.success.ToString())
                    {
                        SetWrapData(connect, deviceInfo, status, toStatus, lastStep, errText, errCode, isCancel);
                    }
                }
                else
                {
                    // The timer starts here, so the aggregated report goes out two hours after the
                    // device's first push, not after its last.
                    connect = new WrapConnect(OnPost);
                    SetWrapData(connect, deviceInfo, status, toStatus, lastStep, errText, errCode, isCancel);
                    ConnectList.Add(deviceInfo.Id, connect);
                }
            }
        }

        /// <summary>
        /// The response text is read but not used, and any exception is only logged by message, so
        /// a failed report is not retried.
        /// </summary>
        private void DoReport(WrapConnect connect)
        {
            NameValueCollection nvc = new NameValueCollection();
            foreach (KeyValuePair<string, string> pair in connect.dicDatas)
            {
                nvc.Add(pair.Key, pair.Value);
            }

            using (WebClient wc = new WebClient())
            {
                try
                {
                    var data = wc.UploadValues(url, "POST", nvc);
                    string txt = Encoding.Default.GetString(data);
                }
                catch (Exception er)
                {
                    Loger.Error(@"Report connection result error: ", er.Message);
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer repeats by default, so stopping it here keeps the entry from being
        /// posted again every two hours.
        /// </summary>
        private void RemoveConnect(WrapConnect connect)
        {
            lock (ConnectList)
            {
                connect.StopTimer();
                ConnectList.Remove(connect.ID);
            }
        }
        #region Event Handle

        /// <summary>
        /// Posts each entry still pending, one after another on this thread, without removing any.
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            foreach (var t in ConnectList)
            {
                ReportConnectResult(t.Value, false);
            }
        }

        /// <summary>
        /// Runs on a timer thread. Removal comes first, so a PushConnect for the same Id during the
        /// post creates a fresh entry instead of changing this one.
        /// </summary>
        private void OnPost(WrapConnect connect)
        {
            RemoveConnect(connect);
            ReportConnectResult(connect, false);
        }
        #endregion
    }

    internal class WrapConnect
    {
        private Timer ConnectTimer;
        /// <summary>
        /// 2 × 60 × 60 × 1000 = 7,200,000 ms, i.e. two hours.
        /// </summary>
        private const int Interval = 2 * 60 * 60 * 1000;

        public string ConnectResult
        {
            get;
            set;
        }
        public string ID
        {
            get;
            set;
        }
        public Dictionary<string, string> dicDatas = new Dictionary<string,string>();

        public delegate void TimeArrivalTask(WrapConnect c);

        /// <summary>
        /// Leaves ConnectTimer null, so StopTimer must not be called on wrappers built this way.
        /// </summary>
        public WrapConnect()
        {

        }

        public WrapConnect(TimeArrivalTask task)
        {
            this.ConnectTimer = new Timer(Interval);
            this.ConnectTimer.Enabled = true;
            // Elapsed is raised on a thread-pool thread, so the task runs off the thread that
            // created the wrapper.
            this.ConnectTimer.Elapsed += (s,e) => {
                task(this); };
        }

        public void StopTimer()
        {
            this.ConnectTimer.Enabled = false;
        }

        public void SetDataValue(string key, string value)
        {
            if (key == null || value == null)
            {
                return;
            }

            if (dicDatas != null)
            {
                dicDatas[key] = value;
            }
        }

        public void SetDataValue(Enum key, string value)
        {
            SetDataValue(key.ToString(), value);
        }

        /// <summary>
        /// Missing keys give an empty string rather than an exception.
        /// </summary>
        public string GetDataValue(string key)
        {
            if (dicDatas.ContainsKey(key))
            {
                return dicDatas[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Stores the number as its default ToString text, e.g. -5 becomes "-5".
        /// </summary>
        public void SetDataValue(string key, int value)
        {
            SetDataValue(key.ToString(), value.ToString());
        }

        public void SetDataValue(string key, bool value)
        {
            SetDataValue(key.ToString(), value.ToString());
        }
    }
}
