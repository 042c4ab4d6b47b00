/*
 * Declares the managed side of the native libmtp API used to reach MTP media devices: enums and
 * structs whose field order mirrors native layouts, and P/Invoke entry points loaded from a dylib
 * inside the app bundle. A caller initialises the library, detects raw devices, opens one to get a
 * native device pointer, works with its storage, files, folders, playlists and tracks, and finally
 * releases the device. Files move through local paths, file descriptors or data callbacks. Native
 * strings and lists come back as IntPtr, so reading, walking and freeing them is the caller's job,
 * as is pairing new_file_t and new_folder_t with their destroy calls.
 */
using System;
using System.Runtime.InteropServices;

using MediaTagLib;

namespace ZALRELIN.Device.MTP {
    /// <summary>
    /// Members count up from 0 in declaration order, so each value is fixed by its position;
    /// inserting, removing or reordering a member renumbers every member after it and breaks
    /// agreement with the native values, so UNKNOWN must stay last.
    /// </summary>
    public enum LIBMTP_property_t {
	LIBMTP_PROPERTY_StorageID = 0,
	LIBMTP_PROPERTY_ObjectFormat,
	LIBMTP_PROPERTY_ProtectionStatus,
	LIBMTP_PROPERTY_ObjectSize,
	LIBMTP_PROPERTY_AssociationType,
	LIBMTP_PROPERTY_AssociationDesc,
	LIBMTP_PROPERTY_ObjectFileName,
	LIBMTP_PROPERTY_DateCreated,
	LIBMTP_PROPERTY_DateModified,
	LIBMTP_PROPERTY_Keywords,
	LIBMTP_PROPERTY_ParentObject,
	LIBMTP_PROPERTY_AllowedFolderContents,
	LIBMTP_PROPERTY_Hidden,
	LIBMTP_PROPERTY_SystemObject,
	LIBMTP_PROPERTY_PersistantUniqueObjectIdentifier,
	LIBMTP_PROPERTY_SyncID,
	LIBMTP_PROPERTY_PropertyBag,
	LIBMTP_PROPERTY_Name,
	LIBMTP_PROPERTY_CreatedBy,
	LIBMTP_PROPERTY_Artist,
	LIBMTP_PROPERTY_DateAuthored,
	LIBMTP_PROPERTY_Description,
	LIBMTP_PROPERTY_URLReference,
	LIBMTP_PROPERTY_LanguageLocale,
	LIBMTP_PROPERTY_CopyrightInformation,
	LIBMTP_PROPERTY_Source,
	LIBMTP_PROPERTY_OriginLocation,
	LIBMTP_PROPERTY_DateAdded,
	LIBMTP_PROPERTY_NonConsumable,
	LIBMTP_PROPERTY_CorruptOrUnplayable,
	LIBMTP_PROPERTY_ProducerSerialNumber,
	LIBMTP_PROPERTY_RepresentativeSampleFormat,
	LIBMTP_PROPERTY_RepresentativeSampleSize,
	LIBMTP_PROPERTY_RepresentativeSampleHeight,
	LIBMTP_PROPERTY_RepresentativeSampleWidth,
	LIBMTP_PROPERTY_RepresentativeSampleDuration,
	LIBMTP_PROPERTY_RepresentativeSampleData,
	LIBMTP_PROPERTY_Width,
	LIBMTP_PROPERTY_Height,
	LIBMTP_PROPERTY_Duration,
	LIBMTP_PROPERTY_Rating,
	LIBMTP_PROPERTY_Track,
	LIBMTP_PROPERTY_Genre,
	LIBMTP_PROPERTY_Credits,
	LIBMTP_PROPERTY_Lyrics,
	LIBMTP_PROPERTY_SubscriptionContentID,
	LIBMTP_PROPERTY_ProducedBy,
	LIBMTP_PROPERTY_UseCount,
	LIBMTP_PROPERTY_SkipCount,
	LIBMTP_PROPERTY_LastAccessed,
	LIBMTP_PROPERTY_ParentalRating,
	LIBMTP_PROPERTY_MetaGenre,
	LIBMTP_PROPERTY_Composer,
	LIBMTP_PROPERTY_EffectiveRating,
	LIBMTP_PROPERTY_Subtitle,
	LIBMTP_PROPERTY_OriginalReleaseDate,
	LIBMTP_PROPERTY_AlbumName,
	LIBMTP_PROPERTY_AlbumArtist,
	LIBMTP_PROPERTY_Mood,
	LIBMTP_PROPERTY_DRMStatus,
	LIBMTP_PROPERTY_SubDescription,
	LIBMTP_PROPERTY_IsCropped,
	LIBMTP_PROPERTY_IsColorCorrected,
	LIBMTP_PROPERTY_ImageBitDepth,
	LIBMTP_PROPERTY_Fnumber,
	LIBMTP_PROPERTY_ExposureTime,
	LIBMTP_PROPERTY_ExposureIndex,
	LIBMTP_PROPERTY_DisplayName,
	LIBMTP_PROPERTY_BodyText,
	LIBMTP_PROPERTY_Subject,
	LIBMTP_PROPERTY_Priority,
	LIBMTP_PROPERTY_GivenName,
	LIBMTP_PROPERTY_MiddleNames,
	LIBMTP_PROPERTY_FamilyName,
	LIBMTP_PROPERTY_Prefix,
	LIBMTP_PROPERTY_Suffix,
	LIBMTP_PROPERTY_PhoneticGivenName,
	LIBMTP_PROPERTY_PhoneticFamilyName,
	LIBMTP_PROPERTY_EmailPrimary,
	LIBMTP_PROPERTY_EmailPersonal1,
	LIBMTP_PROPERTY_EmailPersonal2,
	LIBMTP_PROPERTY_EmailBusiness1,
	LIBMTP_PROPERTY_EmailBusiness2,
	LIBMTP_PROPERTY_EmailOthers,
	LIBMTP_PROPERTY_PhoneNumberPrimary,
	LIBMTP_PROPERTY_PhoneNumberPersonal,
	LIBMTP_PROPERTY_PhoneNumberPersonal2,
	LIBMTP_PROPERTY_PhoneNumberBusiness,
	LIBMTP_PROPERTY_PhoneNumberBusiness2,
	LIBMTP_PROPERTY_PhoneNumberMobile,
	LIBMTP_PROPERTY_PhoneNumberMobile2,
	LIBMTP_PROPERTY_FaxNumberPrimary,
	LIBMTP_PROPERTY_FaxNumberPersonal,
	LIBMTP_PROPERTY_FaxNumberBusiness,
	LIBMTP_PROPERTY_PagerNumber,
	LIBMTP_PROPERTY_PhoneNumberOthers,
	LIBMTP_PROPERTY_PrimaryWebAddress,
	LIBMTP_PROPERTY_PersonalWebAddress,
	LIBMTP_PROPERTY_BusinessWebAddress,
	LIBMTP_PROPERTY_InstantMessengerAddress,
	LIBMTP_PROPERTY_InstantMessengerAddress2,
	LIBMTP_PROPERTY_InstantMessengerAddress3,
	LIBMTP_PROPERTY_PostalAddressPersonalFull,
	LIBMTP_PROPERTY_PostalAddressPersonalFullLine1,
	LIBMTP_PROPERTY_PostalAddressPersonalFullLine2,
	LIBMTP_PROPERTY_PostalAddressPersonalFullCity,
	LIBMTP_PROPERTY_PostalAddressPersonalFullRegion,
	LIBMTP_PROPERTY_PostalAddressPersonalFullPostalCode,
	LIBMTP_PROPERTY_PostalAddressPersonalFullCountry,
	LIBMTP_PROPERTY_PostalAddressBusinessFull,
	LIBMTP_PROPERTY_PostalAddressBusinessLine1,
	LIBMTP_PROPERTY_PostalAddressBusinessLine2,
	LIBMTP_PROPERTY_PostalAddressBusinessCity,
	LIBMTP_PROPERTY_PostalAddressBusinessRegion,
	LIBMTP_PROPERTY_PostalAddressBusinessPostalCode,
	LIBMTP_PROPERTY_PostalAddressBusinessCountry,
	LIBMTP_PROPERTY_PostalAddressOtherFull,
	LIBMTP_PROPERTY_PostalAddressOtherLine1,
	LIBMTP_PROPERTY_PostalAddressOtherLine2,
	LIBMTP_PROPERTY_PostalAddressOtherCity,
	LIBMTP_PROPERTY_PostalAddressOtherRegion,
	LIBMTP_PROPERTY_PostalAddressOtherPostalCode,
	LIBMTP_PROPERTY_PostalAddressOtherCountry,
	LIBMTP_PROPERTY_OrganizationName,
	LIBMTP_PROPERTY_PhoneticOrganizationName,
	LIBMTP_PROPERTY_Role,
	LIBMTP_PROPERTY_Birthdate,
	LIBMTP_PROPERTY_MessageTo,
	LIBMTP_PROPERTY_MessageCC,
	LIBMTP_PROPERTY_MessageBCC,
	LIBMTP_PROPERTY_MessageRead,
	LIBMTP_PROPERTY_MessageReceivedTime,
	LIBMTP_PROPERTY_MessageSender,
	LIBMTP_PROPERTY_ActivityBeginTime,
	LIBMTP_PROPERTY_ActivityEndTime,
	LIBMTP_PROPERTY_ActivityLocation,
	LIBMTP_PROPERTY_ActivityRequiredAttendees,
	LIBMTP_PROPERTY_ActivityOptionalAttendees,
	LIBMTP_PROPERTY_ActivityResources,
	LIBMTP_PROPERTY_ActivityAccepted,
	LIBMTP_PROPERTY_Owner,
	LIBMTP_PROPERTY_Editor,
	LIBMTP_PROPERTY_Webmaster,
	LIBMTP_PROPERTY_URLSource,
	LIBMTP_PROPERTY_URLDestination,
	LIBMTP_PROPERTY_TimeBookmark,
	LIBMTP_PROPERTY_ObjectBookmark,
	LIBMTP_PROPERTY_ByteBookmark,
	LIBMTP_PROPERTY_LastBuildDate,
	LIBMTP_PROPERTY_TimetoLive,
	LIBMTP_PROPERTY_MediaGUID,
	LIBMTP_PROPERTY_TotalBitRate,
	LIBMTP_PROPERTY_BitRateType,
	LIBMTP_PROPERTY_SampleRate,
	LIBMTP_PROPERTY_NumberOfChannels,
	LIBMTP_PROPERTY_AudioBitDepth,
	LIBMTP_PROPERTY_ScanDepth,
	LIBMTP_PROPERTY_AudioWAVECodec,
	LIBMTP_PROPERTY_AudioBitRate,
	LIBMTP_PROPERTY_VideoFourCCCodec,
	LIBMTP_PROPERTY_VideoBitRate,
	LIBMTP_PROPERTY_FramesPerThousandSeconds,
	LIBMTP_PROPERTY_KeyFrameDistance,
	LIBMTP_PROPERTY_BufferSize,
	LIBMTP_PROPERTY_EncodingQuality,
	LIBMTP_PROPERTY_EncodingProfile,
	LIBMTP_PROPERTY_BuyFlag,
	LIBMTP_PROPERTY_UNKNOWN
    }

