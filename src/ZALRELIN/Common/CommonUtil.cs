/*
 * Static helpers for the UI: opening web pages, including jump pages picked by JumpType, testing
 * whether a folder can be written, reading enum Description attributes, ordering contacts by full
 * name, and turning a remaining TimeSpan into localized text. Most members pass straight through
 * to FileUtils, PathUtils or LongUtils. OpenUrl(JumpType) first asks the customization client for
 * a configured link and falls back to the base link filled with the product id and a page number.
 */
using System;
using System.Windows.Forms;
using ZALRELIN.Device;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using DORLAVIO.Localization;

namespace ZALRELIN.Common
{
    public enum JumpType { 
        OrderPage,
        NoDataPage,
        AppdataPage,
        RootDevicesPage,
        DownloadDriver

    }

    static class CommonUtil
    {
        /// <summary>
        /// The first placeholder takes the product id, the second the page number chosen in
        /// OpenUrl.
        /// </summary>
        private static readonly string BaseJumpPage = "http://cbs.example/go.php?m=ck&pid={0}&num={1}";
        public static string GetShortVersion()
        {
            Version version = new Version(Application.ProductVersion);
            return version.ToString(3);
        }

        public static void OpenUrl(JumpType jumpType, bool openInNewWindow)
        {
            string key = string.Empty;
            string value = string.Empty;
            // A JumpType value not listed here leaves key and value empty.
            switch(jumpType)
            {
                case JumpType.OrderPage:
                    key = "DrfonewinIoscloneAgentURL";
                    value = "3";
                    break;
                case JumpType.NoDataPage:
                    key = "DontLoadDataPage";
                    value = "49";
                    break;
                case JumpType.AppdataPage:
                    key = "AllowTransferAppdataPage";
                    value = "50";
                    break;
                case JumpType.RootDevicesPage:
                    key = "RootGuidePage";
                    value = "35";
                    break;
                case JumpType.DownloadDriver:
                    key = "DownloadDriverPage";
                    value = "23";
                    break;
            }
            // A link configured for the key takes precedence over the formatted fallback.
            string url = Syromex.CBS.CustomizeClient.StringInfo(key);
            if (string.IsNullOrEmpty(url))
                url = string.Format(BaseJumpPage, Syromex.CBS.CustomizeClient.PID, value);
            FileUtils.OpenUrl(url, openInNewWindow);
        }

        /// <summary>
        /// Open the specified url
        /// </summary>
        /// <param name="url">The specified url</param>
        /// <param name="openInNewWindow">Open in new window flag</param>
        public static bool OpenUrl(string url, bool openInNewWindow = false)
        {
            return FileUtils.OpenUrl(url, openInNewWindow);
        }

        /// <summary>
        /// Open the specified url with Internet Explorer
        /// </summary>
        /// <param name="url">The specified url</param>
        /// <param name="openInNewWindow">Open in new window flag</param>
        public static bool OpenUrlWithIE(string url, bool openInNewWindow)
        {
            return FileUtils.OpenUrlWithIE(url, openInNewWindow);
        }

        /// <summary>
        /// Open the specified url
        /// </summary>
        /// <param name="url">The specified url</param>
        /// <returns></returns>
        public static bool OpenShortUrl(string url)
        {
            // A bare host name gets an http scheme prepended; a null url throws.
            if (!url.Contains("://"))
                url = "http://" + url;

            return OpenUrl(url, false);
        }

        public static bool IsInvalidFileName(string fileName)
        {
            return PathUtils.IsInvalidFileName(fileName);
        }

        /// <summary>
        /// Use to open the location of the sepcified file
        /// </summary>
        /// <param name="filepath">The specified file</param>
        public static void ExplorerFile(string filepath)
        {
            FileUtils.ExplorerFile(filepath);
        }

