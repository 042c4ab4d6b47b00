/*
 * Defines the data shapes that backup content is stored in. Each class whose name ends in Content
 * wraps one array of records. Each record class keeps its data in public fields, which
 * reflection-based serializers such as XmlSerializer read and write directly. Media records build
 * on one another through ThumbnailMediaRecord, BaseMediaRecord, FileMediaRecord and MediaRecord,
 * each step adding fields, so an AppRecord also carries thumbnail, size, time and path data.
 * Classes nested in CalendarEventRecord and ContactRecord hold the repeated sub-items of one event
 * or contact.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;

using ZALRELIN.Device;
using ZALRELIN.Utilities;
using ZALRELIN.Device.Backup.Entity;
using ZALRELIN.Multimedia;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Wraps the alarm list so the backup has a single root object; like every array field here,
    /// Alarms is null until a caller fills it.
    /// </summary>
    class AlarmClockContent
    {
        [Obfuscation]
        public AlarmClockRecord[] Alarms;
    }
    /// <summary>
    /// Hour and Minute are separate ints, and nothing in this class limits their range, so any
    /// check belongs where records are built or restored.
    /// </summary>
    class AlarmClockRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Label;
        [Obfuscation]
        public string RingTone;
        [Obfuscation]
        public bool Enabled;
        [Obfuscation]
        public int Hour;
        [Obfuscation]
        public int Minute;
        [Obfuscation]
        public AlarmRepeats Repeat;
        [Obfuscation]
        public bool Vibrate;
        [Obfuscation]
        public bool Snooze;
        [Obfuscation]
        public string UID;
    }

    class AppContent
    {
        [Obfuscation]
        public AppRecord[] Applications;
    }
    /// <summary>
    /// Through MediaRecord an app entry is also a file media entry, so it carries Category, file
    /// path, size, times and thumbnail fields next to its own package and storage figures.
    /// </summary>
    class AppRecord : MediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string PackageName;
        [Obfuscation]
        public string DisplayName;
        [Obfuscation]
        public string Version;
        [Obfuscation]
        public int VersionCode;
        [Obfuscation]
        public long CacheSize;
        [Obfuscation]
        public long DataSize;
        [Obfuscation]
        public long Memory;
        [Obfuscation]
        public bool IsSystem;
        [Obfuscation]
        public PermissionRecord[] Permissions;
    }

    /// <summary>
    /// Key and Value are raw strings with no uniqueness rule, so a duplicated key survives a round
    /// trip as two separate entries.
    /// </summary>
    class PermissionRecord
    {
        [Obfuscation]
        public string Key;
        [Obfuscation]
        public string Value;
    }

    /// <summary>
    /// Derives from FileMediaRecord rather than MediaRecord, so unlike AppRecord it has no
    /// Category; Directory is its only added field.
    /// </summary>
    class AppDataItemRecord : FileMediaRecord
    {
        [Obfuscation]
        public string Directory;
    }

    class AppDataContent
    {
        [Obfuscation]
        public AppDataItemRecord[] Appdatas;
    }

    class MusicContent
    {
        [Obfuscation]
        public AudioRecord[] Musics;
    }
    /// <summary>
    /// Adds nothing of its own: every field comes from PlayableMediaRecord, and the class exists to
    /// give MusicContent a distinct element type.
    /// </summary>
    class AudioRecord : PlayableMediaRecord
    {
    }

    class BlockedCallContent
    {
        [Obfuscation]
        public BlockedCallRecord[] BlockedList;
    }
    /// <summary>
    /// Number and UnCanonNumber are independent strings; nothing here derives one from the other,
    /// so whoever fills the record must set both.
    /// </summary>
    class BlockedCallRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Number;
        [Obfuscation]
        public string UnCanonNumber;
    }

    class BookmarkContent
    {
        [Obfuscation]
        public BookmarkRecord[] Bookmarks;
    }
    /// <summary>
    /// Derives from ThumbnailMediaRecord only, so it has Thumbnail and ThumbnailPath but none of
    /// the size, time or file fields of BaseMediaRecord. ParentId, ChildrenCount and Position
    /// describe a tree through ids, and nothing here checks that they agree.
    /// </summary>
    class BookmarkRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public int ParentId;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Url;
        [Obfuscation]
        public BookmarkType Type;
        [Obfuscation]
        public BookmarkSpecialType SpecialType;
        [Obfuscation]
        public BookmarkKind Kind;
        [Obfuscation]
        public int ChildrenCount;
        [Obfuscation]
        public int Position;
        [Obfuscation]
        public bool Read;
    }

    class CalendarContent
    {
        [Obfuscation]
        public CalendarRecord[] Calendars;
    }
    class CalendarEventContent
    {
        [Obfuscation]
        public CalendarEventRecord[] Events;
    }
    class CalendarRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string Name;        
    }
    /// <summary>
    /// CalendarId and CalendarName are copied into each event as plain values, not as a reference
    /// to a CalendarRecord object. StartTime, EndTime and Duration are stored independently, and no
    /// code here keeps Duration equal to EndTime minus StartTime.
    /// </summary>
    class CalendarEventRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public string Description;
        [Obfuscation]
        public string Place;
        [Obfuscation]
        public DateTime StartTime;
        [Obfuscation]
        public DateTime EndTime;
        /// <summary>
        /// Repeat, Interval, RepeatUntilTime and RepeatCount are separate fields, and this class
        /// does not say which one ends a series when several are set.
        /// </summary>
        [Obfuscation]
        public DateTime RepeatUntilTime;
        [Obfuscation]
        public CalendarEventRepeatType Repeat;
        [Obfuscation]
        public int Interval;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string SyncId;
        [Obfuscation]
        public string Notes;
        [Obfuscation]
        public int CalendarId;
        [Obfuscation]
        public string CalendarName;
        [Obfuscation]
        public CalendarEventStatus Status;
        [Obfuscation]
        public bool HasAlarm;
        [Obfuscation]
        public CalendarEventVisibility Visibility;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public string TimeZone;
        [Obfuscation]
        public bool AllDay;
        [Obfuscation]
        public CalendarEventTransparency IsTransparency;
        [Obfuscation]
        public ReminderRecord[] Reminders;
        [Obfuscation]
        public AttendeeRecord[] Attendees;
        [Obfuscation]
        public int OriginID;
        [Obfuscation]
        public DateTime OriginDate;
        [Obfuscation]
        public int RepeatCount;

        /// <summary>
        /// Minutes is a long per reminder; an event can hold any number of these in Reminders, or a
        /// null array.
        /// </summary>
        internal class ReminderRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
            [Obfuscation]
            public long Minutes;
        }

        internal class AttendeeRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
            [Obfuscation]
            public string Name;
            [Obfuscation]
            public string Email;
        }
    }

    class CalllogContent
    {
        [Obfuscation]
        public CalllogRecord[] Calllog;
    }

    /// <summary>
    /// ContactId and ContactName are plain copies kept with the number, not a link to a
    /// ContactRecord; Duration is a double, separate from the Time stamp.
    /// </summary>
    class CalllogRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string UID;
        [Obfuscation]
        public string Number;
        [Obfuscation]
        public DateTime Time;
        [Obfuscation]
        public double Duration;
        [Obfuscation]
        public CallType CallType;
        [Obfuscation]
        public ExtCallType ExtCallType;
        [Obfuscation]
        public int ContactId;
        [Obfuscation]
        public string ContactName;
        [Obfuscation]
        public string Location;
        [Obfuscation]
        public string ServiceProvider;
        [Obfuscation]
        public bool Read;
    }
    
    class LabelContent
    {
        [Obfuscation]
        public ContactPropertyLabelRecord[] Labels;
    }
    class GroupContent
    {
        [Obfuscation]
        public ContactGroupRecord[] Groups;
    }
    class AccountContent
    {
        [Obfuscation]
        public ContactAccountRecord[] Accounts;
    }
    class ContactContent
    {
        [Obfuscation]
        public ContactRecord[] Contacts;
    }
    /// <summary>
    /// Holds one contact, with each kind of repeated detail in an array of a nested property type;
    /// any of those arrays may be null. PictureData holds image bytes and Picture is a separate
    /// string, and this class does not keep the two in step.
    /// </summary>
    class ContactRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
        [Obfuscation]
        public string GivenName;
        [Obfuscation]
        public string MiddleName;
        [Obfuscation]
        public string FamilyName;
        [Obfuscation]
        public string MaidenName;
        [Obfuscation]
        public string FullName;
        [Obfuscation]
        public string FormalName;
        [Obfuscation]
        public byte[] PictureData;
        [Obfuscation]
        public string Picture;
        [Obfuscation]
        public string RingTone;
        /// <summary>
        /// DefaultValue lets a serializer that honors it, such as XmlSerializer, skip writing this
        /// time while it equals the declared default.
        /// </summary>
        [Obfuscation]
        [DefaultValue(typeof(DateTime), "")]
        public DateTime CreateTime;
        [Obfuscation]
        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        [Obfuscation]
        public string Prefix;
        [Obfuscation]
        public string Suffix;
        [Obfuscation]
        public string GivenPronunciation;
        [Obfuscation]
        public string FamilyPronunciation;
        [Obfuscation]
        public string MiddlePronunciation;
        [Obfuscation]
        public bool Favorited;
        /// <summary>
        /// Each entry carries only an integer GroupId, not a group name or object.
        /// </summary>
        [Obfuscation]
        public GroupPropertyRecord[] Groups;
        [Obfuscation]
        public NormalPropertyRecord[] Emails;
        [Obfuscation]
        public NormalPropertyRecord[] PhoneNumbers;
        [Obfuscation]
        public IMAddressPropertyRecord[] IMAddresses;
        [Obfuscation]
        public AddressPropertyRecord[] Addresses;
        [Obfuscation]
        public OrganizationPropertyRecord[] Organizations;
        [Obfuscation]
        public NormalPropertyRecord[] Websites;
        [Obfuscation]
        public StringPropertyRecord[] NickNames;
        [Obfuscation]
        public StringPropertyRecord[] Notes;
        [Obfuscation]
        public NormalPropertyRecord[] Sips;
        [Obfuscation]
        public DatePropertyRecord[] Dates;
        /// <summary>
        /// Reuses IMAddressPropertyRecord, so a social profile has the same label, value, Primary
        /// and ServiceProvider fields as an IM address.
        /// </summary>
        [Obfuscation]
        public IMAddressPropertyRecord[] SocialProfiles;
        [Obfuscation]
        public NormalPropertyRecord[] RelatedNames;

        /// <summary>
        /// Base of every nested contact property, giving each an integer Id; subclasses add a group
        /// id, a plain string, or a Name that NormalPropertyRecord and DatePropertyRecord build on.
        /// </summary>
        internal class PropertyRecord : DataRecord
        {
            [Obfuscation]
            public int Id;
        }
        internal class GroupPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public int GroupId;
        }
        internal class StringPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public string Value;
        }
        internal class NamedPropertyRecord : PropertyRecord
        {
            [Obfuscation]
            public string Name;
        }
        /// <summary>
        /// Primary is declared as an int, not a bool, and this class places no limit on its values.
        /// </summary>
        internal class NormalPropertyRecord : NamedPropertyRecord
        {
            [Obfuscation]
            public string LabelName;
            [Obfuscation]
            public string Value;
            [Obfuscation]
            public int Primary;
        }
        internal class IMAddressPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string ServiceProvider;
        }
        /// <summary>
        /// Keeps the whole Address string next to its separate parts; nothing here builds one from
        /// the other, so they can disagree.
        /// </summary>
        internal class AddressPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string Country;
            [Obfuscation]
            public string Province;
            [Obfuscation]
            public string City;
            [Obfuscation]
            public string SubLocality;
            [Obfuscation]
            public string Street;
            [Obfuscation]
            public string Address;
            [Obfuscation]
            public string PostalCode;
            [Obfuscation]
            public string POBox;
            [Obfuscation]
            public string ExtendedData;
            [Obfuscation]
            public string CountryCode;
        }
        internal class OrganizationPropertyRecord : NormalPropertyRecord
        {
            [Obfuscation]
            public string Company;
            [Obfuscation]
            public string Department;
            [Obfuscation]
            public string Job;
            [Obfuscation]
            public string Title;
            [Obfuscation]
            public string Symbol;
            [Obfuscation]
            public string CompanyPronunciation;
            [Obfuscation]
            public string OfficeLocation;
        }
        /// <summary>
        /// Declares its own DateTime Value; it derives from NamedPropertyRecord, not
        /// NormalPropertyRecord, so no string Value or LabelName sits beside it.
        /// </summary>
        internal class DatePropertyRecord : NamedPropertyRecord
        {
            [Obfuscation]
            public DateTime Value;
        }
    }
    /// <summary>
    /// Name and Type are plain strings; ContactRecord, ContactGroupRecord and CalendarEventRecord
    /// carry the same kind of pair as AccountName and AccountType.
    /// </summary>
    class ContactAccountRecord : DataRecord
    {
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string Type;
        [Obfuscation]
        public AccountKind Kind;
        [Obfuscation]
        public bool CanAdd;
    }
    class ContactGroupRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string Note;
        [Obfuscation]
        public string AccountName;
        [Obfuscation]
        public string AccountType;
    }
    /// <summary>
    /// LabelType and Kind are enum-typed here, while NormalPropertyRecord refers to a label only
    /// through its LabelName string.
    /// </summary>
    class ContactPropertyLabelRecord : DataRecord
    {
        [Obfuscation]
        public int Id;
        [Obfuscation]
        public string Name;
        [Obfuscation]
        public string LabelName;
        [Obfuscation]
        public PropertyLabelType LabelType;
        [Obfuscation]
        public PropertyLabelKind Kind;
    }

    /// <summary>
    /// Root of the media record chain; a thumbnail can travel inline as bytes, as a path string, or
    /// as both.
    /// </summary>
    class ThumbnailMediaRecord : DataRecord
    {
        [Obfuscation]
        public byte[] Thumbnail;
        [Obfuscation]
        public string ThumbnailPath;
    }

    /// <summary>
    /// Adds the title, media type, size, times and storage medium that every file-backed media
    /// record shares.
    /// </summary>
    class BaseMediaRecord : ThumbnailMediaRecord
    {
        [Obfuscation]
        public string Title;
        [Obfuscation]
        public MediaType MediaType;
        [Obfuscation]
        public long Size;
        [Obfuscation]
        [DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [Obfuscation]
        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        [Obfuscation]
        public StoreMedium StoreMedium;
        /// <summary>
        /// XmlIgnore keeps Attributes out of XML output, so its value is not restored when a record
        /// is read back from XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public MediaAttributes Attributes;
    }
    /// <summary>
    /// FileName, Extension and Path are stored separately, and nothing here derives one from
    /// another, so they can disagree if set independently.
    /// </summary>
    class FileMediaRecord : BaseMediaRecord
    {
        [Obfuscation]
        public string FileName;
        [Obfuscation]
        public string Extension;
        [Obfuscation]
        public string Path;
        [Obfuscation]
        public string MimeType;
    }
    /// <summary>
    /// Adds only Category; AppRecord is the record shown here that builds on it.
    /// </summary>
    class MediaRecord : FileMediaRecord
    {
        [Obfuscation]
        public MediaCategoryType Category;
    }
}
