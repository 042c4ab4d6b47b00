/*
 * Adds a settable country code, item type and item version to a blocked-call item.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface IIOSBlockedCallItem:IBlockedCallItem
    {
        string CountryCode { get; set; }
        BlockedItemType ItemType { get; set; }
        int ItemVersion { get; set; }
    }
}
