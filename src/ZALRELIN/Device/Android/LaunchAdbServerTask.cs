/*
 * Runs adb with the start-server argument as a process task, and adds each instance to one static
 * SingleAsyncTaskScheduler when it is constructed.
 */
namespace ZALRELIN.Device.Android
{
    class LaunchAdbServerTask : ADBProcessTask
    {
        static readonly IAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

        public LaunchAdbServerTask(string adbPath, SyncCompletedHandler completed, object userState)
            : base(null, "start-server", adbPath, completed, userState)
        {
            scheduler.Add(this);
        }
    }
}
