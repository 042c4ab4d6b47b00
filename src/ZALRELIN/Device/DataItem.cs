using System;
using System.Reflection;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据项接口。
    /// </summary>
    public interface IDataItem
    {
        /// <summary>
        /// 获取数据项状态。
        /// </summary>
        DataItemState ItemState { get; }
        /// <summary>
        /// 接受更改。
        /// </summary>
        void AcceptChanges();
        /// <summary>
        /// 拒绝更改。
        /// </summary>
        void RejectChanges();
        /// <summary>
        /// 获取当前记录（调用方按所知的记录类型转换）。
        /// </summary>
        object Record { get; }
        /// <summary>
        /// 获取最后一次接受更改时的记录。
        /// </summary>
        object OriginalRecord { get; }
    }

    /// <summary>
    /// 以对象为键的数据项。
    /// </summary>
    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }

    /// <summary>
    /// 以整数为键的数据项。
    /// </summary>
    public interface IIntIdKeyDataItem
    {
        int Id { get; }
    }

    /// <summary>
    /// 以可写整数为键的数据项。
    /// </summary>
    public interface IRWIntIdKeyDataItem : IIntIdKeyDataItem, IDataItem
    {
        new int Id { get; set; }
    }

    /// <summary>
    /// 带有字符串唯一标识（UID）的数据项。
    /// </summary>
    public interface IStringUIDKeyDataItem
    {
        string UID { get; }
    }

    /// <summary>
    /// 设备上的数据项。
    /// </summary>
    public interface IMobileDataItem : IDataItem
    {
        void BeginEdit();
        void EndEdit();
    }

    /// <summary>
    /// 可从其它对象赋值的设备数据。
    /// </summary>
    public interface IMobileAssignable
    {
        void Assign(object source);
    }

    /// <summary>
    /// 数据项记录基类。
    /// </summary>
    [Serializable]
    public class DataRecord : ICloneable
    {
        /// <summary>
        /// 复制记录（浅复制，派生类可改为深复制）。
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// 数据项改变事件参数。
    /// </summary>
    public class DataItemChangeEventArgs : EventArgs
    {
        private readonly DataItemAction action;
        private readonly IDataItem dataItem;

        public DataItemChangeEventArgs(DataItemAction action, IDataItem dataItem)
        {
            this.action = action;
            this.dataItem = dataItem;
        }

        /// <summary>
        /// 获取改变的动作。
        /// </summary>
        public DataItemAction Action
        {
            get { return this.action; }
        }
        /// <summary>
        /// 获取改变的数据项，清空列表时为空。
        /// </summary>
        public IDataItem DataItem
        {
            get { return this.dataItem; }
        }
        /// <summary>
        /// 获取或设置是否取消（仅在改变前事件中有效）。
        /// </summary>
        public bool Cancel { get; set; }
    }

    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

    /// <summary>
    /// 数据项提交（接受或拒绝更改）事件参数。
    /// </summary>
    public class DataItemCommitEventArgs : EventArgs
    {
        private readonly IDataItem dataItem;
        private readonly DataItemState oldState;
        private readonly bool accepted;

        public DataItemCommitEventArgs(IDataItem dataItem, DataItemState oldState, bool accepted)
        {
            this.dataItem = dataItem;
            this.oldState = oldState;
            this.accepted = accepted;
        }

        public IDataItem DataItem
        {
            get { return this.dataItem; }
        }
        /// <summary>
        /// 获取提交前的状态。
        /// </summary>
        public DataItemState OldState
        {
            get { return this.oldState; }
        }
        /// <summary>
        /// 获取是接受（true）还是拒绝（false）更改。
        /// </summary>
        public bool Accepted
        {
            get { return this.accepted; }
        }
    }

    public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);

    /// <summary>
    /// 数据项在列表中的内部接口，列表通过它维护项的状态。
    /// </summary>
    internal interface IDataItemInternal : IDataItem
    {
        DataItemListInternal OwnerList { get; set; }
        void SetItemState(DataItemState state);
        void Delete();
    }

    public static class IDataItemHelper
    {
        /// <summary>
        /// Deletes a data item known by its interface (as DataItem.Delete does).
        /// </summary>
        public static void Delete(this IDataItem item)
        {
            IDataItemInternal inner = item as IDataItemInternal;
            if (inner == null)
            {
                throw new NotSupportedException(item.GetType().Name + " is not a DataItem.");
            }
            inner.Delete();
        }
    }

    /// <summary>
    /// 以记录保存数据的数据项。新建的数据项为 New；接受更改后为 NotChanged，并保存记录的副本作为原始记录；
    /// 之后记录的字段与原始记录不同时为 Modified；删除后为 Deleted。
    /// </summary>
    /// <typeparam name="T">记录类型。</typeparam>
    public abstract class DataItem<T> : IMobileDataItem, IMobileAssignable, IDataItemInternal
        where T : class, ICloneable, new()
    {
        private T record;
        private T originalRecord;
        private DataItemState state = DataItemState.New;
        private DataItemListInternal ownerList;
        private int editLevel;
        private T editRecord;

        protected DataItem()
        {
            this.record = new T();
        }

        protected DataItem(T record)
        {
            this.record = record ?? new T();
        }

        /// <summary>
        /// 获取或设置当前记录。
        /// </summary>
        public virtual T Record
        {
            get { return this.record; }
            protected internal set
            {
                this.record = value ?? new T();
            }
        }

        /// <summary>
        /// 获取最后一次接受更改时的记录；从未接受过更改时为当前记录。
        /// </summary>
        public T OriginalRecord
        {
            get { return this.originalRecord ?? this.record; }
        }

        /// <summary>
        /// 当前记录（Record 的另一名称）。
        /// </summary>
        public T CurrentRecord
        {
            get { return this.Record; }
        }

        object IDataItem.Record
        {
            get { return this.Record; }
        }

        object IDataItem.OriginalRecord
        {
            get { return this.OriginalRecord; }
        }

        /// <summary>
        /// 获取数据项状态。
        /// </summary>
        public DataItemState ItemState
        {
            get
            {
                if (this.state == DataItemState.NotChanged && this.originalRecord != null
                    && !RecordEquals(this.record, this.originalRecord))
                {
                    return DataItemState.Modified;
                }
                return this.state;
            }
        }

        /// <summary>
        /// Whether the item has a change not yet accepted (added, modified or deleted).
        /// </summary>
        public bool HasChange
        {
            get { return this.ItemState != DataItemState.NotChanged; }
        }

        /// <summary>
        /// 获取是否已删除。
        /// </summary>
        public bool IsDeleted
        {
            get { return this.state == DataItemState.Deleted; }
        }

        /// <summary>
        /// 获取是否为新项。
        /// </summary>
        public bool IsNew
        {
            get { return this.state == DataItemState.New; }
        }

        /// <summary>
        /// 获取此项是否仍然存在（既未删除也未脱离列表）。
        /// </summary>
        public bool ItemExists
        {
            get { return this.state != DataItemState.Deleted && this.state != DataItemState.Detached; }
        }

        DataItemListInternal IDataItemInternal.OwnerList
        {
            get { return this.ownerList; }
            set { this.ownerList = value; }
        }

        void IDataItemInternal.SetItemState(DataItemState state)
        {
            this.state = state;
        }

        /// <summary>
        /// 开始编辑，编辑期间不触发改变通知。
        /// </summary>
        public void BeginEdit()
        {
            if (this.editLevel++ == 0)
            {
                this.editRecord = (T)this.record.Clone();
            }
        }

        /// <summary>
        /// 结束编辑；记录有变化时触发改变通知。
        /// </summary>
        public void EndEdit()
        {
            if (this.editLevel == 0)
            {
                return;
            }
            if (--this.editLevel == 0)
            {
                T before = this.editRecord;
                this.editRecord = null;
                if (!RecordEquals(before, this.record))
                {
                    this.OnItemChanged(DataItemAction.Modify);
                }
            }
        }

        /// <summary>
        /// 取消编辑，恢复到开始编辑时的记录。
        /// </summary>
        public void CancelEdit()
        {
            if (this.editLevel > 0)
            {
                this.editLevel = 0;
                this.record = this.editRecord;
                this.editRecord = null;
            }
        }

        /// <summary>
        /// 标记为已修改。
        /// </summary>
        public void SetModified()
        {
            if (this.state == DataItemState.NotChanged)
            {
                this.state = DataItemState.Modified;
                this.OnItemChanged(DataItemAction.ItemStateChanged);
            }
        }

        /// <summary>
        /// 标记为新增。
        /// </summary>
        public void SetAdded()
        {
            if (this.state != DataItemState.New)
            {
                this.state = DataItemState.New;
                this.OnItemChanged(DataItemAction.ItemStateChanged);
            }
        }

        /// <summary>
        /// 删除此项：在列表中时从列表删除，否则只标记为已删除。
        /// </summary>
        public virtual void Delete()
        {
            if (this.ownerList != null)
            {
                this.ownerList.RemoveItem(this);
            }
            else if (this.state == DataItemState.New)
            {
                this.state = DataItemState.Detached;
            }
            else
            {
                this.state = DataItemState.Deleted;
            }
        }

        /// <summary>
        /// 接受更改：已删除的项离开列表，其它项成为未改变，并以当前记录的副本作为原始记录。
        /// </summary>
        public virtual void AcceptChanges()
        {
            DataItemState oldState = this.ItemState;
            if (this.state == DataItemState.Deleted || this.state == DataItemState.Detached)
            {
                this.state = DataItemState.Detached;
                if (this.ownerList != null)
                {
                    this.ownerList.DetachItem(this);
                }
            }
            else
            {
                this.originalRecord = (T)this.record.Clone();
                this.state = DataItemState.NotChanged;
            }
            this.OnItemCommited(oldState, true);
        }

        /// <summary>
        /// 拒绝更改：新增的项离开列表，已删除的项回到列表，记录恢复为原始记录。
        /// </summary>
        public virtual void RejectChanges()
        {
            this.CancelEdit();
            DataItemState oldState = this.ItemState;
            switch (this.state)
            {
                case DataItemState.New:
                    this.state = DataItemState.Detached;
                    if (this.ownerList != null)
                    {
                        this.ownerList.DetachItem(this);
                    }
                    break;
                case DataItemState.Detached:
                    break;
                default:
                    if (this.state == DataItemState.Deleted && this.ownerList != null)
                    {
                        this.ownerList.RestoreItem(this);
                    }
                    if (this.originalRecord != null)
                    {
                        this.record = (T)this.originalRecord.Clone();
                    }
                    this.state = DataItemState.NotChanged;
                    break;
            }
            this.OnItemCommited(oldState, false);
        }

        /// <summary>
        /// 从同类数据项复制记录。
        /// </summary>
        public virtual void Assign(object source)
        {
            DataItem<T> src = source as DataItem<T>;
            if (src != null && !object.ReferenceEquals(src, this))
            {
                this.record = (T)src.record.Clone();
                this.OnItemChanged(DataItemAction.Modify);
            }
        }

        /// <summary>
        /// 数据项改变时调用，通知所在列表。
        /// </summary>
        protected virtual void OnItemChanged(DataItemAction action)
        {
            if (this.editLevel == 0 && this.ownerList != null)
            {
                this.ownerList.NotifyItemChanged(new DataItemChangeEventArgs(action, this));
            }
        }

        private void OnItemCommited(DataItemState oldState, bool accepted)
        {
            DataItemListInternal list = this.ownerList;
            if (list != null)
            {
                list.NotifyItemCommited(new DataItemCommitEventArgs(this, oldState, accepted));
            }
            if (this.state == DataItemState.Detached)
            {
                this.ownerList = null;
            }
        }

        /// <summary>
        /// 按字段比较两个记录。
        /// </summary>
        internal static bool RecordEquals(object a, object b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null || a.GetType() != b.GetType())
            {
                return false;
            }
            for (Type type = a.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object va = field.GetValue(a);
                    object vb = field.GetValue(b);
                    if (!ValueEquals(va, vb))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool ValueEquals(object va, object vb)
        {
            if (object.Equals(va, vb))
            {
                return true;
            }
            Array aa = va as Array;
            Array ab = vb as Array;
            if (aa == null || ab == null || aa.Length != ab.Length)
            {
                return false;
            }
            for (int i = 0; i < aa.Length; i++)
            {
                if (!object.Equals(aa.GetValue(i), ab.GetValue(i)))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
