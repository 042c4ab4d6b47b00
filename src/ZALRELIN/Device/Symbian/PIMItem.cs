/*
 * Defines the identity contract for personal-information items and the numeric label codes used
 * for contact fields and change notifications.
 */
using ZALRELIN.Utilities;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// An item is identified by its own id, its containing folder's id and a raw unique-id byte
    /// array.
    /// </summary>
    public interface IPIMItem
    {
        int ItemId
        {
            get;
            set;
        }
        int FolderId
        {
            get;
            set;
        }
        byte[] ItemUID
        {
            get;
            set;
        }
    }

    internal enum SipLabels
    {
        SWIS = 304,
        PTT = 288,
        Sip = 289,
    }

    internal enum PostalLabels
    {
        General = 256,
        Business = 257,
        Private = 258
    }

    internal enum WebSiteLabels
    {
        General = 272,
        Home = 273,
        Work = 274
    }

    internal enum EmailLabels
    {
        General = 259,
        Home = 260,
        Work = 261
    }

    /// <summary>
    /// Each main group counts upward from its base value for the plain, Home and Work forms:
    /// 32/33/34, 64/65/66, 80/81/82, 96/97/98 and 112/113/114. Preferred, Car and Data continue at
    /// 35 to 37.
    /// </summary>
    internal enum TelephoneLabels
    {
        Telephone = 32,
        Home = 33,
        Work = 34,
        Mobile = 64,
        HomeMobile = 65,
        WorkMobile = 66,
        Fax = 80,
        HomeFax = 81,
        WorkFax = 82,
        Video = 96,
        HomeVideo = 97,
        WorkVideo = 98,
        Voip = 112,
        HomeVoip = 113,
        WorkVoip = 114,
        Pager = 48,
        Preferred = 35,
        Car = 36,
        Data = 37,
    }

    internal enum DateLabels
    {
        BirthDay = 9,
        Anniversary = 19
    }

    /// <summary>
    /// Values start at 2, so a cast from 0 or 1 yields an unnamed value that no member matches.
    /// </summary>
    internal enum CAItemNotifyReason
    {
        Added = 2,
        Deleted = 3,
        Updated = 4,
        Moved = 5,
        Replaced = 6
    }
}
