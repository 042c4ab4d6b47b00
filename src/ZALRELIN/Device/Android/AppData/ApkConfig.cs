/*
 * Serializable data classes that describe, for one Android package and version, which device paths
 * hold its app data and on which storage medium each path lives. ApkConfig holds the package name,
 * a version string and a list of ApkDataPath entries. The XML attributes map these to ApkPackName,
 * Version and a Paths element that holds Path items, each with DevicePath and Kind children. Both
 * classes keep a parameterless constructor, which XML deserialization needs so it can create an
 * instance before filling its properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.AppData
{
    #region ApkConfig
    /// <summary>
    /// 应用程序提取配置
    /// </summary>
    [Serializable]
    class ApkConfig
    {
        private string apkPackName;
        /// <summary>
        /// 应用程序包名
        /// </summary>
        [XmlElement("ApkPackName")]
        public string ApkPackName
        {
            get { return apkPackName; }
            set { apkPackName = value; }
        }
        /// <summary>
        /// May be empty; ApkConfigs.Search then treats the entry as matching any version of the
        /// package.
        /// </summary>
        private string version;
        /// <summary>
        /// 应用程序版本
        /// </summary>
       [XmlElement("Version")]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The parameterless constructor creates it, so it starts as an empty list rather than
        /// null; only the setter can replace it.
        /// </summary>
        private List<ApkDataPath> appDataPathList;
        /// <summary>
        /// 设备应用程序数据路径和存储介质类型
        /// </summary>
        [XmlArray("Paths")]
        [XmlArrayItem("Path")]
        public List<ApkDataPath> AppDataPathList
        {
            get { return appDataPathList; }
            set { appDataPathList = value; }
        }

        public ApkConfig()
        {
            this.appDataPathList = new List<ApkDataPath>();
        }

        /// <param name="packageName"></param>
        /// <param name="version"></param>
        public ApkConfig(string packageName, string version)
            : this()
        {
            // The : this() chain runs first, so the path list already exists when these two fields
            // are set.
            this.apkPackName = packageName;
            this.version = version;
        }
    }
    #endregion


    #region ApkDataPath
    /// <summary>
    /// 设备应用程序数据路径和存储介质类型
    /// </summary>
    [Serializable]
    class ApkDataPath
    {
        private string path;
        /// <summary>
        /// 设备应用程序数据路径
        /// </summary>
        [XmlElement("DevicePath")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Storage medium that the path belongs to, serialized as the Kind element.
        /// </summary>
        private ZALRELIN.Device.StoreMedium storeKind;
        /// <summary>
        /// 设备存储类型
        /// </summary>
        [XmlElement("Kind")]
        public ZALRELIN.Device.StoreMedium Kind
        {
            get { return storeKind; }
            set { storeKind = value; }
        }

        /// <summary>
        /// 设备应用程序数据路径和存储介质类型
        /// </summary>
        public ApkDataPath()
        {
        }

        /// <summary>
        /// 设备应用程序数据路径和存储介质类型
        /// </summary>
        /// <param name="path"></param>
        /// <param name="kind"></param>
        public ApkDataPath(string path, ZALRELIN.Device.StoreMedium kind)
        {
            this.path = path;
            this.storeKind = kind;
        }
    }
    #endregion
}
