/*
 * Speaks the lockdown request/response protocol to an iOS device over a usbmuxd connection. Each
 * call builds an NSDictionary, tags it with a "Request" verb and sends it as an XML property list
 * on one socket; the reply must echo that verb, and its "Result" or "Error" string is then mapped
 * to a LockdownErrorCode. Connect, or AutoConnect as used by the parameterless pairing calls, must
 * succeed first, because Request returns NotConnected otherwise; StartSession may then switch that
 * same socket to SSL using the device's pair record. Pairing calls share the pair record held on
 * the AMDeviceId, generating one from the device public key when none exists and saving or
 * deleting it through UserPref after the device answers. StartService opens a second usbmuxd
 * connection to the port the device returns and hands that socket to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Extensions;
using ZALRELIN.Serialization;
using ZALRELIN.Virtual.Mobile;
using ZALRELIN.Networking;


namespace ZALRELIN.Device.IOS.Protocols
{
    public class LockdownClient : IDisposable
    {
        /// <summary>
        /// Sent as "ProtocolVersion" in QueryType, StartSession, GetValue and every DoPair request,
        /// but not in SetValue, RemoveValue, Goodbye, Activate, Deactivate, EnterRecovery or
        /// StartService.
        /// </summary>
        private const string LOCKDOWN_PROTOCOL_VERSION = "2";
        /// <summary>
        /// Device-side port that Connect asks usbmuxd to open for the lockdown conversation;
        /// service ports from StartService are separate and come from the device's reply.
        /// </summary>
        private const int LOCKDOWN_PORT = 62078;

        /// <summary>
        /// Device handle supplying the usbmuxd id, PSN, HostID, SystemBuid and the shared pair
        /// record; Connect returns DeviceRefNoGood when it is null, but most other members
        /// dereference it without a check.
        /// </summary>
        private AMDeviceId id;
        /// <summary>
        /// The single lockdown connection that Request always writes to and reads from;
        /// StartSession may switch its socket to SSL, and Close tears it down.
        /// </summary>
        private USBMuxdClient connection;
        /// <summary>
        /// A non-empty value means a session is active; StartSession replaces it and StopSession
        /// clears it to null.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// True when the device answered StartSession with EnableSessionSSL; StopSession sends its
        /// request only when this flag and the socket's own SSL state are both set.
        /// </summary>
        private bool useSSL = false;
        /// <summary>
        /// Reverse of errorMap, filled only by the static constructor; StringFromErrorCode reads
        /// it.
        /// </summary>
        private static readonly Dictionary<LockdownErrorCode, string> errorStrMap = new Dictionary<LockdownErrorCode, string>();
        /// <summary>
        /// Maps the text found in a reply's "Error" field to an enum value; lookups are exact and
        /// case-sensitive, so any other spelling becomes Undefined in ErrorCodeFromString. The
        /// provisioning-profile entry is keyed by a full sentence, not by a single identifier.
        /// </summary>
        private static readonly Dictionary<string, LockdownErrorCode> errorMap = new Dictionary<string, LockdownErrorCode>
        {
            { "Undefined", LockdownErrorCode.Undefined },
            { "BadHeader", LockdownErrorCode.BadHeader },
            { "NoResources", LockdownErrorCode.NoResources },
            { "Read", LockdownErrorCode.Read },
            { "Write", LockdownErrorCode.Write },
            { "UnknownPacket", LockdownErrorCode.UnknownPacket },
            { "InvalidArgument", LockdownErrorCode.InvalidArgument },
            { "NotFound", LockdownErrorCode.NotFound },
            { "IsDirectory", LockdownErrorCode.IsDirectory },
            { "Permission", LockdownErrorCode.Permission },
            { "NotConnected", LockdownErrorCode.NotConnected },
            { "TimeOut", LockdownErrorCode.TimeOut },
            { "Overrun", LockdownErrorCode.Overrun },
            { "EOF", LockdownErrorCode.EOF },
            { "Unsupported", LockdownErrorCode.Unsupported },
            { "FileExists", LockdownErrorCode.FileExists },
            { "Busy", LockdownErrorCode.Busy },
            { "Crypto", LockdownErrorCode.Crypto },
            { "InvalidResponse", LockdownErrorCode.InvalidResponse },
            { "MissingKey", LockdownErrorCode.MissingKey },
            { "MissingValue", LockdownErrorCode.MissingValue },
            { "GetProhibited", LockdownErrorCode.GetProhibited },
            { "SetProhibited", LockdownErrorCode.SetProhibited },
            { "RemoveProhibited", LockdownErrorCode.RemoveProhibited },
            { "ImmutableValue", LockdownErrorCode.ImmutableValue },
            { "PasswordProtected", LockdownErrorCode.PasswordProtected },
            { "MissingHostID", LockdownErrorCode.MissingHostID },
            { "InvalidHostID", LockdownErrorCode.InvalidHostID },
            { "SessionActive", LockdownErrorCode.SessionActive },
            { "SessionInactive", LockdownErrorCode.SessionInactive },
            { "MissingSessionID", LockdownErrorCode.MissingSessionID },
            { "InvalidSessionID", LockdownErrorCode.InvalidSessionID },
            { "MissingService", LockdownErrorCode.MissingService },
            { "InvalidService", LockdownErrorCode.InvalidService },
            { "InvalidCheckin", LockdownErrorCode.InvalidCheckin },
            { "CheckinTimeout", LockdownErrorCode.CheckinTimeout },
            { "MissingPairRecord", LockdownErrorCode.MissingPairRecord },
            { "InvalidActivationRecord", LockdownErrorCode.InvalidActivationRecord },
            { "MissingActivationRecord", LockdownErrorCode.MissingActivationRecord },
            { "WrongDroid", LockdownErrorCode.WrongDroid },
            { "SUVerification", LockdownErrorCode.SUVerification },
            { "SUPatch", LockdownErrorCode.SUPatch },
            { "SUFirmware", LockdownErrorCode.SUFirmware },
            { "ProvisioningProfileNotValid", LockdownErrorCode.ProvisioningProfileNotValid },
            { "SendMessage", LockdownErrorCode.SendMessage },
            { "ReceiveMessage", LockdownErrorCode.ReceiveMessage },
            { "MissingOptions", LockdownErrorCode.MissingOptions },
            { "MissingImageType", LockdownErrorCode.MissingImageType },
            { "DigestFailed", LockdownErrorCode.DigestFailed },
            { "StartService", LockdownErrorCode.StartService },
            { "InvalidDiskImage", LockdownErrorCode.InvalidDiskImage },
            { "MissingDigest", LockdownErrorCode.MissingDigest },
            { "Mux", LockdownErrorCode.Mux },
            { "ApplicationAlreadyInstalled", LockdownErrorCode.ApplicationAlreadyInstalled },
            { "ApplicationMoveFailed", LockdownErrorCode.ApplicationMoveFailed },
            { "ApplicationSINFCaptureFailed", LockdownErrorCode.ApplicationSINFCaptureFailed },
            { "ApplicationSandboxFailed", LockdownErrorCode.ApplicationSandboxFailed },
            { "ApplicationVerificationFailed", LockdownErrorCode.ApplicationVerificationFailed },
            { "ArchiveDestructionFailed", LockdownErrorCode.ArchiveDestructionFailed },
            { "BundleVerificationFailed", LockdownErrorCode.BundleVerificationFailed },
            { "CarrierBundleCopyFailed", LockdownErrorCode.CarrierBundleCopyFailed },
            { "CarrierBundleDirectoryCreationFailed", LockdownErrorCode.CarrierBundleDirectoryCreationFailed },
            { "CarrierBundleMissingSupportedSIMs", LockdownErrorCode.CarrierBundleMissingSupportedSIMs },
            { "CommCenterNotificationFailed", LockdownErrorCode.CommCenterNotificationFailed },
            { "ContainerCreationFailed", LockdownErrorCode.ContainerCreationFailed },
            { "ContainerP0wnFailed", LockdownErrorCode.ContainerP0wnFailed },
            { "ContainerRemovalFailed", LockdownErrorCode.ContainerRemovalFailed },
            { "EmbeddedProfileInstallFailed", LockdownErrorCode.EmbeddedProfileInstallFailed },
            { "Error", LockdownErrorCode.Error },
            { "ExecutableTwiddleFailed", LockdownErrorCode.ExecutableTwiddleFailed },
            { "ExistenceCheckFailed", LockdownErrorCode.ExistenceCheckFailed },
            { "InstallMapUpdateFailed", LockdownErrorCode.InstallMapUpdateFailed },
            { "ManifestCaptureFailed", LockdownErrorCode.ManifestCaptureFailed },
            { "MapGenerationFailed", LockdownErrorCode.MapGenerationFailed },
            { "MissingBundleExecutable", LockdownErrorCode.MissingBundleExecutable },
            { "MissingBundleIdentifier", LockdownErrorCode.MissingBundleIdentifier },
            { "MissingBundlePath", LockdownErrorCode.MissingBundlePath },
            { "MissingContainer", LockdownErrorCode.MissingContainer },
            { "NotificationFailed", LockdownErrorCode.NotificationFailed },
            { "PackageExtractionFailed", LockdownErrorCode.PackageExtractionFailed },
            { "PackageInspectionFailed", LockdownErrorCode.PackageInspectionFailed },
            { "PackageMoveFailed", LockdownErrorCode.PackageMoveFailed },
            { "PathConversionFailed", LockdownErrorCode.PathConversionFailed },
            { "RestoreContainerFailed", LockdownErrorCode.RestoreContainerFailed },
            { "SeatbeltProfileRemovalFailed", LockdownErrorCode.SeatbeltProfileRemovalFailed },
            { "StageCreationFailed", LockdownErrorCode.StageCreationFailed },
            { "SymlinkFailed", LockdownErrorCode.SymlinkFailed },
            { "iTunesArtworkCaptureFailed", LockdownErrorCode.iTunesArtworkCaptureFailed },
            { "iTunesMetadataCaptureFailed", LockdownErrorCode.iTunesMetadataCaptureFailed },
            { "AlreadyArchived", LockdownErrorCode.AlreadyArchived },
            { "ServiceLimit", LockdownErrorCode.ServiceLimit },
            { "InvalidPairRecord", LockdownErrorCode.InvalidPairRecord },
            { "ServiceProhibited", LockdownErrorCode.ServiceProhibited },
            { "CheckinSetupFailed", LockdownErrorCode.CheckinSetupFailed },
            { "CheckinConnectionFailed", LockdownErrorCode.CheckinConnectionFailed },
            { "CheckinReceiveFailed", LockdownErrorCode.CheckinReceiveFailed },
            { "CheckinResponseFailed", LockdownErrorCode.CheckinResponseFailed },
            { "CheckinSendFailed", LockdownErrorCode.CheckinSendFailed },
            { "MuxCreateListener", LockdownErrorCode.MuxCreateListener },
            { "MuxGetListener", LockdownErrorCode.MuxGetListener },
            { "MuxConnect", LockdownErrorCode.MuxConnect },
            { "UnknownCommand", LockdownErrorCode.UnknownCommand },
            { "APIInternal", LockdownErrorCode.APIInternal },
            { "SavePairRecordFailed", LockdownErrorCode.SavePairRecordFailed },
            { "CheckinOutOfMemory", LockdownErrorCode.CheckinOutOfMemory },
            { "DeviceTooNew", LockdownErrorCode.DeviceTooNew },
            { "DeviceRefNoGood", LockdownErrorCode.DeviceRefNoGood },
            { "CannotTranslate", LockdownErrorCode.CannotTranslate },
            { "MobileImageMounterMissingImageSignature", LockdownErrorCode.MobileImageMounterMissingImageSignature },
            { "MobileImageMounterResponseCreationFailed", LockdownErrorCode.MobileImageMounterResponseCreationFailed },
            { "MobileImageMounterMissingImageType", LockdownErrorCode.MobileImageMounterMissingImageType },
            { "MobileImageMounterMissingImagePath", LockdownErrorCode.MobileImageMounterMissingImagePath },
            { "MobileImageMounterImageMapLoadFailed", LockdownErrorCode.MobileImageMounterImageMapLoadFailed },
            { "MobileImageMounterAlreadyMounted", LockdownErrorCode.MobileImageMounterAlreadyMounted },
            { "MobileImageMounterImageMoveFailed", LockdownErrorCode.MobileImageMounterImageMoveFailed },
            { "MobileImageMounterMountPathMissing", LockdownErrorCode.MobileImageMounterMountPathMissing },
            { "MobileImageMounterMountPathNotEmpty", LockdownErrorCode.MobileImageMounterMountPathNotEmpty },
            { "MobileImageMounterImageMountFailed", LockdownErrorCode.MobileImageMounterImageMountFailed },
            { "MobileImageMounterTrustCacheLoadFailed", LockdownErrorCode.MobileImageMounterTrustCacheLoadFailed },
            { "MobileImageMounterDigestFailed", LockdownErrorCode.MobileImageMounterDigestFailed },
            { "MobileImageMounterDigestCreationFailed", LockdownErrorCode.MobileImageMounterDigestCreationFailed },
            { "MobileImageMounterImageVerificationFailed", LockdownErrorCode.MobileImageMounterImageVerificationFailed },
            { "MobileImageMounterImageInfoCreationFailed", LockdownErrorCode.MobileImageMounterImageInfoCreationFailed },
            { "MobileImageMounterImageMapStoreFailed", LockdownErrorCode.MobileImageMounterImageMapStoreFailed },
            { "BonjourSetup", LockdownErrorCode.BonjourSetup },
            { "DeviceOSVersionTooLow", LockdownErrorCode.DeviceOSVersionTooLow },
            { "NoWifiSyncSupport", LockdownErrorCode.NoWifiSyncSupport },
            { "DeviceFamilyNotSupported", LockdownErrorCode.DeviceFamilyNotSupported },
            { "EscrowLocked", LockdownErrorCode.EscrowLocked },
            { "PairingProhibited", LockdownErrorCode.PairingProhibited },
            { "ProhibitedBySupervision", LockdownErrorCode.ProhibitedBySupervision },
            { "DeviceDisconnected", LockdownErrorCode.DeviceDisconnected },
            { "TooBig", LockdownErrorCode.TooBig },
            { "PackagePatchFailed", LockdownErrorCode.PackagePatchFailed },
            { "IncorrectArchitecture", LockdownErrorCode.IncorrectArchitecture },
            { "PluginCopyFailed", LockdownErrorCode.PluginCopyFailed },
            { "BreadcrumbFailed", LockdownErrorCode.BreadcrumbFailed },
            { "BreadcrumbUnlock", LockdownErrorCode.BreadcrumbUnlock },
            { "GeoJSONCaptureFailed", LockdownErrorCode.GeoJSONCaptureFailed },
            { "NewsstandArtworkCaptureFailed", LockdownErrorCode.NewsstandArtworkCaptureFailed },
            { "MissingCommand", LockdownErrorCode.MissingCommand },
            { "NotEntitled", LockdownErrorCode.NotEntitled },
            { "MissingPackagePath", LockdownErrorCode.MissingPackagePath },
            { "MissingContainerPath", LockdownErrorCode.MissingContainerPath },
            { "MissingApplicationIdentifier", LockdownErrorCode.MissingApplicationIdentifier },
            { "MissingAttributeValue", LockdownErrorCode.MissingAttributeValue },
            { "LookupFailed", LockdownErrorCode.LookupFailed },
            { "DictCreationFailed", LockdownErrorCode.DictCreationFailed },
            { "UserDeniedPairing", LockdownErrorCode.UserDeniedPairing },
            { "PairingDialogResponsePending", LockdownErrorCode.PairingDialogResponsePending },
            { "InstallProhibited", LockdownErrorCode.InstallProhibited },
            { "UninstallProhibited", LockdownErrorCode.UninstallProhibited },
            { "FMiPProtected", LockdownErrorCode.FMiPProtected },
            { "MCProtected", LockdownErrorCode.MCProtected },
            { "MCChallengeRequired", LockdownErrorCode.MCChallengeRequired },
            { "MissingBundleVersion", LockdownErrorCode.MissingBundleVersion },
            { "A valid provisioning profile for this executable was not found.", LockdownErrorCode.ProfileNotFound },
            { "EscrowFailure", LockdownErrorCode.EscrowFailure }
        };

        /// <summary>
        /// Static field initializers run before this body, so both dictionaries already exist when
        /// the loop copies errorMap into the reverse map.
        /// </summary>
        static LockdownClient()
        {
            foreach (var kv in errorMap)
            {
                // Indexer assignment means a code shared by two names keeps just one of them
                // instead of throwing.
                errorStrMap[kv.Value] = kv.Key;
            }
        }
        /// <summary>
        /// 各错误码对应的字符串
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string StringFromErrorCode(LockdownErrorCode errorCode)
        {
            string value;
            // Codes with no entry in errorMap fall through to the empty string; Success, for
            // example, has no entry, so StringFromErrorCode(Success) returns "".
            if (!errorStrMap.TryGetValue(errorCode, out value))
            {
                value = string.Empty;
            }
            return value;
        }
        
        public LockdownClient(AMDeviceId id)
        {
            this.id = id;
            // The connection object is created here but not opened; nothing talks to the device
            // until Connect or AutoConnect runs.
            this.connection = new USBMuxdClient(5000);
        }

        #region IDisposable

        ~LockdownClient()
        {
            // The finalizer path passes false, and Dispose(bool) does nothing in that case, so an
            // undisposed client never closes its connection or ends its session from the
            // finalizer.
            this.Dispose(false);
        }

        public void Dispose()
        {
            // Only this explicit path reaches Close; suppressing finalization afterwards is safe
            // because the false branch would do nothing anyway.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }

        #endregion IDisposable

        #region Api

        public LockdownErrorCode Close()
        {
            // Stays Undefined when there is no open connection, and also when StopSession throws
            // or finds no session to end.
            var result = LockdownErrorCode.Undefined;

            if (connection.Connected)
            {
                try
                {
                    // Ending the session first lets StopSession still send over the open socket;
                    // an exception is logged and swallowed so the connection below is closed
                    // regardless.
                    result = StopSession();
                }
                catch (Exception e) 
                {
                    Loger.WriteLine("Stop Session Error: ", e);
                }
                
                this.connection.Close();
            }

            return result;
        }

        /// <summary>
        /// Opens the lockdown port through usbmuxd and checks that the service answering is
        /// lockdown before reporting Success. It does not look at whether a connection is already
        /// open, so AutoConnect is the call to use for reuse.
        /// </summary>
        public LockdownErrorCode Connect()
        {
            LockdownErrorCode result = LockdownErrorCode.Undefined;

            if (this.id != null)
            {
                // The device's usbmuxd id picks the target device and LOCKDOWN_PORT picks the
                // service on it.
                var r = this.connection.Connect(this.id.Id, LOCKDOWN_PORT);
                if (r == usbmuxd_result.Ok)
                {
                    string type;
                    // QueryType is the first lockdown exchange on the new socket, so a wrong
                    // service or a dead link shows up here.
                    if (this.QueryType(out type))
                    {
                        if (type == "com.apple.mobile.lockdown")
                        {
                            result = LockdownErrorCode.Success;
                        }
                        else
                        {
                            // Close rather than connection.Close so that any session state is also
                            // cleared; the caller gets Mux to tell a wrong service apart from a
                            // failed query.
                            this.Close();
                            result = LockdownErrorCode.Mux;
                        }
                    }
                    else
                    {
                        // A failed QueryType closes the socket and leaves result as Undefined, so
                        // the caller cannot tell read, write or mismatched-reply failures apart
                        // here.
                        this.connection.Close();
                    }
                }
                else
                {
                    // The connection is closed before mapping, so every non-Ok outcome leaves the
                    // client disconnected.
                    this.connection.Close();

                    switch (r)
                    {
                        // These generic usbmuxd failures and any unlisted value all leave result
                        // as Undefined.
                        case usbmuxd_result.OpenFailed:
                        case usbmuxd_result.BrowseFailed:
                        case usbmuxd_result.ReadSocketFailed:
                        case usbmuxd_result.WriteSocketFailed:
                        case usbmuxd_result.ConnectFailed:
                        case usbmuxd_result.RegisterFailed:
                        case usbmuxd_result.ListenFailed:
                        case usbmuxd_result.Failed:
                            break;

                        // Only these four usbmuxd results get a specific code; for example Timeout
                        // becomes TimeOut and CONNREFUSED becomes MuxConnect.
                        case usbmuxd_result.CONNREFUSED:
                            result = LockdownErrorCode.MuxConnect;
                            break;
                        case usbmuxd_result.BADCOMMAND:
                            result = LockdownErrorCode.BadHeader;
                            break;

                        case usbmuxd_result.NotConnect:
                            result = LockdownErrorCode.NotConnected;
                            break;

                        case usbmuxd_result.Timeout:
                            result = LockdownErrorCode.TimeOut;
                            break;

                        default:
                            break;
                    }
                }
            }
            else
            {
                // A null device handle is reported without creating any connection.
                result = LockdownErrorCode.DeviceRefNoGood;
            }

            return result;
        }

        public LockdownErrorCode AutoConnect()
        {
            LockdownErrorCode result = LockdownErrorCode.Undefined;

            // An open connection is reported as Success without any new exchange, so a connection
            // whose device has gone away surfaces only on the next Request.
            if (this.connection.Connected)
            {
                result = LockdownErrorCode.Success;
            }
            else
            {
                result = this.Connect();
            }

            return result;
        }

        /// <summary>
        /// 是否已配对
        /// </summary>
        /// <returns></returns>
        public Boolean HasPaired()
        {
            // Reads the flag cached on the device handle; no request is sent to the device.
            return this.id.HasPaired;
        }

        /// <summary>
        /// 配对验证
        /// </summary>
        /// <returns></returns>
        public LockdownErrorCode ValidatePair()
        {
            // Connects if needed and then validates the stored pair record; unlike CheckPair and
            // Pair, it never generates a record or re-pairs.
            LockdownErrorCode result = LockdownErrorCode.Undefined;

            result = this.AutoConnect();
            if (result == LockdownErrorCode.Success)
            {
                result = LockdownErrorCode.Undefined;

                PairRecordData pair = id.PairRecord;
                if (pair == null)
                {
                    // Returned after connecting, so the connection stays open even though no
                    // validation happened.
                    return LockdownErrorCode.MissingPairRecord;
                }

                // Any code from the ValidatePair reply is passed through unchanged, including
                // InvalidHostID or InvalidPairRecord.
                result = this.ValidatePair(pair);
            }

            return result;
        }

        /// <summary>
        /// 检查，并创建配对
        /// </summary>
        /// <returns></returns>
        public LockdownErrorCode CheckPair()
        {
            // The initial value is overwritten by AutoConnect straight away; MissingPairRecord is
            // returned only from the explicit return below.
            LockdownErrorCode result = LockdownErrorCode.MissingPairRecord;

            result = this.AutoConnect();
            if (result == LockdownErrorCode.Success)
            {                
                PairRecordData pairRecord = this.id.PairRecord;
                if (pairRecord == null)
                {
                    // GeneratePairRecord needs an open connection and the device public key; it
                    // also stores the new record on the device handle, but nothing is written to
                    // UserPref until a Pair request succeeds.
                    pairRecord = GeneratePairRecord();
                    if (pairRecord == null)
                    {
                        return LockdownErrorCode.MissingPairRecord;
                    }
                }

                if (pairRecord != null)
                {
                    // The record, stored or just generated, is validated first; only certain
                    // failures lead to a full pairing.
                    result = this.ValidatePair(pairRecord);
                    // A Read result, meaning the validation request was sent but no reply packet
                    // came back, is reported as Success to the caller.
                    if (result == LockdownErrorCode.Read)
                    {
                        result = LockdownErrorCode.Success;
                    }
                    else if (result == LockdownErrorCode.InvalidHostID
                        || result == LockdownErrorCode.InvalidPairRecord)
                    {
                        // Passing null makes DoPair generate a fresh record before sending Pair,
                        // instead of resending the one the device just rejected.
                        result = this.Pair(null);
                    }
                }
                else
                {
                    result = this.Pair(pairRecord);
                }
            }

            return result;
        }

        //检查/create一个pir/建立一个配对
        public LockdownErrorCode Pair()
        {
            // The initial value is overwritten by AutoConnect before it is ever returned.
            LockdownErrorCode result = LockdownErrorCode.MissingPairRecord;

            result = this.AutoConnect();
            if (result == LockdownErrorCode.Success)
            {
                PairRecordData pairRecord = id.PairRecord;
                if (pairRecord == null)
                {
                    // Unlike CheckPair, a null result is not returned here; it falls to the else
                    // branch, where Pair(null) lets DoPair try generating again.
                    pairRecord = GeneratePairRecord();
                }

                // Validation is attempted only for a record already marked as paired; a new or
                // unconfirmed record goes straight to a Pair request. Example: a record just
                // generated by GeneratePairRecord has not been confirmed, so Pair(pairRecord)
                // runs.
                if (pairRecord != null && pairRecord.HasPaired)
                {
                    result = this.ValidatePair(pairRecord);
                    // Same handling as in CheckPair: Read becomes Success, and a rejected host id
                    // or record triggers a fresh Pair(null).
                    if (result == LockdownErrorCode.Read)
                    {
                        result = LockdownErrorCode.Success;
                    }
                    else if (result == LockdownErrorCode.InvalidHostID
                        || result == LockdownErrorCode.InvalidPairRecord)
                    {
                        result = this.Pair(null);
                    }
                }
                else
                {
                    result = this.Pair(pairRecord);
                }
            }

            return result;
        }

        public LockdownErrorCode Unpair()
        {
            LockdownErrorCode result = LockdownErrorCode.MissingPairRecord;

            // Without a stored record nothing is sent, and the AutoConnect result, usually
            // Success, is returned.
            result = this.AutoConnect();
            if (result == LockdownErrorCode.Success)
            {
                PairRecordData pairRecord = this.id.PairRecord;
                if (pairRecord != null)
                {
                    // The local record is dropped right after the request whatever the device
                    // answered, so a failed Unpair still leaves this host with no pair record.
                    result = this.Unpair(pairRecord);
                    this.id.PairRecord = null;
                    UserPref.DeletePairRecord(this.id.PSN);
                }
            }

            return result;
        }

        public LockdownErrorCode Goodbye()
        {
            var request = new NSDictionary();
            NSDictionary response;
            // Sends a body holding only the Request key; no ProtocolVersion is included.
            return this.Request(request, "Goodbye", out response);
        }

        /// <summary>
        /// Returns true only when the reply passed CheckResult; servicetype is then the reply's
        /// "Type" string, and it is set to empty on any failure.
        /// </summary>
        public bool QueryType(out string servicetype)
        {
            var request = new NSDictionary();
            // Connect calls this right after opening the socket, so this is normally the first
            // packet on a new lockdown connection.
            request["ProtocolVersion"] = LOCKDOWN_PROTOCOL_VERSION;
            NSDictionary response;
            if (Request(request, "QueryType", out response) == LockdownErrorCode.Success)
            {
                servicetype = response.TryGetString("Type");
                return true;
            }

            servicetype = string.Empty;
            return false;
        }

        public LockdownErrorCode StartSession(string hostId)
        {
            // At most one session exists per connection, so any earlier one is stopped before a
            // new one is requested.
            if (!string.IsNullOrEmpty(this.sessionId))
            {
                this.StopSession();
            }

            var request = new NSDictionary();
            request["ProtocolVersion"] = LOCKDOWN_PROTOCOL_VERSION;
            request["HostID"] = hostId;
            // The system BUID comes from the device handle, which GeneratePairRecord may have
            // updated from the device's UntrustedHostBUID.
            request["SystemBUID"] = id.SystemBuid;

            NSDictionary response;
            var result = Request(request, "StartSession", out response);
            if (result == LockdownErrorCode.Success)
            {
                // Both values fall back to defaults when missing: no SSL, and an empty session id,
                // which StopSession treats as no session.
                this.useSSL = response.TryGetValue("EnableSessionSSL", false);
                this.sessionId = response.TryGetValue("SessionID", string.Empty);
                // The running lockdown socket itself switches to SSL using the pair record, so
                // every later Request on this connection travels encrypted; a failed switch
                // returns Crypto while sessionId and useSSL remain set.
                if (this.useSSL && !this.connection.Socket.StartSSL(id.PairRecord))
                {
                    result = LockdownErrorCode.Crypto;
                }
            }

            return result;
        }

        public LockdownErrorCode StopSession()
        {
            // Undefined is returned when there is no session or no SSL on the socket; in those
            // cases no request is sent.
            LockdownErrorCode result = LockdownErrorCode.Undefined;
            if (!string.IsNullOrEmpty(this.sessionId))
            {
                // The StopSession request is sent only over an SSL-active socket; otherwise the
                // local state is just cleared.
                if (this.useSSL && this.connection.Socket.IsUseSSL)
                {
                    var request = new NSDictionary();
                    request["SessionID"] = this.sessionId;
                    NSDictionary response;
                    result = this.Request(request, "StopSession", out response);
                }

                // Local state and SSL are cleared after the request, whatever its result, so the
                // connection is left in plain mode.
                this.useSSL = false;
                this.sessionId = null;
                this.connection.Socket.StopSSL();
            }

            return result;
        }

        public LockdownErrorCode StartService(string serviceName, out AppleSocket socket)
        {
            // Same as StartServiceWithEscrowBag without an escrow bag, so no pair record is needed
            // to build the request.
            return this.StartServiceWithEscrowBag(serviceName, false, out socket);
        }

        /// <summary>
        /// Asks lockdown over the main connection to start a named service, then opens a second
        /// usbmuxd connection to the port the device returns. On Success the caller owns the
        /// returned socket; on any failure socket stays null.
        /// </summary>
        public LockdownErrorCode StartServiceWithEscrowBag(string serviceName, bool sendEscrowBag, out AppleSocket socket)
        {
            socket = null;

            LockdownErrorCode result = LockdownErrorCode.Undefined;
            NSDictionary request = new NSDictionary();
            // On failure the helper has already put MissingPairRecord into result, and the empty
            // dictionary created above is replaced by the helper's out value either way.
            if (this.BuildStartServiceRequest(serviceName, sendEscrowBag, ref result, out request))
            {
                NSDictionary response;
                result = this.Request(request, "StartService", out response);
                if (result == LockdownErrorCode.Success)
                {
                    // A reply without "Port" gives 0, which is still passed to Connect below.
                    int port = response.TryGetValue("Port", 0);
                    bool enableServiceSsl = response.TryGetValue("EnableServiceSSL", false);
                    // A separate client is used so the main lockdown connection stays open for
                    // further requests.
                    USBMuxdClient client = new USBMuxdClient();

                    usbmuxd_result r = client.Connect(this.id.Id, port);
                    if (r == usbmuxd_result.Ok)
                    {
                        // The socket is taken out of the temporary client, which makes the caller
                        // responsible for closing it.
                        socket = client.ReleaseSocket;

                        if (enableServiceSsl)
                        {
                            // The service socket uses the same pair record as the session SSL; on
                            // Crypto the socket is still handed out but the SSL switch failed.
                            if (socket.StartSSL(this.id.PairRecord))
                            {
                                result = LockdownErrorCode.Success;
                            }
                            else
                            {
                                result = LockdownErrorCode.Crypto;
                            }
                        }
                        else
                        {
                            result = LockdownErrorCode.Success;
                        }
                    }
                    else if (r == usbmuxd_result.Timeout)
                    {
                        result = LockdownErrorCode.TimeOut;
                    }
                    else
                    {
                        // Every usbmuxd failure other than Timeout is reported as NotConnected.
                        result = LockdownErrorCode.NotConnected;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only when an escrow bag is requested but the device handle has no pair
        /// record; errorCode is written only in that case and left untouched otherwise.
        /// </summary>
        private bool BuildStartServiceRequest(string serviceName, bool sendEscrowBag, ref LockdownErrorCode errorCode, out NSDictionary request)
        {
            request = new NSDictionary();
            request["Service"] = serviceName;

            if (sendEscrowBag)
            {
                PairRecordData pairData = this.id.PairRecord;
                if (pairData == null)
                {
                    // Only a trimmed form of the PSN is logged, produced by
                    // StringUtils.AndroidTrimLength.
                    Loger.WriteError(string.Format("ERROR: failed to read pair record for device: {0}",
                        StringUtils.AndroidTrimLength(this.id.PSN, 4, true)));
                    errorCode = LockdownErrorCode.MissingPairRecord;
                    return false;
                }

                // The bag comes from the stored record, which DoPair fills from a successful Pair
                // reply; it may be null if the device returned none.
                request["EscrowBag"] = pairData.EscrowBag;
                Loger.WriteLine(string.Format("Adding escrow bag to StartService for {0}", serviceName), LogLevel.Debug);
            }

            return true;
        }

        /// <summary>
        /// 转成Pair包格式，并向发起配对
        /// </summary>
        /// <param name="pairRecord"></param>
        /// <returns></returns>
        public LockdownErrorCode Pair(PairRecordData pairRecord)
        {
            NSDictionary response;

            NSDictionary options = new NSDictionary();
            options.Add("ExtendedPairingErrors", true);
            return DoPair(pairRecord, "Pair", options, out response);
        }
        public LockdownErrorCode ValidatePair(PairRecordData pairRecord)
        {
            NSDictionary response;
            // No pairing options are sent; a null record makes DoPair load the stored record from
            // UserPref instead of generating one.
            return this.DoPair(pairRecord, "ValidatePair", null, out response);
        }
        public LockdownErrorCode Unpair(PairRecordData pairRecord)
        {
            NSDictionary response;
            // With a null record the stored record is loaded from UserPref; on success DoPair
            // deletes the stored record.
            return this.DoPair(pairRecord, "Unpair", null, out response);
        }
        public LockdownErrorCode PairWithOtions(PairRecordData pairRecord, NSDictionary options, out NSDictionary response)
        {
            // Like Pair but with caller-chosen options, and the raw reply is handed back; response
            // is null when the request fails before a reply is checked.
            return this.DoPair(pairRecord, "Pair", options, out response);
        }

        /// <summary>
        /// Shared body of all pairing verbs. It settles which record to send, strips private data
        /// from it, sends the verb, and on success updates stored state according to the verb.
        /// </summary>
        private LockdownErrorCode DoPair(PairRecordData pairRecord, string verb, NSDictionary options, 
            out NSDictionary response)
        {
            response = null;

            if (pairRecord != null)
            {
                // A record that fails CheckValidate is replaced only for Pair; ValidatePair and
                // Unpair return InvalidPairRecord without contacting the device.
                if (!pairRecord.CheckValidate())
                {
                    if (verb == "Pair")
                    {
                        //需要重新生成
                        pairRecord = this.GeneratePairRecord();
                    }
                    else
                    {
                        return LockdownErrorCode.InvalidPairRecord;
                    }
                }
            }
            else
            {
                if (verb == "Pair")
                {
                    //需要重新生成
                    if (pairRecord == null)
                    {
                        pairRecord = this.GeneratePairRecord();
                    }

                    // The WiFiAddress lookup is a separate GetValue exchange whose result is
                    // discarded; it runs before the Pair request, so a failure here does not stop
                    // pairing.
                    this.GetValue(null, "WiFiAddress");
                }
                else
                {
                    // ValidatePair and Unpair with no record fall back to the record stored by
                    // UserPref, which may also be null.
                    pairRecord = UserPref.ReadPairRecord(this.id.PSN);
                }
            }

            //map -> xml string -> plist
            NSDictionary pair = null;
            if (pairRecord != null)
            {
                // The record is converted to a property-list dictionary; ToPList receives false.
                pair = pairRecord.ToPList(false);
            }
            if (pair != null)
            {
                // Both private keys and the Wi-Fi address are removed from the copy that goes on
                // the wire, so only public parts of the record reach the device.
                pair.Remove("RootPrivateKey");
                pair.Remove("HostPrivateKey");
                pair.Remove("WiFiAddress");
            }

            var request = new NSDictionary();
            // When no record could be found or generated, the request still goes out without a
            // "PairRecord" entry.
            if (pair != null)
            {
                request["PairRecord"] = pair;
            }
            request["ProtocolVersion"] = LOCKDOWN_PROTOCOL_VERSION;
            if (options != null)
            {
                request["PairingOptions"] = options;
            }
            var result = this.Request(request, verb, out response);
            
            if (result == LockdownErrorCode.Success)
            {
                if (verb == "Pair" && pairRecord != null)
                {
                    // The device's escrow bag, or null when the reply has none, is kept on the
                    // record before it is saved, so later StartServiceWithEscrowBag calls can send
                    // it.
                    pairRecord.EscrowBag = response.TryGetValue("EscrowBag", (byte[])null);
                    UserPref.SavePairRecord(this.id.PSN, pairRecord);

                    // The first successful Pair marks the record as paired and raises OnPaired; a
                    // record already marked as paired skips this.
                    if (!pairRecord.HasPaired)
                    {
                        pairRecord.HasPaired = true;
                        this.id.OnPaired();
                    }
                    else if(pairRecord.EscrowBag == null)
                    {
                        // An already-paired record whose reply carried no escrow bag is saved a
                        // second time.
                        UserPref.SavePairRecord(this.id.PSN, pairRecord);
                    }
                }
                else if (verb == "ValidatePair")
                {
                    // A successful validation also raises OnPaired, so listeners hear about both
                    // new and confirmed pairings.
                    this.id.OnPaired();
                }

                if (verb == "Unpair")
                {
                    // The stored record is deleted only after the device confirms the Unpair.
                    UserPref.DeletePairRecord(this.id.PSN);
                }
            }

            return result;
        }

        //只能用于 usb
        //进去会向配对，下一次进去 ，就从配对区获取
        private PairRecordData GeneratePairRecord()
        {
            PairRecordData pairRecord = null;
            if (this.connection.Connected)
            {
                var publicKey = GetPublicKey();
                if (publicKey != null)
                {
                    // An empty domain string is treated like null by GetValue, so no Domain is
                    // sent; a non-empty reply replaces the handle's SystemBuid before the record
                    // copies it.
                    var systemBUID = this.GetValue(string.Empty, "UntrustedHostBUID") as string;
                    if (!string.IsNullOrEmpty(systemBUID))
                    {
                        id.SystemBuid = systemBUID;
                    }

                    pairRecord = new PairRecordData();
                    pairRecord.HostID = id.HostID;
                    pairRecord.SystemBUID = id.SystemBuid;
                    // Stored on the record here, but DoPair removes the WiFiAddress entry before
                    // sending it.
                    pairRecord.WiFiMACAddress = this.GetValue(null, "WiFiAddress") as string;
                    
                    // The record's contents are derived from the device public key; the new record
                    // is stored on the handle but not persisted, since only a successful Pair
                    // saves it through UserPref.
                    pairRecord.Generate(publicKey);
                    id.PairRecord = pairRecord;
                }
            }

            return pairRecord;
        }

        public LockdownErrorCode Activate(NSPropertyList activeRecord)
        {
            var request = new NSDictionary();
            // Only the property list's content object is sent under "ActivationRecord".
            request["ActivationRecord"] = activeRecord.ContentObject;
            NSDictionary response;
            var result = Request(request, "Activate", out response);

            return result;
        }

        public LockdownErrorCode Deactivate()
        {
            var request = new NSDictionary();

            NSDictionary response;
            // Deactivate and EnterRecovery send only the Request verb; the reply is checked but
            // otherwise discarded.
            var result = Request(request, "Deactivate", out response);

            return result;
        }

        public LockdownErrorCode EnterRecovery()
        {
            var request = new NSDictionary();

            NSDictionary response;
            var result = Request(request, "EnterRecovery", out response);

            return result;
        }

        public string GetDeviceName()
        {
            // The "as" casts in these getters turn a missing key, a failed request or a value of
            // another type into null.
            return this.GetValue(null, "device_name") as string;
        }

        public string GetDeviceUDID()
        {
            return this.GetValue(null, "UniqueDeviceID") as string;
        }

        public byte[] GetPublicKey()
        {
            return this.GetValue(null, "DevicePublicKey") as byte[];
        }

        /// <summary>
        /// Collapses every failure into null, so a caller cannot tell a missing value from a lost
        /// connection; use the overload that returns a code when that matters.
        /// </summary>
        public object GetValue(string domain, string key)
        {
            object value;
            if (GetValue(domain, key, out value) == LockdownErrorCode.Success)
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public LockdownErrorCode GetValue(string domain, string key, out object value)
        {
            value = null;
            var request = new NSDictionary();
            // Empty or null domain and key are both omitted from the request rather than sent as
            // empty strings.
            if (!string.IsNullOrEmpty(domain))
            {
                request["Domain"] = domain;
            }
            if (!string.IsNullOrEmpty(key))
            {
                request["Key"] = key;
            }
            request["ProtocolVersion"] = LOCKDOWN_PROTOCOL_VERSION;

            NSDictionary response;
            var result = Request(request, "GetValue", out response);
            //里面会校验请求是否是同一个
            if (result == LockdownErrorCode.Success)
            {
                // The value is read only after CheckResult confirmed the reply echoed "GetValue";
                // a reply without "Value" leaves value null.
                response.TryGetValue("Value", out value);
            }

            return result;
        }

        public LockdownErrorCode SetValue(string domain, string key, object plist)
        {
            var request = new NSDictionary();
            if (!string.IsNullOrEmpty(domain))
            {
                request["Domain"] = domain;
            }
            // Key and Value are always included, even when null, unlike GetValue where an empty
            // key is left out.
            request["Key"] = key;
            request["Value"] = plist;
            

            NSDictionary response;
            return this.Request(request, "SetValue", out response);
        }

        public LockdownErrorCode RemoveValue(string domain, string key)
        {
            var request = new NSDictionary();
            if (!string.IsNullOrEmpty(domain))
            {
                request["Domain"] = domain;
            }
            request["Key"] = key;

            NSDictionary response;
            return this.Request(request, "RemoveValue", out response);
        }

        #endregion Api

        #region Helper
        /// <summary>
        /// 检查结果
        /// </summary>
        /// <param name="plist"></param>
        /// <param name="query_match"></param>
        /// <returns></returns>
        private LockdownErrorCode CheckResult(NSPropertyList plist, string query_match)
        {
            // A property list whose content is not a dictionary gives Undefined without any
            // further checks.
            if (plist.ContectType == NSDataType.Dict)
            {
                return CheckResult(plist.ContentDict, query_match);
            }
            return LockdownErrorCode.Undefined;
        }

        /// <summary>
        /// Core exchange used by every call: it adds the "Request" verb to the caller's dictionary,
        /// which changes that dictionary, sends it as XML on the lockdown socket and waits up to
        /// the connection's ReceiveTimeout for one reply. Failures map to NotConnected, Write or
        /// Read, with response null; otherwise CheckResult decides the code, and response holds the
        /// received dictionary.
        /// </summary>
        public LockdownErrorCode Request(NSDictionary request, string requestName, out NSDictionary response)
        {
            LockdownErrorCode result = LockdownErrorCode.Undefined;
            request["Request"] = requestName;

            if (this.connection.Connected)
            {
                NSPropertyListFormat fm = NSPropertyListFormat.Xml;

                if (this.connection.Socket.SendPacket(request, fm))
                {
                    if (this.connection.Socket.ReceivePacket(out response, this.connection.ReceiveTimeout))
                    {
                        return CheckResult(response, requestName);
                    }
                    else
                    {
                        // Read means the request went out but no packet arrived in time; CheckPair
                        // and Pair() report that case as Success.
                        result = LockdownErrorCode.Read;
                    }
                }
                else
                {
                    result = LockdownErrorCode.Write;
                }
            }
            else
            {
                result = LockdownErrorCode.NotConnected;
            }

            response = null;
            return result;
        }

        /// <summary>
        /// Decides the outcome of a reply in order. If "Request" does not echo the verb, the result
        /// is InvalidResponse. Otherwise a "Result" of "Success" gives Success and any other Result
        /// gives Undefined; with no Result, an "Error" is mapped through errorMap, and no Error at
        /// all counts as Success.
        /// </summary>
        private LockdownErrorCode CheckResult(NSDictionary dict, string query_match)
        {
            LockdownErrorCode result = LockdownErrorCode.Undefined;

            // Example: a reply {"Request":"GetValue","Error":"MissingValue"} to GetValue gives
            // MissingValue, the same reply to SetValue gives InvalidResponse, and
            // {"Request":"GetValue","Result":"Failure"} gives Undefined.
            if (dict.TryGetString("Request") == query_match)
            {
                string nsRequest = dict.TryGetString("Result");
                if (!string.IsNullOrEmpty(nsRequest))
                {
                    if (nsRequest == "Success")
                    {
                        result = LockdownErrorCode.Success;
                    }
                    else
                    {
                        result = LockdownErrorCode.Undefined;
                    }
                }
                else
                {
                    string value = dict.TryGetString("Error");
                    if (!string.IsNullOrEmpty(value))
                    {
                        result = ErrorCodeFromString(value);
                    }
                    else
                    {
                        // Replies such as QueryType's, which carry neither Result nor Error, land
                        // here and count as Success.
                        result = LockdownErrorCode.Success;
                    }
                }
            }
            else
            {
                result = LockdownErrorCode.InvalidResponse;
            }

            return result;
        }

        /// <summary>
        /// 转成对应的定义枚举值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static LockdownErrorCode ErrorCodeFromString(string name)
        {
            LockdownErrorCode errorCode = LockdownErrorCode.Undefined;
            // TryGetValue resets the out value on a miss, so Undefined is set again explicitly; an
            // error text not in errorMap therefore always becomes Undefined.
            if (!errorMap.TryGetValue(name, out errorCode))
            {
                errorCode = LockdownErrorCode.Undefined;
            }
            return errorCode;
        }
        #endregion 
    }
}
