/*
 * Defines the application's settings file as a BaseConfig with three sections: system and usage
 * data, phone-to-phone transfer history, and restore timestamps. The first instance constructed
 * becomes the static AppConfig. Each section reads and writes its keys through the base helpers,
 * either its own ReadX and WriteX methods or Config.ReadX(Section, ...), and gets the given
 * default when a key is missing.
 */
using System;
using ZALRELIN.Device;
using DORLAVIO.Configuration;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

namespace ZALRELIN.Configuration.MT
{
    public class ZalrelinConfig : BaseConfig
    {
    	/// <summary>
    	/// Set only by the first ZalrelinConfig constructed; later instances leave it pointing at
    	/// the first.
    	/// </summary>
    	public static ZalrelinConfig AppConfig;
        public class SystemSection : BaseConfig.SystemSection
        {
            public SystemSection(ZalrelinConfig config, int defalutProductId, string productShortName, string productFullName)
                : base(config, defalutProductId, productShortName, productFullName)
            {
            }

            const string CloseOption = "CloseOption";
            const string CloseAsk = "CloseAsk";
            const string CloseOptionSaved = "CloseOptionSaved";           
            const string firstStartTime = "FirstStartTime";
        	const string lastStartTime = "LastStartTime";
            const string runTimeCount = "RunTimeCount";
            const string FirstStart = "FirstLaunch";
            const string SmartCopyToiTunesShowed = "SmartCopyToiTunesShowed";
            const string MaskShown = "MaskShown";
			const string KeyGivenFamilyNameStyle = "GivenFamilyNameStyle";
			
			/// <summary>
			/// Captured once when the section is created, so CurrentStartTime and RunDays measure
			/// from that moment rather than from each read.
			/// </summary>
			DateTime currentStartTime = DateTime.Now;
			const string KeylimitDeviceInfo = "deviceinfodata";
			
			public string limitDeviceInfo {
	            get
	            {
	                // These three settings are strings that read as empty when the key is absent.
	                return base.ReadValue(KeylimitDeviceInfo, string.Empty);
	            }
	            set
	            {
	                base.WriteValue(KeylimitDeviceInfo, value);
	            }
        	}
			const string KeyBusinesslimitDeviceEmail = "BusinesslimitDeviceEmail";
			public string BusinesslimitDeviceEmail {
	            get
	            {
	                return base.ReadValue(KeyBusinesslimitDeviceEmail, string.Empty);
	            }
	            set
	            {
	                base.WriteValue(KeyBusinesslimitDeviceEmail, value);
	            }
        	}
			const string KeyBusinesslimitDeviceNum = "BusinesslimitDeviceNum";
			public string BusinesslimitDeviceNum {
	            get
	            {
	                return base.ReadValue(KeyBusinesslimitDeviceNum, string.Empty);
	            }
	            set
	            {
	                base.WriteValue(KeyBusinesslimitDeviceNum, value);
	            }
        	}

            /// <summary>
            /// whether the mask has been shown
            /// </summary>
            public bool IsMaskShown
            {
                get
                {
                	// Reads false until true is written, so the mask counts as unshown at first.
                	return base.ReadBool(MaskShown, false);                    
                }
                set
                {
                    base.WriteBool(MaskShown, value);
                }
            }
            
            /// <summary>
            /// is Close("x" button clicked) message box shows.
            /// </summary>
            public bool IsFormCloseAsk
            {
                get
                {
                    // Defaults to true, so the close prompt is wanted until false is stored.
                    return Config.ReadBool(Section, CloseAsk, true);
                }
                set
                {
                    Config.WriteBool(Section, CloseAsk, value);
                }
            }

            /// <summary>
            /// close message box selection saved.
            /// 1. minize
            /// 2. exit
            /// </summary>
            public int FormCloseOption
            {
                get
                {
                    // Defaults to 1 when the key is absent.
                    return base.ReadInt(CloseOption, 1);
                }
                set
                {
                    base.WriteInt(CloseOption, value);
                }
            }            

            /// <summary>
            /// is Smart Copy to iTunes Showed
            /// </summary>
            public bool IsSmartCopyToiTunesShowed
            {
                get
                {
                    return Config.ReadBool(Section, SmartCopyToiTunesShowed, false);
                }
                set
                {
                    Config.WriteBool(Section, SmartCopyToiTunesShowed, value);
                }
            }
            
            /// <summary>
            /// is the first start of the application
            /// </summary>
            public bool IsFirstStart
            {
                get
                {
                    // Defaults to true until false is stored, and while it is true FirstStartTime
                    // can be written.
                    return Config.ReadBool(Section, FirstStart, true);
                }
                set
                {
                    Config.WriteBool(Section, FirstStart, value);
                }
            }
            
