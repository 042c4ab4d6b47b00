/*
 * Binds two Objective-C classes, ModuleCommon and ModuleURLManager, to C# by sending messages
 * through typed objc_msgSend wrappers, and puts a static helper, DraveBexConKit, in front of them.
 * The first read of WAFKitInstance loads a framework from the Frameworks folder by path and caches
 * one ModuleURLManager for key lookups and purchase clicks. Launching a module tries the native
 * launch selector, then the download selector. An older backup is opened by linking its folder
 * into a fresh temp directory and starting the backup module's executable with that link. The
 * helper also reports the preferred system language and free disk space.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Reflection;
using Foundation;
using ObjCRuntime;
using System.IO;

namespace SyroMex.DraveBexBackpMac
{   
    /// <summary>
    /// Each extern reuses objc_msgSend or objc_msgSendSuper under a different signature, because
    /// P/Invoke needs one fixed declaration per argument and return shape.
    /// </summary>
    internal class Messaging
    {
        // -------------------
        // Messaging utilities
        // -------------------
        const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
        public extern static bool bool_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
        public extern static bool bool_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
        public extern static IntPtr IntPtr_objc_msgSend (IntPtr receiever, IntPtr selector);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
        public extern static IntPtr IntPtr_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
        public extern static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
        public extern static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiever, IntPtr selector);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
        public extern static IntPtr IntPtr_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
        public extern static IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiever, IntPtr selector, IntPtr arg1);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
        public extern static void void_objc_msgSend_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2);

        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
        public extern static void void_objc_msgSendSuper_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2);

        /// <summary>
        /// Compared against the runtime type's assembly in the constructors. A subclass from
        /// another assembly gets IsDirectBinding false, and its calls go through objc_msgSendSuper.
        /// </summary>
        internal static Assembly this_assembly = typeof(Messaging).Assembly;
    }

    /// <summary>
    /// The true flag registers this type as a wrapper over an existing Objective-C class of that
    /// name rather than a new class.
    /// </summary>
    [Register ("ModuleCommon", true)]
    public class ModuleCommon : NSObject
    {
        const string selDownloadAppWithFunctionId_ = "downloadAppWithFunctionId:";
        const string selGetSystemLanName = "getSystemLanName";
        const string selLaunchAppWithFunctionId_ = "launchAppWithFunctionId:";
        const string selModuleAppPathWithFunctionId_ = "moduleAppPathWithFunctionId:";

        /// <summary>
        /// Class and selector handles are looked up once, when the type is initialized; the native
        /// class must already be loaded for class_ptr to be usable.
        /// </summary>
        static readonly IntPtr class_ptr = Class.GetHandle ("ModuleCommon");
        static readonly IntPtr selDownloadAppWithFunctionId_Handle = Selector.GetHandle (selDownloadAppWithFunctionId_);
        static readonly IntPtr selGetSystemLanNameHandle = Selector.GetHandle (selGetSystemLanName);
        static readonly IntPtr selLaunchAppWithFunctionId_Handle = Selector.GetHandle (selLaunchAppWithFunctionId_);
        static readonly IntPtr selModuleAppPathWithFunctionId_Handle = Selector.GetHandle (selModuleAppPathWithFunctionId_);

        public override IntPtr ClassHandle
        {
            get { return class_ptr; }
        }

        [EditorBrowsable (EditorBrowsableState.Advanced)]
        [Export ("init")]
        public ModuleCommon ()
            : base (NSObjectFlag.Empty)
        {
            // Direct binding sends init to this object's own handle, while a subclass from another
            // assembly sends it to the superclass. Either way the returned pointer becomes this
            // wrapper's handle.
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
            if (base.IsDirectBinding)
            {
                base.InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
                return;
            }
            base.InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (base.SuperHandle, Selector.GetHandle ("init")), "init");
        }

        /// <summary>
        /// Used by subclasses that run their own native initialization; only the binding mode is
        /// set here.
        /// </summary>
        [EditorBrowsable (EditorBrowsableState.Advanced)]
        protected ModuleCommon (NSObjectFlag t)
            : base (t)
        {
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
        }

        /// <summary>
        /// Wraps an already existing native object by its handle without sending init.
        /// </summary>
        [EditorBrowsable (EditorBrowsableState.Advanced)]
        protected internal ModuleCommon (IntPtr handle)
            : base (handle)
        {
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
        }

        [Export ("downloadAppWithFunctionId:")]
        public static bool downloadAppWithFunctionId (FunctionModuleID funId)
        {
            // Class method sent to the class handle with the enum as its int value; the native
            // bool is returned unchanged.
            return Messaging.bool_objc_msgSend_int (class_ptr, selDownloadAppWithFunctionId_Handle, (int)funId);
        }

        [Export ("getSystemLanName")]
        public static NSString getSystemLanName ()
        {
            // Runtime.GetNSObject wraps the returned pointer and gives null for nil.
            return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSend (class_ptr, selGetSystemLanNameHandle));
        }

        [Export ("launchAppWithFunctionId:")]
        public static bool launchAppWithFunctionId (FunctionModuleID funId)
        {
            return Messaging.bool_objc_msgSend_int (class_ptr, selLaunchAppWithFunctionId_Handle, (int)funId);
        }

        [Export ("moduleAppPathWithFunctionId:")]
        public static NSString moduleAppPathWithFunctionId (FunctionModuleID funId)
        {
            // Null when the native method returns nil, which launchOldBakWithPath checks before
            // building a path.
            return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSend_int (class_ptr, selModuleAppPathWithFunctionId_Handle, (int)funId));
        }
    }

    [Register ("ModuleURLManager", true)]
    public class ModuleURLManager : NSObject
    {
        const string selBuyClickedFuctionID_BuyType_ = "buyClickedFuctionID:buyType:";
        const string selObjectForKey_ = "objectForKey:";
        const string selShare = "share";

        static readonly IntPtr class_ptr = Class.GetHandle ("ModuleURLManager");
        static readonly IntPtr selBuyClickedFuctionID_BuyType_Handle = Selector.GetHandle (selBuyClickedFuctionID_BuyType_);
        static readonly IntPtr selObjectForKey_Handle = Selector.GetHandle (selObjectForKey_);
        static readonly IntPtr selShareHandle = Selector.GetHandle (selShare);

        public override IntPtr ClassHandle
        {
            get { return class_ptr; }
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable (EditorBrowsableState.Advanced)]
        [Export ("init")]
        public ModuleURLManager ()
            : base (NSObjectFlag.Empty)
        {
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
            if (base.IsDirectBinding)
            {
                base.InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
                return;
            }
            base.InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (base.SuperHandle, Selector.GetHandle ("init")), "init");
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable (EditorBrowsableState.Advanced)]
        protected ModuleURLManager (NSObjectFlag t)
            : base (t)
        {
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable (EditorBrowsableState.Advanced)]
        protected internal ModuleURLManager (IntPtr handle)
            : base (handle)
        {
            base.IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable), Export ("buyClickedFuctionID:buyType:")]
        public virtual void buyClickedFuctionID (NSString strFunctionID, BuyClickedType buyT)
        {
            // Rejected before messaging, because the call reads strFunctionID.Handle.
            if (strFunctionID == null)
                throw new ArgumentNullException ("strFunctionID");
            if (base.IsDirectBinding)
            {
                // BuyClickedType travels as its int value.
                Messaging.void_objc_msgSend_IntPtr_int (this.Handle, selBuyClickedFuctionID_BuyType_Handle, strFunctionID.Handle, (int)buyT);
                return;
            }
            Messaging.void_objc_msgSendSuper_IntPtr_int (base.SuperHandle, selBuyClickedFuctionID_BuyType_Handle, strFunctionID.Handle, (int)buyT);
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable), Export ("objectForKey:")]
        public virtual NSString objectForKey (NSString keyStr)
        {
            if (keyStr == null)
                throw new ArgumentNullException ("keyStr");
            if (base.IsDirectBinding)
            {
                // Null when the native method returns nil.
                return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selObjectForKey_Handle, keyStr.Handle));
            }
            return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSendSuper_IntPtr (base.SuperHandle, selObjectForKey_Handle, keyStr.Handle));
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable), Export ("share")]
        public static NSObject share ()
        {
            // Sent to the class handle, not to an instance; a nil reply gives null.
            return Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (class_ptr, selShareHandle));
        }
    }

    public class DraveBexConKit
    {
        /// <summary>
        /// Created at most once, and only after the framework loads. It stays null while loading
        /// fails, so each later read retries dlopen.
        /// </summary>
        static ModuleURLManager gModuleManager;

        static bool LoadFramework(string frameworkName)
        {
            // Climbs two levels from the app's base directory to find the Frameworks folder. The
            // binary path ends in
            // ".../Frameworks/DraveBexConnection.framework/DraveBexConnection", and a zero dlopen
            // handle means the file was missing or could not be loaded.
            var curParentPath = (Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()));
            var pathToTheFramework = $"{curParentPath}/Frameworks/{frameworkName}.framework/{frameworkName}";
            return ObjCRuntime.Dlfcn.dlopen(pathToTheFramework, 0) != IntPtr.Zero;
        }

        static ModuleURLManager WAFKitInstance
        {
            get
            {
                // If loading fails, callers get null from this property.
                if ((gModuleManager == null) && LoadFramework(connectionFrameworkName()))
                {
                    gModuleManager = new ModuleURLManager();
                }

                return gModuleManager;
            }
        }

        static string connectionFrameworkName()
        {
            return "DraveBexConnection";
        }

        public DraveBexConKit()
        {
        }

        public static string ObjectForKey(string keyStr)
        {
            // The managed string is copied into a new NSString. The explicit cast back gives null
            // when objectForKey returns nil.
            NSString str = new NSString(keyStr);
            return (string)WAFKitInstance.objectForKey(str);
        }

        public static void BuyClickedFuctionID(string strFunctionID, int bType)
        {
            NSString strFuncID = new NSString(strFunctionID);
            // The int is cast to BuyClickedType unchecked and sent on as its int value.
            WAFKitInstance.buyClickedFuctionID(strFuncID, (BuyClickedType)bType);
        }

        public static bool launchAppWithFunctionId(FunctionModuleID funId)
        {
	        // The value is not used; reading the property loads the framework before ModuleCommon
	        // is messaged.
	        var WAFKit = WAFKitInstance;

			bool success = ModuleCommon.launchAppWithFunctionId(funId);

            if (!success)
            {
                // If the launch fails, the download selector's result becomes the return value, so
                // true can come from either native call.
                success = ModuleCommon.downloadAppWithFunctionId(funId);
            }
            return success;
        }
       
        public static bool launchOldBakWithPath(string backPath)
        {
            // Returns false with no side effects when the backup folder does not exist.
            if (!Directory.Exists(backPath))
                return false;
            // Each call makes a new randomly named directory under the temp path. Inside it, a
            // link named drfoneoldbackup will point at backPath.
            string bakParent = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(bakParent);
            string bakFolder = Path.Combine(bakParent, "drfoneoldbackup");
            if (Directory.Exists(bakFolder))
                Directory.Delete(bakFolder);
            NSString strTmp = new NSString(bakFolder);
            NSError err;
            // Success of the link is judged by checking that the link path now resolves to a
            // directory.
            NSFileManager.DefaultManager.CreateSymbolicLink(bakFolder, backPath, out err);
            if (!Directory.Exists(bakFolder))
                return false;
            
            // make command 
            var WAFKit = WAFKitInstance;
            // A nil module path ends the call with false before any process is started.
            var appPathStr = ModuleCommon.moduleAppPathWithFunctionId(FunctionModuleID.kFunctionModuleID_BackupRestore);
            if (appPathStr == null)
                return false;
            // Appends the executable's location inside the app bundle. The task then gets two
            // arguments: the literal backuppath, followed by the link folder.
            appPathStr = appPathStr.AppendPathComponent(new NSString("Contents/MacOS/dr.rallalin-Recover"));
            NSTask oldBakTask = new NSTask();
            oldBakTask.LaunchPath = appPathStr;
            var argus = new string[2] { "backuppath", bakFolder };
            oldBakTask.Arguments = argus;
			// Launch starts the process and returns at once, so true means only that the process
			// was started.
			oldBakTask.Launch();
            return true;
        }

        //获取系统语言
        public static string getSystemLan()
        {
            string systemLan = "";
            // Tried in this order with StartsWith, so "zh-Hans-CN" gives "zh-Hans" and "en-GB"
            // gives "en". A tag such as "zh-HK" matches no entry.
            string[] StrLanguages = { "en", "fr", "de", "it", "nl", "pt", "ar", "es", "zh-Hans", "zh-Hant", "ja" };
	        // Preferred languages are scanned in the user's order, and the first one with a match
	        // wins; for example ["ko", "fr-CA"] gives "fr". An empty entry ends the scan with
	        // "en", and no match at all also gives "en".
	        for (int i = 0; i < NSLocale.PreferredLanguages.Length; i++)
            {
                string localeStr = (string)NSLocale.PreferredLanguages.GetValue(i);
	            if (string.IsNullOrEmpty(localeStr))
		            return "en";
                for (int j = 0; j < StrLanguages.Length; j++)
                {
                    if (localeStr.StartsWith(StrLanguages[j]))
                    {
                        systemLan = StrLanguages[j];
                        break;
                    }
                }
                if (string.IsNullOrEmpty(systemLan) == false)
                {
                    break;
                }
            }
            if (string.IsNullOrEmpty(systemLan))
            {
				systemLan = "en";
			}
	        return systemLan;
        }

        //获取app版本号
        public static string getAppVersion()
        {
            // Both lookups go through ObjectForKey, so they need the framework loaded and return
            // null when the native side has no value.
            return ObjectForKey("ProductVersionString");
        }
		
        public static string getAppPid()
        {
            var result = ObjectForKey("PID");
            return result;
        }

        public static ulong getDiskFreeSize(string getPath)
        {
            // A null or empty path gives 0 free bytes rather than an error.
            if (string.IsNullOrEmpty(getPath))
            {
                return 0;
            }
	        // FreeSize is the free space, in bytes, of the file system that holds getPath.
	        var attrs = NSFileManager.DefaultManager.GetFileSystemAttributes(getPath);
			return attrs.FreeSize;
        }
    }
}
