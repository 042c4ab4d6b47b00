/*
 * Callback signature taking a handle, reason, parameter and item id by reference.
 */
using System;

namespace ZALRELIN.ThirdParty.Nokia
{
    internal delegate int CANotifyCallback(IntPtr hCAHandle, int iReason, int iParam, ref CA_ITEM_ID pItemID);
}
