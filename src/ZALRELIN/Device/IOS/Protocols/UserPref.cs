/*
 * Reads, saves and deletes lockdown pair records and the host's system BUID. Each pair-record
 * read, save and delete, and each BUID read, first goes through a USBMuxdClient to the usbmuxd
 * daemon, and falls back to a plist file in the platform's lockdown folder only when that call
 * fails. The separate "_pairing" record and the BUID save work on files alone. The folder depends
 * on the OS: CommonApplicationData on Windows, /var/db/lockdown on macOS, and /var/lib/lockdown
 * otherwise.
 */
namespace ZALRELIN.Device.IOS.Protocols;

using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

public static class UserPref
{
    /// <summary>
    /// Appended to a udid to name a pairing file kept apart from the main pair record.
    /// </summary>
    private const string suffix_pairing = "_pairing";

    public static bool ReadPairData(string udid, out byte[] pairData)
    {
        bool ret = false;
        pairData = null;

        // Each method creates its own USBMuxdClient and disposes it right after the single call.
        using (USBMuxdClient client = new USBMuxdClient())
        {
            ret = client.usbmuxd_read_pair_record(udid, out pairData);
        }

        // The on-disk record is read only when the daemon could not supply one.
        if (!ret)
        {
            try
            {
                string fileName = GetPairRecordPath(udid);
                if (File.Exists(fileName))
                {
                    using (FileStream fsRead = File.OpenRead(fileName))
                    {
                        pairData = new byte[fsRead.Length];
                        // ret is true only if one Read call fills the whole buffer; a shorter read
                        // leaves it false.
                        ret = fsRead.Read(pairData, 0, pairData.Length) == pairData.Length;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller just sees false.
                Loger.WriteLine("Read PairRecord Error: ", ex);
            }
        }

        return ret;
    }

    /// <summary>
    /// Wraps the raw bytes in PairRecordData, or returns null when neither the daemon nor the file
    /// had a record.
    /// </summary>
    public static PairRecordData ReadPairRecord(string udid)
    {
        byte[] pairData;
        if (ReadPairData(udid, out pairData))
        {
            return new PairRecordData(pairData, false);
        }

        return null;
    }

    /// <summary>
    /// Converts the record to a property-list dictionary and hands it to the dictionary overload.
    /// </summary>
    public static bool SavePairRecord(string udid, PairRecordData pairData)
    {
        return SavePairRecord(udid, pairData.ToPList(true));
    }

    public static bool SavePairRecord(string udid, NSDictionary pairDict)
    {
        bool ret = false;

        // The daemon receives XML plist bytes, while the file fallback below stores binary plist.
        byte[] xmlData = new NSPropertyList(pairDict).GetBytes(NSPropertyListFormat.Xml);
        using (USBMuxdClient client = new USBMuxdClient())
        {
            ret = client.usbmuxd_save_pair_record(udid, xmlData);
        }

        // The record is written to the lockdown folder only when usbmuxd rejects the save.
        if (!ret)
        {
            ret = SavePairRecordFile(GetPairRecordPath(udid), pairDict);
        }
        return ret;
    }

    /// <summary>
    /// Writes only a file named udid plus the suffix (for example, udid "abc" gives
    /// abc_pairing.plist) and never contacts usbmuxd.
    /// </summary>
    public static bool SavePairingRecord(string udid, PairRecordData pairRecord)
    {
        NSDictionary pairDict = pairRecord.ToPList(true);
        return SavePairRecordFile(GetPairRecordPath(udid + suffix_pairing), pairDict);
    }

    /// <summary>
    /// SavePairRecordFile
    /// </summary>
    public static bool SavePairRecordFile(string fileName, NSDictionary pairDict)
    {
        bool ret = false;
        // Any exception is logged and turned into a false return.
        try
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // Creates the lockdown folder first, so a first-time write into a missing directory
            // can proceed.
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }
            pairDict.Save(fileName, NSPropertyListFormat.Binary);
            ret = true;
        }
        catch (System.Exception ex)
        {
            Loger.WriteLine("Save PairRecord Error: ", ex);
        }
        return ret;
    }

