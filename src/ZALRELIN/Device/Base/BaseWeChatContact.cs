using ZALRELIN.Connection;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The values follow the address book property ids given next to each member.
    /// </summary>
    public enum PropertyKind
    {
        PhoneNumber = 3,  /* kABPersonPhoneProperty */
        EmailAddress = 4, /* kABPersonEmailProperty */
        StreetAddress = 5,/*kABPersonAddressProperty */
        Date = 12,        /* kABPersonDateProperty */
        IM = 13,          /* kABPersonInstantMessageProperty */
        RingTone = 16,    /* kABPersonMultiDataProperty */
        Url=22,             /* kABPersonURLProperty */
        /// <summary>
        /// Takes 23 implicitly, one more than Url.
        /// </summary>
        RelatedName,      /* kABPersonRelatedNamesProperty */
        Social=46,            /* kABPersonSocialProfileProperty */
        /// <summary>
        /// -1 marks a property that is not mapped.
        /// </summary>
        Unknown=-1
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true, Exclude = false)]
    internal enum PropertyLabelId
    {
        /// <summary>
        /// -1 marks a label that is not mapped.
        /// </summary>
        Unknown     = -1,

        /// <summary>
        /// One id can serve many property kinds, so read it together with the PropertyKind.
        /// </summary>
        Other       = 0,    /* kABPersonPhoneOtherLabel,   kABPersonEmailProperty */
        Home        = 1,    /* kABPersonPhoneHomeLabel,    kABPersonEmailProperty,  kABPersonURLProperty, kABPersonRelatedNamesProperty */
        Work        = 2,    /* kABPersonPhoneWorkLabel,    kABPersonEmailProperty,  kABPersonURLProperty  */
        Mobile      = 3,    /* kABPersonPhoneMobileLabel */
        Main        = 4,    /* kABPersonPhoneMainLabel */
        Homefax     = 5,    /* kABPersonPhoneHomeFAXLabel */
        Workfax     = 6,    /* kABPersonPhoneWorkFAXLabel */
        Otherfax    = 7,    /* kABPersonPhoneOtherFAXLabel */
        Pager       = 8,    /* kABPersonPhonePagerLabel */
        HomePage    = 9,    /* kABPersonURLProperty */
        Anniversary = 10,
        Birthday    = 11,    /*kABPersonDateProperty   */
        iPhone      = 12,    /* kABPersonPhoneIPhoneLabel */

        // Additional Phone Label Values
        AssistantPhone  =13,//kABPersonPhoneAssistantLabel
        /// <summary>
        /// Phone labels end at 14; from 15 on the ids are IM services.
        /// </summary>
        Radio = 14,//kABPersonPhoneRadioLabel

        /*
         * Extended list of properties for IM (Jabber)
         */
        AIM     = 15,
        /// <summary>
        /// Values 15 to 25 are IM service labels.
        /// </summary>
        MSN     = 16,
        Yahoo   = 17,
        ICQ     = 18,
        Jabber  = 19,
        QQ      = 20,

        Skype   = 21,
        GoogleTalk = 22,
        Facebook   = 23,
        Gadu = 24,
        IM   = 25,
        /*
         * Extended list of properties for Social profiles SNS
         */
        
        SinaWeibo=26,
        /// <summary>
        /// Values 26 to 30 are social profile labels.
        /// </summary>
        Twitter  =27,
        Flickr   =28,
        LinkedIn =29,
        MySpace  =30,

        /*
         * Extended list of relationship labels
         */
        Mother  = 31,
        /// <summary>
        /// Values 31 to 41 are relationship labels.
        /// </summary>
        Father  = 32,
        Parent  = 33,
        Brother = 34,
        Sister  = 35,
        Child   = 36,
        Friend  = 37,
        Spouse  = 38,
        Partner = 39,
        Assistant = 40,
        Manager = 41,
    }

   
}
