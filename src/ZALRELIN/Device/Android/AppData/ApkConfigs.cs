/*
 * Loads the app-data extraction table from the XML file at
 * BaseConfig.Instance.Backup.ApksInfoConfigPath and answers lookups against it through one shared
 * instance returned by GetInstance. Load first calls TryUpdateConfig, which downloads the file
 * when it is missing or when the remote version string parses as greater than the local one. Load
 * then parses the file into textVersion and marks it loaded. Every lookup calls Load itself, so
 * the first Contains or Search may touch the network, and later calls reuse the parsed data.
 * Package names match case-insensitively; versions match exactly, or a shorter configured version
 * acts as a prefix.
 */
using System;
using ZALRELIN.Configuration;
using System.Xml.Serialization;
using ZALRELIN.Serialization;
using System.Xml;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Tasks.Download;
using System.Diagnostics;

namespace ZALRELIN.Device.Android.AppData
{
    #region ApkConfigs
    /// <summary>
    /// 从文件加载app应用数据提取配置信息类
    /// </summary>
    class ApkConfigs
    {
        /// <summary>
        /// GetInstance creates it on first use, and every caller shares it from then on.
        /// </summary>
        static ApkConfigs instance = null;
        /// <summary>
        /// Set only after a successful parse; while it is false, each Load retries both the update
        /// and the parse.
        /// </summary>
        bool loaded = false;

        /// <summary>
        /// Starts with an empty ApkList, so lookups made before any parse find nothing.
        /// TryUpdateConfig also assigns it from the local file, so after a failed remote download
        /// the local entries are still searched even though loaded stays false.
        /// </summary>
        TextVersion textVersion = new TextVersion();
 

        ApkConfigs()
        {
        }

        public static ApkConfigs GetInstance()
        {
            if (null == instance)
            {
                instance = new ApkConfigs();
            }

            return instance;
        }

        /// <summary>
        /// 加载本地应用导出信息配置文件
        /// </summary>
        /// <returns></returns>
        public bool Load() 
        {
            if (!loaded)
            {
                // A false result (a failed download or an exception while checking versions) skips
                // the parse, and loaded keeps its false value.
                if (TryUpdateConfig())
                {
                    try
                    {
                        SimpleXmlSerializer serializer = new SimpleXmlSerializer();

                        XmlDocument doc = new XmlDocument();
                        // With no resolver, the document does not fetch external DTDs or entities
                        // that the file refers to.
                        doc.XmlResolver = null;
                        doc.Load(BaseConfig.Instance.Backup.ApksInfoConfigPath);

                        textVersion = (TextVersion)serializer.Deserialize(doc.DocumentElement, typeof(TextVersion));

                        loaded = true;
                    }
                    catch (Exception e)
                    {
                        // Parse errors go only to the console; loaded is false, so the next call
                        // starts over with the update check.
                        Console.WriteLine(e.Message);

                        loaded = false;
                    }
                }
            }

            return loaded;
        }