    /// <summary>
    /// The default sequential layout keeps these fields in native order; the struct is passed by
    /// ref to the open calls and read out of the array that LIBMTP_Detect_Raw_Devices fills, so its
    /// size must equal the native element size.
    /// </summary>
    public struct LIBMTP_raw_device_struct {
    	 public LIBMTP_device_entry_struct device_entry;
	 public uint bus_location;	/* Bus [0-255] as in USB, or PCI domain... */
	 public byte devnum;	/* Device number [0-127] as in USB, 0=root for PCI */
    }

    /// <summary>
    /// Mirrors one native track record field for field; text fields are IntPtr so the marshaler
    /// neither converts nor frees the native strings, and they must be read with Marshal string
    /// helpers while the native record is still alive.
    /// </summary>
    public struct LIBMTP_track_struct {
	public uint item_id;
	public uint parent_id;
	public uint storage_id;
	public IntPtr ptitle;
	public IntPtr partist;
	public IntPtr pcomposer;
	public IntPtr pgenre;
	public IntPtr palbum;
	public IntPtr pdate;
	public IntPtr pfilename;
	/// <summary>
	/// The runtime pads around narrow fields to natural alignment just as a C compiler does, so
	/// each ushort here must keep its native width; widening one shifts every later offset.
	/// </summary>
	public ushort tracknumber;
	public uint duration;
	public uint samplerate;
	public ushort nochannels;
	public uint wavecodec;
	public uint bitrate;
	public ushort bitratetype;
	public ushort rating;
	public uint usecount;
	/// <summary>
	/// ulong matches the native 64-bit size; a 5 GB file is 5,368,709,120 bytes, which would
	/// overflow a uint's maximum of 4,294,967,295.
	/// </summary>
	public ulong filesize;
	/// <summary>
	/// Kept as a 32-bit value here; the field after it holds the upper half of the 64-bit native
	/// time value, so later fields stay at their native offsets.
	/// </summary>
	public Int32 modificationdate;
	private Int32 modificationdate_high;
	public LIBMTP_filetype_t filetype;
	/// <summary>
	/// Holds the address of the next record in a native list, with IntPtr.Zero ending the list.
	/// </summary>
	public IntPtr pNext;
    }

