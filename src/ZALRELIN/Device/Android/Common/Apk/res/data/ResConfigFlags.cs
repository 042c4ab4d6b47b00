/*
 * Holds one resource configuration, the set of device traits a resource variant targets, and turns
 * it into a qualifier string such as -en-rUS-port-hdpi. The full constructor resets out-of-range
 * codes to their ANY value and marks the set invalid, then builds the qualifier string once.
 * getQualifiers and ToString only read that cached result. Bit-packed fields (screenLayout,
 * uiMode, inputFlags) are split with the MASK_ constants, while the other coded fields are
 * compared as whole values. An empty qualifier string means the default configuration, which
 * ToString prints as DEFAULT.
 */
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResConfigFlags
    {
        /// <summary>
        /// Shared by all instances. Each invalid set built by the full constructor takes the next
        /// number for its -ERR suffix, so successive invalid sets get different qualifier strings.
        /// </summary>
        private static int sErrCounter = 0;
        private const string C_Default_Flag = "DEFAULT";
        private const char C_NullChar = '\0';

        /// <summary>
        /// Mobile country and network codes, where 0 means unset. mnc is written only when mcc is
        /// set.
        /// </summary>
        public short mcc;
        public short mnc;
        /// <summary>
        /// Character codes where a first element of '\0' means unset. language[0] is always read,
        /// and country[0] is read whenever a language is set, so those arrays must be non-null and
        /// non-empty.
        /// </summary>
        public char[] language;
        public char[] country;

        /// <summary>
        /// Whole-value codes matching the ORIENTATION_, TOUCHSCREEN_ and DENSITY_ constants.
        /// density 0 means unset and -1 means a resource with no density.
        /// </summary>
        public byte orientation;
        public byte touchscreen;
        public short density;

        /// <summary>
        /// keyboard and navigation are whole-value codes. inputFlags packs the keys-hidden state in
        /// bits 0x03 and the navigation-hidden state in bits 0x0c.
        /// </summary>
        public byte keyboard;
        public byte navigation;
        public byte inputFlags;

        /// <summary>
        /// These appear in the qualifier only when both are nonzero, with the larger one first.
        /// </summary>
        public short screenWidth;
        public short screenHeight;

        /// <summary>
        /// Written as -vN only when it exceeds the level already implied by the other qualifiers;
        /// see getNaturalSdkVersionRequirement.
        /// </summary>
        public short sdkVersion;

        /// <summary>
        /// screenLayout packs size in its low four bits and long-ness in bits 0x30. uiMode packs
        /// the type in its low four bits and night mode in bits 0x30.
        /// </summary>
        public byte screenLayout;
        public byte uiMode;

        /// <summary>
        /// Set by the caller or by the constructor's range checks. When true, the qualifier string
        /// gets an -ERR suffix.
        /// </summary>
        public bool isInvalid;

        /// <summary>
        /// Computed once by the full constructor. Writing the public fields afterwards does not
        /// update it.
        /// </summary>
        private string mQualifiers;

        /// <summary>
        /// any orientation
        /// </summary>
        public const byte ORIENTATION_ANY = 0x0000;
        /// <summary>
        /// port orientation
        /// </summary>
        public const byte ORIENTATION_PORT = 0x0001;
        /// <summary>
        /// land orientation
        /// </summary>
        public const byte ORIENTATION_LAND = 0x0002;
        /// <summary>
        /// square orientation
        /// </summary>
        public const byte ORIENTATION_SQUARE = 0x0003;

        /// <summary>
        /// any touchscreen
        /// </summary>
        public const byte TOUCHSCREEN_ANY = 0x0000;
        /// <summary>
        /// no touchscreen
        /// </summary>
        public const byte TOUCHSCREEN_NOTOUCH = 0x0001;
        /// <summary>
        /// stylus touch
        /// </summary>
        public const byte TOUCHSCREEN_STYLUS = 0x0002;
        /// <summary>
        /// finger touch
        /// </summary>
        public const byte TOUCHSCREEN_FINGER = 0x0003;

        /// <summary>
        /// default density
        /// </summary>
        public const short DENSITY_DEFAULT = 0;
        /// <summary>
        /// low-density screens
        /// </summary>
        public const short DENSITY_LOW = 120;
        /// <summary>
        /// medium-density screens
        /// </summary>
        public const short DENSITY_MEDIUM = 160;
        /// <summary>
        /// high-density screens
        /// </summary>
        public const short DENSITY_HIGH = 240;
        /// <summary>
        /// xhigh-density screens
        /// </summary>
        public const short DENSITY_XHIGH = 320;
        /// <summary>
        /// Marks density-independent resources, which are written as -nodpi. It is also the lowest
        /// density the constructor accepts.
        /// </summary>
        public const short DENSITY_NONE = -1;

        /// <summary>
        /// any keyboard
        /// </summary>
        public const byte KEYBOARD_ANY = 0x0000;
        /// <summary>
        /// no keys
        /// </summary>
        public const byte KEYBOARD_NOKEYS = 0x0001;
        /// <summary>
        /// QWERTY
        /// </summary>
        public const byte KEYBOARD_QWERTY = 0x0002;
        /// <summary>
        /// 12-key
        /// </summary>
        public const byte KEYBOARD_12KEY = 0x0003;

        /// <summary>
        /// any navigation
        /// </summary>
        public const byte NAVIGATION_ANY = 0x0000;
        /// <summary>
        /// no navigation
        /// </summary>
        public const byte NAVIGATION_NONAV = 0x0001;
        /// <summary>
        /// d-pad navigation
        /// </summary>
        public const byte NAVIGATION_DPAD = 0x0002;
        /// <summary>
        /// trackball navigation
        /// </summary>
        public const byte NAVIGATION_TRACKBALL = 0x0003;
        /// <summary>
        /// wheel navigation
        /// </summary>
        public const byte NAVIGATION_WHEEL = 0x0004;

        /// <summary>
        /// keysHidden mask
        /// </summary>
        public const byte MASK_KEYSHIDDEN = 0x0003;
        /// <summary>
        /// any keys hidden
        /// </summary>
        public const byte KEYSHIDDEN_ANY = 0x0000;
        /// <summary>
        /// keys available
        /// </summary>
        public const byte KEYSHIDDEN_NO = 0x0001;
        /// <summary>
        /// keys hidden
        /// </summary>
        public const byte KEYSHIDDEN_YES = 0x0002;
        /// <summary>
        /// keys hidden
        /// </summary>
        public const byte KEYSHIDDEN_SOFT = 0x0003;

        /// <summary>
        /// navHidden mask
        /// </summary>
        public const byte MASK_NAVHIDDEN = 0x000c;
        /// <summary>
        /// any nav hidden
        /// </summary>
        public const byte NAVHIDDEN_ANY = 0x0000;
        /// <summary>
        /// nav available
        /// </summary>
        public const byte NAVHIDDEN_NO = 0x0004;
        /// <summary>
        /// nav hidden
        /// </summary>
        public const byte NAVHIDDEN_YES = 0x0008;

        /// <summary>
        /// screenSize mask
        /// </summary>
        public const byte MASK_SCREENSIZE = 0x0f;
        /// <summary>
        /// any screen size
        /// </summary>
        public const byte SCREENSIZE_ANY = 0x00;
        /// <summary>
        /// small screen size
        /// </summary>
        public const byte SCREENSIZE_SMALL = 0x01;
        /// <summary>
        /// normal screen size
        /// </summary>
        public const byte SCREENSIZE_NORMAL = 0x02;
        /// <summary>
        /// large screen size
        /// </summary>
        public const byte SCREENSIZE_LARGE = 0x03;
        /// <summary>
        /// xlarge screen size
        /// </summary>
        public const byte SCREENSIZE_XLARGE = 0x04;

        /// <summary>
        /// screenLong mask
        /// </summary>
        public const byte MASK_SCREENLONG = 0x30;
        /// <summary>
        /// any screen long
        /// </summary>
        public const byte SCREENLONG_ANY = 0x00;
        /// <summary>
        /// not long screen
        /// </summary>
        public const byte SCREENLONG_NO = 0x10;
        /// <summary>
        /// long screen
        /// </summary>
        public const byte SCREENLONG_YES = 0x20;

        /// <summary>
        /// UI mode type mask
        /// </summary>
        public const byte MASK_UI_MODE_TYPE = 0x0f;
        /// <summary>
        /// any UI mode type
        /// </summary>
        public const byte UI_MODE_TYPE_ANY = 0x00;
        /// <summary>
        /// normal UI mode type
        /// </summary>
        public const byte UI_MODE_TYPE_NORMAL = 0x01;
        /// <summary>
        /// desk UI mode type
        /// </summary>
        public const byte UI_MODE_TYPE_DESK = 0x02;
        /// <summary>
        /// car UI mode type
        /// </summary>
        public const byte UI_MODE_TYPE_CAR = 0x03;

        /// <summary>
        /// UI night mode mask
        /// </summary>
        public const byte MASK_UI_MODE_NIGHT = 0x30;
        /// <summary>
        /// any UI night mode
        /// </summary>
        public const byte UI_MODE_NIGHT_ANY = 0x00;
        /// <summary>
        /// not UI night mode
        /// </summary>
        public const byte UI_MODE_NIGHT_NO = 0x10;
        /// <summary>
        /// UI night mode
        /// </summary>
        public const byte UI_MODE_NIGHT_YES = 0x20;

        /// <summary>
        /// create the default qualifiers
        /// </summary>
        public ResConfigFlags()
        {
            // Every field is left unset and the qualifier string is empty without calling
            // generateQualifiers. For these values that method would also return an empty string.
            mcc = 0x0000;
            mnc = 0x0000;
            language = new char[2];
            country = new char[2];
            orientation = ORIENTATION_ANY;
            touchscreen = TOUCHSCREEN_ANY;
            density = DENSITY_DEFAULT;
            keyboard = KEYBOARD_ANY;
            navigation = NAVIGATION_ANY;
            inputFlags = 0x0000;
            screenWidth = 0x0000;
            screenHeight = 0x0000;
            sdkVersion = 0x0000;
            screenLayout = 0x00;
            uiMode = 0x00;
            isInvalid = false;
            mQualifiers = string.Empty;
        }

        /// <summary>
        /// create a qualifiers
        /// </summary>
        public ResConfigFlags(short mcc, short mnc, char[] language, char[] country,
            byte orientation, byte touchscreen, short density, byte keyboard, byte navigation, byte inputFlags,
            short screenWidth, short screenHeight, short sdkVersion, byte screenLayout, byte uiMode,
            bool isInvalid)
        {
            // orientation is a byte, so only values above 3 fail here. Each failing check resets
            // the value to its ANY code and sets the isInvalid parameter, which is stored below.
            if (orientation < ORIENTATION_ANY || orientation > ORIENTATION_SQUARE)
            {
                orientation = ORIENTATION_ANY;
                isInvalid = true;
            }

            if (touchscreen < TOUCHSCREEN_ANY || touchscreen > TOUCHSCREEN_FINGER)
            {
                touchscreen = TOUCHSCREEN_ANY;
                isInvalid = true;
            }

            // Only densities below -1 are rejected. Any value from -1 upward is kept, including
            // unlisted ones such as 213.
            if (density < DENSITY_NONE)
            {
                density = DENSITY_DEFAULT;
                isInvalid = true;
            }

            if (keyboard < KEYBOARD_ANY || keyboard > KEYBOARD_12KEY)
            {
                keyboard = KEYBOARD_ANY;
                isInvalid = true;
            }

            // The NAVIGATION_ range runs from 0 to 4, one wider than the other whole-value fields.
            if (navigation < NAVIGATION_ANY || navigation > NAVIGATION_WHEEL)
            {
                navigation = NAVIGATION_ANY;
                isInvalid = true;
            }

            this.mcc = mcc;
            this.mnc = mnc;
            // The arrays are stored as given. Later changes by the caller alter these fields but
            // not the cached qualifiers.
            this.language = language;
            this.country = country;

            this.orientation = orientation;
            this.touchscreen = touchscreen;
            this.density = density;

            this.keyboard = keyboard;
            this.navigation = navigation;
            this.inputFlags = inputFlags;

            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;

            this.sdkVersion = sdkVersion;

            this.screenLayout = screenLayout;
            this.uiMode = uiMode;

            this.isInvalid = isInvalid;

            // Must run after every field is assigned, since it reads them all and may advance the
            // shared error counter.
            mQualifiers = generateQualifiers();
        }

        public string getQualifiers()
        {
            return mQualifiers;
        }

        /// <summary>
        /// Appends one dash-prefixed token for each set trait, in a fixed order: mcc/mnc,
        /// language/region, screen size, long, orientation, UI type, night, density, touchscreen,
        /// keys hidden, keyboard, nav hidden, navigation, dimensions, SDK, error. For example, mcc
        /// 310, mnc 260, language en, country US, orientation 1 and density 240 give
        /// -mcc310-mnc260-en-rUS-port-hdpi. Unset traits add nothing.
        /// </summary>
        private string generateQualifiers()
        {
            System.Text.StringBuilder value_ = new System.Text.StringBuilder();

            if (mcc != 0x0000)
            {
                // D3 pads to three digits, so mcc 1 becomes -mcc001. mnc is written unpadded.
                value_.Append("-mcc").Append(string.Format("{0:D3}", mcc));

                if (mnc != 0x0000)
                    value_.Append("-mnc").Append(mnc);
            }

            if (language[0] != 0x0000)
            {
                value_.Append('-').Append(language);

                // The region gets an -r prefix, as in -en-rUS.
                if (country[0] != 0x0000)
                    value_.Append("-r").Append(country);
            }

            // Size and long-ness share screenLayout. For example, 0x23 masks to 0x03 here (-large)
            // and to 0x20 below (-long).
            int screenLayoutSize = (int)screenLayout & MASK_SCREENSIZE;
            switch (screenLayoutSize)
            {
                case SCREENSIZE_SMALL:
                    value_.Append("-small");
                    break;
                case SCREENSIZE_NORMAL:
                    value_.Append("-normal");
                    break;
                case SCREENSIZE_LARGE:
                    value_.Append("-large");
                    break;
                case SCREENSIZE_XLARGE:
                    value_.Append("-xlarge");
                    break;
            }

            screenLayoutSize = (int)screenLayout & MASK_SCREENLONG;
            switch (screenLayoutSize)
            {
                case SCREENLONG_NO:
                    value_.Append("-notlong");
                    break;
                case SCREENLONG_YES:
                    value_.Append("-long");
                    break;
            }

            switch (orientation)
            {
                case ORIENTATION_PORT:
                    value_.Append("-port");
                    break;
                case ORIENTATION_LAND:
                    value_.Append("-land");
                    break;
                case ORIENTATION_SQUARE:
                    value_.Append("-square");
                    break;
            }

            // UI_MODE_TYPE_NORMAL adds no token, although any nonzero uiMode still raises the
            // natural SDK level to 8.
            int uiModeType = uiMode & MASK_UI_MODE_TYPE;
            switch (uiModeType)
            {
                case UI_MODE_TYPE_DESK:
                    value_.Append("-desk");
                    break;
                case UI_MODE_TYPE_CAR:
                    value_.Append("-car");
                    break;
            }

            int uiModeNight = uiMode & MASK_UI_MODE_NIGHT;
            switch (uiModeNight)
            {
                case UI_MODE_NIGHT_NO:
                    value_.Append("-notnight");
                    break;
                case UI_MODE_NIGHT_YES:
                    value_.Append("-night");
                    break;
            }

            // DENSITY_DEFAULT adds nothing. Values other than the named levels fall to the default
            // branch, so 213 becomes -213dpi.
            switch (density)
            {
                case DENSITY_NONE:
                    value_.Append("-nodpi");
                    break;
                case DENSITY_DEFAULT:
                    break;
                case DENSITY_LOW:
                    value_.Append("-ldpi");
                    break;
                case DENSITY_MEDIUM:
                    value_.Append("-mdpi");
                    break;
                case DENSITY_HIGH:
                    value_.Append("-hdpi");
                    break;
                case DENSITY_XHIGH:
                    value_.Append("-xhdpi");
                    break;
                default:
                    value_.Append('-').Append(density).Append("dpi");
                    break;
            }

            switch (touchscreen)
            {
                case TOUCHSCREEN_NOTOUCH:
                    value_.Append("-notouch");
                    break;
                case TOUCHSCREEN_STYLUS:
                    value_.Append("-stylus");
                    break;
                case TOUCHSCREEN_FINGER:
                    value_.Append("-finger");
                    break;
            }

            // inputFlags 0x06 gives -keyshidden here and -navexposed below, since 0x06 & 0x03 =
            // 0x02 and 0x06 & 0x0c = 0x04.
            int keysHidden = inputFlags & MASK_KEYSHIDDEN;
            switch (keysHidden)
            {
                case KEYSHIDDEN_NO:
                    value_.Append("-keysexposed");
                    break;
                case KEYSHIDDEN_YES:
                    value_.Append("-keyshidden");
                    break;
                case KEYSHIDDEN_SOFT:
                    value_.Append("-keyssoft");
                    break;
            }

            switch (keyboard)
            {
                case KEYBOARD_NOKEYS:
                    value_.Append("-nokeys");
                    break;
                case KEYBOARD_QWERTY:
                    value_.Append("-qwerty");
                    break;
                case KEYBOARD_12KEY:
                    value_.Append("-12key");
                    break;
            }

            int navHidden = inputFlags & MASK_NAVHIDDEN;
            switch (navHidden)
            {
                case NAVHIDDEN_NO:
                    value_.Append("-navexposed");
                    break;
                case NAVHIDDEN_YES:
                    value_.Append("-navhidden");
                    break;
            }

            switch (navigation)
            {
                case NAVIGATION_NONAV:
                    value_.Append("-nonav");
                    break;
                case NAVIGATION_DPAD:
                    value_.Append("-dpad");
                    break;
                case NAVIGATION_TRACKBALL:
                    value_.Append("-trackball");
                    break;
                case NAVIGATION_WHEEL:
                    value_.Append("-wheel");
                    break;
            }

            // Width 480 with height 800 gives -800x480, and so does width 800 with height 480.
            if (screenWidth != 0 && screenHeight != 0)
            {
                if (screenWidth > screenHeight)
                    value_.Append(string.Format("-{0:D}x{1:D}", screenWidth, screenHeight));
                else
                    value_.Append(string.Format("-{0:D}x{1:D}", screenHeight, screenWidth));
            }

            // With density 240 and no UI mode bits the natural level is 4. So sdkVersion 4 adds
            // nothing, while 11 adds -v11.
            if (sdkVersion > getNaturalSdkVersionRequirement())
                value_.Append("-v").Append(sdkVersion);

            // Post-increment, so the first invalid set gets -ERR0 and the next gets -ERR1.
            if (isInvalid)
                value_.Append("-ERR" + sErrCounter++);

            return value_.ToString();
        }

        /// <summary>
        /// Returns the lowest SDK level the other qualifiers already imply: 8 for any UI mode bits,
        /// 4 for screen size or long bits or any non-default density (including -1), and 0
        /// otherwise.
        /// </summary>
        private short getNaturalSdkVersionRequirement()
        {
            if ((uiMode & (MASK_UI_MODE_TYPE | MASK_UI_MODE_NIGHT)) != 0)
            {
                return 8;
            }

            if ((screenLayout & (MASK_SCREENSIZE | MASK_SCREENLONG)) != 0 || density != DENSITY_DEFAULT)
            {
                return 4;
            }

            return 0;
        }

        public override string ToString()
        {
            // An empty string, from the default constructor or from all-unset values, prints as
            // DEFAULT.
            if (getQualifiers().Equals(string.Empty))
            {
                return C_Default_Flag;
            }
            else
            {
                return getQualifiers();
            }
        }
    }

}