        /// <summary>
        /// 应用程序配置中是否包含包名
        /// </summary>
        /// <param name="packetName"></param>
        /// <returns></returns>
        public bool Contains(string packetName)
        {
            Load();
            foreach (ApkConfig apk in textVersion.ApkList)
            {
                // Ordinal comparison that ignores case, so "Com.Sample.App" matches an entry
                // stored as "com.sample.app".
                if (string.Equals(apk.ApkPackName, packetName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 从应用获取配置中搜索应用配置信息
        /// </summary>
        /// <param name="packetName"></param>
        /// <returns></returns>
        public ApkConfig Search(string packetName)
        {
            int idx = 0;
            return Search(packetName, out idx);
        }

        /// <summary>
        /// idx ends as the zero-based position of the first matching entry in ApkList, or -1 when
        /// no entry has the package name.
        /// </summary>
        public ApkConfig Search(string packetName, out int idx)
        {
            Load();
            idx = 0;
            foreach (ApkConfig apk in textVersion.ApkList)
            {
                if (string.Equals(apk.ApkPackName, packetName, StringComparison.OrdinalIgnoreCase))
                {
                    return apk;
                }

                idx++;
            }

            idx = -1;
            return null;
        }

        /// <summary>
        /// 从创建的导出列表中搜索
        /// </summary>
        /// <param name="packetName"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public ApkConfig Search(string packetName, string version)
        {
            // Picks one entry among those with the package name. An exact four-part version match
            // wins at once. Otherwise a configured version that is a prefix of the device version
            // is kept. A later prefix match replaces it unless the new version is itself a prefix
            // of the kept one, so the most specific prefix wins. Entries without a version act
            // only as fallbacks.
            Load();
            ApkConfig item = null;
            foreach (ApkConfig apk in textVersion.ApkList)
            {
                if (string.Equals(apk.ApkPackName, packetName, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(apk.Version))
                    {
                        // An entry without a version becomes the result, but the loop keeps
                        // looking, and any later matching entry replaces it.
                        item = apk;
                    }
                    else
                    {
                        Version version1;
                        Version version2;

                        try
                        {
                            version1 = new Version(apk.Version);
                            // System.Version needs two to four numeric parts. A one-part string
                            // such as "7" throws ArgumentException, text such as "7.0-beta" throws
                            // FormatException, and a null version throws ArgumentNullException,
                            // which the ArgumentException handler below also catches.
                            version2 = new Version(version);
                        }
                        catch (FormatException e)
                        {
                            Trace.WriteLine(string.Format("Search Appdata Exception:{0}, package name :{1} Version:{2}", e, packetName, version));
                            // When either string is not a valid Version, only exact,
                            // case-sensitive text equality counts as a match.
                            if (string.Equals(apk.Version, version))
                            {
                                item = apk;
                                break;
                            }

                            continue;
                        }
                        catch (ArgumentException e)
                        {
                            Trace.WriteLine(string.Format("Search Appdata Exception:{0}, package name :{1} Version:{2}", e, packetName, version));
                            if (string.Equals(apk.Version, version))
                            {
                                item = apk;
                                break;
                            }

                            continue;
                        }

                        // Parts missing from the string are -1, so "2.1" equals "2.1", but "2.1"
                        // does not equal "2.1.0" (Build -1 against 0).
                        if (version1.Major == version2.Major && version1.Minor == version2.Minor && version1.Build == version2.Build && version1.Revision == version2.Revision)
                        {
                            item = apk;
                            break;
                        }

                        if (Contains(version1, version2))
                        {
                            if (null == item)
                            {
                                item = apk;
                            }
                            else if(!string.IsNullOrEmpty(item.Version))
                            {
                                if (!Contains(version1, new Version(item.Version)))
                                {
                                    item = apk;
                                }
                            }
                            else
                            {
                                item = apk;
                            }
                        }
                    }                    
                }
            }

            return item;
        }

        /// <summary>
        /// 检查是否包含
        /// </summary>
        /// <param name="version"></param>
        /// <param name="destVersion"></param>
        /// <returns></returns>
        bool Contains(Version version, Version destVersion)
        {
            Load();
            if (version.Major == destVersion.Major)
            {
                if (version.Minor == destVersion.Minor)
                {
                    if (version.Build == destVersion.Build)
                    {
                        if (version.Revision == destVersion.Revision)
                        {
                            return true;
                        }
                        else if (version.Revision == -1)
                        {
                            return true;
                        }
                    }
                    else if (version.Build == -1 && version.Revision == -1)
                    {
                        return true;
                    }
                }
                else if (version.Minor == -1 && version.Build == -1 && version.Revision == -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 读取版本
        /// </summary>
        public string Version
        {
            // Reads the parsed value without calling Load, so it is null until some call has
            // parsed a file.
            get { return textVersion.Version; }
        }

        /// <summary>
        /// 尝试更新配置文件
        /// </summary>
        bool TryUpdateConfig()
        {
            // An existing local file is parsed first so that its Version can be compared with the
            // remote one; without a file, the else branch downloads it directly.
            if (File.Exists(BaseConfig.Instance.Backup.ApksInfoConfigPath))
            {
                try
                {
                    SimpleXmlSerializer serializer = new SimpleXmlSerializer();

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(BaseConfig.Instance.Backup.ApksInfoConfigPath);

                    textVersion = (TextVersion)serializer.Deserialize(doc.DocumentElement, typeof(TextVersion));
                    string v = textVersion.Version;

                    string localVersion = v;

                    // The remote version text is fetched with a 10 * 1000 timeout argument; an
                    // empty reply skips the comparison and keeps the local file.
                    string version = HttpHelper.Instance.Get(BaseConfig.Instance.Backup.ApksInfoVersionURL, 10 * 1000);
                    if (!string.IsNullOrEmpty(version))
                    {
                        // A local or remote version that System.Version cannot parse throws here;
                        // the catch logs it, and the method returns false.
                        Version v1 = new Version(localVersion);
                        Version v2 = new Version(version);
                        // Only a strictly newer remote version triggers the download, and the
                        // download's success becomes the result; an equal or older version keeps
                        // the local file.
                        if (v2 > v1)
                        {
                            Trace.WriteLine(string.Format("Download Xmlconfig Ok, Version={0}", version));

                            return DownloadRemote(BaseConfig.Instance.Backup.ApksInfoConfigPath);
                        }
                    }

                    // Reached when the remote version is empty, equal or older.
                    return true;
                }
                catch (Exception e)
                {
                    Loger.Write(e);
                    return false;
                }
            }
            else
            {
                return DownloadRemote(BaseConfig.Instance.Backup.ApksInfoConfigPath);
            }
        }

        /// <summary>
        /// 下载远端配置文件
        /// </summary>
        /// <param name="destPath"></param>
        /// <returns></returns>
        bool DownloadRemote(string destPath) 
        {
            bool result = false;

            string remoteConfigPath = BaseConfig.Instance.Backup.ApksInfoURL ;
            try
            {
                // Overwrites any existing file at destPath with the content of ApksInfoURL; the
                // result of Start(true) is returned as is, and any exception counts as a failure.
                DownloadFileTask task = new DownloadFileTask(destPath, remoteConfigPath, string.Empty, DownloadFileExistBehavior.overwrite);
                result = task.Start(true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                result = false;
            }
            return result;
        }

        #region 顶层版本节点
        /// <summary>
        /// Root element of the config file: a Version string compared against the remote version,
        /// and an ApkList element that holds Apk entries.
        /// </summary>
        [Serializable]
        public class TextVersion
        {
            /// <summary>
            /// 应用数据库版本
            /// </summary>
            [XmlElement("Version")]
            public string Version;

            /// <summary>
            /// 应用包配置列表
            /// </summary>
            [XmlArray("ApkList")]
            [XmlArrayItem("Apk")]
            public ApkConfig[] ApkList;

            public TextVersion()
                : base()
            {
                // An empty array rather than null, so the lookup loops can iterate before anything
                // is deserialized.
                this.ApkList = new ApkConfig[] { };
            }

            public TextVersion(ApkConfig[] apkList)
                : this()
            {
                this.ApkList = apkList;
            }
        }
        #endregion
    }
    #endregion
}
