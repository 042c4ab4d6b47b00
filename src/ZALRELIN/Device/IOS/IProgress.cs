/*
 * Declares progress reporting. ITaskProgresser carries a percentage, and IProgress adds
 * completion, a user-abort flag, error fields read under SyncRoot and a SyncResult, so one object
 * can travel through dialogs.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    // 进度控制类

    interface ITaskProgresser
    {
        void OnProgress(int percent);
        int ProgressPercentage { get; }
    }

    /// <summary>
    /// 进度管理器，在各种对话框中传递
    /// </summary>
    interface IProgress : ITaskProgresser
    {
        void FireComplete();

        bool UserAbort { get; }

        /// <summary>
        /// 给外界的锁,错误信息的访问需要同步
        /// </summary>
        object SyncRoot { get; }
        /// <summary>
        /// 要求存在错误时lock住访问
        /// </summary>
        String ErrorText { get;  set; }
        /// <summary>
        /// 要求存在错误时lock住访问
        /// </summary>
        int ErrorCode { get;  set; }

        SyncResult SyncResult { get; set; }
    }
}
