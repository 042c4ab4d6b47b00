/*
 * Reads and writes INI-style settings in two sections. The system section holds first-start,
 * last-start, run-count and licensing flags, and a separate section holds one account-info string.
 * The instance constructor replaces the base system section with the extended SystemSection, which
 * the System property then casts back. The static constructor moves the data path to the shared
 * application data folder on Windows.
 */
using PermissionAuthority.Util.Config;
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Configuration
{
    internal class ZalrelinConfig : BaseConfig
    {
        private BlackberryKeyPairSection pinInfos;
        public static ZalrelinConfig AppConfig;

        /// <summary>
        /// The application local data path.
        /// </summary>
        public static string MyAppDataPath
        {
            get
            {
                return BaseConfig.MyAppDataPath;
            }
        }

        /// <summary>
        /// Runs once before first use. On Windows it points the inherited data path at the
        /// machine-wide common application data folder joined with the company and product names;
        /// otherwise that field is not touched here.
        /// </summary>
        static ZalrelinConfig()
        {
            if (OSUtils.IsWindows)
            {
                myAppDataPath = global::System.IO.PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Syromex.Forms.SimpleApplication.CompanyName, Syromex.Forms.SimpleApplication.ProductName);
            }
        }

        public ZalrelinConfig(string FileName, int productId, string productShortName, string productFullName)
            : base(FileName, productId, productShortName, productFullName)
        {
            // Replacing the base section here is what lets the System property cast system to
            // SystemSection without failing.
            system = new SystemSection(this, productId, productShortName, productFullName);
            pinInfos = new BlackberryKeyPairSection(this);
        }

        /// <summary>
        /// Defaults the product id to 818 with empty short and full names; callers that need real
        /// product names use the four-argument constructor.
        /// </summary>
        public ZalrelinConfig(string FileName)
            : this(FileName, 818, string.Empty, string.Empty)
        {
        }

        public new SystemSection System
        {
            get { return (SystemSection)system; }
        }

        public BlackberryKeyPairSection PinInfos
        {
            get { return pinInfos; }
        }

        /// <summary>
        /// This represents the "system" section of a INI file.
        /// </summary>
        public class SystemSection : BaseConfig.SystemSection
        {
            private int defalutProductId;
            private string productShortName;
            private string productFullName;

            private const string KeyAppExeName = "AppExeName";
            private const string KeyDefaultSkin = "DefaultSkin";
            private const string KeyDefaultLanguage = "DefaultLanguage";
            private const string firstStartTime = "FirstStartTime";
            private const string lastStartTime = "LastStartTime";
            private const string runTimeCount = "RunTimeCount";
            private const string FirstStart = "FirstLaunch";

            private const string KeyConnectTimeout = "ConnectTimeout";
            private const string KeyUnLimited = "UnLimited";
            private const string KeyUnRoot = "UnRoot";
            /// <summary>
            /// Captured once when the section is built, so CurrentStartTime and RunDays measure
            /// from that moment for the life of this object.
            /// </summary>
            private DateTime currentStartTime = DateTime.Now;

            public SystemSection(ZalrelinConfig config, int defalutProductId, string productShortName, string productFullName)
                : base(config, defalutProductId, productShortName, productFullName)
            {
                this.defalutProductId = defalutProductId;
                this.productShortName = productShortName;
                this.productFullName = productFullName;
            }


            public bool IsFirstStart
            {
                // A missing key reads as true, so a fresh configuration counts as a first start
                // until false is written.
                get { return Config.ReadBool(Section, FirstStart, true); }
                set
                {
                    Config.WriteBool(Section, FirstStart, value);
                }
            }

            public DateTime FirstStartTime
            {
                get { return Config.ReadDateTime(Section, firstStartTime, DateTime.MinValue); }
                set
                {
                    // Writes are ignored once IsFirstStart is false, so the first start time must
                    // be stored before the flag is cleared. The value is written as text in the
                    // yyyy-MM-dd HH:mm:ss pattern, which drops fractions of a second.
                    if (IsFirstStart)
                    {
                        Config.WriteValue(Section, firstStartTime, value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }

            public DateTime LastStartTime
            {
                // With no stored value this returns the current time, not DateTime.MinValue.
                get { return Config.ReadDateTime(Section, lastStartTime, DateTime.Now); }
                set { Config.WriteDateTime(Section, lastStartTime, value); }
            }

            public DateTime CurrentStartTime
            {
                get { return currentStartTime; }
            }

            public int RunDays
            {
                // Counts whole days only: a first start 3 days and 5 hours before the current
                // start gives 3. If no first start was ever saved, the count runs from
                // DateTime.MinValue and is very large.
                get { return (CurrentStartTime - FirstStartTime).Days; }
            }

            public int RunTimeCount
            {
                get { return Config.ReadInt(Section, runTimeCount, 1); }
                set { Config.WriteInt(Section, runTimeCount, value); }
            }

            public bool UnLimited
            {
                // Unlike the keys above, these go through the section's own ReadBool and WriteBool
                // helpers. A missing value means false.
                get { return ReadBool(KeyUnLimited, false); }
                set { WriteBool(KeyUnLimited, value); }
            }

            public bool Unroot
            {
                get
                {
                    // Read-only, and a missing value means true.
                    return ReadBool(KeyUnRoot, true);
                }
            }
        }

        /// <summary>
        /// Stores one free-form string under the BlackberryPinInfos section. An absent key reads as
        /// an empty string.
        /// </summary>
        public class BlackberryKeyPairSection : BaseConfig.ConfigSection
        {
            private const string Accounts = "AccountInfos";

            public BlackberryKeyPairSection(ZalrelinConfig config)
                : base(config, "BlackberryPinInfos")
            {

            }

            public string AccountInfos
            {
                get { return Config.ReadValue(Section, Accounts, string.Empty); }
                set { Config.WriteValue(Section, Accounts, value); }
            }
        }        
    }
}
