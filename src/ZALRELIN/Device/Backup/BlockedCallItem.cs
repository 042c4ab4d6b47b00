/*
 * Represents one blocked phone number as a device object backed by a BlockedCallRecord. It holds
 * the number, its non-canonical form and an integer id. Items are either wrapped around a loaded
 * record or built from the two number strings, in which case BlockedCallList.Add assigns the id.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class BlockedCallItem : DeviceObject<BlockedCallRecord>, IBlockedCallItem
    {
        private BlockedListManager owner;
        public BlockedCallItem(BlockedListManager owner, BlockedCallRecord record)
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
        /// Copies both number forms from any IBlockedCallItem after the base copy. This override
        /// does not copy Id, so the target keeps its own.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            IBlockedCallItem iBlockedCallItem = source as IBlockedCallItem;

            if(iBlockedCallItem != null)
            {
                Number = iBlockedCallItem.Number;
                UnCanonNumber = iBlockedCallItem.UnCanonNumber;
            }
        }

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        public string Number
        {
            get { return this.Record.Number;  }
            set { this.Record.Number = value; }
        }

        public string UnCanonNumber
        {
            get { return this.Record.UnCanonNumber; }
            set { this.Record.UnCanonNumber = value; }
        }
    }
}
