/*
 * Loads a connected Symbian phone's identity and general information through the Nokia
 * connectivity API and exposes it as device info. Load marks the state Syncing and starts a
 * background task whose OnWork calls GetDeviceInfo and then, in a finally block, OnLoad, which
 * bumps SyncVersion, sets Synced or Error and raises the changed and loaded events. GetDeviceInfo
 * queries the device by its PSN, read from the owning device's connection, then queries general
 * info by the returned serial number. CustomName reads the stored friendly name and pushes renames
 * to the phone.
 */
using System;
using System.Globalization;
using System.Security;

using ZALRELIN.Device;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Summary description for SymbianDeviceInfo.
    /// </summary>
    internal class SymbianDeviceInfo : DeviceInfo
    {
        private const int CONAPI_DEVICE_INFO_TYPE_GENERAL = 65536;
        private const int CONAPI_DEVICE_MODELTYPE_UNKNOWN = 0;
        private const int CONAPI_DEVICE_MODELTYPE_S40 = 16777217;
        private const int CONAPI_DEVICE_MODELTYPE_S60_2ND = 33554448;
        private const int CONAPI_DEVICE_MODELTYPE_S60_3RD = 33554464;
        private const int CONAPI_DEVICE_MODELTYPE_SERIES_80 = 33554688;
        private const int CONAPI_DEVICE_MODELTYPE_7710 = 33558528;

        /// <summary>
        /// Owning device; PSN dereferences it, so PSN and GetDeviceInfo need it non-null, while the
        /// CustomName setter skips the device rename when it is null.
        /// </summary>
        private SymbianDevice device = null;
        /// <summary>
        /// Set by GetDeviceInfo only when baseInfo is null or the device's friendly name differs
        /// from the base model name ignoring case, so a name equal to the model leaves this null.
        /// </summary>
        internal string friendlyName = null;

        public SymbianDeviceInfo(SymbianDevice device, IDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            this.device = device;
            SyncState = SyncState.Unknown;
        }

        #region async task
        private class AsyncLoadTask : AsyncTask
        {
            private SymbianDeviceInfo deviceInfo;
            public AsyncLoadTask(SymbianDeviceInfo deviceInfo, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.deviceInfo = deviceInfo;
                // Starting here means the task begins as soon as Load constructs it.
                Start();
            }

            protected override bool OnWork(object state)
            {
                bool succeed = false;
                OnProgress(10);
                try
                {
                    succeed = deviceInfo.GetDeviceInfo();
                }
                finally
                {
                    // Running OnLoad in finally moves the state out of Syncing even when
                    // GetDeviceInfo throws; succeed is still false then, so the state becomes
                    // Error.
                    deviceInfo.OnLoad(succeed, this.AsyncState);
                }
                return succeed;
            }
        }
        #endregion

        #region IDeviceInfo implementation
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            SyncState = SyncState.Syncing;
            return new AsyncLoadTask(this, callback, userState);
        }

        protected void OnLoad(bool succeed, object userState)
        {
            // Incremented on failure as well as success, so every finished load is counted.
            ++SyncVersion;
            SyncState = succeed ? SyncState.Synced : SyncState.Error;

            SyncCompletedEventArgs syncCompletedEventArgs = new SyncCompletedEventArgs(userState,
                succeed ? SyncResult.Finished : SyncResult.Error, 0, string.Empty);

            OnChanged(syncCompletedEventArgs);
            OnLoaded(syncCompletedEventArgs);
        }
        #endregion

        #region util
        internal bool GetDeviceInfo() // not include PSN
        {
            int nRet = 0;
            try
            {
                IntPtr session = PCSuitSDK.DMHandle;
                CONAPI_DEVICE tDevice;
                // A negative return means the query failed and the identity fields are left
                // untouched.
                nRet = CONADeviceManagement.CONAGetDevice(session, this.PSN, out tDevice);
                if (nRet >= 0)
                {
                    OSPlatform = ZALRELIN.Device.MobilePlatformID.Symbian;

                    this.IMEI = this.PSN;
                    if (baseInfo == null || !String.Equals(tDevice.pstrFriendlyName, baseInfo.Model, StringComparison.CurrentCultureIgnoreCase))
                        this.friendlyName = tDevice.pstrFriendlyName;
                    this.Manufacturer = tDevice.pstrManufacturer;
                }

                // This query runs whatever the first call returned, using tDevice's serial number,
                // and because nRet is overwritten its result alone decides the method's return
                // value.
                CONAPI_DEVICE_GEN_INFO tGenInfo;
                nRet = CONADeviceManagement.CONAGetDeviceInfo(session, tDevice.pstrSerialNumber, CONAPI_DEVICE_INFO_TYPE_GENERAL, out tGenInfo);
                if (nRet >= 0)
                {
                    // alias
                    Alias = tGenInfo.pstrTypeName;

                    // os version
                    switch (tGenInfo.iType)
                    {
                        // Any model type not listed, including the unknown constant, falls through
                        // to "Unknown InDevice".
                        case CONAPI_DEVICE_MODELTYPE_S40:
                            OSVersion = "Series 40 InDevice";
                            break;
                        case CONAPI_DEVICE_MODELTYPE_S60_2ND:
                            OSVersion = "S60 2nd Edition InDevice";
                            break;
                        case CONAPI_DEVICE_MODELTYPE_S60_3RD:
                            OSVersion = "S60 3rd Edition InDevice";
                            break;
                        case CONAPI_DEVICE_MODELTYPE_SERIES_80:
                            OSVersion = "Series 80 InDevice";
                            break;
                        case CONAPI_DEVICE_MODELTYPE_7710:
                            OSVersion = "Nokia 7710";
                            break;
                        case CONAPI_DEVICE_MODELTYPE_UNKNOWN:
                        default:
                            OSVersion = "Unknown InDevice";
                            break;
                    }

                    // firmware version
                    FirmwareVersion = tGenInfo.pstrSWVersion;

                    // language and country
                    string language = tGenInfo.pstrUsedLanguage;
                    if (!String.IsNullOrEmpty(language))
                    {
                        try
                        {
                            // Turns an underscore form such as "en_GB" into the hyphenated "en-GB"
                            // that culture lookup expects.
                            language = language.Replace('_', '-');
                            CultureInfo ci = null;
                            try
                            {
                                ci = CultureInfo.GetCultureInfo(language);
                            }
                            catch (Exception)
                            {
                                ci = null;
                                // Fallback when the string is not a culture name: the whole string
                                // is compared with each installed culture's two- and three-letter
                                // ISO language code, so "en" or "eng" matches, and the first match
                                // wins.
                                foreach (CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
                                {
                                    if (String.Equals(cultureInfo.TwoLetterISOLanguageName, language, StringComparison.InvariantCultureIgnoreCase) ||
                                        String.Equals(cultureInfo.ThreeLetterISOLanguageName, language, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        ci = cultureInfo;
                                        break;
                                    }
                                }
                            }

                            if (ci != null)
                            {
                                this.Language = ci.DisplayName;

                                // RegionInfo rejects the LCID of a neutral culture such as "en";
                                // the exception is caught below, with Language already set and
                                // Country left unchanged.
                                System.Globalization.RegionInfo ri = new System.Globalization.RegionInfo(ci.LCID);
                                if (ri != null)
                                {
                                    this.Country = ri.DisplayName;
                                }
                            }
                            else
                            {
                                // No culture matched, so the raw text is split on hyphens: "xx-YY"
                                // gives Language "xx" and Country "YY", while "xx" alone sets only
                                // Language.
                                string[] strs = language.Split(new char[] { '-' });
                                if (strs.Length > 0)
                                {
                                    Language = strs[0];
                                    if (strs.Length > 1)
                                    {
                                        Country = strs[1];
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Language parsing errors are only traced, so the other fields already
                            // filled remain and the method can still succeed.
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure surfaces as SymbianGetInfoException carrying only the message;
                // inside the load task it propagates after OnLoad has reported Error.
                throw new SymbianGetInfoException("Get Device Info Error:" + ex.Message);
            }

            return nRet >= 0;
        }

        #endregion

        #region Properties
        public string PSN
        {
            get
            {
                // Read through the owning device's connection on every access, so nothing is
                // cached here.
                return device.Connection.DeviceInfo.PSN;
            }
        }
        #endregion
        #region CustomName
        public override string CustomName
        {
            get
            {
                return friendlyName;
            }
            set
            {
                // An unchanged name makes no device call and raises no event.
                if (value != friendlyName)
                {
                    // The rename counts as successful only when the API returns 0; any other
                    // result leaves friendlyName unchanged and raises no event, while without a
                    // device the new name is stored locally.
                    if (device == null || CONADeviceManagement.CONARenameFriendlyName(PCSuitSDK.DMHandle, this.PSN, value) == 0)
                    {
                        friendlyName = value;
                        OnChanged(EventArgs.Empty);
                    }
                }
            }
        }
        #endregion
    }
}
