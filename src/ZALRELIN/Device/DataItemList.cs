using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据项列表接口。
    /// </summary>
    public interface IDataItemList : IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// 获取列表内容的版本，列表或其中的项改变时增加。
        /// </summary>
        int SyncVersion { get; }
        void AcceptChanges();
        void RejectChanges();
    }

    /// <summary>
    /// 数据项列表的非泛型基类，数据项通过它通知所在列表。
    /// </summary>
    public abstract class DataItemListInternal : IDataItemList
    {
        private int syncVersion;

        /// <summary>
        /// 数据项改变前事件。
        /// </summary>
        public event DataItemChangeEventHandler ItemChanging;
        /// <summary>
        /// 数据项改变后事件。
        /// </summary>
        public event DataItemChangeEventHandler ItemChanged;
        /// <summary>
        /// 数据项接受或拒绝更改后事件。
        /// </summary>
        public event DataItemCommitEventHandler ItemCommited;

        public abstract int Count { get; }

        /// <summary>
        /// 获取列表内容的版本。
        /// </summary>
        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        /// <summary>
        /// 获取列表内容的版本。
        /// </summary>
        public int Version
        {
            get { return this.syncVersion; }
        }

        /// <summary>
        /// 增加版本号。
        /// </summary>
        public void IncVersion()
        {
            System.Threading.Interlocked.Increment(ref this.syncVersion);
        }

        public abstract void AcceptChanges();
        public abstract void RejectChanges();
        public abstract IEnumerator GetEnumeratorCore();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumeratorCore();
        }

        internal abstract void RemoveItem(IDataItem item);
        internal abstract void DetachItem(IDataItem item);
        internal abstract void RestoreItem(IDataItem item);

        internal void NotifyItemChanged(DataItemChangeEventArgs e)
        {
            this.IncVersion();
            this.OnItemChanged(e);
        }

        internal void NotifyItemCommited(DataItemCommitEventArgs e)
        {
            this.OnItemCommited(e);
        }

        /// <summary>
        /// 触发数据项改变前事件，返回是否允许改变。
        /// </summary>
        protected bool RaiseItemChanging(DataItemAction action, IDataItem item)
        {
            DataItemChangeEventArgs e = new DataItemChangeEventArgs(action, item);
            this.OnItemChanging(e);
            return !e.Cancel;
        }

        protected virtual void OnItemChanging(DataItemChangeEventArgs e)
        {
            DataItemChangeEventHandler handler = this.ItemChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
            DataItemChangeEventHandler handler = this.ItemChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnItemCommited(DataItemCommitEventArgs e)
        {
            this.IncVersion();
            DataItemCommitEventHandler handler = this.ItemCommited;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// 数据项列表。Add 加入的项为新增；Remove 新增的项直接离开列表，其它项标记为已删除并移入已删除集合
    /// （不再枚举，但由 GetChanges 返回），直到接受或拒绝更改。ListAdd/ListRemove/ListClear 只改变列表内容，不改变项的状态。
    /// </summary>
    /// <typeparam name="T">保存的项类型。</typeparam>
    /// <typeparam name="TI">对外的项接口类型。</typeparam>
    public abstract class DataItemList<T, TI> : DataItemListInternal, IList<TI>, ICollection
        where T : class, TI
    {
        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (TI item in (IEnumerable<TI>)this)
            {
                array.SetValue(item, index++);
            }
        }

        private readonly List<T> items = new List<T>();
        private readonly List<T> deletedItems = new List<T>();
        private readonly object syncRoot = new object();

        protected DataItemList()
        {
        }

        /// <summary>
        /// 获取同步对象。
        /// </summary>
        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        /// <summary>
        /// 在 SyncRoot 下读取项数，持 SyncRoot 替换列表内容（如加载的一页）时等其完成。
        /// </summary>
        public override int Count
        {
            get { lock (this.syncRoot) { return this.items.Count; } }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// 获取是否有未提交的更改。
        /// </summary>
        public bool HasChanges
        {
            get { return this.GetChanges().Length > 0; }
        }

        public TI this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = (T)value; }
        }

        private static IDataItemInternal Inner(object item)
        {
            return item as IDataItemInternal;
        }

        #region 带状态的修改

        /// <summary>
        /// 添加新项，项的状态成为新增。
        /// </summary>
        public virtual void Add(T item)
        {
            this.Insert(this.items.Count, item);
        }

        /// <summary>
        /// 添加新项。
        /// </summary>
        public void Add(TI item)
        {
            this.Add((T)item);
        }

        void ICollection<TI>.Add(TI item)
        {
            this.Add((T)item);
        }

        /// <summary>
        /// 添加多个新项。
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// 在指定位置插入新项。
        /// </summary>
        public void Insert(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!this.RaiseItemChanging(DataItemAction.Add, item as IDataItem))
            {
                return;
            }
            IDataItemInternal inner = Inner(item);
            if (inner != null)
            {
                if (inner.OwnerList != null && inner.OwnerList != this)
                {
                    inner.OwnerList.DetachItem(inner);
                }
                inner.OwnerList = this;
                inner.SetItemState(DataItemState.New);
            }
            this.deletedItems.Remove(item);
            this.items.Insert(index, item);
            this.OnAddItem(item);
            this.NotifyItemChanged(new DataItemChangeEventArgs(DataItemAction.Add, item as IDataItem));
        }

        void IList<TI>.Insert(int index, TI item)
        {
            this.Insert(index, (T)item);
        }

        /// <summary>
        /// 新项加入列表后调用。
        /// </summary>
        protected virtual void OnAddItem(T item)
        {
        }

        /// <summary>
        /// 删除项：新增的项直接离开列表，其它项标记为已删除。
        /// </summary>
        public virtual bool Remove(T item)
        {
            if (item == null || !this.items.Contains(item))
            {
                return false;
            }
            if (!this.RaiseItemChanging(DataItemAction.Remove, item as IDataItem))
            {
                return false;
            }
            this.items.Remove(item);
            IDataItemInternal inner = Inner(item);
            if (inner != null)
            {
                if (inner.ItemState == DataItemState.New)
                {
                    inner.SetItemState(DataItemState.Detached);
                    inner.OwnerList = null;
                }
                else
                {
                    inner.SetItemState(DataItemState.Deleted);
                    this.deletedItems.Add(item);
                }
            }
            this.NotifyItemChanged(new DataItemChangeEventArgs(DataItemAction.Remove, item as IDataItem));
            return true;
        }

        public bool Remove(TI item)
        {
            return this.Remove(item as T);
        }

        bool ICollection<TI>.Remove(TI item)
        {
            return this.Remove(item as T);
        }

        public void RemoveAt(int index)
        {
            this.Remove(this.items[index]);
        }

        /// <summary>
        /// 删除所有项。
        /// </summary>
        public virtual void Clear()
        {
            if (!this.RaiseItemChanging(DataItemAction.Clear, null))
            {
                return;
            }
            foreach (T item in this.items.ToArray())
            {
                this.items.Remove(item);
                IDataItemInternal inner = Inner(item);
                if (inner != null)
                {
                    if (inner.ItemState == DataItemState.New)
                    {
                        inner.SetItemState(DataItemState.Detached);
                        inner.OwnerList = null;
                    }
                    else
                    {
                        inner.SetItemState(DataItemState.Deleted);
                        this.deletedItems.Add(item);
                    }
                }
            }
            this.NotifyItemChanged(new DataItemChangeEventArgs(DataItemAction.Clear, null));
        }

        internal override void RemoveItem(IDataItem item)
        {
            this.Remove(item as T);
        }

        internal override void DetachItem(IDataItem item)
        {
            T t = item as T;
            if (t != null && (this.items.Remove(t) | this.deletedItems.Remove(t)))
            {
                IDataItemInternal inner = Inner(t);
                if (inner != null)
                {
                    inner.OwnerList = null;
                }
                this.IncVersion();
            }
        }

        internal override void RestoreItem(IDataItem item)
        {
            T t = item as T;
            if (t != null && this.deletedItems.Remove(t))
            {
                this.items.Add(t);
                this.IncVersion();
            }
        }

        #endregion

        #region 不带状态的修改

        /// <summary>
        /// 直接加入项（如从设备读取的项），不改变项的状态，也不触发改变事件。
        /// </summary>
        public void ListAdd(T item)
        {
            this.ListInsert(this.items.Count, item);
        }

        public void ListInsert(int index, T item)
        {
            IDataItemInternal inner = Inner(item);
            if (inner != null)
            {
                inner.OwnerList = this;
            }
            this.items.Insert(index, item);
            this.IncVersion();
        }

        /// <summary>
        /// 直接移出项，不记录删除。
        /// </summary>
        public bool ListRemove(T item)
        {
            bool removed = this.items.Remove(item) | this.deletedItems.Remove(item);
            if (removed)
            {
                IDataItemInternal inner = Inner(item);
                if (inner != null)
                {
                    inner.OwnerList = null;
                }
                this.IncVersion();
            }
            return removed;
        }

        public void ListRemoveAt(int index)
        {
            this.ListRemove(this.items[index]);
        }

        /// <summary>
        /// 清空列表（包括已删除的项），不记录删除。
        /// </summary>
        public void ListClear()
        {
            foreach (T item in this.items)
            {
                IDataItemInternal inner = Inner(item);
                if (inner != null)
                {
                    inner.OwnerList = null;
                }
            }
            this.items.Clear();
            this.deletedItems.Clear();
            this.IncVersion();
        }

        public void ListSort(Comparison<T> comparison)
        {
            this.items.Sort(comparison);
        }

        public void ListSort(IComparer<T> comparer)
        {
            this.items.Sort(comparer);
        }

        #endregion

        #region 更改集

        /// <summary>
        /// 获取新增、修改和删除的项。
        /// </summary>
        public T[] GetChanges()
        {
            List<T> changes = new List<T>();
            foreach (T item in this.items)
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null && dataItem.ItemState != DataItemState.NotChanged)
                {
                    changes.Add(item);
                }
            }
            changes.AddRange(this.deletedItems);
            return changes.ToArray();
        }

        /// <summary>
        /// 获取作为子项随所有者保存的项：所有者为新增时取全部项，为修改时取更改的项，为删除时不取项。
        /// </summary>
        public T[] GetSubChanges(DataItemState ownerState)
        {
            switch (ownerState)
            {
                case DataItemState.Modified:
                    return this.GetChanges();
                case DataItemState.Deleted:
                case DataItemState.Detached:
                    return new T[0];
                default:
                    return this.items.ToArray();
            }
        }

        /// <summary>
        /// 接受所有更改：已删除的项离开列表，其余项成为未改变。
        /// </summary>
        public override void AcceptChanges()
        {
            foreach (T item in this.deletedItems.ToArray())
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null)
                {
                    dataItem.AcceptChanges();
                }
            }
            this.deletedItems.Clear();
            foreach (T item in this.items.ToArray())
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null)
                {
                    dataItem.AcceptChanges();
                }
            }
            this.IncVersion();
        }

        /// <summary>
        /// 拒绝所有更改：新增的项离开列表，已删除的项回到列表，修改的项恢复原始记录。
        /// </summary>
        public override void RejectChanges()
        {
            foreach (T item in this.items.ToArray())
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null)
                {
                    dataItem.RejectChanges();
                }
            }
            foreach (T item in this.deletedItems.ToArray())
            {
                IDataItem dataItem = item as IDataItem;
                if (dataItem != null)
                {
                    dataItem.RejectChanges();
                }
            }
            this.IncVersion();
        }

        #endregion

        #region 查找

        /// <summary>
        /// 按键查找项（整数键或对象键）。
        /// </summary>
        public T Find(object id)
        {
            foreach (T item in this.items)
            {
                IIntIdKeyDataItem intItem = item as IIntIdKeyDataItem;
                if (intItem != null && id is int && intItem.Id == (int)id)
                {
                    return item;
                }
                IObjectIdKeyDataItem objItem = item as IObjectIdKeyDataItem;
                if (objItem != null && object.Equals(objItem.Id, id))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 把键为 oldid 的项改为 newid（设备为新项分配了键时）。
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            foreach (T item in this.items)
            {
                IRWIntIdKeyDataItem rw = item as IRWIntIdKeyDataItem;
                if (rw != null && rw.Id == oldid)
                {
                    rw.Id = newid;
                    return;
                }
            }
        }

        /// <summary>
        /// 获取所有项的记录。
        /// </summary>
        public R[] GetRecords<R>() where R : class, ICloneable, new()
        {
            List<R> records = new List<R>();
            foreach (T item in this.items)
            {
                DataItem<R> dataItem = item as DataItem<R>;
                if (dataItem != null)
                {
                    records.Add(dataItem.Record);
                }
            }
            return records.ToArray();
        }

        public bool Contains(TI item)
        {
            T t = item as T;
            return t != null && this.items.Contains(t);
        }

        public int IndexOf(TI item)
        {
            T t = item as T;
            return t == null ? -1 : this.items.IndexOf(t);
        }

        public void CopyTo(TI[] array, int arrayIndex)
        {
            foreach (T item in this.items)
            {
                array[arrayIndex++] = item;
            }
        }

        public T[] ToArray()
        {
            return this.items.ToArray();
        }

        #endregion

        /// <summary>
        /// Enumerates a copy of the items as their own type, so the list can change meanwhile.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in this.items.ToArray())
            {
                yield return item;
            }
        }

        IEnumerator<TI> IEnumerable<TI>.GetEnumerator()
        {
            foreach (T item in this.items.ToArray())
            {
                yield return item;
            }
        }

        public override IEnumerator GetEnumeratorCore()
        {
            return this.GetEnumerator();
        }
    }
}