    public static partial class LibMtpApi {
	const string dllPath = "@executable_path/../MonoBundle/libmtp-1.1.15.dylib";

    	// See http://libmtp.sourceforge.net/doc/group__init.html ...
	[DllImport(dllPath)] public static extern void LIBMTP_Init();
	/// <summary>
	/// LIBMTP_Init must run once before any other import in this class is called.
	/// </summary>
	[DllImport(dllPath)] public static extern void LIBMTP_Set_Debug(int level);
	/// <summary>
	/// Both take the opened device despite the parameter name; errors gather on that device until
	/// cleared, so dumping and then clearing keeps the same errors from being reported twice.
	/// </summary>
	[DllImport(dllPath)] public static extern void LIBMTP_Dump_Errorstack(ref LIBMTP_mtpdevice_struct prawdevice);
	[DllImport(dllPath)] public static extern void LIBMTP_Clear_Errorstack(ref LIBMTP_mtpdevice_struct prawdevice);

	/// <summary>
	/// Needs an unsafe caller: libmtp allocates the device array and writes its address through
	/// pdevices and the element count into numrawdevices, so iterate (*pdevices)[i] for i from 0 up
	/// to that count, and don't free the array with Marshal methods because it comes from the
	/// native allocator.
	/// </summary>
	[DllImport(dllPath)] public static extern unsafe LIBMTP_error_number_t LIBMTP_Detect_Raw_Devices(
	    LIBMTP_raw_device_struct** pdevices,
	    ref int numrawdevices
	);
	/// <summary>
	/// Returns a native device pointer, IntPtr.Zero on failure; it is marshaled into
	/// LIBMTP_mtpdevice_struct for the ref-taking calls below, and the uncached variant skips
	/// building the file and folder cache.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Open_Raw_Device(ref LIBMTP_raw_device_struct prawdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Open_Raw_Device_Uncached(ref LIBMTP_raw_device_struct prawdevice);
	/// <summary>
	/// After release, the device pointer and anything read through it must not be used again.
	/// </summary>
	[DllImport(dllPath)] public static extern void LIBMTP_Release_Device(ref LIBMTP_mtpdevice_struct pmtpdevice);
	/// <summary>
	/// These return IntPtr so the marshaler neither converts nor frees the newly allocated native
	/// text; check for IntPtr.Zero before converting with a Marshal string helper.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Manufacturername(ref LIBMTP_mtpdevice_struct pmtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Modelname(ref LIBMTP_mtpdevice_struct pmtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Serialnumber(ref LIBMTP_mtpdevice_struct pmtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Deviceversion(ref LIBMTP_mtpdevice_struct pmtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Friendlyname(ref LIBMTP_mtpdevice_struct pmtpdevice);
	/// <summary>
	/// Fills the device's storage list and returns 0 on success; sortby picks the order libmtp
	/// applies.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Get_Storage(ref LIBMTP_mtpdevice_struct pmtpdevice, int sortby);
	/// <summary>
	/// Returns the head of a linked list of records directly under parentid on one storage, or
	/// IntPtr.Zero when there are none or on error; walk it through each record's next pointer.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Files_And_Folders(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    uint storageid,
	    uint parentid
	);
	/// <summary>
	/// Lists every file on the device, calling callback_func with progress and handing it data
	/// unchanged; keep the delegate referenced for as long as native code may call it, or the
	/// garbage collector can reclaim it.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Filelisting_With_Callback(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);

