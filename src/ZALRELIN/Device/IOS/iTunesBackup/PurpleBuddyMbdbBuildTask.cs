using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    /// <summary>
    /// Writes a setup-assistant preferences file into the backup and indexes it with its parent
    /// folders, so a restored device treats setup as finished.
    /// </summary>
    class PurplebuddyMbdbBuildTask : MbdbBuildTask
    {
        private AMDevice Device = null;

        private string TwoLetterRegionName = null;
        private string Language = null;
        private string Locale = null;

        public PurplebuddyMbdbBuildTask(AMDevice device, bool bManifestDB, Dictionary<string, MBFileRecord> records, IMutableDirectoryInfo localsource, SyncCompletedHandler completed, object userState)
            :base(localsource, completed, userState)
        {
            this.Device = device;
            this.isManifestDB = bManifestDB;
            this.files = records;
        }

        protected override bool OnWork(object workUserState)
        {
            // Only devices with a major version of 10 or higher get the preferences file; older
            // ones finish with success and no change.
            if (this.Device.Info.ProductVersion.Major >= 10)
            {
                GetDeviceInfo();

                UpdatePurplebuddyRecord();
            }

            return true;
        }

        private void GetDeviceInfo()
        {
            NSDictionary internationalDict = null;
            using (Session session = this.Device.NewSession)
            {
                if (session != null)
                {
                    internationalDict = session.GetDictValue("com.apple.international");
                }
            }

            if (internationalDict != null)
            {
                this.Language = internationalDict.TryGetValue("Language", string.Empty);
                this.Locale = internationalDict.TryGetValue("Locale", string.Empty);
                if (!string.IsNullOrEmpty(Locale))
                {
                    string regionName = string.Empty;
                    try
                    {
                        // The region is the part after the first '-' or '_' of the locale, so
                        // "en_US" gives "US". A separator at position 0 or none at all leaves the
                        // region empty.
                        int pos = Locale.IndexOfAny(new char[] { '-', '_' });
                        if (pos > 0)
                        {
                            regionName = Locale.Substring(pos + 1, Locale.Length - pos - 1);
                        }
                    }
                    catch (System.Exception ex)
                    {
                    }

                    if (!string.IsNullOrEmpty(regionName))
                    {
                        try
                        {
                            System.Globalization.RegionInfo rif = new System.Globalization.RegionInfo(regionName);
                            if (rif != null)
                            {
                                this.TwoLetterRegionName = rif.TwoLetterISORegionName;
                            }
                            else
                            {
                                this.TwoLetterRegionName = regionName;
                            }
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Parse RegionInfo Error: ", ex);
                        }
                    }
                    else
                    {
                        // With a locale but no region part, the region of the machine running this
                        // code is used.
                        this.TwoLetterRegionName = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    }
                }
            }
        }

        private void UpdatePurplebuddyRecord()
        {
            string domain = "HomeDomain";
            // Parent folders are added top-down before the file so the index holds the whole path.
            // Mode 0x41C9 is octal 040711.
            AddDirRecord(domain,          //homedomain
                string.Empty, null, MbdbProtectionClass.Complete, (ushort)0x41C9); //040711

            AddDirRecord(domain, "Library", null, MbdbProtectionClass.Complete, (ushort)0x41C9);

            AddDirRecord(domain, @"Library/Preferences", null, MbdbProtectionClass.No, (ushort)0x41C0); //040700

            // The file is written at a fixed two-level path matching the manifest layout for its
            // precomputed key.
            IMutableFileInfo backupfileinfo = localsource.GetFile(PathUtils.Combine("80", "80fa782261261e54bb73c0253e5b6beefb6a2f39"));
            CreatePurplebuddyFile(backupfileinfo);
            backupfileinfo.Refresh();

            this.AddFileRecord(domain,         //homedomain path
                "Library/Preferences/com.apple.purplebuddy.plist", backupfileinfo, 
                MbdbProtectionClass.No, true, 0x8180u); //0100600
        }

        private void CreatePurplebuddyFile(IMutableFileInfo fileInfo)
        {

            NSDictionary record = null;
            try
            {
                // If the device returns its existing preferences, only the setup-done keys are
                // overwritten and the rest are kept; SetupLastExit is set only if absent.
                record = this.Device.GetDictValueWithSession("com.apple.PurpleBuddy");
                record["AssistantPresented"] = true;
                record["RestoreChoice"] = true;
                record["SetupDone"] = true;
                record["SetupFinishedAllSteps"] = true;
                if (!record.ContainsKey("SetupLastExit"))
                {
                    record["SetupLastExit"] = DateTime.Now;
                }
                record["SetupState"] = "SetupUsingAssistant";
                record["SetupVersion"] = this.Device.Info.ProductVersion.Major;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }

            // With no device preferences, a full default set is built. This needs the locale data
            // from GetDeviceInfo; a null region name throws here.
            if (record == null)
            {
                record = new NSDictionary();
                record.Add("AppleIDPB10Presented", true);
                record.Add("AssistantPHSOffered", true);
                record.Add("AssistantPresented", true);

                NSDictionary dicCountry = new NSDictionary();
                record.Add("GuessedCountry", dicCountry);
                dicCountry.Add("at", DateTime.Now);
                NSArray countries = new NSArray();
                dicCountry.Add("countries", countries);
                countries.Add(this.TwoLetterRegionName.ToUpper());

                record.Add("Language", this.Language);
                record.Add("Locale", this.Locale);

                record.Add("RestoreChoice", true);
                record.Add("SetupDone", true);
                record.Add("SetupFinishedAllSteps", true);
                record.Add("SetupLastExit", DateTime.Now);
                record.Add("SetupState", "SetupUsingAssistant");
                record.Add("SetupVersion", this.Device.Info.ProductVersion.Major);
                record.Add("TrueTonePresented", true);
                record.Add("WebKitAcceleratedDrawingEnabled", false);

                NSArray arr = new NSArray();
                record.Add("lastPrepareLaunchSentinel", arr);
                arr.Add(DateTime.Now);
                arr.Add(0);
            }

            using (Stream stream = fileInfo.Create())
            {
                record.Save(stream, NSPropertyListFormat.Binary);
            }
        }
    }
}
