/*
 * Reads an installed package's versionName and versionCode by running dumpsys package over the ADB
 * transport and scanning the captured output. OnWork connects, sends the request, clears earlier
 * output and reads the reply. Only when reading succeeds does it call ParseResponse, which fills
 * the fields exposed by VersionName and VersionCode.
 */
using ZALRELIN.Device.Android;

namespace ZALRELIN.Device.Android
{
    class ADBGetPackageVersionTask : ADBTransportTask
    {
        string packageName;
        string versionName = string.Empty;
        int versionCode;

        public ADBGetPackageVersionTask(string deviceSn, string packageName, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.packageName = packageName;
        }

        protected override bool OnWork(object workUserState)
        {
            // An empty or null package name fails the task before any connection is made.
            if (string.IsNullOrEmpty(packageName))
            {
                return false;
            }

            bool result = false;
            if (transport.Connect(this, true, true))
            {
                OnStepChanged(0.1);

                string cmd = string.Format("shell:dumpsys package {0}", ADBTransportTask.ShellPathEscape(packageName));
                if (transport.SendRequest(cmd))
                {
                    OnStepChanged(0.1);
                    // Clearing first keeps Output limited to this command's reply.
                    transport.ClearOutput();
                    result = transport.ReadAndDump(OnNewOutputLine);
                    OnStepChanged(0.8);
                    if (result)
                    {
                        ParseResponse();
                    }
                }
                transport.Close();
            }
            return result;
        }

        private void ParseResponse()
        {
            string output = Output;
            if (!string.IsNullOrEmpty(output))
            {
                var lines = output.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    string vName = "versionName=";
                    string vCode = "versionCode=";
                    int index = line.IndexOf(vName);
                    // The test is index > 0, not >= 0, so a key at column zero is ignored and only
                    // keys preceded by other text, such as indentation, count.
                    if (index > 0)
                    {
                        string s = line.Substring(index + vName.Length);
                        // The value runs up to the first space: for the line "    versionCode=42
                        // minSdk=21" the text after the key is "42 minSdk=21", which is cut to
                        // "42".
                        int i = s.IndexOf(' ');
                        if (i > 0)
                        {
                            s = s.Substring(0, i);
                        }
                        versionName = s.Trim();
                    }
                    index = line.IndexOf(vCode);
                    if (index > 0)
                    {
                        string s = line.Substring(index + vCode.Length);
                        int i = s.IndexOf(' ');
                        if (i > 0)
                        {
                            s = s.Substring(0, i);
                        }
                        // If parsing fails, TryParse sets versionCode to 0.
                        int.TryParse(s, out versionCode);
                    }
                    // Scanning stops at the first line after which both values are known; a
                    // versionCode of 0 keeps it going.
                    if (!string.IsNullOrEmpty(versionName) && versionCode > 0)
                    {
                        break;
                    }
                }
            }
        }

        public string VersionName
        {
            get { return versionName; }
        }

        public int VersionCode
        {
            get { return versionCode; }
        }
    }
}
