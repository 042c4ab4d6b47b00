/*
 * Shares one content load per transfer task. The first LoadContent call for a task starts the load
 * and caches it, and later calls for the same task get the same IAsyncTask back. The cache entry
 * is removed by a completion handler chained ahead of the caller's own. The latest progress event
 * is kept so FireLastProgressChanged can replay it to a listener that attaches after the load
 * began. Every access to the dictionary happens under a lock on it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.UI.Transfer
{
    /// <summary>
    /// 迁移数据加载管理器，会合并相同的加载任务
    /// </summary>
    internal static class MobileTransferLoadManager
    {
        class TaskLoader
        {
            public IAsyncTask loadTask;
            /// <summary>
            /// Latest progress event of the load; it stays null until the first ProgressChanged.
            /// </summary>
            public ProgressChangedEventArgs laste;
        }

        static Dictionary<IMobileDeviceTransferTask, TaskLoader> loadTaskDict = new Dictionary<IMobileDeviceTransferTask, TaskLoader>();

        /// <summary>
        /// Only the first caller's completed handler and userState are attached; a caller that
        /// finds an existing entry gets the running task, and its own handler is never added.
        /// </summary>
        public static IAsyncTask LoadContent(IMobileDeviceTransferTask transferTask, SyncLoadKind loadKind, TransferLoadContentMode loadMode, SyncCompletedHandler completed, object userState)
        {
            lock (loadTaskDict)
            {
                TaskLoader loader;
                if (!loadTaskDict.TryGetValue(transferTask, out loader))
                {
					loader = new TaskLoader();
					SyncCompletedHandler handler = (object sender, SyncCompletedEventArgs e) => { RemoveLoadTask(transferTask); };
					ProgressChangedEventHandler changeHandler = (object sender, ProgressChangedEventArgs e) => { loader.laste = e; };
                    // Chaining handler before completed removes the entry before the caller's
                    // handler runs, so a LoadContent call made from inside that handler starts a
                    // fresh load.
                    IAsyncTask loadTask = transferTask.LoadContent(ExpectTaskState.Started,
                        loadKind, loadMode,
                        MobileResLoadWay.None,
                        handler + completed, userState);
                    loader.loadTask = loadTask;

                    loadTask.ProgressChanged -= changeHandler;
                    loadTask.ProgressChanged += changeHandler;

                    loadTaskDict.Add(transferTask, loader);

                    return loadTask;
                }

				return loader.loadTask;
            }
        }

        public static void RemoveLoadTask(IMobileDeviceTransferTask transferTask)
        {
            if(transferTask != null)
            {
                lock (loadTaskDict)
                {
                    loadTaskDict.Remove(transferTask);
                }
            }
        }

        public static void FireLastProgressChanged(IMobileDeviceTransferTask transferTask, ProgressChangedEventHandler progressChangedHandler)
        {
            if (progressChangedHandler != null)
            {
                lock (loadTaskDict)
                {
                    TaskLoader loader;
                    if (loadTaskDict.TryGetValue(transferTask, out loader) && loader.laste != null)
                    {
                        // The stored load task is passed as the sender, as it would be for a live
                        // event.
                        progressChangedHandler(loader.loadTask, loader.laste);
                    }
                }
            }
        }
    }
}
