/*
 * Exposes a read-only UID string for a note attachment.
 */
using ZALRELIN.Device;
using ZALRELIN.Connection;

namespace ZALRELIN.Device.Base
{
    internal interface IIOSNoteAttachment
    {
        string UID { get; }
    }
}
