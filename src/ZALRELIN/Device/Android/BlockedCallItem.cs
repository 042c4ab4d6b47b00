using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// One blocked number on the phone. Saving sends one add, remove or update query for the item's
	/// pending state under the "blocked" namespace.
	/// </summary>
	internal class BlockedCallItem : DataItem<BlockedCallNumberRecord>, IBlockedCallItem
	{
		private BlockedListManager owner;

		public BlockedCallItem(BlockedListManager owner, BlockedCallNumberRecord record)
			: base(record)
		{
			this.owner = owner;
		}

		public BlockedCallItem(BlockedListManager owner, string number, string unCanonNumber)
		{
			this.owner = owner;
			this.Record.Number = number;
			this.Record.UnCanonNumber = unCanonNumber;
		}

		/// <summary>
		/// Null when there is nothing to send: an unchanged item, or a deleted item the phone never
		/// stored, which is accepted at once and reported as deleted.
		/// </summary>
		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (this.ItemState)
			{
				case DataItemState.Added:
				case DataItemState.Modified:
					break;
				case DataItemState.Deleted:
					if (this.Id == 0)
					{
						this.AcceptChanges();
						if (completed != null)
						{
							completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Deleted));
						}
						return null;
					}
					break;
				default:
					return null;
			}
			return new DataItemDelayIQQueryTask(this, new GetIQQueryHandler(this.GetBlockedQuery), new IQResponseEventHandler(this.OnSave), completed, userState);
		}

		private IQPacket GetBlockedQuery(IDataItem item)
		{
			BlockedNumberItem node = new BlockedNumberItem();
			node.id = this.Id;
			node.oldid = this.Id;
			node.originalnumber = this.Number;
			node.enumber = this.UnCanonNumber;
			return new IQPacket(IQPacketType.set, new BlockedNumberQuery(MediaActionHelper.ToAction(item.ItemState), node));
		}

		/// <summary>
		/// An added number takes the id the phone gave it.
		/// </summary>
		private void OnSave(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response && this.ItemState == DataItemState.Added)
			{
				BlockedNumberResponse response = e.GetResponse<BlockedNumberResponse>();
				if (response != null && response.items != null && response.items.Length > 0 && response.items[0].id != 0)
				{
					this.Record.Id = response.items[0].id;
				}
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = this.GetSaveTask(completed, userState);
			if (task == null)
				return null;
			return task.Start(this.owner.Session);
		}

		public override void Assign(object source)
		{
			base.Assign(source);
			IBlockedCallItem item = source as IBlockedCallItem;
			if (item != null)
			{
				this.Number = item.Number;
				this.UnCanonNumber = item.UnCanonNumber;
			}
		}

		public int Id
		{
			get { return this.Record.Id; }
		}

		public string Number
		{
			get { return this.Record.Number; }
			set { this.Record.Number = value; }
		}

		public string UnCanonNumber
		{
			get { return this.Record.UnCanonNumber; }
			set { this.Record.UnCanonNumber = value; }
		}
	}
}
