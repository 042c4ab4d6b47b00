/*
 * Declares callbacks for a progress percentage and a content-item change notice.
 */
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Device.Symbian
{
    delegate void ItemProgressChanged(int percent);

    delegate void CAItemNotify(CAItemNotifyReason action, CA_ITEM_ID itemId);
}
