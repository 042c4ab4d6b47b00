/*
 * Works out which USB driver package and install steps a connected phone needs, identifies the
 * phone's make and model, and keeps a local SQLite driver database and a per-machine device
 * history. Driver lookup starts in GetGeneralDriverInfo, which routes by platform to Apple or
 * Android packages built in code from local archives, and falls back to rows of the driver
 * database read by GetRemoteDriverInfo and GetDriverInfo. GetDeviceInfo identifies a device by
 * trying a remote service, then the history database, then the driver database, then a vendor-only
 * record. Every driver database open goes through DriverDBSqliteHelper, which first puts in place
 * any copy downloaded by the background check that CheckUpdateDriverDB starts, and reads are
 * serialized on driverDbSyncObject. Unknown devices can be reported to configured web endpoints
 * from thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// All members are static, so the flags, the last-upload id and the lock below are shared by
    /// every caller in the process.
    /// </summary>
    public class USBDriverManager 
    {
        /// <summary>
        /// Set when a version check finds the local database current, after a successful download,
        /// or when the remote version comes back empty; once true, CheckUpdateDriverDB schedules no
        /// further checks for the life of the process.
        /// </summary>
        private static bool driverDBIsNewest = false;
        /// <summary>
        /// True while an UpdateDriverDB run is queued or running, so CheckUpdateDriverDB does not
        /// queue a second one; UpdateDriverDB clears it as its last step.
        /// </summary>
        private static bool checkingDriverDBUpdate = false;
        /// <summary>
        /// Marks that the temp path holds a downloaded database that ReplaceDriverDB has not yet
        /// copied over the live one; it is cleared inside the lock only after both the copy and the
        /// delete succeed.
        /// </summary>
        private static bool downloadedTempDriverDB = false;
        /// <summary>
        /// Taken around driver database reads, history reads and writes, and the file copies that
        /// replace the driver database, so a query in one of those blocks cannot run while the file
        /// is being overwritten.
        /// </summary>
        private static object driverDbSyncObject = new object();


        /// <summary>
        /// Id of the last device queued by UploadNewDeviceInfo; it suppresses a repeat upload only
        /// when the same device is reported twice in a row.
        /// </summary>
        private static string lastuploadDeviceInfo = null;

        #region DriverInfo

        /// <summary>
        /// Entry point for driver lookup. Unknown and Android devices take the Android path, Apple
        /// and iPod the Apple path, and every other platform goes straight to the driver database.
        /// Both local paths fall back to GetRemoteDriverInfo when location is not Local or the
        /// package archive is missing, so a null result means no source produced a match.
        /// </summary>
        public static USBDriverInfo GetGeneralDriverInfo(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus, PreferredDriverLocation location)
        {
            string deviceID = deviceInfo.Id;
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            MobilePlatformID devicePlatform = deviceInfo.OSPlatform;
            switch (devicePlatform)
            {
                case MobilePlatformID.Unknown:
                case MobilePlatformID.Android:
                    return USBDriverManager.GetAndroidDriverInfo(deviceInfo, prepareStatus, location);
                case MobilePlatformID.Apple:
                case MobilePlatformID.iPod:
                    return USBDriverManager.GetAppleDriverInfo(deviceInfo, prepareStatus, location);
		    default:
                    return USBDriverManager.GetRemoteDriverInfo(deviceInfo, prepareStatus, location, vid, pid);
            }
        }

        /// <summary>
        /// Get drivers for Apple phone. if have local drivers update it, else get remote drivers
        /// </summary>
        private static USBDriverInfo GetAppleDriverInfo(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus, PreferredDriverLocation location)
        {
            // Apple gets a single-step package: when Local is preferred and the Apple driver
            // archive is present in DriversPath, one inf chosen by OS bitness is returned.
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            // With any other preferred location the local archive is never consulted and the
            // database lookup decides.
            if (location == PreferredDriverLocation.Local)
            {
                string deviceID = deviceInfo.Id;
                MobilePlatformID devicePlatform = deviceInfo.OSPlatform;


                string appleUSBDriverFile = BaseConfig.Instance.Drivers.AppleUSBDriverFileName;
                string localAppleUSBDriverFilePath = Path.Combine(BaseConfig.Instance.Drivers.LocalDriversPath, appleUSBDriverFile);
                string appleUSBDriverFilePath = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, appleUSBDriverFile);
                // The bundled copy from LocalDriversPath is staged only when DriversPath lacks the
                // file, so an existing file there is never overwritten; setting Normal clears a
                // read-only attribute carried over by the copy.
                if (File.Exists(localAppleUSBDriverFilePath) && !File.Exists(appleUSBDriverFilePath))
                {
                    File.Copy(localAppleUSBDriverFilePath, appleUSBDriverFilePath, true);
                    File.SetAttributes(appleUSBDriverFilePath, FileAttributes.Normal);
                }

                // If neither folder has the archive, control falls through to the database lookup
                // below.
                if (File.Exists(appleUSBDriverFilePath))
                {
                    List<DriverSetupStep> steps = new List<DriverSetupStep>();

                    string infFile;
                    // The 64-bit and 32-bit packages use different inf names; bitness is taken
                    // from the running OS, not from the device.
                    if (OSUtils.OSBits == OSBits.X64)
                    {
                        infFile = "usbaapl64.inf";
                    }
                    else
                    {
                        infFile = "usbaapl.inf";
                    }

                    // Locally built packages use driver id 0 and step index 0, whereas
                    // database-backed ones carry the driverid and step numbers stored in the
                    // tables.
                    DriverSetupStep step = new DriverSetupStep(0, 0, infFile, string.Empty, false, false, false, false);
                    steps.Add(step);

                    // The package records the running OS version and bitness rather than values
                    // from a database row, with DriverLocation.Local and the staged archive path.
                    USBDriverInfo info = new USBDriverInfo(
                        0, vid, pid,
                        string.Empty,
                        appleUSBDriverFilePath, DriverLocation.Local,
                        (int)OSUtils.OSVersion, (int)OSUtils.OSBits, steps.ToArray());

                    return info;
                }
            }

            // get drivers from Remote
            return USBDriverManager.GetRemoteDriverInfo(deviceInfo, prepareStatus, location, vid, pid);
        }

        /// <summary>
        /// Get driver info for android device
        /// </summary>
        private static USBDriverInfo GetAndroidDriverInfo(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus, PreferredDriverLocation location)
        {
            // Android builds an ordered list of inf installs from the general Android archive: an
            // optional generic usb.inf for pre-Vista systems, then vendor steps chosen by VID and
            // PID, then the WinUSB or ADB interface driver, then optionally androidusb.inf.
            int vid = deviceInfo.DeviceNode.VID;
            int pid = deviceInfo.DeviceNode.PID;

            if (location == PreferredDriverLocation.Local)
            {
                string deviceID = deviceInfo.Id;
                MobilePlatformID devicePlatform = deviceInfo.OSPlatform;

                string usbDriverFile = BaseConfig.Instance.Drivers.GeneralAndroidUSBDriverFileName;
                string localUsbDriverFilePath = Path.Combine(BaseConfig.Instance.Drivers.LocalDriversPath, usbDriverFile);
                string usbDriverFilePath = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, usbDriverFile);
                // Same staging rule as the Apple path: copy from LocalDriversPath only when the
                // working folder lacks the archive, then clear its attributes.
                if (File.Exists(localUsbDriverFilePath) && !File.Exists(usbDriverFilePath))
                {
                    File.Copy(localUsbDriverFilePath, usbDriverFilePath, true);
                    File.SetAttributes(usbDriverFilePath, FileAttributes.Normal);
                }

                // Every step built below passes this false value, so no local Android step asks
                // for a reboot.
                const bool needReboot = false;
                if (File.Exists(usbDriverFilePath))
                {
                    // General Driver Install Step
                    List<DriverSetupStep> setupSteps = new List<DriverSetupStep>();

                    // in win7 if USBClient works in old device, remove the ccgp-device install
                    bool deviceOldDriver = deviceInfo.DeviceNode.IsCompatible(0, 0, 0);
                    // The generic usb.inf from the amd64 or i386 folder is added first only on
                    // systems older than Vista, when the node satisfies IsCompatible(0, 0, 0) and
                    // its status is not OK.
                    if (deviceOldDriver && !OSUtils.IsVistaOrUp && deviceInfo.DeviceNode.Status != DeviceNodeStatus.OK)
                    {
                        DriverSetupStep step;
                        string infFile;
                        if (OSUtils.OSBits == OSBits.X64)
                        {
                            infFile = "amd64\\usb.inf";
                        }
                        else
                        {
                            infFile = "i386\\usb.inf";
                        }
                        step = new DriverSetupStep(0, 0, infFile, string.Empty, false, true, needReboot, true);
                        setupSteps.Add(step);
                    }

                    // The driver status of the interface of some models is normal, but we always
                    // need to install the driver to the upper. All these models are in the 
                    // processing of "lgDeviceEnable" which need to install the upper driver 
                    // and reinsert.
                    bool needInstallAndroidUSB = true;

                    // Vendor steps are keyed on VID; a VID with no case here adds nothing and
                    // leaves needInstallAndroidUSB true.
                    switch (vid)
                    {
                        case 0x18D1: // Google
                            // just install general driver
                            needInstallAndroidUSB = false;
                            break;
                        // Samsung picks exactly one bus inf: ssudbus.inf when IsCompatible(0, 0,
                        // 0) held, otherwise ssaebus.inf for PID 0x6850 and ssadbus.inf for every
                        // other PID; androidusb.inf is then skipped.
                        case 0x04E8: // Samsung
                            if (deviceOldDriver)
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "ssudbus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            else
                            {
                                if (pid == 0x6850)
                                {
                                    DriverSetupStep step;
                                    step = new DriverSetupStep(0, 0, "ssaebus.inf", string.Empty, false, true, needReboot, true);
                                    setupSteps.Add(step);
                                }
                                else
                                {
                                    DriverSetupStep step;
                                    step = new DriverSetupStep(0, 0, "ssadbus.inf", string.Empty, false, true, needReboot, true);
                                    setupSteps.Add(step);
                                }
                            }
                            needInstallAndroidUSB = false;
                            break;
                        // LG adds bus steps only for PID 0x6000, PIDs 0x633E to 0x633F, or PID
                        // 0x618E; any other LG PID gets only the general steps. Every LG PID keeps
                        // needInstallAndroidUSB true.
                        case 0x1004: // LG
                            if (pid == 0x6000)
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "lgusbbus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            else if (pid >= 0x633E && pid <= 0x633F)
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "lgandnetbus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);

                                // The second LG step takes index 1, so the interface step appended
                                // later gets index 2 from the list count.
                                step = new DriverSetupStep(0, 1, "lgandnetadb.inf", string.Empty, false, true, needReboot, false);
                                setupSteps.Add(step);
                            }
                            else if (pid == 0x618E)
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "lgandbus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            needInstallAndroidUSB = true;
                            break;
                        // NEC adds N06CBus.inf for every PID, as do the 0x04DD and 0x10A9 cases
                        // below with their own bus infs; all three keep needInstallAndroidUSB
                        // true.
                        case 0x0409: // NEC
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "N06CBus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            break;
                        // Motorola adds motccgp.inf only when IsCompatible(0, 0, 0) did not hold,
                        // the opposite test from Samsung's first branch.
                        case 0x22B8: // Motorola
                            if (!deviceOldDriver)
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "motccgp.inf", string.Empty, false, false, needReboot, true);
                                setupSteps.Add(step);
                            }
                            break;
                        case 0x04DD:
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "shu0bus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            break;
                        // 0x19D2 adds massfilter_hs.inf for every PID and keeps
                        // needInstallAndroidUSB true.
                        case 0x19D2:
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "massfilter_hs.inf", string.Empty, false, false, needReboot, true);
                                setupSteps.Add(step);
                            }
                            break;
                        // Asus PID 0x4D0F returns early with generaladb.inf at index 0 and
                        // androidusb.inf at index 1, so it never gets androidwinusb.inf nor the
                        // deviceOldDriver test for androidusb.inf; other Asus PIDs get no vendor
                        // step.
                        case 0x0B05: // Asus
                            if (pid == 0x4D0F)
                            {   
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "generaladb.inf", string.Empty, false, false, needReboot, true);
                                setupSteps.Add(step);

                                step = new DriverSetupStep(0, 1, "androidusb.inf", string.Empty, false, true, needReboot, false);
                                setupSteps.Add(step);

                                return new USBDriverInfo(
                                    0, vid, pid,
                                    string.Empty,
                                    usbDriverFilePath, DriverLocation.Local,
                                    (int)OSUtils.OSVersion, (int)OSUtils.OSBits, setupSteps.ToArray());
                            }
                            break;
                        case 0x10A9:
                            {
                                DriverSetupStep step;
                                step = new DriverSetupStep(0, 0, "PSKTBus.inf", string.Empty, false, true, needReboot, true);
                                setupSteps.Add(step);
                            }
                            break;
                    }

                    // The interface driver's index is the number of steps so far, so it always
                    // follows the vendor steps: LG PID 0x633E already has steps 0 and 1, so this
                    // one is step 2. It is forced when the device's expected interface status is
                    // NotInstalled. Where IsWindowsXPOrUp is false, generaladb.inf takes its
                    // place.
                    if (OSUtils.IsWindowsXPOrUp)
                    {
                        DriverSetupStep step;
                        step = new DriverSetupStep(0, setupSteps.Count, "androidwinusb.inf", string.Empty, false, false, needReboot, false);
                        step.ForceInstall = deviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.NotInstalled;
                        setupSteps.Add(step);
                    }
                    else
                    {
                        DriverSetupStep step;
                        step = new DriverSetupStep(0, setupSteps.Count, "generaladb.inf", string.Empty, false, false, needReboot, false);
                        step.ForceInstall = deviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.NotInstalled;
                        setupSteps.Add(step);
                    }

                    // androidusb.inf comes last for every vendor that kept needInstallAndroidUSB
                    // true, that is all but Google, Samsung and Asus PID 0x4D0F, and only when
                    // IsCompatible(0, 0, 0) did not hold.
                    if (needInstallAndroidUSB && !deviceOldDriver)
                    {
                        DriverSetupStep step = new DriverSetupStep(0, setupSteps.Count, "androidusb.inf", string.Empty, false, true, needReboot, false);
                        setupSteps.Add(step);
                    }

                    // Same package shape as the Apple path: driver id 0, empty name, the staged
                    // archive path and the running OS version and bitness.
                    return new USBDriverInfo(
                        0, vid, pid,
                        string.Empty,
                        usbDriverFilePath, DriverLocation.Local,
                        (int)OSUtils.OSVersion, (int)OSUtils.OSBits, setupSteps.ToArray());
                }
            }

            // General Driver Not Found from local In, try to get from remote
            return GetRemoteDriverInfo(deviceInfo, prepareStatus, location, vid, pid);
        }

        /// <summary>
        /// Database-backed lookup. It returns null unless location compares at or below Remote and
        /// the device platform has any of the Symbian, WindowsPhone or BlackBerry flags. Rows for
        /// the VID are narrowed to the running OS version and bitness, where 0 in either column
        /// matches any; the best match by driver type is tried first, then the first row whose pid
        /// equals the device PID or is blank.
        /// </summary>
        public static USBDriverInfo GetRemoteDriverInfo(IUSBDeviceBaseInfo deviceInfo, DeviceConnectPrepareStatus prepareStatus, PreferredDriverLocation location, int vid, int pid)
        {
            if (location <= PreferredDriverLocation.Remote && ((int)deviceInfo.OSPlatform & (int)(MobilePlatformID.Symbian | MobilePlatformID.WindowsPhone | MobilePlatformID.BlackBerry)) != 0)
            {
                prepareStatus |= DeviceConnectPrepareStatus.CheckingRemoteDriver;

                int osversion = (int)OSUtils.OSVersion;
                int osbits = (int)OSUtils.OSBits;

                // Only queues a background version check; this lookup reads whatever database is
                // on disk at this moment.
                CheckUpdateDriverDB();

                // The lock spans the query and the row reads; DriverDBSqliteHelper may take the
                // same lock again inside ReplaceDriverDB, which works because Monitor locks are
                // reentrant for the owning thread.
                lock (driverDbSyncObject)
                {
                    using (SqliteHelper helper = DriverDBSqliteHelper)
                    {
                        // VID is written as four lowercase hex digits and the stored value is
                        // lower-cased, so VID 0x18D1 matches a stored '18D1' or '18d1'.
                        string SQL = string.Format("select * from t_devicedriver where lower(vid)='{0}' and (pcosversion={1} or pcosversion=0) and (pcosbit={2} or pcosbit=0) ",
                            vid.ToString("x4"), osversion, osbits);
                        using (DataTable dt = helper.ExecuteDataTable(SQL))
                        {
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // Both passes below read rows through DefaultView, so they see the
                                // rows in this pid-descending order rather than in query order.
                                dt.DefaultView.Sort = "pid desc";
                                int driverCount = dt.Rows.Count;
                                // Returns null when the table has no drivertype column or no row
                                // covers the needed types, leaving the plain PID match below.
                                USBDriverInfo info = FindBestMatchDriverInfo(dt, helper, vid, pid, prepareStatus);
                                if (info != null)
                                    return info;

                                // Fallback: the first row whose hex pid equals the device PID, or
                                // whose pid is blank, wins, and the matched PID (0 for a blank
                                // row) goes into the result. A non-blank pid that fails to parse
                                // leaves dbpid at 0 and so matches only a device PID of 0.
                                for (int i = 0; i < driverCount; i++)
                                {
                                    DataRowView dr = dt.DefaultView[i];
                                    string strDbPid = dr["pid"].ToString().Trim();
                                    int dbpid = 0;
                                    int.TryParse(strDbPid, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dbpid);
                                    if (strDbPid.Length > 0 && pid == dbpid || string.IsNullOrEmpty(strDbPid))
                                    {
                                        return GetDriverInfo(dr, helper, vid, dbpid);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses a row by driver-type bitmask. Rows qualify when their pid is 0xFFFF, 0 or the
        /// device PID and their drivertype covers every needed bit, where needed bits are bits 0 to
        /// 3 not already set in prepareStatus. Example: low bits 0101 in prepareStatus give
        /// needDriverType 1010; a drivertype of 0 counts as 1111 and qualifies, while 0010 fails
        /// because 1010 &amp; 0010 is 0010. Among qualifying rows the smallest BitCount3 value is
        /// kept, the earliest in view order on ties.
        /// </summary>
        private static USBDriverInfo FindBestMatchDriverInfo(DataTable dt, SqliteHelper helper, int vid, int pid, DeviceConnectPrepareStatus prepareStatus)
        {
            if (dt.Columns.Contains("drivertype"))
            {
                int minbits = int.MaxValue;
                DataRowView result = null;
                int count = dt.Rows.Count;
                for (int i = 0; i < count; ++i)
                {
                    DataRowView dr = dt.DefaultView[i];
                    string strDbPid = dr["pid"].ToString().Trim();
                    int dbpid = 0;
                    int.TryParse(strDbPid, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dbpid);
                    if (dbpid == 0xFFFF || dbpid == 0 || dbpid == pid)
                    {
                        // drivertype is unboxed straight to int, so that column must hold Int32
                        // values; 0 is widened to all four type bits.
                        int drivertype = (int)dr["drivertype"];
                        if (drivertype == 0)
                        {
                            drivertype = 0xF;
                        }
                        int needDriverType = ~(int)prepareStatus & 0xF;
                        if ((needDriverType & drivertype) == needDriverType)
                        {
                            int bits = BitUtils.BitCount3(needDriverType & drivertype);
                            if (bits < minbits)
                            {
                                minbits = bits;
                                result = dr;
                            }
                        }
                    }
                }
                if (result != null)
                {
                    // The result always carries PID 0 here, even when the chosen row named the
                    // device PID exactly.
                    return GetDriverInfo(result, helper, vid, 0);
                }
            }
            return null;
        }

        /// <summary>
        /// Turns one t_devicedriver row into a USBDriverInfo: driverid, driverurl as the file path,
        /// driverlocation parsed as an integer into DriverLocation, and every t_devicesetupstep row
        /// for that driverid in step order. A missing column or a DBNull name gives an empty name.
        /// </summary>
        private static USBDriverInfo GetDriverInfo(DataRowView dataRow, SqliteHelper helper, int vid, int dbpid)
        {
            int driverid = (int)dataRow["driverid"];
            string filepath = dataRow["driverurl"].ToString();
            DriverLocation location = (DriverLocation)int.Parse(dataRow["driverlocation"].ToString(), CultureInfo.InvariantCulture);

            List<DriverSetupStep> steps = new List<DriverSetupStep>();
            // Formatted with the invariant number format so the integer id is written without
            // culture-specific characters.
            string SQL = string.Format(NumberFormatInfo.InvariantInfo, "select * from t_devicesetupstep where driverid={0} order by step", driverid);

            using (DataTable dtSteps = helper.ExecuteDataTable(SQL))
            {
                int count = dtSteps.Rows.Count;
                // The final row in step order is flagged IsLastStep; needreboot is read as text,
                // any non-zero integer means a reboot, and non-integer text makes int.Parse throw
                // out of this method.
                for (int j = 0; j < dtSteps.Rows.Count; j++)
                {
                    DataRowView dr = dtSteps.DefaultView[j];
                    DriverSetupStep step = new DriverSetupStep(driverid, (int)dr["step"], dr["driverfilename"].ToString(), dr["driverargs"].ToString(), int.Parse(dr["needreboot"].ToString(), CultureInfo.InvariantCulture) != 0);
                    step.IsLastStep = (j == (count - 1));
                    steps.Add(step);
                }
            }

            // pcosversion and pcosbit are unboxed directly, so these columns must hold Int32
            // values in the DataTable.
            int pcosversion = (int)dataRow["pcosversion"];
            int pcosbit = (int)dataRow["pcosbit"];
            string name = string.Empty;
            if (dataRow.DataView.Table.Columns.Contains("name"))
            {
                object obj = dataRow["name"];
                if (!(obj is DBNull))
                {
                    name = Convert.ToString(obj);
                }
            }
            return new USBDriverInfo(driverid, vid, dbpid, name, filepath, location, pcosversion, pcosbit, steps.ToArray());
        }

        /// <summary>
        /// Returns driverurl from the first t_devicebaseinfo row for the VID, or an empty string
        /// when there is none; it queues no update check, though opening the helper still applies
        /// any pending download.
        /// </summary>
        public static string GetVenderDriverUrl(int vid)
        {
            lock (driverDbSyncObject)
            {
                using (SqliteHelper helper = DriverDBSqliteHelper)
                {
                    string SQL = string.Format("select driverurl from t_devicebaseinfo where lower(vid)='{0}'", vid.ToString("x4"));
                    using (DataTable dt = helper.ExecuteDataTable(SQL))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            return dt.Rows[0]["driverurl"].ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        #endregion  // DriverInfo

        #region DeviceBaseInfo

        /// <summary>
        /// Wraps the raw device id in a DeviceNodeInfo and runs the full identification chain.
        /// </summary>
        public static USBDeviceBaseInfo GetDeviceInfo(string deviceId)
        {
            return GetDeviceInfo(new DeviceNodeInfo(deviceId));
        }

        /// <summary>
        /// Identifies a device by trying sources in order: the remote service, the saved history
        /// row for this device, t_deviceinfo rows for the exact VID and PID, then t_devicebaseinfo
        /// for the VID alone. Any exception is traced and the vendor-only unknown record is
        /// returned, so the caller gets null only for an empty id.
        /// </summary>
        public static USBDeviceBaseInfo GetDeviceInfo(DeviceNodeInfo devinfo)
        {
            // Queues a background database check when none has succeeded yet; this call still
            // reads the database as it is now.
            CheckUpdateDriverDB();

            string id = devinfo.Id;

            //old device node will get null id
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            USBDeviceBaseInfo info;
            try
            {
                // get from remote
                info = RemoteDeviceOperate.GetDeviceFromRemote(devinfo);
                // A non-null remote answer wins outright, skipping history and the database.
                if (info != null)
                    return info;

                // History and driver database reads run under the same lock that SaveDeviceHistory
                // and ReplaceDriverDB take, so they never overlap a write or a file swap.
                lock (driverDbSyncObject)
                {

                    // Get from History
                    if (File.Exists(BaseConfig.Instance.Drivers.DeviceHistoryPath))
                    {
                        using (SqliteHelper helper = new SqliteHelper(
                            BaseConfig.Instance.Drivers.DeviceHistoryPath,
                            BaseConfig.Instance.Drivers.PassWord,
                            borrowSingleton: false,
                            flags: SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException))
                        {
                            // get the device info from history first, for the user may have fix it.
                            
                            string deviceid = id;
                            // Off Windows the key is the id, '#', and the serial number; it is
                            // lower-cased before the query because keys are saved lower-cased.
                            if (!OSUtils.IsWindows)
                            {
                                deviceid = deviceid + "#" + devinfo.SerialNumber;
                            }
                            string SQL = "select * from t_devicemodel where deviceid=@deviceid";

                            using (DataTable dt = helper.ExecuteDataTable(SQL, new SQLiteParameter("@deviceid", deviceid.ToLower())))
                            {
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    DataRow row = dt.Rows[0];

                                    string smallicon = string.Empty;
                                    // brand, alias, smallicon and name are read only when the
                                    // column exists, because a history file whose table was
                                    // created elsewhere may lack them until CheckAlterHistoryTable
                                    // adds them.
                                    if (dt.Columns.Contains("smallicon"))
                                    {
                                        smallicon = row["smallicon"].ToString();
                                    }

                                    string brand = string.Empty;
                                    if (dt.Columns.Contains("brand"))
                                    {
                                        brand = row["brand"].ToString();
                                    }

                                    string alias = string.Empty;
                                    if (dt.Columns.Contains("alias"))
                                    {
                                        alias = row["alias"].ToString();
                                    }

                                    DeviceOSPlatform platform = (DeviceOSPlatform)row["osplatform"];
                                    // A history row with platform Unknown is ignored and
                                    // identification continues with the driver database.
                                    if (platform != DeviceOSPlatform.Unknown)
                                    {
                                        USBDeviceBaseInfo historyInfo = new USBDeviceBaseInfo(
                                            devinfo, alias, row["manufacturer"].ToString(), brand,
                                            row["model"].ToString(),
                                            DBPlatformToMobilePlatform(platform),
                                            smallicon, row["largeicon"].ToString(), false);

                                        // The saved name fills FriendlyName only when the
                                        // constructed record has none of its own.
                                        if (string.IsNullOrEmpty(historyInfo.FriendlyName) && dt.Columns.Contains("name"))
                                        {
                                            historyInfo.FriendlyName = row["name"].ToString();
                                        }
                                        return historyInfo;
                                    }
                                }
                            }
                        }
                    }


                    using (SqliteHelper helper = DriverDBSqliteHelper)
                    {
                        // get the device info from db
                        string SQL = string.Empty;
                        // Both ids become four lowercase hex digits, for example VID 0x04E8 and
                        // PID 0x6860 become '04e8' and '6860'.
                        SQL = string.Format("select * from t_deviceinfo where lower(vid)='{0}' and lower(pid)='{1}'",
                            devinfo.VID.ToString("x4"), devinfo.PID.ToString("x4"));

                        var deviceInfoTable = helper.ExecuteDataTable(SQL);

                        using (deviceInfoTable)
                        {
                            if (deviceInfoTable != null && deviceInfoTable.Rows.Count > 0)
                            {
                                // Rows are visited in descending sort value, so higher-ranked
                                // entries for the same VID and PID are considered first.
                                deviceInfoTable.DefaultView.Sort = "sort desc";
                                int count = deviceInfoTable.Rows.Count;
                                string serialnumbber = devinfo.SerialNumber;

                                // First pass counts rows whose model equals the node's
                                // description, product or WPD name, ignoring case, and remembers
                                // the last such row.
                                int match_c = 0;
                                int match_idx = -1;
                                for (int i = 0; i < count; ++i)
                                {
                                    string model = deviceInfoTable.DefaultView[i]["model"].ToString();
                                    if (string.Equals(model, devinfo.Description, StringComparison.InvariantCultureIgnoreCase)
                                        || string.Equals(model, devinfo.Product, StringComparison.InvariantCultureIgnoreCase)
                                        || string.Equals(model, devinfo.WpdName, StringComparison.InvariantCultureIgnoreCase)
                                        )
                                    {
                                        ++match_c;
                                        match_idx = i;
                                    }
                                }

                                // Second pass takes the first row, in sort order, whose namepatten
                                // regex matches the serial number ignoring case, or whose pattern
                                // is blank. If exactly one row matched by model name in the first
                                // pass, that row replaces the pattern-matched one, so a unique
                                // name match beats sort order; with zero or several name matches
                                // the pattern-matched row stands. A pattern that is not a valid
                                // regex throws and ends in the unknown record.
                                for (int i = 0; i < count; i++)
                                {
                                    DataRowView dr = deviceInfoTable.DefaultView[i];
                                    string pattern = dr["namepatten"].ToString();
                                    if (pattern.Trim().Length > 0 && Regex.IsMatch(serialnumbber, pattern, RegexOptions.IgnoreCase) ||
                                        pattern.Trim().Length == 0)
                                    {
                                        string model = dr["model"].ToString();
                                        if (match_c == 1 && match_idx >= 0)
                                        {
                                            dr = deviceInfoTable.DefaultView[match_idx];
                                            model = dr["model"].ToString();
                                        }
                                        info = new USBDeviceBaseInfo(devinfo, dr["alias"].ToString(), dr["manufacturer"].ToString(), string.Empty, model,
                                            DBPlatformToMobilePlatform((DeviceOSPlatform)dr["osplatform"]),
                                            dr["smallicon"].ToString(), dr["largeicon"].ToString(), false);
                                        return info;
                                    }
                                }
                            }
                        }

                        // No row accepted, or no rows for this VID and PID: fall back to
                        // vendor-level data for the VID alone.
                        info = GetDeviceBaseInfo(devinfo, helper);
                        return info;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Read device database error:" + ex.ToString());
            }
            return CreateUnknownBaseInfo(devinfo, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Builds the fallback record. With no vendor given, the AndroidVenderIds member name equal
        /// to the VID is used, which Enum.GetName returns as null when no member has that value.
        /// VID 0x5AC is the only one given a platform, Apple; all others are Unknown. The final
        /// constructor argument is true here and false in every other record this file builds.
        /// </summary>
        private static USBDeviceBaseInfo CreateUnknownBaseInfo(DeviceNodeInfo devinfo, string vendor, string smallicon, string largeicon)
        {
            if (string.IsNullOrEmpty(vendor))
            {
                vendor = Enum.GetName(typeof(AndroidVenderIds), devinfo.VID);
            }

            string product = string.Empty;
            if (!string.IsNullOrEmpty(devinfo.Product))
            {
                product = devinfo.Product;
            }

            MobilePlatformID osplatform = MobilePlatformID.Unknown;
            if (devinfo.VID == 0x5AC)
            {
                osplatform = MobilePlatformID.Apple;
            }

            return new USBDeviceBaseInfo(devinfo, String.Empty, vendor, String.Empty, product, osplatform, smallicon, largeicon, true);
        }

        /// <summary>
        /// Vendor-level fallback: manufacturer and icons come from the first t_devicebaseinfo row
        /// for the VID and stay empty when there is none, in which case CreateUnknownBaseInfo falls
        /// back to the AndroidVenderIds name.
        /// </summary>
        private static USBDeviceBaseInfo GetDeviceBaseInfo(DeviceNodeInfo devinfo, SqliteHelper helper)
        {
            string manufacturer = string.Empty;
            string smallicon = string.Empty;
            string largeicon = string.Empty;
            string SQL = string.Format("select * from t_devicebaseinfo where lower(vid)='{0}'", devinfo.VID.ToString("x4"));
            using (DataTable dt = helper.ExecuteDataTable(SQL))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    manufacturer = dr["manufacturer"].ToString();
                    smallicon = dr["smallicon"].ToString();
                    largeicon = dr["largeicon"].ToString();
                }
            }

            return CreateUnknownBaseInfo(devinfo, manufacturer, smallicon, largeicon);
        }

        /// <summary>
        /// Maps the stored platform code to the runtime platform id, with iOS becoming Apple and
        /// Windows becoming WindowsPhone; MobilePlatformToDBPlatform is its inverse, and any value
        /// without a case maps to Unknown in both directions.
        /// </summary>
        internal static MobilePlatformID DBPlatformToMobilePlatform(DeviceOSPlatform platform)
        {
            switch (platform)
            {
                case DeviceOSPlatform.Android:
                    return MobilePlatformID.Android;
                case DeviceOSPlatform.iOS:
                    return MobilePlatformID.Apple;
                case DeviceOSPlatform.Symbian:
                    return MobilePlatformID.Symbian;
                case DeviceOSPlatform.Windows:
                    return MobilePlatformID.WindowsPhone;
                case DeviceOSPlatform.BlackBerry:
                    return MobilePlatformID.BlackBerry;
                case DeviceOSPlatform.MTK:
                    return MobilePlatformID.MTK;
                case DeviceOSPlatform.Backup:
                    return MobilePlatformID.Backup;
                case DeviceOSPlatform.iPod:
                    return MobilePlatformID.iPod;
            }
            return MobilePlatformID.Unknown;
        }

        /// <summary>
        /// Used before every history write and every upload, so the osplatform values stored and
        /// posted are always DeviceOSPlatform codes.
        /// </summary>
        internal static DeviceOSPlatform MobilePlatformToDBPlatform(MobilePlatformID platform)
        {
            switch (platform)
            {
                case MobilePlatformID.Android:
                    return DeviceOSPlatform.Android;
                case MobilePlatformID.Apple:
                    return DeviceOSPlatform.iOS;
                case MobilePlatformID.Symbian:
                    return DeviceOSPlatform.Symbian;
                case MobilePlatformID.WindowsPhone:
                    return DeviceOSPlatform.Windows;
                case MobilePlatformID.BlackBerry:
                    return DeviceOSPlatform.BlackBerry;
                case MobilePlatformID.MTK:
                    return DeviceOSPlatform.MTK;
                case MobilePlatformID.Backup:
                    return DeviceOSPlatform.Backup;
                case MobilePlatformID.iPod:
                    return DeviceOSPlatform.iPod;
            }
            return DeviceOSPlatform.Unknown;
        }

        /// <summary>
        /// Creates the history table only when helper.Exists is false, and then sets
        /// HistoryTableAltered in the configuration. Failures are only traced, so SaveDeviceHistory
        /// continues and its own error path deals with a broken file.
        /// </summary>
        public static void CreateDeviceHistoryDataBase()
        {
            using (SqliteHelper helper = new SqliteHelper(
                BaseConfig.Instance.Drivers.DeviceHistoryPath,
                BaseConfig.Instance.Drivers.PassWord,
                borrowSingleton: false,
                flags: SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException))
            {
                try
                {
                    if (!helper.Exists)
                    {
                        // deviceid is the primary key, so each device has at most one history row;
                        // SaveDeviceHistory updates that row rather than inserting a second one.
                        string SQL = "create table t_devicemodel (deviceid varchar(256) not null, manufacturer varchar(256) not null, brand varchar(256), " +
                                        "model varchar(256) not null, alias varchar(256), osplatform int not null, largeicon varchar(256), smallicon varchar(256), name varchar(256), primary key(deviceid))";
                        helper.ExecuteNonQuery(SQL);
                        BaseConfig.Instance.Drivers.HistoryTableAltered = true;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds whichever of smallicon, brand, alias and name is missing from the columns of the
        /// passed table, so later reads and the insert and update in SaveDeviceHistory can name
        /// them. It inspects the column set of a select * result from the same table.
        /// </summary>
        private static void CheckAlterHistoryTable(SqliteHelper helper, DataTable table, string tableName)
        {
            if (!table.Columns.Contains("smallicon"))
            {
                AlterTableAddColumn(helper, tableName, "smallicon");
            }

            if (!table.Columns.Contains("brand"))
            {
                AlterTableAddColumn(helper, tableName, "brand");
            }

            if (!table.Columns.Contains("alias"))
            {
                AlterTableAddColumn(helper, tableName, "alias");
            }

            if (!table.Columns.Contains("name"))
            {
                AlterTableAddColumn(helper, tableName, "name");
            }
        }

        /// <summary>
        /// Returns whether ExecuteNonQuery reported a positive count; exceptions, such as SQLite
        /// rejecting a column that already exists, are traced and give false.
        /// </summary>
        private static bool AlterTableAddColumn(SqliteHelper helper, string tableName, string columnName)
        {
            try
            {
                string SQL = string.Format("alter table {0} add column {1} varchar(256)", tableName, columnName);
                int row = helper.ExecuteNonQuery(SQL);
                return row > 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Removes the history file through FileUtils.SafeDeleteFile with 2 as its second argument;
        /// true means that call returned without throwing.
        /// </summary>
        private static bool DeleteDeviceHistory()
        {
            bool result = false;
            try
            {
                FileUtils.SafeDeleteFile(BaseConfig.Instance.Drivers.DeviceHistoryPath, 2);
                result = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("DeleteDeviceHistory file Error: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// True when t_devicemodel has a row for the device's lower-cased id, with '#' and PSN
        /// appended off Windows. A missing file or a failed query gives false. This check takes no
        /// lock.
        /// </summary>
        public static bool IsDeviceExistsInHistory(IDeviceBaseInfo deviceInfo)
        {
            if (File.Exists(BaseConfig.Instance.Drivers.DeviceHistoryPath))
            {
                using (SqliteHelper helper = new SqliteHelper(
                    BaseConfig.Instance.Drivers.DeviceHistoryPath,
                    BaseConfig.Instance.Drivers.PassWord,
                    borrowSingleton: false,
                    flags: SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException))
                {
                    string deviceid = deviceInfo.Id;
                    if (!OSUtils.IsWindows)
                    {
                        deviceid = deviceid + "#" + deviceInfo.PSN;
                    }

                    string SQL = "select * from t_devicemodel where deviceid=@deviceid";
                    try
                    {
                        DataTable dt = helper.ExecuteDataTable(SQL, new SQLiteParameter("@deviceid", deviceid.ToLower()));
                        if (dt != null)
                        {
                            // The parameterized query already filters by id; the Select re-checks
                            // the rows with single quotes doubled, as DataTable filter syntax
                            // needs for a literal containing an apostrophe.
                            return dt.Select(string.Format("deviceid='{0}'", deviceid.ToLower().Replace("'", "''"))).Length != 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Get DeviceList Error: " + ex.Message);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Saves or refreshes one device's history row. Nothing is written unless id, manufacturer
        /// and model are all non-empty. The table is created if needed, missing columns are added,
        /// then the row is inserted or updated by its lower-cased key. Any failure deletes the
        /// whole history file, so the next save recreates it from an empty table.
        /// </summary>
        public static void SaveDeviceHistory(IDeviceBaseInfo deviceInfo)
        {
            string deviceId = deviceInfo.Id;
            string manufacturer = deviceInfo.Manufacturer;
            String brand = deviceInfo.Brand;
            string model = deviceInfo.Model;
            String alias = deviceInfo.Alias;
            MobilePlatformID osplatform = deviceInfo.OSPlatform;
            String largeIcon = deviceInfo.LargeIcon;
            String smallIcon = deviceInfo.SmallIcon;
            string name = deviceInfo.DisplayName;

            if (string.IsNullOrEmpty(deviceId)
                || string.IsNullOrEmpty(manufacturer)
                || string.IsNullOrEmpty(model)
                )
            {
                return;
            }

            // Holding the shared lock means a GetDeviceInfo history read cannot run during the
            // create, alter, write or delete below.
            lock (driverDbSyncObject)
            {
                DeviceOSPlatform dbplatform = MobilePlatformToDBPlatform(osplatform);
                CreateDeviceHistoryDataBase();
                try
                {
                    using (SqliteHelper helper = new SqliteHelper(
                        BaseConfig.Instance.Drivers.DeviceHistoryPath,
                        BaseConfig.Instance.Drivers.PassWord,
                        borrowSingleton: false,
                        flags: SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException))
                    {
                        string deviceid = deviceId;
                        if (!OSUtils.IsWindows)
                        {
                            deviceid = deviceid + "#" + deviceInfo.PSN;
                        }
                        // This parameter object serves the select and then the insert or update,
                        // so the key is computed once.
                        SQLiteParameter parameterDeviceId = new SQLiteParameter("@deviceid", deviceid.ToLower());

                        string SQL = "select * from t_devicemodel where deviceid = @deviceid";
                        using (DataTable dt = helper.ExecuteDataTable(SQL, parameterDeviceId))
                        {
                            if (dt != null)
                            {
                                // Runs before writing so the insert and update below can name
                                // brand, alias, smallicon and name even in an older table.
                                CheckAlterHistoryTable(helper, dt, "t_devicemodel");
                            }

                            // No row for the key means insert; otherwise every stored field is
                            // overwritten. The parameters are passed in a different order in the
                            // two branches, but SQLite binds them by their names.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                SQL = "insert into t_devicemodel(deviceid, manufacturer, brand, model, osplatform, largeicon, smallicon, alias, name) values(@deviceid, @manufacturer, @brand, @model, @osplatform, @largeicon, @smallicon, @alias, @name)";

                                SQLiteParameter parameterManufacturer = new SQLiteParameter("@manufacturer", manufacturer);
                                SQLiteParameter parameterBrand = new SQLiteParameter("@brand", brand);
                                SQLiteParameter parameterModel = new SQLiteParameter("@model", model);
                                SQLiteParameter parameterDBPlatform = new SQLiteParameter("@osplatform", (int)dbplatform);
                                SQLiteParameter parameterLargeIcon = new SQLiteParameter("@largeicon", largeIcon);
                                SQLiteParameter parameterSmallIcon = new SQLiteParameter("@smallicon", smallIcon);
                                SQLiteParameter parameterAlias = new SQLiteParameter("@alias", alias);
                                SQLiteParameter parameterName = new SQLiteParameter("@name", name);

                                helper.ExecuteNonQuery(SQL, parameterDeviceId,
                                    parameterManufacturer, parameterBrand,
                                    parameterModel, parameterDBPlatform,
                                    parameterLargeIcon, parameterSmallIcon,
                                    parameterAlias, parameterName);
                            }
                            else
                            {

                                SQL = "update t_devicemodel set manufacturer=@manufacturer, brand=@brand, model=@model, osplatform=@osplatform, largeicon=@largeicon, smallicon=@smallicon, alias=@alias, name=@name where deviceid=@deviceid";

                                SQLiteParameter parameterManufacturer = new SQLiteParameter("@manufacturer", manufacturer);
                                SQLiteParameter parameterBrand = new SQLiteParameter("@brand", brand);
                                SQLiteParameter parameterModel = new SQLiteParameter("@model", model);
                                SQLiteParameter parameterDBPlatform = new SQLiteParameter("@osplatform", (int)dbplatform);
                                SQLiteParameter parameterLargeIcon = new SQLiteParameter("@largeicon", largeIcon);
                                SQLiteParameter parameterSmallIcon = new SQLiteParameter("@smallicon", smallIcon);
                                SQLiteParameter parameterAlias = new SQLiteParameter("@alias", alias);
                                SQLiteParameter parameterName = new SQLiteParameter("@name", name);

                                helper.ExecuteNonQuery(SQL,
                                    parameterManufacturer, parameterBrand,
                                    parameterModel, parameterDBPlatform,
                                    parameterLargeIcon, parameterSmallIcon,
                                    parameterAlias, parameterName,
                                    parameterDeviceId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("SaveDeviceHistory Error: " + ex.Message);
                    DeleteDeviceHistory();
                }
            }
        }
        
        /// <summary>
        /// Queues a background report only for devices flagged IsUnknown that have a device node
        /// with positive VID and PID and whose id differs from the last one queued. The id is
        /// recorded before queuing, so a failed upload is not retried for that device until another
        /// device has been reported in between.
        /// </summary>
        public static void UploadNewDeviceInfo(IUSBDeviceBaseInfo deviceInfo)
        {
            IDeviceNodeInfo devinfo = deviceInfo.DeviceNode;

            if (devinfo != null && !string.Equals(deviceInfo.Id, lastuploadDeviceInfo) && deviceInfo.IsUnknown && devinfo.VID > 0 && devinfo.PID > 0)
            {
                lastuploadDeviceInfo = deviceInfo.Id;
                ThreadPool.QueueUserWorkItem(new WaitCallback(UploadNewDeviceInfoWorker), deviceInfo);
            }
        }

        /// <summary>
        /// Posts one report per id in the node's OldIds, skipping ids from which DeviceHelper
        /// yields no VID or PID; VID and PID are lower-cased, and manufacturer and model are shared
        /// by every report.
        /// </summary>
        private static void UploadNewDeviceInfoWorker(object state)
        {
            IUSBDeviceBaseInfo dev = (IUSBDeviceBaseInfo)state;

            foreach (string deviceId in dev.DeviceNode.OldIds)
            {
                string vid = StringUtils.SafeToLower(DeviceHelper.GetVid(deviceId));
                string pid = StringUtils.SafeToLower(DeviceHelper.GetPid(deviceId));
                if (!string.IsNullOrEmpty(vid) && !string.IsNullOrEmpty(pid))
                {
                    UploadNewDeviceID(deviceId, vid, pid, dev.Manufacturer, dev.Model, dev.OSPlatform);
                }
            }
        }

        /// <summary>
        /// Sends a form-encoded POST to the configured upload URL: manufacturer and model are
        /// escaped, VID and PID are sent as given, osplatform is the DeviceOSPlatform code and sort
        /// is always 0. A non-success HTTP status makes GetResponse throw a WebException, which is
        /// logged along with every other failure and not rethrown.
        /// </summary>
        private static void UploadNewDeviceID(string deviceId, string vid, string pid, string manufacturer, string model, MobilePlatformID osplatform)
        {
            try
            {
                string postString = string.Format("&vid={0}&pid={1}&manufacturer={2}&model={3}&osplatform={4}&sort=0", 
                    vid, pid, 
                    System.Uri.EscapeDataString(manufacturer), System.Uri.EscapeDataString(model), 
                    (int)MobilePlatformToDBPlatform(osplatform));
                
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(BaseConfig.Instance.Drivers.UploadNewDeviceInfoUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                // Disposing the writer closes the request stream, so the whole body is sent before
                // GetResponse is called.
                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), System.Text.Encoding.UTF8))
                {
                    requestWriter.Write(postString);
                    requestWriter.Flush();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    HttpStatusCode resultCode = response.StatusCode;
                    // The reply text is only logged; nothing in this class depends on the upload's
                    // outcome.
                    if (resultCode == HttpStatusCode.OK)
                    {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            string responseText = responseReader.ReadToEnd();

                            Loger.WriteLine(string.Format("the new unknown device {0} was added to database, {1}", deviceId, responseText), LogLevel.Debug);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("UploadNewDeviceInfo error: ", ex);
            }
        }

        /// <summary>
        /// With sync true the caller gets the server's verdict; otherwise the work is queued and
        /// false is returned at once, so false then means only that nothing was confirmed.
        /// </summary>
        public static bool SendUnknownDeviceInfo(IDeviceBaseInfo deviceInfo, string email, string comment, bool sync)
        {
            if (sync)
            {
                return SendUnknownDeviceInfoWorker(deviceInfo, email, comment);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(state => SendUnknownDeviceInfoWorker((IDeviceBaseInfo)state, email, comment)), deviceInfo);
                return false;
            }
        }

        /// <summary>
        /// WaitCallback-shaped overload that sends the report with empty email and comment.
        /// </summary>
        private static void SendUnknownDeviceInfoWorker(object state)
        {
            SendUnknownDeviceInfoWorker((IDeviceBaseInfo)state, string.Empty, string.Empty);
        }

        /// <summary>
        /// Posts the device's ids, serial number, manufacturer, model, the user's email and
        /// comment, the platform code and the expected interface status; OSVer is always sent
        /// empty. Returns true only when the status is OK and the reply contains SUCCESS; any
        /// exception gives false.
        /// </summary>
        private static bool SendUnknownDeviceInfoWorker(IDeviceBaseInfo deviceDyn, string email, string comment)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(BaseConfig.Instance.Drivers.SendUnknownDeviceUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";

                using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream(), System.Text.Encoding.UTF8))
                {
                    IUSBDeviceBaseInfo deviceInfo = deviceDyn as IUSBDeviceBaseInfo;
                    IDeviceNodeInfo devinfo = deviceInfo.DeviceNode;

                    // The x4 and x2 formats write zero-padded lowercase hex, so VID 0x4E8 is sent
                    // as 04e8 and a class of 0xFF as ff; text fields are percent-escaped.
                    requestWriter.Write("&vid={0:x4}&pid={1:x4}&serialNumber={2}&class={3:x2}&subClass={4:x2}&protocol={5:x2}&manufacturer={6}&model={7}&email={8}&comment={9}&osplatform={10}&OSVer={11}&driverStatus={12}",
                        devinfo.VID, devinfo.PID,
                        System.Uri.EscapeDataString(deviceDyn.PSN), deviceInfo.DeviceNode.ClassId, devinfo.SubClassId, devinfo.ProtocolId,
                        System.Uri.EscapeDataString(deviceDyn.Manufacturer), System.Uri.EscapeDataString(deviceDyn.Model),
                        System.Uri.EscapeDataString(email), System.Uri.EscapeDataString(comment),
                        (int)MobilePlatformToDBPlatform(deviceDyn.OSPlatform),
                        System.Uri.EscapeDataString(string.Empty), System.Uri.EscapeDataString(deviceInfo.ExpectInterfaceStatus.ToString()));

                    requestWriter.Flush();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    HttpStatusCode resultCode = response.StatusCode;
                    if (resultCode == HttpStatusCode.OK)
                    {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            string responseText = responseReader.ReadToEnd();

                            // A plain substring test: any reply that contains SUCCESS anywhere
                            // counts as success.
                            return responseText.Contains("SUCCESS");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SendUnknownDeviceInfo error: " + ex.Message);
            }
			return false;
        }

        /// <summary>
        /// Finds a catalog record that has a large icon, in up to three stages: a LIKE match on the
        /// whole model; a LIKE of each stored model against the same-length tail of the given
        /// model; and a regex search of the given model for stored models of a LIKE-matching
        /// manufacturer, then all rows sharing that model's large icon. The top row by sort is
        /// returned with empty ids; null means no match or a logged error.
        /// </summary>
        public static DeviceBaseInfo FindDeviceInfoByModel(string manufacturer, string model)
        {
            try
            {
                lock (driverDbSyncObject)
                {
                    using (SqliteHelper helper = DriverDBSqliteHelper)
                    {
                        // first, search with the full model, include mixed alphbet, number and symbol
                        DataTable table;
                        string sql = "select * from t_deviceinfo where model like @model and length(largeicon) > 0";
                        using (table = helper.ExecuteDataTable(sql, new SQLiteParameter("@model", model)))
                        {
                            // Stage two runs only when the whole-model LIKE found nothing.
                            if (table == null || table.Rows.Count == 0)
                            {
                                // then seaarch using the symbol as middle character, including pure alphbet, number, pure symbol
                                // search ther model that the sql%s where sql match the end of the model
                                sql = "select * from t_deviceinfo where model like substr(@model, length(@model) - length(model) + 1,length(model)) and length(largeicon) > 0";
                                table.Dispose();
                                table = helper.ExecuteDataTable(sql, new SQLiteParameter("@model", model));
                                if (table == null || table.Rows.Count == 0)
                                {
                                    table.Dispose();

                                    //last the match the pure alphbet.
                                    // search ther model that the sql%s where sql match in the model
                                    sql = "select distinct * from t_deviceinfo where model <> 'Android Device' and length(largeicon) > 0 and manufacturer like @manufacturer order by model desc";
                                    DataTable lastchanceResult = helper.ExecuteDataTable(sql, new SQLiteParameter("@manufacturer", manufacturer));
                                    if (table == null || table.Rows.Count == 0)
                                    {
                                        foreach (DataRow dr in lastchanceResult.Rows)
                                        {
                                            // The stored model sits between \w* on each side, so
                                            // for plain alphanumeric models this acts as a
                                            // case-insensitive substring search of the given
                                            // model.
                                            if (model != null && Regex.IsMatch(model, "\\w*" + dr["model"].ToString() + "\\w*", RegexOptions.IgnoreCase))
                                            {
                                                table.Dispose();
                                                string largeIcon = dr["largeicon"].ToString();
                                                sql = "select * from t_deviceinfo where largeicon=@largeicon";
                                                table = helper.ExecuteDataTable(sql, new SQLiteParameter("@largeicon", largeIcon));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Only the first row in descending sort order becomes the returned
                            // record, with empty strings for the two leading ids and the brand.
                            if (table != null && table.Rows.Count > 0)
                            {
                                table.DefaultView.Sort = "sort desc";
                                int count = table.Rows.Count;
                                
                                for (int i = 0; i < count; i++)
                                {
                                    DataRowView dr = table.DefaultView[i];
                                    int dbpid = 0;
                                    int.TryParse(dr["pid"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dbpid);
                                    int dbvid = 0;
                                    int.TryParse(dr["vid"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dbvid);
                                    return new DeviceBaseInfo(string.Empty, string.Empty,
                                        dr["alias"].ToString(), dr["manufacturer"].ToString(), string.Empty,
                                        dr["model"].ToString(),
                                        DBPlatformToMobilePlatform((DeviceOSPlatform)dr["osplatform"]),
                                        dr["smallicon"].ToString(), dr["largeicon"].ToString(), false);
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }
            return null;
        }
        
        #endregion // DeviceBaseInfo

        #region UpdateDriverDB

        /// <summary>
        /// Background version check: the database's t_version text is compared with the text
        /// returned from the version URL, fetched with 10000 as the timeout argument. Both are
        /// parsed as System.Version, with an empty local value treated as 0.0; for example local
        /// 1.2 against remote 1.10 compares lower and triggers a download. Equal or newer marks the
        /// database current, and an empty remote answer also does, which stops further checks for
        /// this process.
        /// </summary>
        private static void UpdateDriverDB(object userState)
        {
            string localVersion = DriverDBVersion;
            string remoteVersion = HttpHelper.Instance.Get(BaseConfig.Instance.Drivers.DriverVersionURL, 10000);

            if (!string.IsNullOrEmpty(remoteVersion))
            {
                int ret = 0;
                try
                {
                    Version lv;
                    if (!string.IsNullOrEmpty(localVersion))
                        lv = new Version(localVersion);
                    else
                        lv = new Version();

                    Version rv = new Version(remoteVersion);

                    ret = lv.CompareTo(rv);
                }
                catch (Exception)
                {
                    // Fallback when either side is not a valid version string: a culture-sensitive
                    // string comparison decides instead.
                    ret = string.Compare(localVersion, remoteVersion);
                }

                if (ret >= 0)
                {
                    driverDBIsNewest = true;
                }
                else
                {
                    // The temp folder is created first because DownloadFile needs its directory;
                    // on any failure both flags stay false, so a later CheckUpdateDriverDB call
                    // schedules another attempt.
                    using (WebClient client = new WebClient())
                    {
                        try
                        {
                            string tempDbpath = BaseConfig.Instance.Drivers.TempDriverDbPath;
                            DirectoryInfo tempDir = new DirectoryInfo(Path.GetDirectoryName(tempDbpath));
                            if (!tempDir.Exists)
                            {
                                tempDir.Create();
                            }
                            client.DownloadFile(BaseConfig.Instance.Drivers.DriversDBUrl, tempDbpath);
                            System.Diagnostics.Trace.WriteLine(string.Format("Download Driver DB Ok, Version={0}", remoteVersion));
                            // The pending flag is set before ReplaceDriverDB so the copy happens
                            // now; if the copy fails, the flag stays set and the next
                            // DriverDBSqliteHelper access retries it.
                            downloadedTempDriverDB = true;
                            driverDBIsNewest = true;

                            ReplaceDriverDB();
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("UpdateDriverDB Error : ");
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                }
            }
            else
            {
                driverDBIsNewest = true;
            }

            // Cleared last so CheckUpdateDriverDB can schedule again when this run left
            // driverDBIsNewest false.
            checkingDriverDBUpdate = false;
        }

        /// <summary>
        /// Runs at most one check at a time, none once the database is known current, and none when
        /// AutoUpdateDriverDB is off; the check itself runs on a thread-pool thread.
        /// </summary>
        public static void CheckUpdateDriverDB()
        {
            // if driverDBIsNewest = TRUE, means check database version Success, and database is newest
            // if checkingDriverDBUpdate = TRUE, means another thread is checking update
            if (!driverDBIsNewest && !checkingDriverDBUpdate && BaseConfig.Instance.Drivers.AutoUpdateDriverDB)
            {
                checkingDriverDBUpdate = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateDriverDB), null);
            }
        }

        /// <summary>
        /// Makes the live driver database path usable before every open: it creates the folder,
        /// copies a pending download over the live file under the lock, and seeds a missing live
        /// file from OldDriverDbPath. Errors in the download swap are traced and leave the pending
        /// flag set for a later retry; errors in the seeding copy reach the caller.
        /// </summary>
        private static void ReplaceDriverDB()
        {
            string driverDbPath = BaseConfig.Instance.Drivers.DriverDbPath;
            DirectoryInfo driverDataDir = new DirectoryInfo(Path.GetDirectoryName(driverDbPath));
            if (!driverDataDir.Exists)
            {
                driverDataDir.Create();
            }

            if (downloadedTempDriverDB)
            {
                FileInfo tempFile = new FileInfo(BaseConfig.Instance.Drivers.TempDriverDbPath);
                if (tempFile.Exists)
                {
                    try
                    {
                        lock (driverDbSyncObject)
                        {
                            // Copy and delete both happen inside the lock so no locked reader
                            // opens the live file mid-overwrite; the flag is cleared only after
                            // both succeed.
                            tempFile.CopyTo(driverDbPath, true);
                            tempFile.Delete();
                            downloadedTempDriverDB = false;
                        }
                        System.Diagnostics.Trace.WriteLine("Replace DriverDb Ok");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Replace DriverDb Error:" + ex.Message);
                    }
                }
            }

            string oldDriverDbPath = BaseConfig.Instance.Drivers.OldDriverDbPath;
            // Skipped when both paths are the same or the live file already exists, so this only
            // seeds a database that is missing.
            if (!string.Equals(oldDriverDbPath, driverDbPath) && !File.Exists(driverDbPath) && File.Exists(oldDriverDbPath))
            {
                lock (driverDbSyncObject)
                {
                    File.Copy(oldDriverDbPath, driverDbPath, true);
                    File.SetAttributes(driverDbPath, FileAttributes.Normal);
                }
            }
        }

        /// <summary>
        /// Each access returns a new, unshared helper (borrowSingleton false) that the caller must
        /// dispose, as every using block in this class does; ReplaceDriverDB runs first so a
        /// pending download is in place before the open.
        /// </summary>
        public static SqliteHelper DriverDBSqliteHelper
        {
            get
            {
                ReplaceDriverDB();
                SqliteHelper helper = new SqliteHelper(
                    BaseConfig.Instance.Drivers.DriverDbPath,
                    BaseConfig.Instance.Drivers.PassWord,
                    borrowSingleton: false,
                    flags: SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
                return helper;
            }
        }

        /// <summary>
        /// Returns the version text from t_version via ExecuteStringScalar; any failure, such as a
        /// missing file or table, yields an empty string, which UpdateDriverDB treats as version
        /// 0.0.
        /// </summary>
        public static string DriverDBVersion
        {
            get
            {
                lock (driverDbSyncObject)
                {
                    using (SqliteHelper helper = DriverDBSqliteHelper)
                    {
                        try
                        {
                            string SQL = "select * from t_version";
                            return helper.ExecuteStringScalar(SQL);
                        }
                        catch
                        {
                        }
                        return string.Empty;
                    }
                }
            }
        }        
        #endregion  // UpdateDriverDB
    }
}
