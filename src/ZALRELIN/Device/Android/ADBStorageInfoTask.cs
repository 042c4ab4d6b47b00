/*
 * Reads the total, used and free space of one device mount point by running df over the ADB
 * transport and parsing its reply into bytes. OnWork handles two reply shapes, a two-line table
 * and a single labelled line. StorageFromStr turns each figure, with or without a unit suffix,
 * into a byte count. The task fails when connecting, reading or parsing fails, or when all three
 * figures come out 0; a failed connection also sets ErrorCode to -1.
 */
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Android;
using ZALRELIN.Resource;

namespace ZALRELIN.Device.Android
{
    class ADBStorageInfoTask : ADBTransportTask
    {
        string diskpart;
        double size;
        double used;
        double free;

        public ADBStorageInfoTask(string deviceSn, string diskpart, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.diskpart = diskpart;
        }

        protected override bool OnWork(object workUserState)
        {
            //step
            OnStepChanged(0.1);

            bool result = false;
            if (transport.Connect(this, false, true))
            {
                if (transport.SendRequest(string.Format("shell:df {0}", ADBTransportTask.ShellPathEscape(diskpart))))
                {
                    //步骤
                    OnStepChanged(0.1);

                    result = transport.ReadAndDump(OnNewOutputLine);

                    //步骤
                    OnStepChanged(0.5);

                    if (result)
                    {
                        result = false;
                        string[] lines = Output.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                        // A header plus one row is read as columns: the row "/data 2.0G 1.2G
                        // 800.0M 4096" gives size 2G, used 1.2G and free 800M.
                        if (lines.Length == 2) //linux /bin/df
                        {
                            string[] entries = lines[1].Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (entries.Length >= 5)
                            {
                                size = StorageFromStr(entries[1], 0);
                                used = StorageFromStr(entries[2], 0);
                                free = StorageFromStr(entries[3], 0);

                                result = size != 0 || used != 0 || free != 0;
                            }
                        }
                        else
                        {
                            // Any other line count is parsed as one labelled line: "/data:
                            // 2048000K total, 1024000K used, 1024000K available (block size 4096)"
                            // splits into ten tokens, with the figures at positions 1, 3 and 5.
                            string[] entries = Output.Split(new char[]{':',',','(',')',' '}, System.StringSplitOptions.RemoveEmptyEntries);
                            if (entries.Length >= 10)
                            {
                                size = StorageFromStr(entries[1], 0);
                                used = StorageFromStr(entries[3], 0);
                                free = StorageFromStr(entries[5], 0);
                                result = size != 0 || used != 0 || free != 0;
                            }
                        }
                    }
                }
                transport.Close();
            }
            else
            {
                ErrorCode = -1;
            }
            return result;
        }

        private double StorageFromStr(string value, long defaultValue)
        {
            // Every branch calls TryParse, which sets val to 0 on failure, so an unreadable figure
            // yields 0 rather than defaultValue.
            double val = defaultValue;
            if (value.EndsWith("M", System.StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(value.Substring(0, value.Length - 1), out val))
                {
                    val *= 1024 * 1024;
                }
            }
            else if (value.EndsWith("K", System.StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(value.Substring(0, value.Length - 1), out val))
                {
                    val *= 1024;
                }
            }
            else if (value.EndsWith("G", System.StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(value.Substring(0, value.Length - 1), out val))
                {
                    // 1024 cubed still fits in int; "1.5G" becomes 1.5 × 1073741824 = 1610612736
                    // bytes.
                    val *= 1024 * 1024 * 1024;
                }
            }
            else if (value.EndsWith("T", System.StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(value.Substring(0, value.Length - 1), out val))
                {
                    // The long cast keeps 1024 to the fourth power, which exceeds the int range,
                    // from wrapping.
                    val *= ((long)1024 * 1024 * 1024 * 1024 );
                }
            }
            else if (double.TryParse(value, out val))
            {
                // A bare number is taken as kilobytes, so "4096" becomes 4194304 bytes.
                val *= 1024;
            }
            return val;
        }

        public double Size
        {
            get { return size; }
        }

        public double Used
        {
            get { return used; }
        }

        public double Free
        {
            get { return free; }
        }
    }
}
