/*
 * Holds one statistic: a name, data type, item count and total size, plus a state and a dirty
 * flag. A count or size of -1 means not yet known, and both the parameterless constructor and
 * Reset start from there.
 */
using System;

using ElvoVex.Interface.Device.IO;

using ElvoVex.Device;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// StatItem
	/// </summary>
	internal class StatItem : IStatItem, IStatItem2 {
		string name;
		MobileDataType dataType;
		long size = -1;
		int count = -1;
		internal SyncState statState = SyncState.Empty;
		Boolean isDirtied;
		

		public StatItem() {
			isDirtied = true;
		}

		/// <summary>
		/// This constructor marks the statistic Completed but leaves IsDirtied at its default of
		/// false.
		/// </summary>
		public StatItem( string name, MobileDataType dataType, int count, long size ) {
			this.name = name;
			this.dataType = dataType;
			this.count = count;
			this.size = size;
			statState = SyncState.Completed;
		}

		/// <summary>
		/// Here the state stays Empty even though count and size are given.
		/// </summary>
		public StatItem(int count, long size)
		{
			this.count = count;
			this.size = size;
			isDirtied = false;
		}

		public void Reset() {
			count = -1;
			size = -1;
			isDirtied = true;
		}

		/// <summary>
		/// Only count and size are copied; a source that is not an IStatItem leaves this item
		/// unchanged.
		/// </summary>
		public void Assign( Object source ) {
			IStatItem si = source as IStatItem;
			if( si != null ) {
				count = si.Count;
				size = si.Size;
			}
		}


		#region IStatItem

		public String Name {
			get { return name; }
			set { name = value; }
		}
		public MobileDataType Type {
			get {
				return dataType;
			}
			set {
				dataType = value;
			}
		}
		public long Size {
			get { return size; }
			set { size = value; }
		}
		public int Count {
			get { return count; }
			set { count = value; }
		}
		#endregion


		#region IStatItem2

		public bool IsDirtied
		{
			get { return isDirtied; }
			set { isDirtied = value; }
		}
		#endregion

	} // End Of Class
} // End Of Namespace