	// See http://libmtp.sourceforge.net/doc/group__files.html
	[DllImport(dllPath)] public static extern void LIBMTP_destroy_file_t(ref LIBMTP_file_struct mtpfile);
	/// <summary>
	/// Allocates a blank native file record; release it with LIBMTP_destroy_file_t when done.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_new_file_t();
	/// <summary>
	/// String arguments use the default ANSI marshaling, which is UTF-8 on Unix-like platforms;
	/// each transfer returns 0 on success and nonzero on failure.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Get_File_To_File(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    uint file_id,
	    String local_path,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);
	/// <summary>
	/// put_func receives each block of downloaded data together with priv, which libmtp passes
	/// through untouched.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Get_File_To_Handler(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    uint file_id,
	    LIBMTP_DataPutFunc put_func,
	    IntPtr priv,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);
	[DllImport(dllPath)] public static extern int LIBMTP_Get_File_To_File_Descriptor(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    uint file_id,
	    int fd,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);
	/// <summary>
	/// newfile is passed by ref because libmtp writes the new object's id back into it on success;
	/// set its name, size, type and parent before the call.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Send_File_From_File(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    String local_path,
	    ref LIBMTP_file_struct newfile,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);
	[DllImport(dllPath)] public static extern int LIBMTP_Send_File_From_File_Descriptor(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    uint file_id,
	    ref LIBMTP_file_struct newfile,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);
	/// <summary>
	/// dataGetFunc is called repeatedly to pull the upload's bytes, with priv passed back to it
	/// each time.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Send_File_From_Handler(
	    ref LIBMTP_mtpdevice_struct pmtpdevice,
	    LIBMTP_DataGetFunc dataGetFunc,
	    IntPtr priv,
	    ref LIBMTP_file_struct newfile,
	    LIBMTP_progressfunc_t callback_func,
	    IntPtr data
	);

	/// <summary>
	/// Returns the root of a native folder tree; the storage variant limits it to one storage.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Folder_List(ref LIBMTP_mtpdevice_struct mtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Folder_List_For_Storage(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    uint storage_id
	);
	/// <summary>
	/// Pairs with LIBMTP_destroy_folder_t, which frees the record.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_new_folder_t();
	[DllImport(dllPath)] public static extern void LIBMTP_destroy_folder_t(
	    ref LIBMTP_folder_struct mtpfolder
	);
	/// <summary>
	/// Returns the new folder's id, or 0 when creation fails.
	/// </summary>
	[DllImport(dllPath)] public static extern uint LIBMTP_Create_Folder(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    String name,
	    uint parent_id,
	    uint storage_id
	);

	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Playlist_List(ref LIBMTP_mtpdevice_struct mtpdevice);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Playlist(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    uint plid
	);
	/// <summary>
	/// The returned record can be copied into LIBMTP_track_struct with Marshal.PtrToStructure.
	/// </summary>
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_Get_Trackmetadata(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    uint trackid
	);
	[DllImport(dllPath)] public static extern IntPtr LIBMTP_new_playlist_t();
	/// <summary>
	/// Passed by ref so the id libmtp assigns to the new playlist is copied back into metadata.
	/// </summary>
	[DllImport(dllPath)] public static extern int LIBMTP_Create_New_Playlist(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    ref LIBMTP_playlist_struct metadata
	);
	[DllImport(dllPath)] public static extern int LIBMTP_Update_Playlist(
	    ref LIBMTP_mtpdevice_struct mtpdevice,
	    ref LIBMTP_playlist_struct metadata
	);
    }

    /// <summary>
    /// Members count up from 0, so MTP_normal is the value of any unset field of this type.
    /// </summary>
    public enum MTP_File_Type {
	MTP_normal = 0,
	MTP_storage,
	MTP_folder,
	MTP_image,
	MTP_music,
	MTP_video,
	MTP_playlist
    }
}
