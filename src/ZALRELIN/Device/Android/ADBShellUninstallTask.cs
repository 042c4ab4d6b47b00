/*
 * Uninstalls an Android package by sending pm uninstall over the ADB transport and interpreting
 * its reply. The reply is lower-cased and first checked for device-offline and device-not-found
 * messages, which set ErrorCode and ErrorText. Otherwise, the first line beginning with success
 * makes the task succeed, and a failure line is mapped onto AndroidAppUninstallErrorCode. Once
 * connected, the finally block closes the transport on every path, including the early returns.
 */
using System;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Resource;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    class ADBShellUninstallTask : ADBTransportTask
    {
        private string packageName;
        private AndroidAppUninstallOptions options;

        public ADBShellUninstallTask(string deviceSn, string packageName, AndroidAppUninstallOptions options, SyncCompletedHandler completed, object userState)
            : base(deviceSn, completed, userState)
        {
            this.packageName = packageName;
            this.options = options;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            if (transport.Connect(this, false, true))
            {
                try
                {
                    //step
                    OnStepChanged(0.1);

                    StringBuilder cmdbuult = new StringBuilder();
                    cmdbuult.Append("shell:pm uninstall");
                    // KeepData adds -k, giving for example "shell:pm uninstall -k <escaped name>".
                    if ((options & AndroidAppUninstallOptions.KeepData) == AndroidAppUninstallOptions.KeepData)
                    {
                        cmdbuult.Append(" -k");
                    }
                    
                    cmdbuult.AppendFormat(" {0}", ADBTransportTask.ShellPathEscape(this.packageName));

                    if (transport.SendRequest(cmdbuult.ToString()))
                    {
                        //step
                        OnStepChanged(0.1);

                        result = transport.ReadAndDump(OnNewOutputLine);

                        //step
                        OnStepChanged(0.8);
                        
                        // The read result is discarded here, so only a success line in the reply
                        // can make the task succeed.
                        result = false;

                        string line = Output.ToLower();

                        if (line != null)
                        {
                            // Every reply is logged at warning level, whatever its content.
                            Loger.WriteLine("ADB uninstall App: " + line, LogLevel.Warning);

                            line = line.ToLower();

                            #region Handle error message

                            if (line.Contains("device offline"))
                            {
                                // These checks run before the line scan, so a reply naming an
                                // offline or missing device fails even if it also contains
                                // success.
                                ErrorCode = (int)AndroidDeviceErrCode.DeviceOffline;
                                ErrorText = "device offline";
                                return false;
                            }
                            else if (line.Contains("device not found"))
                            {
                                ErrorCode = (int)AndroidDeviceErrCode.DeviceNotFound;
                                ErrorText = "device not found";
                                return false;
                            }

                            #endregion
                        }

                        // Lines are split on Environment.NewLine, and scanning stops at the first
                        // success or failure line.
                        string[] lines = line.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string line1 in lines)
                        {
                            if (line1.StartsWith("success", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (line1.StartsWith("failure "))
                            {
                                // The reply is already lower case, so "failure
                                // [delete_failed_internal_error]" gives the ErrorText "delete
                                // failed internal error". The text then loses its brackets, any
                                // uninstall_ prefix and all underscores, becoming
                                // "deletefailedinternalerror".
                                String text = line1.Substring("failure ".Length).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']', '\r' });
                                ErrorText = text.Replace('_', ' ');
                                if (!string.IsNullOrEmpty(text)) //[asec_mount_failed]
                                {
                                    if(text.StartsWith("UNINSTALL_",System.StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        text = text.Substring("UNINSTALL_".Length);
                                    }
                                    text = text.Replace("_", "");
                                }
                                try
                                {
                                    // The name is matched case-insensitively. Any text that names
                                    // no enum member, including an empty one, makes Enum.Parse
                                    // throw and leaves ErrorCode at 0.
                                    AndroidAppUninstallErrorCode errCode = (AndroidAppUninstallErrorCode)Enum.Parse(typeof(AndroidAppUninstallErrorCode), text, true);
                                    this.ErrorCode = (int)errCode;
                                }
                                catch
                                {
                                    this.ErrorCode = 0;
                                }
                                break;
                            }
                        }
                    }

                }
                finally
                {
                    transport.Close();
                }
            }
            return result;
        }
    }
}
