/*
 * Defines the numeric codes and fixed-layout structures used by the iOS device code. It holds a
 * uint table of lockdown result codes, the usbmuxd result and message-type values, and byte-packed
 * structs for usbmuxd headers, connect requests and device records. It also holds enums for backup
 * database entries, file protection classes and sync data kinds. Nothing here has behavior. The
 * member values and the structs' field order and packing decide how these types convert to and
 * from raw integers and bytes, so changing either changes that mapping. Several enums have alias
 * members that share a value with an earlier member, which affects name lookup as noted below.
 */
using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Backed by uint so the 0xE8... values fit; as int they would be negative. Every failure code
    /// from Undefined to MissingBundleVersion is 0xE8000000 plus a running index, 0x01 through
    /// 0x9C, with no gaps, so a new code in that run takes the next index.
    /// </summary>
    public enum LockdownErrorCode : uint
    {
        /// <summary>
        /// Success is zero, so default(LockdownErrorCode) reads as Success, and any other value,
        /// listed or not, is a failure.
        /// </summary>
        Success                     = 0x00000000,
        Undefined                   = 0xE8000001,
        BadHeader                   = 0xE8000002,
        NoResources                 = 0xE8000003,
        Read                        = 0xE8000004,
        Write                       = 0xE8000005,
        UnknownPacket               = 0xE8000006,
        InvalidArgument             = 0xE8000007,
        NotFound                    = 0xE8000008,
        IsDirectory                 = 0xE8000009,
        Permission                  = 0xE800000A,
        NotConnected                = 0xE800000B,
        TimeOut                     = 0xE800000C,
        Overrun                     = 0xE800000D,
        EOF                         = 0xE800000E,
        Unsupported                 = 0xE800000F,
        FileExists                  = 0xE8000010,
        Busy                        = 0xE8000011,
        Crypto                      = 0xE8000012,
        InvalidResponse             = 0xE8000013,
        MissingKey                  = 0xE8000014,
        MissingValue                = 0xE8000015,
        GetProhibited               = 0xE8000016,
        SetProhibited               = 0xE8000017,
        RemoveProhibited            = 0xE8000018,
        ImmutableValue              = 0xE8000019,
        PasswordProtected           = 0xE800001A,
        MissingHostID               = 0xE800001B,
        InvalidHostID               = 0xE800001C,
        SessionActive               = 0xE800001D,
        SessionInactive             = 0xE800001E,
        MissingSessionID            = 0xE800001F,
        InvalidSessionID            = 0xE8000020,
        MissingService              = 0xE8000021,
        InvalidService              = 0xE8000022,
        InvalidCheckin              = 0xE8000023,
        CheckinTimeout              = 0xE8000024,
        MissingPairRecord           = 0xE8000025,
        InvalidActivationRecord     = 0xE8000026,
        MissingActivationRecord     = 0xE8000027,
        WrongDroid                  = 0xE8000028,
        SUVerification              = 0xE8000029,
        SUPatch                     = 0xE800002A,
        SUFirmware                  = 0xE800002B,
        ProvisioningProfileNotValid = 0xE800002C,
        SendMessage                 = 0xE800002D,
        ReceiveMessage              = 0xE800002E,
        MissingOptions              = 0xE800002F,
        MissingImageType            = 0xE8000030,
        DigestFailed                = 0xE8000031,
        StartService                = 0xE8000032,
        InvalidDiskImage            = 0xE8000033,
        MissingDigest               = 0xE8000034,
        Mux                         = 0xE8000035,
        ApplicationAlreadyInstalled = 0xE8000036,
        ApplicationMoveFailed       = 0xE8000037,
        ApplicationSINFCaptureFailed = 0xE8000038,
        ApplicationSandboxFailed     = 0xE8000039,
        ApplicationVerificationFailed = 0xE800003A,
        ArchiveDestructionFailed      = 0xE800003B,
        BundleVerificationFailed      = 0xE800003C,
        CarrierBundleCopyFailed       = 0xE800003D,
        CarrierBundleDirectoryCreationFailed = 0xE800003E,
        CarrierBundleMissingSupportedSIMs    = 0xE800003F,
        CommCenterNotificationFailed         = 0xE8000040,
        ContainerCreationFailed              = 0xE8000041,
        ContainerP0wnFailed                  = 0xE8000042,
        ContainerRemovalFailed               = 0xE8000043,
        EmbeddedProfileInstallFailed         = 0xE8000044,
        Error                                = 0xE8000045,
        ExecutableTwiddleFailed              = 0xE8000046,
        ExistenceCheckFailed                 = 0xE8000047,
        InstallMapUpdateFailed               = 0xE8000048,
        ManifestCaptureFailed                = 0xE8000049,
        MapGenerationFailed                  = 0xE800004A,
        MissingBundleExecutable              = 0xE800004B,
        MissingBundleIdentifier              = 0xE800004C,
        MissingBundlePath                    = 0xE800004D,
        MissingContainer                     = 0xE800004E,
        NotificationFailed                   = 0xE800004F,
        PackageExtractionFailed              = 0xE8000050,
        PackageInspectionFailed              = 0xE8000051,
        PackageMoveFailed                    = 0xE8000052,
        PathConversionFailed                 = 0xE8000053,
        RestoreContainerFailed               = 0xE8000054,
        SeatbeltProfileRemovalFailed         = 0xE8000055,
        StageCreationFailed                  = 0xE8000056,
        SymlinkFailed                        = 0xE8000057,
        iTunesArtworkCaptureFailed           = 0xE8000058,
        iTunesMetadataCaptureFailed          = 0xE8000059,
        AlreadyArchived                      = 0xE800005A,
        ServiceLimit                         = 0xE800005B,
        InvalidPairRecord                    = 0xE800005C,
        ServiceProhibited                    = 0xE800005D,
        CheckinSetupFailed                   = 0xE800005E,
        CheckinConnectionFailed              = 0xE800005F,
        CheckinReceiveFailed                 = 0xE8000060,
        CheckinResponseFailed                = 0xE8000061,
        CheckinSendFailed                    = 0xE8000062,
        MuxCreateListener                    = 0xE8000063,
        MuxGetListener                       = 0xE8000064,
        MuxConnect                           = 0xE8000065,
        UnknownCommand                       = 0xE8000066,
        APIInternal                          = 0xE8000067,
        SavePairRecordFailed                 = 0xE8000068,
        CheckinOutOfMemory                   = 0xE8000069,
        DeviceTooNew                         = 0xE800006A,
        DeviceRefNoGood                      = 0xE800006B,
        CannotTranslate                      = 0xE800006C,
        MobileImageMounterMissingImageSignature = 0xE800006D,
        MobileImageMounterResponseCreationFailed = 0xE800006E,
        MobileImageMounterMissingImageType       = 0xE800006F,
        MobileImageMounterMissingImagePath       = 0xE8000070,
        MobileImageMounterImageMapLoadFailed     = 0xE8000071,
        MobileImageMounterAlreadyMounted         = 0xE8000072,
        MobileImageMounterImageMoveFailed        = 0xE8000073,
        MobileImageMounterMountPathMissing       = 0xE8000074,
        MobileImageMounterMountPathNotEmpty      = 0xE8000075,
        MobileImageMounterImageMountFailed       = 0xE8000076,
        MobileImageMounterTrustCacheLoadFailed   = 0xE8000077,
        MobileImageMounterDigestFailed           = 0xE8000078,
        MobileImageMounterDigestCreationFailed   = 0xE8000079,
        MobileImageMounterImageVerificationFailed = 0xE800007A,
        MobileImageMounterImageInfoCreationFailed = 0xE800007B,
        MobileImageMounterImageMapStoreFailed    = 0xE800007C,
        BonjourSetup                             = 0xE800007D,
        DeviceOSVersionTooLow                    = 0xE800007E,
        NoWifiSyncSupport                        = 0xE800007F,
        DeviceFamilyNotSupported                 = 0xE8000080,
        EscrowLocked                             = 0xE8000081,
        PairingProhibited                        = 0xE8000082,
        ProhibitedBySupervision                  = 0xE8000083,
        DeviceDisconnected                       = 0xE8000084,
        TooBig                                   = 0xE8000085,
        PackagePatchFailed                       = 0xE8000086,
        IncorrectArchitecture                    = 0xE8000087,
        PluginCopyFailed                         = 0xE8000088,
        BreadcrumbFailed                         = 0xE8000089,
        BreadcrumbUnlock                         = 0xE800008A,
        GeoJSONCaptureFailed                     = 0xE800008B,
        NewsstandArtworkCaptureFailed            = 0xE800008C,
        MissingCommand                           = 0xE800008D,
        NotEntitled                              = 0xE800008E,
        MissingPackagePath                       = 0xE800008F,
        MissingContainerPath                     = 0xE8000090,
        MissingApplicationIdentifier             = 0xE8000091,
        MissingAttributeValue                    = 0xE8000092,
        LookupFailed                             = 0xE8000093,
        DictCreationFailed                       = 0xE8000094,
        UserDeniedPairing                        = 0xE8000095,
        PairingDialogResponsePending             = 0xE8000096,
        InstallProhibited                        = 0xE8000097,
        UninstallProhibited                      = 0xE8000098,
        FMiPProtected                            = 0xE8000099,
        MCProtected                              = 0xE800009A,
        MCChallengeRequired                      = 0xE800009B,
        MissingBundleVersion                     = 0xE800009C,

        /// <summary>
        /// These two leave the running sequence at 0xE8008015 and 0xE8008016. Casting a uint
        /// outside the listed values still yields a LockdownErrorCode, but Enum.IsDefined reports
        /// false and ToString returns the number instead of a name.
        /// </summary>
        ProfileNotFound                          = 0xE8008015,
        EscrowFailure                            = 0xE8008016
    }


    /// <summary>
    /// Int-backed, so negative values are allowed. Values 4 and 5 are unlisted: (usbmuxd_result)4
    /// is still a legal value, but it prints as 4 and matches no member.
    /// </summary>
    enum usbmuxd_result
    {
        [System.Reflection.Obfuscation]
        Timeout         = -4,
        [System.Reflection.Obfuscation]
        NotConnect      = -3,
        [System.Reflection.Obfuscation]
        BadPacket       = -2,
        Unknown         = -1,
        [System.Reflection.Obfuscation]
        OK              =  0,
        [System.Reflection.Obfuscation]
        BADCOMMAND      =  1,
        [System.Reflection.Obfuscation]
        BADDEV          =  2,
        [System.Reflection.Obfuscation]
        CONNREFUSED     =  3,
        [System.Reflection.Obfuscation]
        BADVERSION      =  6,
        // Another version's spellings of the local results.
        Ok              = OK,
        /// <summary>
        /// OpenFailed through Failed continue the negative run after Timeout, -5 to -12, so none of
        /// them collides with an earlier member. The only alias is Ok, which shares 0 with OK, and
        /// ToString on 0 may return either name, so compare values, not strings.
        /// </summary>
        OpenFailed      = -5,
        BrowseFailed    = -6,
        ReadSocketFailed = -7,
        WriteSocketFailed = -8,
        ConnectFailed   = -9,
        RegisterFailed  = -10,
        ListenFailed    = -11,
        Failed          = -12
    }


    /// <summary>
    /// Values 1 to 8 with no zero member, so the message field of a zeroed header names no member.
    /// </summary>
    enum usbmuxd_msgtype
    {
        RESULT      = 1,
        CONNECT     = 2,
        LISTEN      = 3,
        DEVICE_ADD  = 4,
        DEVICE_REMOVE = 5,
        Paired      = 6,
        UnPaired    = 7,
        PLIST       = 8
    }

    /// <summary>
    /// With Pack=1 and one int-backed enum field, this marshals to exactly 4 bytes holding the
    /// usbmuxd_result as a 32-bit integer.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    struct usbmuxd_result_msg
    {
        public usbmuxd_result result;
    }

    /// <summary>
    /// Four 4-byte fields with Pack=1 marshal to 16 bytes in this order; message is the int-backed
    /// usbmuxd_msgtype, so it also takes 4 bytes. Because length counts the header, a message with
    /// no body carries length 16.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    struct usbmuxd_header
    {
        public Int32              length;   // length of message, including header
        public Int32              version;  // protocol version
        public usbmuxd_msgtype    message;  // message type
        public Int32              tag;      // responses have same tag as requests
    }

    /// <summary>
    /// Holds only the header, so it marshals to the same 16 bytes and a correct length value for it
    /// is 16.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    struct usbmuxd_listen_request
    {
        public usbmuxd_header   header;
    }

    /// <summary>
    /// Has 4 + 2 + 2 bytes with Pack=1, giving 8 bytes with no padding between port and reserved.
    /// It carries no header of its own.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    struct usbmuxd_connect_request
    {
        public Int32        device_id;
        public UInt16       port;          // TCP port number
        public Int16        reserved;      // set to zero
    };

    /// <summary>
    /// Marshals to 4 + 2 + 256 + 2 + 4 = 268 bytes. Under a struct's default Ansi character set,
    /// the string takes 256 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    struct usbmuxd_device_record
    {
        public Int32    deviceId;
        public UInt16   productId;
        /// <summary>
        /// ByValTStr writes at most 255 characters plus a terminating null. Reading stops at the
        /// first null, so a shorter serial comes back without trailing fill.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=256)]
        public String   serialNumber;
        /// <summary>
        /// Keeps locationId after two extra bytes. Removing this field moves locationId two bytes
        /// earlier and shrinks the struct to 266 bytes.
        /// </summary>
        public UInt16   padding;
        public Int32    locationId;
    }

    /// <summary>
    /// Starts at 3 with no zero member, so default(MbdbFileClass) is 0, which matches none of the
    /// three.
    /// </summary>
    public enum MbdbFileClass
    {
        Folder      = 3,
        File        = 4,
        CameraRollPhoto = 5
    }

    /// <summary>
    /// Byte-backed bit values 1, 2 and 4 that can be OR-ed, with All equal to 7. There is no Flags
    /// attribute, so ToString on File | Folder (3) returns 3 rather than member names, while 7
    /// returns All. When more than one bit may be set, test with (value &amp; MbdbFileType.Folder)
    /// != 0 rather than equality.
    /// </summary>
    public enum MbdbFileType : byte
    {
        File    = 1 << 0,
        Folder  = 1 << 1,
        Symlink = 1 << 2,
        All     = File | Folder | Symlink
    }

    /// <summary>
    /// Dir is 0, so a default NodeType is Dir.
    /// </summary>
    public enum NodeType
    {
        Dir           = 0,
        CamerRollFile = 1,
        NoHashFile    = 2,
        HashFile      = 3
    }

    /// <summary>
    /// The implicit values 0, 1 and 2 follow declaration order, so reordering the members changes
    /// their numbers.
    /// </summary>
    enum MbdbNode
    {
        Key,
        Domain,
        Path
    }

    /// <summary>
    /// Byte-backed values 0 to 5; the members after Recovery are aliases of earlier values.
    /// ToString on a shared value may return any of its names, and using two aliases as separate
    /// case labels in one switch fails to compile as a duplicate case.
    /// </summary>
    public enum MbdbProtectionClass : byte
    {
        Link                    = 0x00,
        Complete                = 0x01,
        CompleteUnlessOpen      = 0x02,
        AccessAfterFirstUserAuth= 0x03,
        Normal                  = 0x04,
        Recovery                = 0x05,
        // Another version's names of the same classes.
        No                      = Link,
        Yes                     = Complete,
        NSFileProtectionComplete = Complete,
        ProtectionClass3        = AccessAfterFirstUserAuth,
        ClassC                  = AccessAfterFirstUserAuth,
        ProtectionClass4        = Normal,
        ClassNone               = Normal
    }

    /// <summary>
    /// Values 0 to 3 follow declaration order, so Contacts is the default.
    /// </summary>
    public enum MobileDataSync
    {
        Contacts                    = 0,
        Bookmarks                   = 1,
        Calendars                   = 2,
        Notes                       = 3
    }
}