        /// <summary>
        /// Get the short string of file size
        /// </summary>
        /// <param name="fileSize">The size of file</param>
        /// <returns>The short string of file size</returns>
        internal static string GetFileSizeStr(long fileSize)
        {
            return LongUtils.ToBytesString(fileSize);
        }

        public static bool CheckDirectoryCanWrite(string path)
        {
            bool result = true;
            try
            {
                // A fresh GUID name keeps the probe from clashing with an existing file, and
                // DeleteOnClose removes it. Any failure, including a missing folder or denied
                // access, gives false.
                Guid guid = Guid.NewGuid();
                path = System.IO.Path.Combine(path, guid + ".txt");
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public static string GetDescription(System.Enum value)
        {
            Type type = value.GetType();
            // GetName returns null for an undefined value; that case, and a missing attribute,
            // both give an empty string.
            string name = System.Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Compare two IContact by using the property of FullName.
        /// </summary>
        /// <param name="x">An IContact</param>
        /// <param name="y">Another IContact</param>
        /// <returns></returns>
        public static int IContactCompare(IContact x, IContact y)
        {
            int result = 0;
            // A null contact sorts before a non-null one, and two nulls or the same reference
            // compare equal.
            if (x != null && y != null)
            {
                if (x != y)
                {
                    string fullName1 = x.FullName;
                    string fullName2 = y.FullName;
                    // A culture-sensitive comparison of the names; a null FullName on x throws.
                    result = fullName1.CompareTo(fullName2);
                }
            }
            else if (x != null)
            {
                result = 1;
            }
            else if (y != null)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Provide ToRemainingString for TimeSpan
        /// </summary>
        /// <param name="This">This TimeSpan</param>
        /// <returns>estimated remaining time based on This</returns>
        public static string ToRemainingString(this TimeSpan This)
        {
            string retStr;
            // MaxValue marks an estimate that has not been computed yet.
            if (This == TimeSpan.MaxValue)
            {
                retStr = ML.GetText("RemainingTimeUnknown", "Calculating");
            }
            else if (This.TotalDays > 1)
            {
                // Days are rounded, so 1.6 days shows as 2.
                retStr = string.Format(ML.GetText("RemainingTimeMorethanDays", "more than {0} days"), (int)Math.Round(This.TotalDays));
            }
            else if (This.TotalDays >= 1)
            {
                // Reached only at exactly one day, since anything longer matched the branch above.
                retStr = string.Format(ML.GetText("RemainingTimeMorethanOneDay", "more than {0} days"), (int)Math.Round(This.TotalDays));
            }
            else if (This.TotalHours >= 2)
            {
                // Two hours or more are rounded to whole hours.
                retStr = string.Format(ML.GetText("RemainingTimeMorethanHours", "more than {0} hours"), (int)Math.Round(This.TotalHours));
            }
            else if (This.TotalMinutes > 60)
            {
                // Between 60 and 120 minutes, shown as parts; for example, 95 minutes is 1 hour 35
                // min. Exactly 60 minutes skips this branch and shows as 60 mins.
                retStr = string.Format(ML.GetText("RemainingTimeLessthanOneDay", "{0} hour {1} min"), This.Hours, This.Minutes);
            }
            else if (This.TotalMinutes >= 2)
            {
                retStr = string.Format(ML.GetText("RemainingTimeLessthanOneHour", "{0} mins"), (int)Math.Round(This.TotalMinutes));
            }
            else if (This.TotalSeconds >= 60)
            {
                // One to two minutes are rounded, giving 1 or 2.
                retStr = string.Format(ML.GetText("RemainingTimeOneMin", "{0} min"), (int)Math.Round(This.TotalMinutes));
            }
            else
            {
                // The default text has no placeholder, so the seconds argument only appears if a
                // translation uses it.
                retStr = string.Format(ML.GetText("RemainingTimeLessthanOneMinute", "Less than 1 min"), (int)Math.Round(This.TotalSeconds));
            }
            return retStr;
        }
    }
}
