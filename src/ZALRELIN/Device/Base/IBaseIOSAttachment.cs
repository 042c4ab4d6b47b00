/*
 * Extends the attachment contract with the owning SMS item, index, local size and a file flag. Id
 * is redeclared with new, so this interface exposes a setter.
 */
using System;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    internal interface IBaseIOSAttachment : IIOSAttachment, IRWIntIdKeyDataItem
    {
        new int Id { get; set; }
        IBaseIOSSmsItem SmsItem { get; }
        long LocalFileSize { get; }
        int Index { get; }
        string Path { get; set; }
        bool IsFile { get; }
        string Guid { get; }
    }
}
