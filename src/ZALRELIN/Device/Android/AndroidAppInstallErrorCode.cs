/*
 * Defines the result codes for installing and uninstalling Android apps: general failures such as
 * a confirmation timeout or a missing device, codes matching the package manager's install errors,
 * and extra names that reuse those codes' values. The extra names add no new values. Converting a
 * shared value to text can therefore give back any one of the names that hold it.
 */
using System.Reflection;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum AndroidAppInstallErrorCode
    {
        /// <summary>
        /// Only Unknown is numbered; the rest take values in order, so inserting a member shifts
        /// every later value.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Default is 0, the same as Unknown, which is also the value of an uninitialised field of
        /// this type. Confirm follows it as 1.
        /// </summary>
        Default = Unknown,

        /// <summary>
        /// 确认框超时
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        Confirm,

        /// <summary>
        /// Exclude keeps member names through renaming, so names can be matched as text.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        DeviceOffline,
        /// <summary>
        /// DeviceNotExists is 3 here but 4 in the uninstall enum, so a value cannot be cast from
        /// one enum to the other and keep its meaning.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        DeviceNotExists,

        #region pm error code

        /// <summary>
        /// The package manager codes run from CanceledByUser at 4 to UnknownSources at 33, which
        /// makes NeedRestoreApp 34.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        CanceledByUser,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InstallCanceledByUser,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        AlreadyExists,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InvalidApk,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InvalidUri,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InsufficientStorage,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        DuplicatePackage,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        NoSharedUser,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        UpdateIncompatible,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        SharedUserIncompatible,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        MissingSharedLibrary,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        ReplaceCouldntDelete,
        /// <summary>
        /// Dexopt is 16 and OlderSdk 17; the InstallFailed names below reuse these numbers.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        Dexopt,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        OlderSdk,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        ConflictingProvider,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        NewerSdk,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        TestOnly,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        CpuAbiIncompatible,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        FailedMissingFeature,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        ContainerError,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InvalidInstallLocation,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        MediaUnavailable,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InternalError,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        InconsistentCertificate,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        ManifestMalformed,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        UnexpectedException,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        NoCertificates,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        PermissionDenied,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        VerificationTimeout,
        [Obfuscation(Feature = "renaming", Exclude = true)]
        UnknownSources,
        #endregion

        /// <summary>
        /// The phone-side helper app must be installed again (the user confirms on the phone).
        /// </summary>
        NeedRestoreApp,

        // The names the UI uses for the pm error codes above.
        InstallFailedAlreadyExists = AlreadyExists,
        /// <summary>
        /// Each name here holds the same value as its target, for example InstallFailedInvalidApk
        /// and InvalidApk are both 7. A switch therefore cannot have a case for both names.
        /// </summary>
        InstallFailedInvalidApk = InvalidApk,
        InstallFailedInsufficientStorage = InsufficientStorage,
        InstallFailedUpdateIncompatible = UpdateIncompatible,
        InstallFailedSharedUserIncompatible = SharedUserIncompatible,
        InstallFailedDexOpt = Dexopt,
        InstallFailedOlderSdk = OlderSdk,
        InstallFailedConflictingProvider = ConflictingProvider,
        InstallFailedMissingFeature = FailedMissingFeature,
        InstallFailedContainerError = ContainerError,
        InstallFailedMediaUnavailable = MediaUnavailable,
        /// <summary>
        /// The parse-failure names point at UnexpectedException (29), NoCertificates (30),
        /// InconsistentCertificate (27) and ManifestMalformed (28).
        /// </summary>
        InstallParseFailedUnexpectedException = UnexpectedException,
        InstallParseFailedNoCertificates = NoCertificates,
        InstallParseFailedInconsistentCertificates = InconsistentCertificate,
        /// <summary>
        /// A member added after this line without a value would take 29, the value of
        /// UnexpectedException. New codes need an explicit value or a place before NeedRestoreApp.
        /// </summary>
        InstallParseFailedManifestMalformed = ManifestMalformed
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum AndroidAppUninstallErrorCode
    {
        [Obfuscation(Feature = "renaming", Exclude = true)]
        Unknown = 0,
        /// <summary>
        /// Default is again 0, an alias of Unknown.
        /// </summary>
        Default = Unknown,

        /// <summary>
        /// 确认框超时
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        Confirm = 2,

        /// <summary>
        /// Confirm, DeviceOffline and DeviceNotExists have fixed values 2, 3 and 4, which leave 1
        /// unused; the later members follow on from 5.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        DeviceOffline = 3,
        /// <summary>
        /// Values 2 to 4 here do not match the install enum, where Confirm, DeviceOffline and
        /// DeviceNotExists are 1 to 3.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        DeviceNotExists = 4,

        /// <summary>
        /// SystemAppNoRoot follows DeviceNotExists and takes 5. SystemAppDeleteApkFailed is 6 and
        /// RemountBlockFailed is 7.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        SystemAppNoRoot,

        [Obfuscation(Feature = "renaming", Exclude = true)]
        SystemAppDeleteApkFailed,

        [Obfuscation(Feature = "renaming", Exclude = true)]
        RemountBlockFailed
    }
}
