/*
 * Installs an APK by running the adb executable directly with install -r and checking its standard
 * output for the word Success; ADBInstallTask uses it as its last fallback. The constructor
 * already copies the package to a temporary .apk file, so that copy exists before the task is
 * started.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Resource;

namespace ZALRELIN.Device.Android
{
    class ADBRawInstallTask : AsyncTask
    {
        private string apkPath;
        private string deviceSn;

        private string adbPath;

        public ADBRawInstallTask(IFileProvider source, string deviceSn)
        {
            this.deviceSn = deviceSn;
            adbPath = BaseConfig.Instance.Drivers.ADBPath;
            FileInfo fi = new FileInfo(adbPath);
            // When the configured adb path does not exist, only its file name is kept, leaving the
            // system to locate the executable by name.
            if (!fi.Exists)
            {
                adbPath = fi.Name; // only adb.exe
            }
            apkPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("B") + ".apk");
            source.CopyTo(new FileConsumer(apkPath));
        }

        protected override bool OnWork(object workUserState)
        {
            // Serial and path are quoted so that spaces in the temporary path do not split the
            // argument.
            string args = "-s \"" + deviceSn + "\" install -r \"" + apkPath + "\"";

            string responseBack = RunExec(adbPath, args);
            // The match is case-insensitive and may occur anywhere in the output.
            if (responseBack.IndexOf("Success", StringComparison.OrdinalIgnoreCase) >= 0)
            {

                return true;
            }
            return false;
        }

        private static string RunExec(string exec, string args)
        {
            using(Process proc=new Process())
            {
                proc.StartInfo.FileName = exec;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.Arguments = args;
                proc.Start();
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                proc.Close();
                return output;
            }
        }


    }
}
