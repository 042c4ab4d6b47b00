/*
 * Turns a device product-type string into a display model name and a shorter simple model. The
 * public overload splits the string at its first digit into a product prefix and a comma-separated
 * major,minor pair. It then asks the private lookup table for a model suffix and a format pattern.
 * When the table has no entry, it falls back to a property-list name map, which is copied from an
 * older location or downloaded until one download succeeds, and as a last resort uses the bare
 * prefix. Null, empty or digitless strings come back unchanged with an empty simple model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;
using ZALRELIN.Tasks;
using ZALRELIN.Tasks.Download;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// convert productType to model class
    /// </summary>
    public static class ProductTypeModelConverter
    {
        /// <summary>
        /// Process-wide flag shared by every call. It becomes true only when a download reports
        /// success, so a failed download is tried again on the next lookup that needs the name map.
        /// Once it is true, later lookups read whatever file is already on disk.
        /// </summary>
        private static bool appleiOSNameDownloaded = false;

        /// <summary>
        /// Convenience overload that discards the simple model and otherwise gives the same result
        /// as the three-argument form.
        /// </summary>
        public static string ModelFromProductType(IAsyncTaskExecution task, string productType)
        {
            string simpleModel;
            return ModelFromProductType(task, productType, out simpleModel);
        }

        /// <summary>
        /// convert product type to model name.
        /// </summary>
        ///
        /// <param name="productType">
        /// product type string like "iPhone6,1"
        /// </param>
        ///
        /// <returns>
        /// model name like "iPhone 5s (GSM)"
        /// </returns>
        public static string ModelFromProductType(IAsyncTaskExecution task, string productType, out string simpleModel)
        {
            // The simple model stays empty on every path that returns the input unchanged.
            simpleModel = String.Empty;
            if (!String.IsNullOrEmpty(productType))
            {
                // Scans for the first digit, and everything before it becomes the product prefix.
                // The body returns on the first digit it finds, so later digits never start a
                // second split.
                for (int i = 0; i < productType.Length - 1; i++)
                {
                    if (Char.IsNumber(productType[i]))
                    {
                        string product = productType.Substring(0, i);
                        string model = String.Empty;
                        // Example: "iPhone6,1" finds '6' at index 6, giving product "iPhone" and
                        // parts ["6", "1"].
                        string[] parts = productType.Substring(i).Split(new char[] { ',' });
                        int major = 0;
                        int minor = 0;
                        string productFormat = "{0} {1}";
                        // Without a comma only one part exists, so both numbers stay 0. A failed
                        // parse also leaves 0, which most branches of the table do not list, so
                        // those strings go to the name map.
                        if (parts.Length >= 2)
                        {
                            int.TryParse(parts[0], out major);
                            int.TryParse(parts[1], out minor);
                        }
                        // The table may rewrite productFormat, for example to put the suffix
                        // first. It may also set simpleModel to a shorter suffix than the one it
                        // returns.
                        model = ModelFromProductType(product, major, minor, ref productFormat, ref simpleModel);
                        if (!string.IsNullOrEmpty(model))
                        {
                            // When the table left simpleModel empty, the full suffix doubles as
                            // the simple one. Trace: "iPhone6,1" gives model "5s (GSM)" and
                            // simpleModel "5s", so this returns "iPhone 5s (GSM)" and sets
                            // simpleModel to "iPhone 5s". "iPad3,1" uses the format "{1} {0}" and
                            // returns "New iPad".
                            if (string.IsNullOrEmpty(simpleModel))
                            {
                                simpleModel = string.Format(productFormat, product, model);
                            }
                            else
                            {
                                simpleModel = string.Format(productFormat, product, simpleModel);
                            }
                            return string.Format(productFormat, product, model);
                        }
                        else
                        {
                            // Fallback for combinations the table does not know. Any exception
                            // from preparing, reading or searching the map is logged and
                            // swallowed, so the prefix still comes back.
                            string name = string.Empty;
                            try
                            {
                                string appleiOSNamePath = BaseConfig.Instance.Drivers.AppleiOSNamesPath;
                                // Proceeds only if a name-map file exists at the configured path
                                // after the copy and download step. That file may be an older copy
                                // if the download failed.
                                if (DownloadiOSNameMap(task, appleiOSNamePath))
                                {
                                    NSDictionary dic = NSDictionary.FromFile(BaseConfig.Instance.Drivers.AppleiOSNamesPath, NSPropertyListFormat.Xml);
                                    // Lookups go from most to least specific. For "iPad1,1" the
                                    // keys tried are "iPad/iPad1,1", then "iPad/iPad1", then
                                    // "iPad/iPad", and the first non-empty value wins.
                                    name = dic.TryGetValue(string.Format("{0}/{1}", product, productType), string.Empty);
                                    if (string.IsNullOrEmpty(name))
                                    {
                                        name = dic.TryGetValue(string.Format("{0}/{1}{2}", product, product, major), string.Empty);
                                        if (string.IsNullOrEmpty(name))
                                        {
                                            name = dic.TryGetValue(string.Format("{0}/{1}", product, product), string.Empty);
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Loger.Write(ex);
                            }
                            // On this path simpleModel always equals the returned name, whether it
                            // came from the map or is the bare prefix.
                            if (string.IsNullOrEmpty(name))
                            {
                                name = product;
                            }
                            simpleModel = name;
                            return name;
                        }
                    }
                }
            }
            // Reached for null, for empty, or when the scan finds no digit.
            return productType;
        }

        /// <summary>
        /// Prepares the name-map file and reports whether it exists afterwards. The copy from the
        /// old location runs on every call, and the download runs on each call until one succeeds.
        /// The copy comes first so that the download, which overwrites, can replace it with a
        /// fresher file.
        /// </summary>
        private static bool DownloadiOSNameMap(IAsyncTaskExecution task, string appleiOSNamePath)
        {
            FileInfo oldPlistFile = new FileInfo(BaseConfig.Instance.Drivers.OldAppleiOSNamesPath);
            FileInfo newPlistFile = new FileInfo(appleiOSNamePath);
            if (oldPlistFile.Exists)
            {
                // Copies only when the target is missing or older than the file at the old path.
                // The overwrite flag lets the copy replace an existing target.
                if (!newPlistFile.Exists || oldPlistFile.LastWriteTime > newPlistFile.LastWriteTime)
                {
                    oldPlistFile.CopyTo(appleiOSNamePath, true);
                }
            }
            if (!appleiOSNameDownloaded)
            {
                DownloadFileTask download = new DownloadFileTask(appleiOSNamePath, BaseConfig.Instance.Drivers.AppleiOSNamesUrl, string.Empty, DownloadFileExistBehavior.Overwrite, null);
                // Without a caller-supplied task, a new AsyncTask runs the download.
                if (task == null)
                {
                    task = new AsyncTask();
                }
                appleiOSNameDownloaded = task.ExecuteTask(download, 1.0);
            }
            // Returns true even when the download failed, as long as a file from an earlier run or
            // the old-path copy is present.
            return File.Exists(appleiOSNamePath);
        }

        /// <summary>
        /// Lookup table from prefix and major/minor to a model suffix. It returns empty for any
        /// combination it does not list, which makes the caller fall back to the name map. It may
        /// set productFormat, where {0} is the prefix and {1} the suffix, and it may set
        /// simpleModel, which the caller formats the same way.
        /// </summary>
        private static string ModelFromProductType(string product, int major, int minor, ref string productFormat, ref string simpleModel)
        {
            string name = string.Empty;
            switch (product)
            {
                case "iPhone":
                    {
                        // Unlisted iPhone majors, such as 0 from a string without a comma, leave
                        // the name empty.
                        switch (major)
                        {
                            case 1:
                                {
                                    if (minor == 1)
                                    {
                                        name = "1G";
                                    }
                                    else if (minor == 2)
                                    {
                                        name = "3G";
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    name = "3GS";
                                    break;
                                }
                            case 3:
                                {
                                    if (minor == 1)
                                    {
                                        name = "4";
                                    }
                                    else if (minor == 2)
                                    {
                                        name = "4 Verizon";
                                    }
                                    else if (minor == 3)
                                    {
                                        name = "4 CDMA";
                                    }
                                    else
                                    {
                                        name = "4";
                                    }
                                    // Every iPhone3 variant shares the simple model "4", so
                                    // "iPhone3,3" returns "iPhone 4 CDMA" with simple model
                                    // "iPhone 4".
                                    simpleModel = "4";
                                    break;
                                }
                            case 4:
                                {
                                    name = "4s";
                                    break;
                                }
                            case 5:
                                {
                                    if (minor == 3)
                                    {
                                        name = "5c (GSM)";
                                        simpleModel = "5c";
                                    }
                                    else if (minor == 4)
                                    {
                                        name = "5c";
                                    }
                                    else
                                    {
                                        name = "5";
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    if (minor == 1)
                                    {
                                        name = "5s (GSM)";
                                        simpleModel = "5s";
                                    }
                                    else
                                    {
                                        name = "5s";
                                    }
                                    break;
                                }
                            case 7:
                                {
                                    if (minor == 1)
                                    {
                                        name = "6 Plus";
                                    }
                                    else if (minor == 2)
                                    {
                                        name = "6";
                                    }
                                    else
                                    {
                                        name = "6";
                                    }
                                    break;
                                }
                            case 8:
                                {
                                    if (minor == 1)
                                    {
                                        name = "6s";
                                    }
                                    else if (minor == 2)
                                    {
                                        name = "6s Plus";
                                    }
                                    else if (minor == 3 || minor == 4)
                                    {
                                        // Minors 3 and 4 both return "iPhone SE" but report the
                                        // simple model "iPhone 5s".
                                        name = "SE";
                                        simpleModel = "5s";
                                    }
                                    else
                                    {
                                        name = "6s";
                                    }
                                    break;
                                }
                            case 9:
                                {
                                    if (minor == 1 || minor == 3)
                                    {
                                        name = "7";
                                    }
                                    else if (minor == 2 || minor == 4)
                                    {
                                        name = "7 Plus";
                                    }
                                    else
                                    {
                                        name = "7";
                                    }
                                    break;
                                }
                        }
                    }
                    break;
                case "iPod":
                    {
                        // Every iPod major yields a non-empty name, so iPod strings never reach
                        // the name-map fallback. For example, "iPod5,1" gives "iPod Touch 5G",
                        // while major 7 is special-cased.
                        name = string.Format("Touch {0}G", major);
                        if (major == 7)
                        {
                            name = "Touch 6";
                        }
                    }
                    break;
                case "iPad":
                    {
                        switch (major)
                        {
                            case 1:
                                {
                                    // Left empty on purpose so that iPad1 strings are resolved
                                    // from the name map.
                                    name = string.Empty;
                                    break;
                                }
                            case 2:
                                {
                                    if (minor == 1)
                                    {
                                        name = "2 (WiFi)";
                                        simpleModel = "2";
                                    }
                                    else if (minor == 2)
                                    {
                                        name = "2 (GSM)";
                                        simpleModel = "2";
                                    }
                                    else if (minor == 3)
                                    {
                                        name = "2 (CDMA)";
                                        simpleModel = "2";
                                    }
                                    else if (minor == 5)
                                    {
                                        name = "mini";
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    if (minor == 4)
                                    {
                                        name = "4";
                                    }
                                    else
                                    {
                                        // Swaps the order so the suffix leads: "iPad3,1" becomes
                                        // "New iPad".
                                        productFormat = "{1} {0}";
                                        name = "New";
                                    }
                                    break;
                                }
                            case 4:
                                {
                                    if (minor == 1)
                                    {
                                        productFormat = "{0} {1}";
                                        name = "Air";
                                    }
                                    else if (minor == 4)
                                    {
                                        productFormat = "{0} {1}";
                                        name = "mini 2";
                                        simpleModel = "mini 2";
                                    }
                                    else if (minor == 8)
                                    {
                                        productFormat = "{0} {1}";
                                        name = "mini 3";
                                        simpleModel = "mini 3";
                                    }
                                    else
                                    {
                                        productFormat = "{0} {1}";
                                        name = "Air";
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    if (minor == 1 || minor == 2)
                                    {
                                        productFormat = "{0} {1}";
                                        name = "mini 4";
                                        simpleModel = "mini 4";
                                    }
                                    else if (minor == 3 || minor == 4)
                                    {
                                        productFormat = "{0} {1}";
                                        name = "Air 2";
                                        simpleModel = "Air 2";
                                    }
                                    else
                                    {
                                        productFormat = "{0} {1}";
                                        name = "Air 2";
                                        simpleModel = "Air 2";
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    // Other iPad6 minors leave the name empty and go to the name
                                    // map.
                                    if (minor == 3 || minor == 4 || minor == 7 || minor == 8)
                                    {
                                        name = "Pro";
                                    }
                                    break;
                                }
                        }
                    }
                    break;
                case "AppleTV":
                    {
                        product = "Apple TV";
                        switch (major)
                        {
                            case 1:
                                {
                                    // As with iPad1, the empty name sends AppleTV1 strings to the
                                    // name map. Majors not listed here do the same.
                                    name = string.Empty;
                                    break;
                                }
                            case 2:
                                {
                                    name = "2G";
                                    break;
                                }
                            case 3:
                                {
                                    name = "3G";
                                    break;
                                }
                            case 5:
                                {
                                    name = "4G";
                                    break;
                                }
                        }
                    }
                    break;
                case "Watch":
                    {
                        product = "Apple Watch";
                        switch (major)
                        {
                            case 1:
                                {
                                    // Watch minors other than those listed leave the name empty
                                    // and fall back to the name map.
                                    switch (minor)
                                    {
                                        case 1:
                                            name = "38mm";
                                            break;
                                        case 2:
                                            name = "42mm";
                                            break;
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    switch (minor)
                                    {
                                        case 3:
                                            name = "Series 1 38mm";
                                            break;
                                        case 4:
                                            name = "Series 1 42mm";
                                            break;
                                        case 6:
                                            name = "Series 2 38mm";
                                            break;
                                        case 7:
                                            name = "Series 2 42mm";
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    break;
            }
            return name;
        }
    }
}