    public static bool DeletePairRecord(string udid)
    {
        bool ret = false;
        using (USBMuxdClient client = new USBMuxdClient())
        {
            ret = client.usbmuxd_delete_pair_record(udid);
        }

        // The file fallback runs only when the daemon refuses the delete.
        if (!ret)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(GetPairRecordPath(udid));
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                // A missing file still counts as success, so only an exception from the file
                // fallback leaves ret false.
                ret = true;
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("Save PairRecord Error: ", ex);
            }
        }
        return ret;
    }

    /// <summary>
    /// DeletePairingRecord
    /// </summary>
    public static bool DeletePairingRecord(string udid)
    {
        // Removes only the _pairing file; its absence counts as success, and only an exception
        // gives false.
        bool ret = false;
        try
        {
            FileInfo fileInfo = new FileInfo(GetPairRecordPath(udid + suffix_pairing));
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
            ret = true;
        }
        catch (System.Exception ex)
        {
            Loger.WriteLine("Save PairRecord Error: ", ex);
        }

        return ret;
    }

    public static bool ReadSystemBuid(out string buid)
    {
        bool ret = false;

        using (USBMuxdClient client = new USBMuxdClient())
        {
            ret = client.usbmuxd_read_buid(out buid);
        }

        // If the daemon has no BUID, the SystemBUID key of SystemConfiguration.plist is tried
        // instead.
        if (!ret)
        {
            try
            {
                string fileName = GetSystemConfigurationPath();
                if (File.Exists(fileName))
                {
                    NSPropertyList pairDict = NSPropertyList.FromFile(fileName);
                    buid = pairDict.ContentDict.TryGetString("SystemBUID");
                    // An empty or missing value makes the read fail even when the file exists.
                    ret = !string.IsNullOrEmpty(buid);
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("Get SystemBuid Error: ", ex);
            }
        }

        return ret;
    }

    /// <summary>
    /// Builds the per-device plist path; for example, udid "abc" on Linux gives
    /// /var/lib/lockdown/abc.plist. Any OS that is neither Windows nor macOS takes the Linux-style
    /// path.
    /// </summary>
    public static string GetPairRecordPath(string udid)
    {
        if (OSUtils.IsWindows)
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                                string.Format("Apple\\Lockdown\\{0}.plist", udid));
        }
        else if (OSUtils.IsMacOSX)
        {
            return string.Format("/var/db/lockdown/{0}.plist", udid);
        }
        else
        {
            return string.Format("/var/lib/lockdown/{0}.plist", udid);
        }
    }

    /// <summary>
    /// Uses the same three-way OS choice as GetPairRecordPath, but for the host-wide
    /// SystemConfiguration.plist.
    /// </summary>
    private static string GetSystemConfigurationPath()
    {
        if (OSUtils.IsWindows)
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                                "Apple\\Lockdown\\SystemConfiguration.plist");
        }
        else if (OSUtils.IsMacOSX)
        {
            return "/var/db/lockdown/SystemConfiguration.plist";
        }
        else
        {
            return "/var/lib/lockdown/SystemConfiguration.plist";
        }
    }

    /// <summary>
    /// Returns a new random GUID formatted by GuidHelper.ToUUIDString; nothing is stored, so
    /// callers pair this with SaveSystemBuid.
    /// </summary>
    public static string GenerateSystemBuid()
    {
        return GuidHelper.ToUUIDString(System.Guid.NewGuid());
    }

    /// <summary>
    /// Writes a fresh dictionary holding only the SystemBUID key, as binary plist, to
    /// SystemConfiguration.plist; usbmuxd is not involved.
    /// </summary>
    public static bool SaveSystemBuid(string buid)
    {
        bool ret = false;

        try
        {
            string fileName = GetSystemConfigurationPath();
            FileInfo fileInfo = new FileInfo(fileName);
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            NSDictionary sysConfDictionary = new NSDictionary();
            sysConfDictionary.Add("SystemBUID", buid);

            sysConfDictionary.Save(fileName, NSPropertyListFormat.Binary);

            ret = true;
        }
        catch (System.Exception ex)
        {
            // The same log text as the read path is reused here, and a failed save returns false.
            Loger.WriteLine("Get SystemBuid Error: ", ex);
        }

        return ret;
    }

}