            /// <summary>
            /// the first time start up the application
            /// </summary>
            public DateTime FirstStartTime
            {
                get
                {
                    // Defaults to DateTime.MinValue when no first start time was written.
                    return Config.ReadDateTime(Section, firstStartTime, DateTime.MinValue);
                }
                set
                {
                    // Written only while IsFirstStart is still true; once the flag is cleared,
                    // later assignments are ignored. The value is stored as text in year-month-day
                    // hour:minute:second form.
                    if(IsFirstStart)
                    {
                        Config.WriteValue(Section, firstStartTime, value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }
            
            /// <summary>
        	/// the last time start up the application
        	/// </summary>
            public DateTime LastStartTime
            {
                get
                {
                    // Defaults to the moment of reading when nothing was stored.
                    return Config.ReadDateTime(Section, lastStartTime, DateTime.Now);
                }
                set
                {
                    Config.WriteDateTime(Section, lastStartTime, value);
                }
            }
            
             /// <summary>
        	/// the current time start up the application
        	/// </summary>
            public DateTime CurrentStartTime
            {
                get
                {
                	return currentStartTime;
                }
            }
            
            /// <summary>
            /// How many days after the first application start up.
            /// </summary>
            public int RunDays
            {
                get
                {
                    // Counts whole days, truncated, so a gap of 2 days 23 hours gives 2. If no
                    // first start time was written, FirstStartTime is DateTime.MinValue and the
                    // result is very large.
                    return (CurrentStartTime - FirstStartTime).Days;
                }
            }

            /// <summary>
            /// how many times the program run
            /// </summary>
            public int RunTimeCount
            {
                get
                {
                    // Defaults to 1 when the key is absent.
                    return Config.ReadInt(Section, runTimeCount, 1);
                }
                set
                {
                    Config.WriteInt(Section, runTimeCount, value);
                }
            }
        }

        public class PhoneTransferSection : BaseConfig.ConfigSection
        {

            public PhoneTransferSection(ZalrelinConfig config) : base(config, "PhoneTransfer") { }

            string LastPhoneTransferTimekey = "LastPhoneTransferTime";

            /// <summary>
            /// the last time phone to phone transfer
            /// </summary>
            public DateTime LastPhoneTransferTime
            {
                get
                {
                    // Defaults to the moment of reading when nothing was stored.
                    return base.ReadDateTime(LastPhoneTransferTimekey, DateTime.Now);
                }
                set
                {
                    base.WriteValue(LastPhoneTransferTimekey, value.ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }

            public void SaveTransferedHistory(string phone1PSN, string phone2PSN)
            {
                // Records a pair under both serials joined by an underscore, in the order given.
                base.WriteBool(phone1PSN + "_" + phone2PSN, true);
            }

            public bool IsPhoneTransfered(string phone1PSN, string phone2PSN)
            {
                // Checks both key orders, so the pair is unordered. After
                // SaveTransferedHistory("A","B") stores A_B, IsPhoneTransfered("B","A") misses
                // B_A, finds A_B and returns true.
                return (base.ReadBool(phone1PSN + "_" + phone2PSN, false) || base.ReadBool(phone2PSN + "_" + phone1PSN, false));
            }
        }



        public class RestoreiTunesSection : BaseConfig.ConfigSection
        {
            const string RestoreiTunesDate = "RestoreiTunesDate";
            const string RestoreiTunesMusicDate = "RestoreiTunesMusicDate";

            public RestoreiTunesSection(ZalrelinConfig config)
                : base(config, "RestoreiTunes")
            { }
           
          
            /// <summary>
            /// run restore
            /// </summary>
            public DateTime RestoreiTunesTime            
            {
                get
                {
                    // Falls back to a fixed early date when nothing was stored;
                    // RestoreiTunesMusicTime does the same.
                    return Config.ReadDateTime(Section, RestoreiTunesDate, new DateTime(1971, 1, 1));
                }
                set
                {
    				// The assigned value is not stored; any assignment records the current time.
    				// The music setter behaves the same way.
    				Config.WriteDateTime(Section,RestoreiTunesDate, DateTime.Now);
                }
                
            }
            
            public DateTime RestoreiTunesMusicTime            
            {
                get
                {
                    return Config.ReadDateTime(Section, RestoreiTunesMusicDate, new DateTime(1971, 1, 1));
                }
                set
                {
    				Config.WriteDateTime(Section,RestoreiTunesMusicDate, DateTime.Now);
                }
                
            }

            
        }

        public ZalrelinConfig(string FileName, MobilePlatformID defaultPlatform, int productId, string productShortName, string productFullName)
            : base(FileName, productId, productShortName, productFullName)
        {
        	// Only the first instance claims AppConfig; later instances leave it alone.
        	if ( ZalrelinConfig.AppConfig == null){
        		ZalrelinConfig.AppConfig = this;
        	}
        	
            system = new SystemSection(this, productId, productShortName, productFullName);
            phoneTransfer = new PhoneTransferSection(this);
            restoreiTunes = new RestoreiTunesSection(this);
        }



        /// <summary>
        /// Convenience overload that passes AllPlatform, product id 818 and empty product names to
        /// the main constructor.
        /// </summary>
        public ZalrelinConfig(string FileName)
            : this(FileName, MobilePlatformID.AllPlatform, 818, string.Empty, string.Empty)
        { }


        public new SystemSection System
        {
            get
            {
                // The cast succeeds because the main constructor, which both constructors reach,
                // stores a SystemSection in the base's system field.
                return (SystemSection)system;
            }
        }

        private PhoneTransferSection phoneTransfer;
        public PhoneTransferSection PhoneTransfer
        {
            get
            {
                return phoneTransfer;
            }
        }
        
        private RestoreiTunesSection restoreiTunes;
        public RestoreiTunesSection RestoreiTunes
        {
            get
            {
                return restoreiTunes;
            }
        }
        

    }
}
