/*
 * Runs fastboot commands for a device as process tasks. The first Execute overload starts a task
 * and returns it, while the other runs it to the end, either through a parent task or directly.
 * The blocking path returns the process's result text with any error text added on a new line.
 * Wait-for-device and status-window tasks are built the same way with fixed arguments.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
	public static class FastbootHelper
    {
        public static IAsyncTask Execute(string cmd, string deviceSn, SyncCompletedHandler completed, object userState)
        {
            AsyncProcessTask task = GetExecuteTask(cmd, deviceSn, completed, userState);
            task.Start();
            return task;
        }

        public static AsyncProcessTask GetExecuteTask(string cmd, string deviceSn, SyncCompletedHandler completed, object userState)
        {
            return new FastbootProcessTask(deviceSN: deviceSn, arguments: cmd, completed: completed, userState: userState);
        }

        public static string Execute(IAsyncTaskExecution parentTask, string cmd, string deviceSn)
        {
            return Execute(parentTask, cmd, deviceSn, null, null);
        }

        public static string Execute(IAsyncTaskExecution parentTask, string cmd, string deviceSn, SyncCompletedHandler completed, object userState)
        {
            FastbootProcessTask task = new FastbootProcessTask(deviceSN: deviceSn, arguments: cmd, completed: completed, userState: userState);

            bool ret;
            if (parentTask != null)
            {
                // Under a parent task the child runs through ExecuteTask; otherwise Run executes
                // it directly.
                ret = parentTask.ExecuteTask(task);
            }
            else
            {
                ret = task.Run();
            }

            if (ret)
            {
                // Output is read only after a successful run; a failed run or a missing result
                // gives null.
                IAsyncTaskCompletedEventArgs taskEventArgs = task.WaitResult();
                if (taskEventArgs != null)
                {
                    // The as cast gives null for a non-string result; appending the error text to
                    // null still yields just the newline and that text.
                    string output = taskEventArgs.Result as string;

                    if (!string.IsNullOrEmpty(taskEventArgs.ErrorText))
                    {
                        output += Environment.NewLine + taskEventArgs.ErrorText;
                    }

                    return output;
                }
            }

            return null;
        }

        public static AsyncProcessTask GetWaitForDevice(IAsyncTaskExecution parentTask, string deviceSN, SyncCompletedHandler completed, object userState)
        {
            return GetExecuteTask("wait-for-device", deviceSN, completed, userState);
        }
        public static AsyncProcessTask GetStatusWindowTask(IAsyncTaskExecution parentTask, string deviceSN, SyncCompletedHandler completed, object userState)
        {
            return GetExecuteTask("status-window", deviceSN, completed, userState);
        }
    }
}
