/*
 * Represents the version of a daemon APK, read either from an APK file or from a version URL. The
 * factory methods only record the source; Load reads it lazily and caches a successful result, and
 * the Exists, Version, VersionName and VersionCode properties all trigger that load. CompareTo
 * prefers version codes and falls back to version names.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// Android Daemon Version Info Class
	/// </summary>
	internal class DaemonVersionInfo
	{
		public static DaemonVersionInfo FromFile(string filePath)
		{
			DaemonVersionInfo info = new DaemonVersionInfo();
			info.path = filePath;

			return info;
		}

		public static DaemonVersionInfo FromWeb(string versionUrl)
		{
			DaemonVersionInfo info = new DaemonVersionInfo();
			info.versionUrl = versionUrl;

			return info;
		}

		#region methods

		private DaemonVersionInfo()
		{
			// Until a load succeeds the version is the default Version() and the code is 0, so an
			// unloaded or missing file compares as the lowest version.
			versionUrl = String.Empty;
			path = String.Empty;
			version = new Version();
		}

		/// <summary>
		/// version 3.1.0 add version code
		/// </summary>
		/// <param name="path"></param>
		/// <returns>bool value represend load version is Successful or not.</returns>
		private bool LoadFromFile(string path)
		{
			bool result = false;
			try
			{
				if (!String.IsNullOrEmpty(path))
				{					
					// exists is set as a side effect, so Exists reports false for a missing file
					// even though the load itself failed.
					if (exists = File.Exists(path))
					{                        
						using (ApkDecoder apkDecoder = new ApkDecoder(path))
						{	
							if (apkDecoder.DecodePackage())
							{
								// Version(string) throws on a name that is not dotted numeric; the
								// catch below logs it and the load reports failure while exists
								// stays true.
								version = new Version(apkDecoder.VersionName);
                                versionCode = apkDecoder.VersionCode;
                                result = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Loger.Write(String.Format("Load Daemon \"{0}\" Error:", path), e);
			}
			return result;
		}

		public bool Load()
		{
			// A failed load is retried on the next call because loaded stays false; a file path
			// takes precedence over a URL.
			if (!loaded)
			{
				if (!String.IsNullOrEmpty(path))
				{
					loaded = LoadFromFile(path);
				}
				else if (!String.IsNullOrEmpty(versionUrl))
				{
					loaded = LoadFromWeb(versionUrl);
				}
			}
			return loaded;
		}

        private string GetJsonValue(string json, string key)
        {
            // Strips braces and quotes, lower-cases everything and splits on commas then colons,
            // so it reads only a flat object whose values contain no colon or comma and no spaces
            // around the key; e.g. {"MGCversion":"3.1.0"} yields 3.1.0.
            json = json.Replace("{", "").Replace("}", "").Replace("\"", "").Replace("'", "");
            json = json.ToLower();
            string[] strs = json.Split(',');
            string result = string.Empty;
            foreach (string str in strs)
            {
                string[] arrStr = str.Split(':');
                if (arrStr.Length == 2 && arrStr[0].Equals(key.ToLower()))
                {
                    result = arrStr[1];
                    break;
                }
            }
            return result;
        }
		private bool LoadFromWeb(string versionUrl)
		{
			bool result = false;
            string text = string.Empty;
			try
			{
				text = HttpHelper.Instance.Get(versionUrl, 10000);

                string strVersion;
                // A response with no colon is taken as a bare version string; otherwise the
                // MGCversion field is read.
                if (text.IndexOf(":") < 0)
                {
                    strVersion = text;
                }
                else
                {
                    strVersion = GetJsonValue(text, "MGCversion");
                }
                if(!String.IsNullOrEmpty(strVersion))
				{
                    version = new Version(strVersion);
                    // Web versions carry no code, so CompareTo against them always falls back to
                    // the version name.
                    versionCode = 0;
					result = true;
				}
			}
			catch (Exception e)
			{
                Loger.Write(String.Format("Load Daemon error: {0}",text), e);
			}
			return result;
		}

        /// <summary>
        /// Sets the values without touching loaded, so a later property read still runs Load from
        /// the path or URL and can overwrite them.
        /// </summary>
        public void Load(string versionName, int versionCode)
        {
            try
            {
                this.version = new Version(versionName);
                this.versionCode = versionCode;
            }
            catch(Exception err)
            {
                Loger.Write(String.Format("Load Daemon error: {0}",versionName), err);
            }
        }

		public void Assign(DaemonVersionInfo source)
		{
            // Copies the load state along with the values, so the target will not reload from its
            // own path afterwards if the source was loaded.
            this.exists = source.exists;
            this.loaded = source.loaded;
			this.version = source.version;
			this.versionCode = source.versionCode;
		}

		#endregion

		#region properties

		public bool Exists
		{
			get
			{
				Load();
				return exists;
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
		}

		public Version Version
		{
			get
			{
				Load();
				return version;
			}
		}

		public int CompareTo(DaemonVersionInfo other)
		{
             Load();//load 
             other.Load();
             // Codes are used only when both sides have one above zero; e.g. a file with code 310
             // against a web version with code 0 compares version names instead.
             if(versionCode > 0 && other.versionCode > 0)
             {
                return versionCode.CompareTo(other.versionCode);
             }
            return version.CompareTo(other.version);
		}

        public string VersionName
        {
            get { Load(); return version.ToString(); }
        }

        public int VersionCode
        {
            get { Load(); return versionCode; }
        }

		#endregion

		#region members

		private string versionUrl;
		private string path;
		private bool exists;
		private bool loaded;
		private Version version;
        private int versionCode;
		#endregion
	}
}
