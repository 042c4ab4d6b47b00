/*
 * Enums for a backup filter rule: the field it matches, and its Add or Del kind.
 */
namespace ZALRELIN.Device.IOS.iTunesBackup
{
    enum FilterType
    {
        None            = 0,
        Domain          = 1,
        RelativePath    = 2,
        FileID          = 4 // sha1 hashed filename
    }

    enum FilterKind
    {
        Add = 0,
        Del = 1
    }
}
