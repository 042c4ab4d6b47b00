/*
 * Adds a thread link, raw attachment-info bytes and a settable ThreadId. DevicePathToLocalPath
 * returns a bool and passes back local path, preview path, extension and a flip flag as out
 * values.
 */
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface IBaseIOSSmsItem : IIOSSmsItem, ISmsItem, IMsgItem, IDataItem, IIntIdKeyDataItem, IMobileItemSync, IRWIntIdKeyDataItem
    {
        IBaseIOSSmsThread Thread { get; }
        byte[] AttachmentInfo { get; }
        bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive, out string localPath, out string previewPath, out string extension, out bool needFlipPreview);
        int ThreadId { get; set; }
    }
}
