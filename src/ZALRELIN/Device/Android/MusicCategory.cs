/*
 * Holds the album, artist and genre categories listed on the device. Each MusicCategory keeps an
 * id and a title, and MusicCategoryList keeps them in a List in insertion order behind
 * IAudioCategoryList. Lookups scan by title and return the first match.
 */
namespace ZALRELIN.Device.Android
{
    using BaseDevice;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;

    /// <summary>
    /// Most members pass straight through to the inner List&lt;MusicCategory&gt;.
    /// </summary>
    class MusicCategoryList : IAudioCategoryList
    {
        List<MusicCategory> list;

        public MusicCategoryList()
            : base()
        {
            this.list = new List<MusicCategory>();
        }

        /// <summary>
        /// Returns the count taken before adding, which is the new item's index: adding to an empty
        /// list returns 0.
        /// </summary>
        public int Add(MusicCategory value)
        {
            int index = this.list.Count;
            this.list.Add(value);
            return index;
        }

        public void Clear()
        {
            this.list.Clear();
        }

        IAudioCategory IAudioCategoryList.Find(string title)
        {
            return this.Find(title);
        }

        /// <summary>
        /// Uses ordinal equality. Categories built from "&lt;unknown&gt;" have a null title, so
        /// Find(null) returns the first of them.
        /// </summary>
        public MusicCategory Find(string title)
        {
            foreach (MusicCategory category in this)
            {
                if (category.Title == title)
                    return category;
            }
            return null;
        }
        #region IList Members
        /// <summary>
        /// The cast throws InvalidCastException for an IAudioCategory that is not a MusicCategory,
        /// and Remove does the same.
        /// </summary>
        public bool Contains(IAudioCategory value)
        {
            return this.list.Contains((MusicCategory)value);
        }

        public void Remove(IAudioCategory value)
        {
            this.list.Remove((MusicCategory)value);
        }

        public void RemoveAt(int index)
        {
            this.list.RemoveAt(index);
        }

        /// <summary>
        /// Read-only. An index out of range throws from the inner list.
        /// </summary>
        public IAudioCategory this[int index]
        {
            get
            {
                return this.list[index];
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Goes through the non-generic ICollection, so array can be any Array type the list's
        /// elements fit.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((ICollection)this.list).CopyTo(array, index);
        }

        public int Count
        {
            get { return this.list.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)this.list).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)this.list).SyncRoot; }
        }

        #endregion

        #region IEnumerable Members
        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion                       
    }

    class MusicCategory : IAudioCategory
    {
        private int id;
        private string title;

        /// <summary>
        /// Title the device sends for unknown categories;
        /// it is not kept as a category title.
        /// </summary>
        public const string UnknownCategory = "<unknown>";

        /// <summary>
        /// A "&lt;unknown&gt;" title is dropped, which leaves Title null.
        /// </summary>
        public MusicCategory(int id, string title)
        {
            this.id = id;
            if (title != MusicCategory.UnknownCategory)
            {
                this.title = title;
            }
        }

        public long Id
        {
            get { return this.id; }
        }

        public string Title
        {
            get { return this.title; }
        }
    }
}
