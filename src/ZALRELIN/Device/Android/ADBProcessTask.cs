/*
 * Runs the adb executable as a hidden child process for one command and collects its output. The
 * constructor builds the start information and adds a device selector when a serial is given.
 * Execute starts the process either through a parent task or on its own, waits for it, and returns
 * stdout with any error text appended.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// spawn adb process, get its output
    /// </summary>
    public class ADBProcessTask : AsyncProcessTask
    {
        public ADBProcessTask(string deviceSN, string arguments, string adbPath, SyncCompletedHandler completed,  object userState)
            : base(GetStartInfo(deviceSN, arguments,adbPath), ExecuteWait.KeepWait, completed, userState)
        {

        }

        private static ProcessStartInfo GetStartInfo(string deviceSN, string arguments, string adbPath)
        {
            return new ProcessStartInfo(adbPath, CombineArgument(deviceSN, arguments))
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };
        }

        private static string CombineArgument(string deviceSN, string arguments)
        {
            if (!string.IsNullOrEmpty(deviceSN))
            {
                // For serial ABC123 and arguments "shell ls", the command line becomes "-s ABC123
                // shell ls"; a null or empty serial leaves the arguments unchanged.
                return string.Format("-s {0} ", deviceSN) + arguments;
            }
            return arguments;
        }

        public static string Execute(IAsyncTaskExecution parentTask, string cmd, string deviceSn, string adbPath, SyncCompletedHandler completed, object userState)
        {
            ADBProcessTask process = new ADBProcessTask(deviceSn, cmd, adbPath, completed, userState);
            bool result;
            if (parentTask != null)
            {
                result = parentTask.ExecuteTask(process);
            }
            else
            {
                result = process.Start(true);
            }
            if (result)
            {
                IAsyncTaskCompletedEventArgs cpe = process.WaitResult();
                if (cpe != null)
                {
                    string r = cpe.Result as string;
                    // Error text, when present, follows the result on a new line. Null is returned
                    // if the process could not start or no completion result came back.
                    if (!string.IsNullOrEmpty(cpe.ErrorText))
                    {
                        r += Environment.NewLine + cpe.ErrorText;
                    }
                    return r;
                }
            }
            return null;
        }
    }
}
