/*
 * Wraps the native libmtp library so the rest of the program can find, open and use MTP devices:
 * it reads device information, lists files and folders, downloads and uploads files, and reads or
 * writes playlists. All state is static. The central piece is mOpenRawDeviceMap, which holds one
 * opened native device per id string. GetDevice must open a device and add it to that map before
 * any other call can work. Later methods cast MtpDevice.Device to a string, look it up in the map
 * and return an empty or default value when it is missing. Enumeration turns the native linked
 * lists into MtpObject instances with slash-joined paths, and path lookups search the device's
 * item cache. Uploads stream data to libmtp through the SendFile callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VirtualFS;
using System.Security.Cryptography;
using Syromex.Utilities;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using System.Runtime.InteropServices;
using Syromex.Multimedia.MetaTags;
using System.Collections;

namespace ZALRELIN.Device.MTP
{
    /// <summary>
    /// Every member is static, so the open-device map and the last scan result are shared by all
    /// devices and all callers in the process.
    /// </summary>
    public static class PlatformAdapter
    {
        /// <summary>
        /// Holds a by-value copy of each raw device found by the most recent DetectMtpDevice scan;
        /// GetDevice searches it to match a device id.
        /// </summary>
        private static List<LIBMTP_raw_device_struct> prawdevices = new List<LIBMTP_raw_device_struct>();

        /// <summary>
        /// Starts libmtp, asks it for the connected raw devices and copies each one into
        /// prawdevices. When detection fails or finds no devices, the list is left empty.
        /// </summary>
        private static unsafe void DetectMtpDevice()
        {
            // Clearing first means a device that has been unplugged since the last scan can no
            // longer be matched.
            prawdevices.Clear();
            LIBMTP_raw_device_struct* pRawdevice = null;
            int numrawdevices = 0;
            LibMtpApi.LIBMTP_Init();
            // libmtp sets pRawdevice to a contiguous native array and numrawdevices to its length;
            // both are read only when no error is reported.
            LIBMTP_error_number_t ret = LibMtpApi.LIBMTP_Detect_Raw_Devices(&pRawdevice, ref numrawdevices);
            if(ret == LIBMTP_error_number_t.LIBMTP_ERROR_NONE && numrawdevices > 0)
            {
                LIBMTP_raw_device_struct rawdev = new LIBMTP_raw_device_struct();
                for(int i = 0; i < numrawdevices; i++)
                {
                    // Copies the struct at the pointer by value, then pointer arithmetic moves on
                    // by one struct size. For three devices, elements 0, 1 and 2 are copied in
                    // that order.
                    rawdev = *pRawdevice;
                    prawdevices.Add(rawdev);
                    pRawdevice++;
                }
            }
        }
        /// <summary>
        /// Folder where ReadFileToStream places downloaded copies of device files.
        /// </summary>
        public static string tempPath = Path.GetTempPath();
        /// <summary>
        /// Lock object that lets only one thread at a time go through the detect-and-open path in
        /// GetDevice.
        /// </summary>
        private static object _Root = new object();

        /// <summary>
        /// Passed to LIBMTP_Get_Files_And_Folders as the parent id to request the items at the top
        /// level of a storage.
        /// </summary>
        private static uint LIBMTP_FILES_AND_FOLDERS_ROOT = 0xffffffff;
        /// <summary>
        /// key[0VID:1PID:2Indentify]
        /// value Device
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, LibMtpdevice> mOpenRawDeviceMap = new System.Collections.Generic.Dictionary<string, LibMtpdevice>();

        /// <summary>
        /// Opens the device named by deviceId, fills the ref strings from libmtp, stores the opened
        /// device in mOpenRawDeviceMap and returns the id itself as the device handle. It returns
        /// null when the device cannot be found or opened. If the id is already in the map, it
        /// returns at once and leaves every ref argument unchanged.
        /// </summary>
        public static object GetDevice(string deviceId, string psn, ref string Manufacturer, ref string SerialNumber, ref string Model, ref string FriendlyName, ref string FirmwareVer)
        {
            // This first check avoids taking the lock when the device is already open.
            if (mOpenRawDeviceMap.ContainsKey(deviceId))
            {
                Loger.WriteLine("get in map device 000 ");
                return deviceId;
            }
            lock (_Root)
            {
                // Checks the map again under the lock. Without this, two callers that both failed
                // the first check would each open the same device.
                if (mOpenRawDeviceMap.ContainsKey(deviceId))
                {
                    Loger.WriteLine("get in map device 111 ");
                    return deviceId;
                }
                // Allows up to five detection attempts and five open attempts; see the private
                // overload.
                IntPtr pdevice = GetDevice(deviceId, 5);
                if (pdevice != IntPtr.Zero)
                {
                    LIBMTP_mtpdevice_struct mtpdevice = new LIBMTP_mtpdevice_struct();
                    // Copies the native device struct into a managed struct. That copy is what
                    // goes into the map, and every later libmtp call in this class passes it by
                    // ref.
                    mtpdevice = (LIBMTP_mtpdevice_struct)Marshal.PtrToStructure(pdevice, typeof(LIBMTP_mtpdevice_struct));
                    // Serialnumber
                    IntPtr pSerialnumber = IntPtr.Zero;
                    // Each property below is read the same way: a null pointer from libmtp leaves
                    // the matching ref argument with whatever value the caller passed in.
                    pSerialnumber = LibMtpApi.LIBMTP_Get_Serialnumber(ref mtpdevice);
                    if (IntPtr.Zero != pSerialnumber)
                    {
                        SerialNumber = Marshal.PtrToStringAnsi(pSerialnumber);
                    }
                    // Manufacturername
                    IntPtr pManufacturername = IntPtr.Zero;
                    pManufacturername = LibMtpApi.LIBMTP_Get_Manufacturername(ref mtpdevice);
                    if (IntPtr.Zero != pManufacturername)
                    {
                        Manufacturer = Marshal.PtrToStringAnsi(pManufacturername);
                    }
                    // Modelname
                    IntPtr pModelname = IntPtr.Zero;
                    pModelname = LibMtpApi.LIBMTP_Get_Modelname(ref mtpdevice);
                    if (IntPtr.Zero != pModelname)
                    {
                        Model = Marshal.PtrToStringAnsi(pModelname);
                    }

                    // Friendlyname
                    IntPtr pFriendlyname = IntPtr.Zero;
                    pFriendlyname = LibMtpApi.LIBMTP_Get_Friendlyname(ref mtpdevice);
                    if (IntPtr.Zero != pFriendlyname)
                    {
                        FriendlyName = Marshal.PtrToStringAnsi(pFriendlyname);
                    }

                    // DeviceVersion
                    IntPtr pDeviceVersion = IntPtr.Zero;
                    pDeviceVersion = LibMtpApi.LIBMTP_Get_Deviceversion(ref mtpdevice);
                    if (IntPtr.Zero != pDeviceVersion)
                    {
                        FirmwareVer = Marshal.PtrToStringAnsi(pDeviceVersion);
                    }
                    Loger.WriteLine("LIBMTP_Open_Raw_Device_Uncached open :" + deviceId);
                    // Entries are added here and removed only by FreeMtpDevice.
                    mOpenRawDeviceMap[deviceId] = new LibMtpdevice(mtpdevice);
                    return deviceId;
                }
                else
                {
                    Loger.WriteLine("LIBMTP_Open_Raw_Device_Uncached open fail :" + deviceId);
                }
            }
            // Reached when the native open failed; the map is left untouched.
            return null;
        }

        /// <summary>
        /// Finds a raw device whose vendor id, product id and device number match deviceId, then
        /// opens it without caching. It returns IntPtr.Zero on a malformed id, when no match is
        /// found within tryCount scans, or when every open attempt fails.
        /// </summary>
        private static System.IntPtr GetDevice(string deviceId, int tryCount)
        {
            // The id must have exactly four colon-separated parts. For "1234:5678:3:20", the
            // vendor id is 1234, the product id is 5678 and the device number is 3; the fourth
            // part is not used for matching. The parts are parsed as decimal, and a non-numeric
            // part makes int.Parse throw.
            string[] strs = deviceId.Split(':');
            if (strs.Length != 4)
            {
                Loger.WriteLine("GetDevice deviceId type should{VID:PID:address:locationId} error:" + deviceId, LogLevel.ERROR);
                return IntPtr.Zero;
            }
            int nvid = int.Parse(strs[0]);
            int npid = int.Parse(strs[1]);
            int naddress = int.Parse(strs[2]);
            LIBMTP_raw_device_struct opdevice = new LIBMTP_raw_device_struct();
            bool bfind = false;
            IntPtr pDevice = IntPtr.Zero;
            // Runs a fresh DetectMtpDevice scan on each pass, so a device that shows up late can
            // still be found. With tryCount 5 there are at most five scans and four 500 ms pauses.
            int curTry = tryCount;
            while (curTry > 0)
            {
                DetectMtpDevice();
                foreach (var rowdevice in prawdevices)
                {
                    if (rowdevice.device_entry.vendor_id == nvid &&
                        rowdevice.device_entry.product_id == npid &&
                        rowdevice.devnum == naddress)
                    {
                        opdevice = rowdevice;
                        bfind = true;
                        break;
                    }
                }
                if (bfind)
                {
                    Loger.WriteLine("Find Detect Mtp Device nvid:" + nvid + ",npid=" + npid, LogLevel.INFO);
                    break;
                }
                else
                {
                    curTry--;
                    if (curTry > 0)
                    {
                        // Sleeps only when another attempt follows, so a final failure does not
                        // wait for nothing.
                        AsyncTask.ThreadSleep(500);
                    }
                }
            }
            if (bfind)
            {
                // Open attempts use the same budget and the same pacing as detection: up to
                // tryCount calls with 500 ms between failures.
                int opentry = tryCount;
                while (opentry > 0)
                {
                    pDevice = LibMtpApi.LIBMTP_Open_Raw_Device_Uncached(ref opdevice);
                    if (pDevice != IntPtr.Zero)
                    {
                        Loger.WriteLine("Open Mtp Device deviceId:" + deviceId, LogLevel.INFO);
                        break;
                    }
                    opentry--;
                    if (opentry > 0)
                    {
                        AsyncTask.ThreadSleep(500);
                    }
                }
            }
            else
            {
                Loger.WriteLine("deviceId not find:" + deviceId);
                // Logs every device from the last scan in the same VID:PID:devnum form, so a
                // mismatch against deviceId can be seen in the log.
                foreach (var rowdevice in prawdevices)
                {
                    Loger.WriteLine(string.Format("DetectMtpDevice={0}:{1}:{2}", rowdevice.device_entry.vendor_id, rowdevice.device_entry.product_id, rowdevice.devnum));
                }
            }
            return pDevice;

        }

        /// <summary>
        /// Removes the device from the map. After this, every lookup for that id misses, and a
        /// later GetDevice call detects and opens the device again.
        /// </summary>
        public static void FreeMtpDevice(MtpDevice device)
        {
            Loger.WriteLine(string.Format("Free Mtp Device  on map {0}", device.DeviceID));
            mOpenRawDeviceMap.Remove(device.DeviceID);
        }

        /// <summary>
        /// Empty body; this call leaves the map entry in place.
        /// </summary>
        public static void CloseDevice(ZALRELIN.Device.MTP.MtpDevice device)
        {
        }

        /// <summary>
        /// Builds the root object on demand: no parent, path "/", an empty object id and a normal
        /// file type. No device call is made.
        /// </summary>
        public static MtpObject GetRootMtpObject(ZALRELIN.Device.MTP.MtpDevice device)
        {
            return new MtpObject(device, null, "/", string.Empty, MTP_File_Type.MTP_normal);
        }

        /// <summary>
        /// Returns at most one storage object for an open device, taken from the first storage in
        /// libmtp's storage list. A device id that is empty or not in the map gives an empty list.
        /// </summary>
        public static List<MtpStorage> GetStorageMtpObjects(MtpObject rootObjct)
        {
            List<MtpStorage> storagesList = new List<MtpStorage>();
            string strPnp = (string)rootObjct.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    // Reads only the struct that pStorage points to, so any further storages on
                    // the device are not listed here.
                    LIBMTP_devicestorage_struct devicestorageObj = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(mOpenRawDeviceMap[strPnp].mtpdevice.pStorage, typeof(LIBMTP_devicestorage_struct));
                    // The storage gets the fixed path "/MobilePhone" and its native id as a signed
                    // decimal string, which EnumMtpFiles later turns back into a uint.
                    storagesList.Add(new MtpStorage(rootObjct.MTPDevice, rootObjct, "/MobilePhone", ((int)devicestorageObj.id).ToString()));
                }
                else
                {
                    Trace.WriteLine("MtpDeviceInMap mOpenRawDeviceMap not find:" + strPnp);
                }
            }
            Trace.WriteLine("MtpDeviceInMap pnpObj is null ");
            return storagesList;
        }

        #region mtp file deal
        /// <summary>
        /// Walks a native folder tree depth first. For each node it builds a folder MtpObject whose
        /// path is the parent path plus the folder name, then follows the sibling and child links.
        /// For example, parent "/" and folder "Music" give "/Music", and a child "Pop" gives
        /// "/Music/Pop".
        /// </summary>
        private static void EnumMtpfolders(MtpObject parent_object, LIBMTP_folder_struct folders, ref List<MtpObject> objList)
        {
            string folder_name = Marshal.PtrToStringAnsi(folders.pname);
            string parent_path = parent_object.FullPath;
            // Adds a separator only when one is missing, so a root path of "/" does not become
            // "//Music".
            if (!parent_path.EndsWith("/"))
            {
                parent_path += "/";
            }
            parent_path += folder_name;
            MtpObject newobject = new MtpObject(parent_object.MTPDevice, parent_object, parent_path, ((int)folders.folder_id).ToString(), MTP_File_Type.MTP_folder);
            objList.Add(newobject);
            IntPtr ptrSibling = folders.pSibling;
            IntPtr ptrChild = folders.pChild;
            // A sibling shares the current parent, so the recursion passes parent_object on
            // unchanged.
            if (IntPtr.Zero != ptrSibling)
            {
                LIBMTP_folder_struct fsobj = (LIBMTP_folder_struct)Marshal.PtrToStructure(ptrSibling, typeof(LIBMTP_folder_struct));
                EnumMtpfolders(parent_object, fsobj, ref objList);
            }
            // A child sits below the folder just created, so newobject becomes its parent.
            if (IntPtr.Zero != ptrChild)
            {
                LIBMTP_folder_struct fsobj = (LIBMTP_folder_struct)Marshal.PtrToStructure(ptrChild, typeof(LIBMTP_folder_struct));
                EnumMtpfolders(newobject, fsobj, ref objList);
            }
        }

        /// <summary>
        /// Linear search of objList for an item whose id matches item_id. It returns the first
        /// match, or null when there is none.
        /// </summary>
        private static MtpObject GetMtpFolderObjById(uint item_id, ref List<MtpObject> objList)
        {
            foreach (var item in objList)
            {
                // Ids are stored as the signed form of the native uint, so both sides are compared
                // as int. For example, 0x80000000 is stored as "-2147483648" and still matches.
                if (int.Parse(item.ObjectID) == (int)item_id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the ids of all playlists libmtp reports for the device by walking its linked
        /// list. If libmtp returns no list, the result is empty.
        /// </summary>
        private static List<uint> EnumMtpPlayLists(ref LIBMTP_mtpdevice_struct libdeviceObj)
        {
            List<uint> lstdidlist = new List<uint>();
            lstdidlist.Clear();
            IntPtr ptrPlist = IntPtr.Zero;
            ptrPlist = LibMtpApi.LIBMTP_Get_Playlist_List(ref libdeviceObj);
            if (IntPtr.Zero != ptrPlist)
            {
                LIBMTP_playlist_struct pListObj = (LIBMTP_playlist_struct)Marshal.PtrToStructure(ptrPlist, typeof(LIBMTP_playlist_struct));
                // The walk stops at the first node with a null name or a null next pointer, so a
                // node with no name ends the list even if more nodes follow.
                while (IntPtr.Zero != pListObj.pname)
                {
                    lstdidlist.Add(pListObj.playlist_id);
                    if (pListObj.pNext == IntPtr.Zero) break;
                    pListObj = (LIBMTP_playlist_struct)Marshal.PtrToStructure(pListObj.pNext, typeof(LIBMTP_playlist_struct));
                }
            }
            return lstdidlist;
        }

        /// <summary>
        /// Linear search that returns true when id is in plistids; an empty list gives false.
        /// </summary>
        private static bool FindisPlaylistID(List<uint> plistids, uint id)
        {
            bool bfindplist = false;
            foreach (var oitem in plistids)
            {
                if (oitem == id)
                {
                    bfindplist = true;
                    break;
                }
            }
            return bfindplist;
        }

        /// <summary>
        /// Lists the items under one folder of a storage and recurses into subfolders, appending
        /// every item to objList. A null parent_object means the top level of the storage.
        /// </summary>
        private static void EnumMtpFiles(ref LIBMTP_mtpdevice_struct libdeviceObj, MtpObject storage_object, MtpObject parent_object, ref List<MtpObject> objList)
        {
            IntPtr ptrFileObj = IntPtr.Zero;
            uint storage_id = Convert.ToUInt32(storage_object.ObjectID);
            // With no parent, the root marker is sent; otherwise the parent's id string is
            // converted back to a uint folder id.
            if (parent_object == null)
            {
                ptrFileObj = LibMtpApi.LIBMTP_Get_Files_And_Folders(ref libdeviceObj, storage_id, LIBMTP_FILES_AND_FOLDERS_ROOT);
            }
            else
            {
                uint folder_id = Convert.ToUInt32(parent_object.ObjectID);
                ptrFileObj = LibMtpApi.LIBMTP_Get_Files_And_Folders(ref libdeviceObj, storage_id, folder_id);
            }
            // Top-level items hang under the storage object, so their paths are built from the
            // storage path.
            if (parent_object == null)
            {
                parent_object = storage_object;
            }
            if (IntPtr.Zero != ptrFileObj)
            {
                LIBMTP_file_struct fileObject = (LIBMTP_file_struct)Marshal.PtrToStructure(ptrFileObj, typeof(LIBMTP_file_struct));
                // Stops at a node with a null file name or with no next pointer.
                while (fileObject.pfilename != IntPtr.Zero)
                {
                    string file_name = Marshal.PtrToStringAnsi(fileObject.pfilename);
                    string parent_path = parent_object.FullPath;
                    if (!parent_path.EndsWith("/"))
                    {
                        parent_path += "/";
                    }
                    parent_path += file_name;
                    // A folder is added before its contents and is then descended into at once.
                    // This makes objList depth first: a folder, then everything inside it, then
                    // its next sibling.
                    if (fileObject.filetype == LIBMTP_filetype_t.LIBMTP_FILETYPE_FOLDER)
                    {
                        MtpObject childnewobj = new MtpObject(parent_object.MTPDevice, parent_object, parent_path, ((int)fileObject.item_id).ToString(), MTP_File_Type.MTP_folder);
                        objList.Add(childnewobj);
                        EnumMtpFiles(ref libdeviceObj, storage_object, childnewobj, ref objList);
                    }
                    else
                    {
                        // A name ending in ".zlp" is treated as a playlist. The check is case
                        // sensitive, so ".ZLP" becomes an ordinary file.
                        if (file_name.EndsWith(".zlp"))
                        {
                            MtpPlayList plistObject = new MtpPlayList(parent_object.MTPDevice, parent_object, parent_path, ((int)fileObject.item_id).ToString());
                            objList.Add(plistObject);
                        }
                        else
                        {
                            MtpFileObject childnewobj = new MtpFileObject(parent_object.MTPDevice, parent_object, parent_path, ((int)fileObject.item_id).ToString(), MTP_File_Type.MTP_normal);
                            // Only ordinary files get a size; folder and playlist entries keep
                            // their default size.
                            childnewobj.FileSize = (long)fileObject.filesize;
                            objList.Add(childnewobj);
                        }
                    }
                    // Reaching the end of the sibling list ends this folder; the caller then
                    // continues with its own next sibling.
                    if (fileObject.pNext == IntPtr.Zero) break;
                    fileObject = (LIBMTP_file_struct)Marshal.PtrToStructure(fileObject.pNext, typeof(LIBMTP_file_struct));
                }
            }
        }
        #endregion
        /// <summary>
        /// Ignores where mtp_object sits in the tree and returns the flattened list of every item
        /// on its device.
        /// </summary>
        public static List<MtpObject> GetMtpChidrens(MtpObject mtp_object)
        {
            return GetAllMtpItems(mtp_object.MTPDevice);
        }

        /// <summary>
        /// Enumerates the whole first storage of an open device into one flat list. It returns null
        /// when the device id is empty or not in the map.
        /// </summary>
        public static List<MtpObject> GetAllMtpItems(MtpDevice device)
        {
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    var all_stores = device.StorageMtpObjects;
                    int count = all_stores.Count;
                    // Only the first storage object is enumerated; if the device has none,
                    // indexing [0] throws.
                    MtpObject storeage_object = device.StorageMtpObjects[0];
                    List<MtpObject> objlists = new List<MtpObject>();
                    LibMtpdevice mtpobj = mOpenRawDeviceMap[strPnp];
                    // mtpobj is the map entry itself, so libmtp works on the stored struct and any
                    // changes it makes remain visible to later calls.
                    EnumMtpFiles(ref mtpobj.mtpdevice, storeage_object, null, ref objlists);
                    return objlists;
                }
                else
                {
                    Loger.WriteLine(string.Format("GetAllMtpObjectChidrens mOpenRawDeviceMap not strPnp = {0}", strPnp), ZALRELIN.Common.LogLevel.ERROR | ZALRELIN.Common.LogLevel.DEBUG);
                }
            }
            Trace.WriteLine("GetAllMtpObjectChidrens MtpDevice ont open or null ");
            return null;
        }

        /// <summary>
        /// Returns a new empty list without contacting the device.
        /// </summary>
        public static List<MtpObject> GetMtpObjectChidrens(MtpObject mtp_object)
        {
            return new List<MtpObject>();
        }

        /// <summary>
        /// 是否是锁屏状态
        /// </summary>
        public static bool IsLockScreen(MtpDevice device, ref bool isLock)
        {
            // Sets isLock to true only when the device is open and libmtp has no storage for it.
            // This is how this class detects a locked screen that hides storage.
            isLock = false;
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if ((mOpenRawDeviceMap.ContainsKey(strPnp))
                    && (mOpenRawDeviceMap[strPnp].mtpdevice.pStorage == IntPtr.Zero))
                {
                    isLock = true;
                    // Asks libmtp to load the storage list again and only logs the result; isLock
                    // still reports the state seen before this refresh.
                    int retStorage = LibMtpApi.LIBMTP_Get_Storage(ref (mOpenRawDeviceMap[strPnp].mtpdevice), 0x00000001);
                    Loger.WriteLine(string.Format("LibMtpApi.LIBMTP_Get_Storage strPnp = {0},ret = {1}", strPnp, retStorage), ZALRELIN.Common.LogLevel.ERROR | ZALRELIN.Common.LogLevel.DEBUG);
                }
            }
            else
            {
                Loger.WriteLine(string.Format("MtpDevice ont open or null error strPnp = {0}", strPnp), ZALRELIN.Common.LogLevel.ERROR | ZALRELIN.Common.LogLevel.DEBUG);
                Trace.WriteLine("IsLockScreen MtpDevice ont open or null error .........");
            }
            return true;
        }

        /// <summary>
        /// Returns true when the device is open but has no storage pointer. In that case it also
        /// asks libmtp to reload storage, so a later call can return false once the device is
        /// unlocked.
        /// </summary>
        public static bool IsLockScreen(ZALRELIN.Device.MTP.MtpDevice device)
        {
            bool isLock = false;
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                // The map check runs first, so the indexer is reached only for a known key.
                if ((mOpenRawDeviceMap.ContainsKey(strPnp))
                    && (mOpenRawDeviceMap[strPnp].mtpdevice.pStorage == IntPtr.Zero))
                {
                    isLock = true;
                    // Because the map value is a reference type, this ref reaches the stored
                    // struct, and the storage pointer filled in by libmtp is seen by the next
                    // call.
                    int retStorage = LibMtpApi.LIBMTP_Get_Storage(ref(mOpenRawDeviceMap[strPnp].mtpdevice), 0x00000001);
                    Loger.WriteLine(string.Format("LibMtpApi.LIBMTP_Get_Storage strPnp = {0},ret = {1}", strPnp, retStorage), ZALRELIN.Common.LogLevel.ERROR | ZALRELIN.Common.LogLevel.DEBUG);
                }
            }
            else
            {
                Loger.WriteLine(string.Format("MtpDevice ont open or null error strPnp = {0}", strPnp), ZALRELIN.Common.LogLevel.ERROR | ZALRELIN.Common.LogLevel.DEBUG);
                Trace.WriteLine("IsLockScreen MtpDevice ont open or null error .........");
            }
            return isLock;
        }

        /// <summary>
        /// Returns null without contacting the device.
        /// </summary>
        public static List<string> GetObjectsKeysByName(ZALRELIN.Device.MTP.MtpDevice device, Dictionary<string, int> namedict)
        {
            return null;
        }

        /// <summary>
        /// Returns false without deleting anything.
        /// </summary>
        public static bool DeleteObjectsByKeys(ZALRELIN.Device.MTP.MtpDevice device, IEnumerable<string> ids)
        {
            return false;
        }

        /// <summary>
        /// 获取设备SN,在连接时获取为好
        /// </summary>
        public static string DeviceSerialNumber(ZALRELIN.Device.MTP.MtpDevice device)
        {
            // Reads the serial number directly from libmtp on each call. It returns an empty
            // string when the id is empty, when the device is not in the map, or when libmtp
            // returns null; only the empty-id case writes a trace.
            string strSerialNumber = "";
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    // Serialnumber
                    IntPtr pSerialnumber = IntPtr.Zero;
                    pSerialnumber = LibMtpApi.LIBMTP_Get_Serialnumber(ref(mOpenRawDeviceMap[strPnp].mtpdevice));
                    if (IntPtr.Zero != pSerialnumber)
                    {
                        strSerialNumber = Marshal.PtrToStringAnsi(pSerialnumber);
                    }
                }
            }
            else
            {
                Trace.WriteLine("DeviceSerialNumber MtpDevice ont open or null error .........");
            }
            return strSerialNumber;
        }

        /// <summary>
        /// Same lookup pattern as DeviceSerialNumber, returning the model name or an empty string.
        /// </summary>
        public static string DeviceModel(ZALRELIN.Device.MTP.MtpDevice device)
        {
            string strDeviceModel = "";

            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    IntPtr pDeviceModel = IntPtr.Zero;

                    pDeviceModel = LibMtpApi.LIBMTP_Get_Modelname(ref(mOpenRawDeviceMap[strPnp].mtpdevice));
                    if (IntPtr.Zero != pDeviceModel)
                    {
                        strDeviceModel = Marshal.PtrToStringAnsi(pDeviceModel);
                    }
                }
            }
            else
            {
                Trace.WriteLine("DeviceModel MtpDevice ont open or null error .........");
            }
            return strDeviceModel;
        }

        /// <summary>
        /// Same lookup pattern, returning the device version string that is used as the firmware
        /// version.
        /// </summary>
        public static string DeviceFirmwareVer(ZALRELIN.Device.MTP.MtpDevice device)
        {
            string strFirmwareVer = "";

            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    IntPtr pFirmwareVer = IntPtr.Zero;

                    pFirmwareVer = LibMtpApi.LIBMTP_Get_Deviceversion(ref(mOpenRawDeviceMap[strPnp].mtpdevice));
                    if (IntPtr.Zero != pFirmwareVer)
                    {
                        strFirmwareVer = Marshal.PtrToStringAnsi(pFirmwareVer);
                    }
                }
            }
            else
            {
                Trace.WriteLine("DeviceFirmwareVer MtpDevice ont open or null error .........");
            }
            return strFirmwareVer;
        }

        /// <summary>
        /// Same lookup pattern, returning the manufacturer name or an empty string.
        /// </summary>
        public static string DeviceManufacturer(ZALRELIN.Device.MTP.MtpDevice device)
        {
            string strManufacturer = "";

            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    IntPtr pManufacturer = IntPtr.Zero;

                    pManufacturer = LibMtpApi.LIBMTP_Get_Manufacturername(ref(mOpenRawDeviceMap[strPnp].mtpdevice));
                    if (IntPtr.Zero != pManufacturer)
                    {
                        strManufacturer = Marshal.PtrToStringAnsi(pManufacturer);
                    }
                }
            }
            else
            {
                Trace.WriteLine("DeviceManufacturer MtpDevice ont open or null error .........");
            }
            return strManufacturer;
        }

        /// <summary>
        /// Empty body; the device name is left unchanged.
        /// </summary>
        public static void SetFriendlyName(ZALRELIN.Device.MTP.MtpDevice device, string newName)
        {
        }

        /// <summary>
        /// Same lookup pattern, returning the friendly name or string.Empty.
        /// </summary>
        public static string DeviceFriendlyName(ZALRELIN.Device.MTP.MtpDevice device)
        {
            string strFriendlyName = string.Empty;
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    // Friendlyname
                    IntPtr pFriendlyname = IntPtr.Zero;
                    pFriendlyname = LibMtpApi.LIBMTP_Get_Friendlyname(ref(mOpenRawDeviceMap[strPnp].mtpdevice));
                    if (IntPtr.Zero != pFriendlyname)
                    {
                        strFriendlyName = Marshal.PtrToStringAnsi(pFriendlyname);
                    }
                }
            }
            else
            {
                Trace.WriteLine("DeviceFriendlyName MtpDevice ont open or null error .........");
            }
            return strFriendlyName;
        }

        /// <summary>
        /// Returns the capacity of the first storage in bytes, or 0 when the device is locked,
        /// unknown or has an empty id.
        /// </summary>
        public static ulong GetStorageToTalSpace(MtpStorage storageObj)
        {
            ulong storageTotal = 0;
            // The lock check must come first: it returns true exactly when pStorage is zero, so
            // the read below happens only when a storage struct exists.
            if (IsLockScreen(storageObj.MTPDevice))
            {
                return storageTotal; //锁屏时不显示总空间
            }
            string strPnp = (string)storageObj.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {

                    // Like GetStorageMtpObjects, only the first storage is read.
                    LIBMTP_devicestorage_struct devicestorageObj = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(mOpenRawDeviceMap[strPnp].mtpdevice.pStorage, typeof(LIBMTP_devicestorage_struct));
                    storageTotal = devicestorageObj.MaxCapacity;
                }
            }
            else
            {
                Trace.WriteLine("GetStorageToTalSpace MtpDevice ont open or null error .........");
            }
            return storageTotal;
        }

        /// <summary>
        /// Returns the free bytes of the first storage, following the same rules and order as
        /// GetStorageToTalSpace.
        /// </summary>
        public static ulong GetStorageAvaiableSpace(MtpStorage storageObj)
        {
            ulong storageSpaceFree = 0;
            if (IsLockScreen(storageObj.MTPDevice))
            {
                return storageSpaceFree; //锁屏是不显示空间
            }
            string strPnp = (string)storageObj.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {

                    LIBMTP_devicestorage_struct devicestorageObj = (LIBMTP_devicestorage_struct)Marshal.PtrToStructure(mOpenRawDeviceMap[strPnp].mtpdevice.pStorage, typeof(LIBMTP_devicestorage_struct));
                    storageSpaceFree = devicestorageObj.FreeSpaceInBytes;
                }
            }
            else
            {
                Trace.WriteLine("GetStorageAvaiableSpace MtpDevice ont open or null error .........");
            }
            return storageSpaceFree;
        }

        /// <summary>
        /// Searches the device's item cache for an exact, case-sensitive path match. It always
        /// returns a new object marked as a folder, whatever the cached item's type, and null when
        /// there is no match.
        /// </summary>
        public static MtpFileObject GetMtpFolderByPath(MtpDevice device, string fullPath)
        {
            foreach (var item in device.GetCacheItems())
            {
                if (string.Compare(item.FullPath, fullPath) == 0)
                    return new MtpFileObject(device, item.Parent, fullPath, item.ObjectID, MTP_File_Type.MTP_folder);
            }
            return null;
        }

        /// <summary>
        /// Looks up the item with this exact path in the cache. A folder comes back as a folder
        /// object, a playlist gives null, and any other type keeps its cached file type. The first
        /// match wins.
        /// </summary>
        public static MtpFileObject GetMtpObjectByPath(ZALRELIN.Device.MTP.MtpDevice device, string fullPath)
        {
            foreach (var item in device.GetCacheItems())
            {
                if (string.Compare(item.FullPath, fullPath) == 0)
                {
                    switch (item.FileType)
                    {
                        case MTP_File_Type.MTP_folder:
                            return new MtpFileObject(device, item.Parent, fullPath, item.ObjectID, MTP_File_Type.MTP_folder);
                        case MTP_File_Type.MTP_playlist:
                            return null;
                        default:
                            {
                                MtpFileObject mtpFile = new MtpFileObject(device, item.Parent, fullPath, item.ObjectID, item.FileType);
                                return mtpFile;
                            }
                    }
                }
            }
            return null;
        }

        public static ZALRELIN.Device.MTP.MtpFileObject GetMtpObjectByName(ZALRELIN.Device.MTP.MtpFileObject parentObject, string name)
        {
            return null;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public static MtpFileObject CreateFolder(MtpDevice device, string fullPath)
        {
            // Splits the path into parent and last segment; for "/Music/New", the folder "New" is
            // created inside the cached folder at "/Music".
            string parentFullPath = Path.GetDirectoryName(fullPath);
            string folderName = Path.GetFileName(fullPath);
            // The parent must already be in the device cache. The lookup result is used below
            // without a null check.
            MtpObject parentDir = PlatformAdapter.GetMtpFolderByPath(device, parentFullPath);
            string strPnp = (string)device.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    // The parent id goes through the signed string form and back to uint; the
                    // final 0 is the storage id given to libmtp.
                    uint newFolderID = LibMtpApi.LIBMTP_Create_Folder(ref (mOpenRawDeviceMap[strPnp].mtpdevice), folderName, (uint)int.Parse(parentDir.ObjectID), 0);
                    // A returned id of 0 is treated as failure, and nothing is cached.
                    if (newFolderID > 0)
                    {
                        MtpFileObject svfObject = new MtpFileObject(parentDir.MTPDevice, parentDir, fullPath, ((int)newFolderID).ToString(), MTP_File_Type.MTP_folder);
                        // Adding the new folder to the cache lets GetMtpFolderByPath find it
                        // without enumerating the device again.
                        device.AddCacheItem(svfObject);
                        return svfObject;
                    }
                }
            }
            else
            {
                Trace.WriteLine("GetStorageAvaiableSpace MtpDevice ont open or null error .........");
            }
            return null;
        }

        /// <summary>
        /// Returns false without deleting anything.
        /// </summary>
        public static bool DelMtpFolder(MtpObject object_mtp)
        {
            return false;
        }

        /// <summary>
        /// Starts an executable with the given arguments, waits for it to exit and returns
        /// everything it wrote to standard error. Standard output is not redirected.
        /// </summary>
        private static string runCmdTool(string filename, string Arguments)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.EnableRaisingEvents = false;
            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = Arguments;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // Standard error is read to the end before waiting. If the process were waited on
            // first, it could block on a full error pipe and never exit.
            string errorInfo = process.StandardError.ReadToEnd();
            Console.WriteLine("Errorinfo = " + errorInfo);
            process.WaitForExit();
            process.Close();
            return errorInfo;
        }

        /// <summary>
        /// Downloads a device file to a new file in tempPath and returns an AutoDelFileStream
        /// opened on it. It returns null when the device is not open or the download fails.
        /// </summary>
        public static System.IO.Stream ReadFileToStream(MtpObject object_mtp, AsyncTask task)
        {
            string strPnp = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    string nameStr = object_mtp.Name;
                    // A new GUID plus the original extension gives each download its own name. For
                    // "song.mp3", the result is tempPath followed by the GUID and ".mp3".
                    string filepath = tempPath + Guid.NewGuid().ToString() + Path.GetExtension(nameStr);
                    uint nobjid = (uint)int.Parse(object_mtp.ObjectID);
                    // No progress callback is passed, so the transfer runs to completion without
                    // progress reports or cancellation.
                    int retvalue = LibMtpApi.LIBMTP_Get_File_To_File(ref (mOpenRawDeviceMap[strPnp].mtpdevice), nobjid, filepath, null, IntPtr.Zero);
                    AutoDelFileStream fstream = null;
                    // libmtp reports success as 0; any other value leaves fstream null.
                    if (retvalue == 0)
                    {
                        Trace.WriteLine("read " + object_mtp.FullPath + " success");
                        fstream = new AutoDelFileStream(filepath, FileMode.Open);
                    }
                    return fstream;
                }
            }
            else
            {
                Trace.WriteLine("ReadFileToStream MtpDevice ont open or null error .........");
            }
            return null;
        }

        /// <summary>
        /// Uploads sourceStream as object_mtp through a SendFile instance. objid receives the new
        /// device id as a string, and the result is true only when that id is non-empty.
        /// </summary>
        public static bool WriteMtpFile(MtpObject object_mtp, AsyncTask task, Stream sourceStream,out string objid)
        {
            objid = string.Empty;
            string strPnp = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    SendFile pEnum = new SendFile(strPnp, object_mtp, sourceStream);
                    
                    objid = pEnum.Send(task);
                }
            }
            else
            {
                Trace.WriteLine("WriteMtpFile MtpDevice ont open or null error ........." + object_mtp.Name);
            }
            // An unknown device or a failed send leaves objid empty, so the return value is false
            // in both cases.
            return (!string.IsNullOrEmpty(objid));
        }

        /// <summary>
        /// Returns false without deleting anything.
        /// </summary>
        public static bool DeleteMtpFile(MtpObject object_mtp, bool recursion)
        {
            return false;
        }

        /// <summary>
        /// Returns 0 without asking the device; EnumMtpFiles stores real sizes in FileSize instead.
        /// </summary>
        public static long GetMtpFileSize(MtpObject object_mtp)
        {
            return 0;
        }

        /// <summary>
        /// Returns DateTime.MinValue without asking the device.
        /// </summary>
        public static DateTime GetFileCreationTime(MtpObject object_mtp)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns DateTime.MinValue without asking the device.
        /// </summary>
        public static DateTime GetFileLastWriteTime(MtpObject object_mtp)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Fetches one playlist by id and returns its track ids as decimal strings. The list is
        /// empty when the device is unknown or libmtp returns no playlist.
        /// </summary>
        public static List<string> ReadPlaylistFile(MtpObject object_mtp)
        {
            List<string> strids = new List<string>();
            strids.Clear();
            string strPnp = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    IntPtr ptrObj = IntPtr.Zero;
                    ptrObj = LibMtpApi.LIBMTP_Get_Playlist(ref mOpenRawDeviceMap[strPnp].mtpdevice, (uint)int.Parse(object_mtp.ObjectID));
                    if (IntPtr.Zero != ptrObj)
                    {
                        LIBMTP_playlist_struct pListObj = (LIBMTP_playlist_struct)Marshal.PtrToStructure(ptrObj, typeof(LIBMTP_playlist_struct));
                        int itrackid = 0;
                        for (int i = 0; i < pListObj.no_tracks; i++)
                        {
                            // Track ids are read as consecutive 32-bit values, so for three tracks
                            // the offsets are 0, 4 and 8 bytes into pTracks.
                            itrackid = Marshal.ReadInt32(pListObj.pTracks, i * 4);
                            strids.Add(itrackid.ToString());
                        }
                    }
                }
            }
            else
            {
                Trace.WriteLine("ReadPlaylistFile MtpDevice ont open or null error .........");
            }
            return strids;
        }

        /// <summary>
        /// Creates a new playlist on the device under object_mtp's parent folder, with the given
        /// track ids in order. On success it returns true, sets objid to the new id and adds
        /// object_mtp to the device cache.
        /// </summary>
        public static bool WritePlaylistFile(MtpObject object_mtp, List<string> strids, out string objid)
        {
            objid = string.Empty;
            string strPnp = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    int playlistid = -1;
                    IntPtr pPlist = IntPtr.Zero;
                    // libmtp allocates a fresh playlist struct, which is copied into a managed
                    // struct below and filled in there.
                    pPlist = LibMtpApi.LIBMTP_new_playlist_t();
                    int[] pTrackids = null;
                    int imusiccount = strids.Count;
                    if (imusiccount > 0)
                    {
                        pTrackids = new int[imusiccount];
                        for (int i = 0; i < imusiccount; i++)
                        {
                            // Each entry must be a decimal int string; any other text makes
                            // int.Parse throw before the device is contacted.
                            pTrackids[i] = int.Parse(strids[i]);
                        }
                    }
                    if (IntPtr.Zero != pPlist)
                    {
                        // The name is copied into unmanaged ANSI memory because libmtp reads it
                        // through the pname pointer.
                        LIBMTP_playlist_struct plistobj = (LIBMTP_playlist_struct)Marshal.PtrToStructure(pPlist, typeof(LIBMTP_playlist_struct));
                        plistobj.pname = Marshal.StringToHGlobalAnsi(object_mtp.Name);
                        plistobj.parent_id = (uint)int.Parse(object_mtp.Parent.ObjectID);
                        IntPtr pTracksids = IntPtr.Zero;
                        if (null != pTrackids)
                        {
                            unsafe
                            {
                                fixed (int* pointer = &pTrackids[0])
                                {
                                    pTracksids = new IntPtr(pointer);
                                }
                            }
                        }
                        plistobj.pTracks = pTracksids;
                        // An empty strids list leaves pTracks as IntPtr.Zero with a track count of
                        // 0, so an empty playlist is created.
                        plistobj.no_tracks = (uint)imusiccount;
                        plistobj.storage_id = 0;
                        // The struct is passed by ref so that libmtp can write the new playlist_id
                        // back into it.
                        int retnn = LibMtpApi.LIBMTP_Create_New_Playlist(ref mOpenRawDeviceMap[strPnp].mtpdevice, ref plistobj);
                        if (retnn == 0)
                        {
                            // The id is converted to signed int, the same string form used for
                            // every other object id in this class.
                            playlistid = (int)plistobj.playlist_id;
                            objid = playlistid.ToString();
                        }
                        else
                        {
                            // Clearing the libmtp error stack on failure keeps this error from
                            // showing up in later calls on the same device.
                            LibMtpApi.LIBMTP_Clear_Errorstack(ref mOpenRawDeviceMap[strPnp].mtpdevice);
                            Trace.WriteLine("LIBMTP_Create_New_Playlist  " + object_mtp.Name);
                        }
                    }
                    // A nonzero result from libmtp leaves playlistid at -1, so nothing is cached
                    // and false is returned.
                    if (playlistid > 0)
                    {
                        object_mtp.MTPDevice.AddCacheItem(object_mtp);
                        return true;
                    }
                }
            }
            else
            {
                Trace.WriteLine("WritePlaylistFile MtpDevice ont open or null error .........");
            }
            return false;
        }


        /// <summary>
        /// Replaces the whole track list of an existing playlist with strids, keeping its other
        /// fields as libmtp returned them. It returns true only when libmtp reports 0.
        /// </summary>
        public static bool UpdatePlaylistFile(MtpObject object_mtp, List<string> strids)
        {
            string strPnp = (string)object_mtp.MTPDevice.Device;
            if (!string.IsNullOrEmpty(strPnp))
            {
                if (mOpenRawDeviceMap.ContainsKey(strPnp))
                {
                    IntPtr ptrObj = IntPtr.Zero;
                    // The current playlist is fetched first so that its name, parent and id go
                    // back to the device unchanged.
                    ptrObj = LibMtpApi.LIBMTP_Get_Playlist(ref mOpenRawDeviceMap[strPnp].mtpdevice, (uint)int.Parse(object_mtp.ObjectID));
                    int[] pTrackids = null;
                    int imusiccount = strids.Count;
                    if (imusiccount > 0)
                    {
                        pTrackids = new int[imusiccount];
                        for (int i = 0; i < imusiccount; i++)
                        {
                            pTrackids[i] = int.Parse(strids[i]);
                        }
                    }
                    if (IntPtr.Zero != ptrObj)
                    {
                        // Track ids are built the same way as in WritePlaylistFile; an empty list
                        // clears all tracks.
                        LIBMTP_playlist_struct pListObj = (LIBMTP_playlist_struct)Marshal.PtrToStructure(ptrObj, typeof(LIBMTP_playlist_struct));
                        IntPtr pTracksids = IntPtr.Zero;
                        if (null != pTrackids)
                        {
                            unsafe
                            {
                                fixed (int* pointer = &pTrackids[0])
                                {
                                    pTracksids = new IntPtr(pointer);
                                }
                            }
                        }
                        pListObj.pTracks = pTracksids;
                        pListObj.no_tracks = (uint)imusiccount;
                        // On failure the error stack is cleared, as in WritePlaylistFile, and
                        // false is returned.
                        int retnn = LibMtpApi.LIBMTP_Update_Playlist(ref mOpenRawDeviceMap[strPnp].mtpdevice, ref pListObj);
                        if (retnn == 0)
                        {
                            return true;
                        }
                        else
                        {
                            LibMtpApi.LIBMTP_Clear_Errorstack(ref mOpenRawDeviceMap[strPnp].mtpdevice);
                            Trace.WriteLine("LIBMTP_Update_Playlist  " + object_mtp.Name);
                        }
                    }
                }
            }
            else
            {
                Trace.WriteLine("UpdatePlaylistFile MtpDevice ont open or null error .........");
            }
            return false;
        }

        /// <summary>
        /// Maps a file name's extension to a libmtp file type through a fixed table, ignoring case.
        /// Anything not in the table is mapped to UNKNOWN.
        /// </summary>
        private static LIBMTP_filetype_t Find_filetypeByName(string filename)
        {
            string extStr = Path.GetExtension(filename);
            // The leading dot is removed and the rest lowercased: "Song.MP3" becomes "mp3". A name
            // with no extension, such as "README", gives an empty string and ends as UNKNOWN. Only
            // the last extension counts, so "a.tar.gz" is checked as "gz".
            extStr = string.IsNullOrEmpty(extStr) ? string.Empty : extStr.Substring(1);
            extStr = extStr.ToLower();
            LIBMTP_filetype_t filetype;
            if (string.Compare(extStr, "wav") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WAV;
            }
            else if (string.Compare(extStr, "mp3") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_MP3;
            }
            else if (string.Compare(extStr, "wma") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WMA;

            }
            else if (string.Compare(extStr, "ogg") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_OGG;
            }
            else if (string.Compare(extStr, "mp4") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_MP4;
            }
            else if (string.Compare(extStr, "wmv") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WMV;
            }
            else if (string.Compare(extStr, "avi") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_AVI;
            }
            else if ((string.Compare(extStr, "mpeg") == 0) || (string.Compare(extStr, "mpg") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_MPEG;
            }
            else if (string.Compare(extStr, "asf") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_ASF;
            }
            else if ((string.Compare(extStr, "qt") == 0) || (string.Compare(extStr, "mov") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_QT;
            }
            else if (string.Compare(extStr, "wma") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WMA;
            }
            else if ((string.Compare(extStr, "jpg") == 0) || (string.Compare(extStr, "jpeg") == 0) || (string.Compare(extStr, "jpe") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_JPEG;
            }
            else if (string.Compare(extStr, "jfif") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_JFIF;
            }
            else if ((string.Compare(extStr, "tif") == 0) || (string.Compare(extStr, "tiff") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_TIFF;
            }
            else if (string.Compare(extStr, "bmp") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_BMP;
            }
            else if (string.Compare(extStr, "gif") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_GIF;
            }
            else if ((string.Compare(extStr, "pic") == 0) || (string.Compare(extStr, "pict") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_PICT;
            }
            else if (string.Compare(extStr, "png") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_PNG;
            }
            else if (string.Compare(extStr, "wmf") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WINDOWSIMAGEFORMAT;
            }
            else if (string.Compare(extStr, "ics") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_VCALENDAR2;
            }
            else if ((string.Compare(extStr, "exe") == 0) || (string.Compare(extStr, "com") == 0) || (string.Compare(extStr, "bat") == 0)
                || (string.Compare(extStr, "dll") == 0) || (string.Compare(extStr, "sys") == 0))
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_WINEXEC;
            }
            else if (string.Compare(extStr, "aac") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_AAC;
            }
            else if (string.Compare(extStr, "mp2") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_MP2;
            }
            else if (string.Compare(extStr, "flac") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_FLAC;
            }
            else if (string.Compare(extStr, "m4a") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_M4A;
            }
            else if (string.Compare(extStr, "doc") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_DOC;
            }
            else if (string.Compare(extStr, "xml") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_XML;
            }
            else if (string.Compare(extStr, "xls") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_XLS;
            }
            else if (string.Compare(extStr, "ppt") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_PPT;
            }
            else if (string.Compare(extStr, "mht") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_MHT;
            }
            else if (string.Compare(extStr, "jp2") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_JP2;
            }
            else if (string.Compare(extStr, "jpx") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_JPX;
            }
            else if (string.Compare(extStr, "bin") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_FIRMWARE;
            }
            else if (string.Compare(extStr, "vcf") == 0)
            {
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_VCARD3;
            }
            else
            {
                // Reached for an empty extension and for every extension the table does not list.
                filetype = LIBMTP_filetype_t.LIBMTP_FILETYPE_UNKNOWN;
            }
            return filetype;
        }

        #region delegate
        /// <summary>
        /// Exposes one name and one stream through the meta tag library's file abstraction,
        /// returning the same stream for both reading and writing.
        /// </summary>
        class MediaFile : Syromex.Multimedia.MetaTags.AbstractMetaFile.IFileAbstraction
        {
            private string name;
            private System.IO.Stream stream;
            public string Name
            {
                get { return name; }
            }
            public Stream ReadStream
            {
                get { return stream; }
            }
            public Stream WriteStream
            {
                get { return stream; }
            }
            /// <summary>
            /// Does nothing, so closing through this abstraction leaves the stream open for whoever
            /// supplied it.
            /// </summary>
            public void CloseStream(Stream stream) { }

            public MediaFile(string name, System.IO.Stream stream)
            {
                this.name = name;
                this.stream = stream;
            }
        }

        /// <summary>
        /// Streams one upload to libmtp. It supplies data through OnGetData, reports progress and
        /// handles cancellation through OnProgress, and holds the state those callbacks share.
        /// </summary>
        class SendFile
        {
            private string strPnp;
            private MtpObject object_mtp;
            private Stream sourceStream;
            /// <summary>
            /// The delegates are kept in fields so they stay alive while native code is calling
            /// them during the send; a delegate created only for the call could be garbage
            /// collected mid-transfer.
            /// </summary>
            private LIBMTP_DataGetFunc getDataFunc;
            private LIBMTP_progressfunc_t progressFunc;
            /// <summary>
            /// Staging buffer reused for every chunk; OnGetData reads into it and then copies it to
            /// native memory.
            /// </summary>
            private byte[] buffer;
            private AsyncTask task;
            /// <summary>
            /// Starts at -1 so the first progress report, even 0%, is passed to the task.
            /// </summary>
            private int lastPercent = -1;

            public SendFile(string strPnp,MtpObject object_mtp, Stream sourceStream)
            {
                    this.strPnp = strPnp;
                    this.object_mtp = object_mtp;
                    this.sourceStream = sourceStream;
                    getDataFunc = new LIBMTP_DataGetFunc(OnGetData);
                    progressFunc = new LIBMTP_progressfunc_t(OnProgress);
                    // Fixes the chunk size at 16384 bytes; larger requests from libmtp are cut to
                    // this size.
                    buffer = new byte[16 * 1024];
            }

            /// <summary>
            /// Describes the file to libmtp, sends it through the data callback and returns the new
            /// object id as a signed string. It returns an empty string on failure. The task is
            /// stored first because both callbacks read it.
            /// </summary>
            public string Send(AsyncTask task)
            {
                this.task = task;
                string objid = string.Empty;
                string name = object_mtp.Name;
                
                Trace.WriteLine("libmtp start  write local file .. " + object_mtp.Name);
                Console.WriteLine("libmtp start  write file .. " + object_mtp.Name);
                LIBMTP_file_struct fileObj = new LIBMTP_file_struct();
                // The size is taken from sourceStream.Length, so the stream must support Length; a
                // stream that does not would throw here.
                fileObj.filesize = (ulong)sourceStream.Length;
                // The native file name is allocated in unmanaged memory and freed after the send,
                // whether or not the send succeeded.
                fileObj.pfilename = Marshal.StringToHGlobalAnsi(name);
                fileObj.filetype = Find_filetypeByName(name);
                // The parent id goes back from its signed string form to uint; a storage id of 0
                // is passed to libmtp.
                fileObj.parent_id = (uint)int.Parse(object_mtp.Parent.ObjectID);
                fileObj.storage_id = 0;
                fileObj.pmodificationdate = IntPtr.Zero;
                // The map lookup happens on every call, so the device must stay in
                // mOpenRawDeviceMap for the whole upload.
                int ret = LibMtpApi.LIBMTP_Send_File_From_Handler(ref mOpenRawDeviceMap[strPnp].mtpdevice,
                    getDataFunc, IntPtr.Zero, ref fileObj, progressFunc, IntPtr.Zero);
                if (0 != ret)
                {
                    LibMtpApi.LIBMTP_Clear_Errorstack(ref mOpenRawDeviceMap[strPnp].mtpdevice);
                    Console.WriteLine("WriteMtpFile error." + ret + object_mtp.Name);
                    // After clearing the error stack, a failed send pauses 5 seconds before
                    // returning an empty id.
                    AsyncTask.ThreadSleep(5000);
                }
                else
                {
                    // libmtp writes the new item id back into fileObj, and object_mtp is cached so
                    // path lookups can find the uploaded file.
                    objid = ((int)fileObj.item_id).ToString();
                    object_mtp.MTPDevice.AddCacheItem(object_mtp);

                }
                Marshal.FreeHGlobal(fileObj.pfilename);
                return objid;
            }

            /// <summary>
            /// Turns byte counts into whole percentages for the task and returns 1 to ask libmtp to
            /// stop once the task is cancelled. Without a task it always returns 0.
            /// </summary>
            private int OnProgress(long sent, long total, IntPtr data)
            {
                int ret = 0;
                if (task != null)
                {
                    // Integer percentage: 5,000,000 bytes sent of 20,000,000 gives 25. Multiplying
                    // before dividing keeps the fraction from rounding to 0.
                    int percent = (int)(sent * 100 / total);
                    // Reports only when the percentage has gone up, so repeated callbacks at the
                    // same value do not flood the task.
                    if (percent > lastPercent)
                    {
                        lastPercent = percent;
                        task.OnProgress(percent);
                    }
                    // Cancellation is checked on every callback, even when no new percentage was
                    // reported.
                    if (task.IsCancelled)
                    {
                        ret = 1;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Fills libmtp's buffer with the next chunk of sourceStream and reports how many bytes
            /// were supplied. A count of 0 means the stream has no more data.
            /// </summary>
            private short OnGetData(IntPtr param, IntPtr priv, int wantlen, IntPtr data, out int gotlen)
            {
                // Never asks for more than the 16384-byte staging buffer can hold, whatever size
                // libmtp requests.
                wantlen = Math.Min(buffer.Length, wantlen);
                // Stream.Read may return fewer bytes than requested; libmtp receives the actual
                // count through gotlen.
                gotlen = sourceStream.Read(buffer, 0, wantlen);

                if (gotlen > 0)
                    Marshal.Copy(buffer, 0, data, gotlen);

                // A cancelled task makes this chunk request return the cancel code; otherwise the
                // handler returns OK.
                return (task != null && task.IsCancelled) ? LibMtpApi.LIBMTP_HANDLER_RETURN_CANCEL : LibMtpApi.LIBMTP_HANDLER_RETURN_OK;
            }
        }

        #endregion
    };
}
