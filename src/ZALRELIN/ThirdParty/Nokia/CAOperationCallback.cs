/*
 * Callback signature receiving operation handle, operation, current and total counts, status and
 * item pointer.
 */
using System;

namespace ZALRELIN.ThirdParty.Nokia
{
    internal delegate int CAOperationCallback(IntPtr hOperHandle, int iOperation, int iCurrent, int iTotalAmount, int iStatus, IntPtr pItemID);
}
