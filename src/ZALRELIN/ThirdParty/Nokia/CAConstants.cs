namespace ZALRELIN.ThirdParty.Nokia
{
    /// <summary>
    /// States for CARegisterNotifyCallback.
    /// </summary>
    internal enum CARegisterNotification
    {
        CA_NOTIFY_ITEM_UPDATES = 0x10,  // Register for item change notifications.
        CA_UNREGISTER_CALLBACK = 0x20,  // Unregister the callback.
    }

    /// <summary>
    /// The reason passed to CANotifyCallback. The item reasons equal the values of the program's
    /// own item notify reasons (added 2 ... replaced 6).
    /// </summary>
    internal enum CACallbackReason
    {
        CA_REASON_NO_CALLBACK_REASON = 0,
        CA_REASON_ITEM_ADDED = 2,       // Item added to the content store.
        CA_REASON_ITEM_DELETED = 3,     // Item deleted from the content store.
        CA_REASON_ITEM_UPDATED = 4,     // Item updated.
        CA_REASON_ITEM_MOVED = 5,       // Item moved to another folder.
        CA_REASON_ITEM_REPLACED = 6,    // Item updated and replaced with one or more items.
        CA_REASON_CONNECTION_LOST = 7,  // The connection to the device was lost.
        CA_REASON_MSG_DELIVERY = 8,     // Delivery status of a sent message.
    }

    /// <summary>
    /// Options for CABeginOperation.
    /// </summary>
    internal enum CAOperation
    {
        CA_NORMAL = 0,                  // Operations are committed with CACommitOperations.
    }

    /// <summary>
    /// Error codes of the content access functions.
    /// </summary>
    internal enum CAErrorStatus
    {
        CAERR_FAILED = unchecked((int)0x80010000),          // Unspecified failure.
        CAERR_CONNECTION_LOST = unchecked((int)0x80200002), // The device is no longer connected.
    }

    /// <summary>
    /// Symbian system error codes returned by callbacks to the library.
    /// </summary>
    internal static class SystemErrorCode
    {
        public const int KErrNone = 0;      // Go on.
        public const int KErrCancel = -3;   // Cancel the running operation.
    }
}
