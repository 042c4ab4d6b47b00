/*
 * Keeps at most one transfer task per source device, and builds a new one from the requested
 * content types when none is pending. GetTransferTask returns the cached task while it is not
 * completed, only updating its destination and options. Otherwise it creates a parent task, adds
 * sub-tasks for the selected content types in a fixed order, and caches the result. Entries are
 * removed either explicitly or when DeviceManager reports the device disposed, through the handler
 * the static constructor registers.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;
using ZALRELIN.Device.Management;

namespace ZALRELIN.UI.Transfer
{
	/// <summary>
	/// 迁移任务管理器，只允许一个迁移任务
	/// </summary>
	internal static class MobileTransferTaskManager
    {
        static Dictionary<IMobileDevice, IMobileDeviceTransferTask> taskDict = new Dictionary<IMobileDevice, IMobileDeviceTransferTask>();

        /// <summary>
        /// Runs once, before the first use of the class, so from then on the disposal of a device
        /// drops that device's cached task.
        /// </summary>
        static MobileTransferTaskManager()
        {
            DeviceManager.DeviceDisposed += new DeviceListChangedEventHandler(OnDeviceDisposed);
        }

        /// <summary>
        /// 获取传输任务
        /// </summary>
        /// <param name="sourceDevice">源设备</param>
        /// <param name="destDevice">目标设备</param>
        /// <param name="needTypes">需要的传输类型</param>
        /// <param name="options">传输选项</param>
        /// <returns>返回传输任务</returns>
        public static IMobileDeviceTransferTask GetTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferContentType needTypes, TransferOptions options)
        {
            IMobileDeviceTransferTask task;

            // A pending task is reused as it is: its sub-tasks stay those built for the earlier
            // needTypes, so a different needTypes has no effect until that task completes or is
            // removed. A null sourceDevice makes TryGetValue throw ArgumentNullException.
            if (taskDict.TryGetValue(sourceDevice, out task) && !task.IsCompleted)
            {
                task.DestDevice = destDevice;
                task.Options = options;
                return task;
            }

            // The parent task is created with Custom, so it builds no sub-task of its own. The
            // content it actually carries is decided by the sub-tasks added below.
            task = new MobileDeviceTransferTask(sourceDevice, destDevice, TransferContentType.Custom, options, null, null);
            // Sub-tasks are appended in the order of the checks below, so that is the order in
            // which the parent holds them.
            IContentTransferTask subTask;
            if(Include(needTypes, TransferContentType.Contact))
            {
                subTask = new ContactsTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.BlockedList))
            {
                subTask = new BlockedListTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.CallLogs))
            {
                subTask = new CalllogsTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Calendar))
            {
                subTask = new CalendarsTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Reminder))
            {
                subTask = new RemindersTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if(Include(needTypes, TransferContentType.Message))
            {
                subTask = new MessagesTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Bookmarks))
            {
                subTask = new BookmarkTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.History))
            {
                subTask = new BrowserHistoryTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Note))
            {
                subTask = new NotesTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.AlarmClock))
            {
                subTask = new AlarmClockTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Wallpaper))
            {
                subTask = new WallpaperSettingTransfer(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            // Ringtone is the one type that adds two sub-tasks: the ringtone files and the sound
            // settings.
            if(Include(needTypes, TransferContentType.Ringtone))
            {
                subTask = new RingtonesTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
                subTask = new SoundSettingTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Recordings))
            {
                subTask = new RecordingsTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Voicemail))
            {
                subTask = new VoicemailTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Photo))
            {
                subTask = new PhotosTransferTask(sourceDevice, destDevice, options, null, null);
                // The photo sub-task has AsyncLoad in DisableLoadWays; no other sub-task here has
                // its DisableLoadWays set.
                subTask.DisableLoadWays = MobileResLoadWays.AsyncLoad;
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Audio))
            {
                subTask = new MusicTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if (Include(needTypes, TransferContentType.Video))
            {
                subTask = new VideosTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            if(Include(needTypes, TransferContentType.App))
            {
                subTask = new AppsTransferTask(sourceDevice, destDevice, options, null, null);
                task.Tasks.Add(subTask);
            }

            // The indexer replaces a completed task left in the dictionary, where Add would throw
            // for an existing key.
            taskDict[sourceDevice] = task;

            return task;
        }

        /// <summary>
        /// True only when every bit of value is set in types. Example: needTypes = Contact | Photo
        /// masked with Contact leaves Contact, so Contact counts as included; a value with any bit
        /// outside needTypes fails the comparison.
        /// </summary>
        private static bool Include(TransferContentType types, TransferContentType value)
        {
            return (types & value) == value;
        }

        /// <summary>
        /// 移除传输任务
        /// </summary>
        public static void RemoveTransferTask(IMobileDevice sourceDevice)
        {
            // Removing a device that has no entry does nothing; the task object itself is only
            // dropped from the dictionary here, not stopped or disposed.
            taskDict.Remove(sourceDevice);
        }

        /// <summary>
        /// Matches DeviceListChangedEventHandler, which passes in the disposed device.
        /// </summary>
        static void OnDeviceDisposed(IMobileDevice device)
        {
            RemoveTransferTask(device);
        }
    }
}
