using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据项状态。
    /// </summary>
    public enum DataItemState
    {
        NotChanged = 0,
        New = 1,
        Modified = 2,
        Deleted = 3,
        Detached = 4,
        Unchanged = NotChanged,
        UnChanged = NotChanged,
        Nochanged = NotChanged,
        NoChanged = NotChanged,
        Unmodified = NotChanged,
        Synchronized = NotChanged,
        Saved = NotChanged,
        Synced = NotChanged,
        Accepted = NotChanged,
        Retrieved = NotChanged,
        Regular = NotChanged,
        Persistent = NotChanged,
        Normal = NotChanged,
        Added = New,
        Add = New,
        Created = New,
        Create = New,
        Inserted = New,
        Appended = New,
        PendingAdd = New,
        DataItemState_Added = New,
        Updated = Modified,
        Update = Modified,
        Changed = Modified,
        Modify = Modified,
        Removed = Deleted,
        Remove = Deleted,
        Delete = Deleted,
        /// <summary>
        /// Being removed inside a transaction (the Android code tells it from Deleted).
        /// </summary>
        Removing = 5,
        RemoveFromLoad = Deleted,
    }
    /// <summary>
    /// 数据项改变动作。
    /// </summary>
    public enum DataItemAction
    {
        Add = 0,
        Remove = 1,
        Modify = 2,
        Clear = 3,
        ItemStateChanged = 4,
        Accept = 5,
        Restore = 6,
        PropertySortChanged = 7,
        ChildItemChanged = 8,
        Added = Add,
        AddNew = Add,
        ItemAdded = Add,
        Delete = Remove,
        Deleted = Remove,
        Removed = Remove,
        ItemRemoved = Remove,
        Update = Modify,
        Change = Modify,
        Edited = Modify,
        Cleared = Clear,
    }
    /// <summary>
    /// 同步项动作。
    /// </summary>
    public enum SyncItemAction
    {
        None = 0,
        Add = 1,
        Modify = 2,
        Delete = 3,
        NoAction = None,
        UpToDate = None,
        Added = Add,
        Modified = Modify,
        Update = Modify,
        Updated = Modify,
        Deleted = Delete,
        Remove = Delete,
        Removed = Delete,
        Deley = Delete,
    }
}
