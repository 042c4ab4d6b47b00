/*
 * Keeps working copies of the device's music database (iTunesDB, or iTunesCDB for some product
 * types), its ArtworkDB and, for shuffle product types, its iTunesSD in a local temp folder. It
 * parses them into the itunesDB, itunesSD and artWork objects and into in-memory lists that answer
 * queries. Refresh copies the device files to temp, parses them and rebuilds the media and
 * playlist lists. Every change runs between SuspendSync and PerformSync: it edits the parsed
 * database and queues an Operation, and the outermost PerformSync writes the temp files and copies
 * them back to the device. BeginRepair and EndRepair hold back those device copies until the
 * repair ends.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Syromex.COM;
using Syromex.Multimedia;
using Syromex.Multimedia.MediaInfo;
using Syromex.Multimedia.MetaTags;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Utility;

namespace ZALRELIN.Device.IOS.iPod
{
	/// <summary>
	/// State is shared across calls: the parsed database, the lists built from it, the temp file
	/// paths and the sync counter. Callers are expected to Refresh (or BeginRead) before querying,
	/// because most queries read the lists rather than the device.
	/// </summary>
	internal class MediaDB : IMediaDB, IBatchDB, IDisposable
    {
        #region Constant
        /// <summary>
        /// Root for new media files, relative to the fileSystem root. GenerateUniFilePath adds a
        /// random subfolder and a random file name below it.
        /// </summary>
        private const string UPLOAD_DIR = "/iPod_Control/Music/";
        // These paths are under the player's control folder (iPod_Control; iTunes_Control on iOS).
        private const string ITUNESDB_PATH = @"iTunes/iTunesDB";
        private const string ITUNESCDB_PATH = @"iTunes/iTunesCDB";
        private const string ITUNESSD_PATH = @"iTunes/iTunesSD";
        private const string ITUNESDB_NAME = "iTunesDB";
        private const string ARTWORK_DIR = @"Artwork/";
        private const string ARTWORK_FULLPATH = @"Artwork/ArtworkDB";

        /// <summary>
        /// Refresh window in milliseconds, compared against differences of Environment.TickCount.
        /// </summary>
        private const int REFRESH_FADE_TIME = 5000;
        #endregion

        #region Field
        /// <summary>
        /// Every open, exists, create and delete goes through this object. That includes the local
        /// temp files, so CopyFromFileToNewPath can copy in either direction.
        /// </summary>
        private IFileSystem fileSystem;

        /// <summary>
        /// Null until a parse succeeds. Most editing methods skip their database step while it is
        /// null but still queue an operation.
        /// </summary>
        private iTunesCDB itunesDB;
        private iTunesSD itunesSD;

        private string productType;              //ipod device type
        private string uniqueDeviceID;
        /// <summary>
        /// 1 when the constructor picked the iTunesCDB file and 0 for iTunesDB. It is passed to
        /// every parse call so the helper reads the matching format.
        /// </summary>
        private int nitunesCDB;
        /// <summary>
        /// Environment.TickCount of the last refresh attempt. It is also updated when a refresh is
        /// skipped, so calls made close together keep pushing the window forward.
        /// </summary>
        private int lastRefreshTime;

        //itunesDB file path
        private string m_striTunesDBPath;
       
        //itunesSD path file 
        private string m_striTunesSDPath;
        //dev Artwork file 
        private string m_strDevArtworkDBFullPath;        //dev ArtworkDB file full path
        private string m_strDevArtworkDBRootPath;
        //Artwork file
        private string m_strArtworkDBRootPath;
        private string m_strArtworkXmlPath;
        private string m_strArtworkDBPath;
        //DBXml from itunesdb

        private string m_strDBXmlPath;

        private string m_strDeviTunesDB;        //dev itunesDB path
        private string m_strDeviTunesSD;        //dev iTunesSD path

        /// <summary>
        /// Device root path. It is used for the free-space query in UploadMedia and to cut the root
        /// off long paths before they go into the database.
        /// </summary>
        private string m_stripodRootpath;

        private IArtWork artWork;
        /// <summary>
        /// Artwork file names built by GetArtworkIthmbs, each ending in ".ithmb". They are passed
        /// to the artwork helpers when items are added or deleted.
        /// </summary>
        private List<string> ArtworkIthmbs = null;
        /// <summary>
        /// Set once GetArtworkIthmbs has succeeded, so later artwork reads do not rebuild the list.
        /// </summary>
        private bool bIthmbsOK;
        //store the xml of the iTunesdb  
        private string m_strDBXmlContext;
        
        //media count
        private int m_nTrackCount;
        //all media size
        private long m_nTotalMediaSize;

        #endregion

        /// <summary>
        /// Gates the ArtworkDB copy in CopyTmpFileToDev and artwork reads in ReadArtwork. It is
        /// false after a failed parse, during EditMedia, and whenever a PerformSync wrote an
        /// iTunesSD.
        /// </summary>
        private bool bArtworkDBOK = true;

        /// <summary>
        /// Nesting depth of SuspendSync/PerformSync pairs. Device writes happen only when it drops
        /// back to 0.
        /// </summary>
        private int syncLevel;

        /// <summary>
        /// Operations queued by edits since the last write. Together with uploadOperations, it
        /// makes HasOperation true, and PerformSync clears both lists.
        /// </summary>
        private List<Operation> normalOperations = new List<Operation>();
        /// <summary>
        /// Each upload keeps its thumbnail Bitmap here. PerformSync disposes the bitmaps when it
        /// clears the list.
        /// </summary>
        private List<UploadOperation> uploadOperations = new List<UploadOperation>();

        /// <summary>
        /// Cache rebuilt by GetAllMedias. UploadMedia appends to it and DeleteMedia removes from
        /// it, but musicList and videoList are filled only by GetAllMedias.
        /// </summary>
        private List<iPodMedia> m_listMedia;                         //media querys
        private List<iPodPlayListInfo> m_listPlaylist;                //all playlists
        /// <summary>
        /// Filled by Clear(MediaDBCategoryType) with one "delete_track" dictionary per media.
        /// </summary>
        private NSArray operations;

        /// <summary>
        /// True only when the product type contains "shuffle". It turns on the iTunesSD paths and
        /// turns off the ArtworkDB copy in CopyTmpFileToDev.
        /// </summary>
        private bool bWriteiTunesSD;
        /// <summary>
        /// When 1, CreateNewiTunesDB serializes with FirewireID instead of the UDID and then runs
        /// CreateHash58iTunesDB on the temp file.
        /// </summary>
        private int Hashtype;
        private int FamilyID;
        private iPodDevice device;
        /// <summary>
        /// Next addorder value. GetAllMedias sets it to the track count, and each upload takes the
        /// current value and then increments it.
        /// </summary>
        private int MaxAddOrder;
        /// <summary>
        /// False only while CopyDevMangeerFileToTmp is copying. Refresh skips and ReadArtwork fails
        /// during that window, so neither reads half-copied temp files.
        /// </summary>
        private bool bReadTmpFile;
        private List<iPodMedia> videoList = new List<iPodMedia>();
        private List<iPodMedia> musicList = new List<iPodMedia>();
        /// <summary>
        /// Set between BeginRepair and EndRepair. While it is set, CreateNewiTunesDB and
        /// PerformSync write only the temp files, and EndRepair pushes everything at once.
        /// </summary>
        private bool IsRepair;
        #region iPodMediaDB(...)

        /// <summary>
        /// Builds all local and device paths from the device, clears stale temp files and finally
        /// copies the device database into the temp path. It does not parse anything; Refresh does
        /// that later.
        /// </summary>
        public MediaDB(iPodDevice device)
        {
            Loger.WriteLine("IPOD-> MediaDB MediaDB in", LogLevel.Debug);
            //get file system fristly
            operations = new NSArray();

            fileSystem = device.FileSystem;
            this.device = device;
            m_stripodRootpath = device.DevicePath;
            FamilyID = device.FamilyId;
            uniqueDeviceID = device.UDID;
            productType = device.ProductType;

            //for shuffle
            bWriteiTunesSD = false;
            Hashtype = device.m_nHashType;
            ArtworkIthmbs = null;
            //local temps
            //local media dir
            string localTempPath = PathUtils.Combine(iPodConfig.LocalTempPath, device.UDID, "Media");

            //create the uplaod dir 
            if (!Directory.Exists(localTempPath))
            {
                // If the per-device temp folder cannot be created, a sibling folder with "_tmp"
                // appended is tried. A second failure is only logged, and the later file steps
                // then use that path anyway.
                try
                {
                    Directory.CreateDirectory(localTempPath);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("CreateDirectory failed: " + localTempPath, ex);
                    try
                    {
                        localTempPath += "_tmp";
                        Directory.CreateDirectory(localTempPath);
                    }
                    catch (Exception x)
                    {
                        Loger.WriteLine("iPod CreateDirectory seconde failed: " + localTempPath, x);
                    }
                }
            }
            // nitunesCDB is reset before the branch so it always ends as exactly 0 or 1.
            nitunesCDB = 0;
           
            // Normalises the product type before matching. For example, " Nano 6 " becomes
            // "nano6", which selects the iTunesCDB branch below.
            string productTypeTmp = (productType.Trim().ToLower()).Replace(" ","");
            if (productTypeTmp.Contains("nano6") || productTypeTmp.Contains("nano5") || productTypeTmp.Contains("nano7"))
            {
                // Product types containing nano5, nano6 or nano7 use the iTunesCDB file; all
                // others use iTunesDB. The flag set here must match the file that was picked.
                m_strDeviTunesDB = Path.Combine(device.DevicePath, device.ControlFolder, ITUNESCDB_PATH);
                nitunesCDB = 1;
            }

            else
            {
                m_strDeviTunesDB = Path.Combine(device.DevicePath, device.ControlFolder, ITUNESDB_PATH);
                nitunesCDB = 0;
            }
            // for shuffle
            m_strDeviTunesSD = Path.Combine(device.DevicePath, device.ControlFolder, ITUNESSD_PATH);
            
            // for shuffle
            if (productType.ToLower().Contains("shuffle") && !File.Exists(m_strDeviTunesSD))
            {
                // for shuffle,create new iTunesSD without mediainfo
                iTunesCDBHelper.CreateNewiTunesSD(m_strDeviTunesSD, productType);
            }

            // The temp iTunesSD is deleted so that BeginSDReady parses only a copy taken from the
            // device during this session.
            m_striTunesSDPath = Path.Combine(localTempPath, "iTunesSD_tmp");

            //create the new iTunesSD 
            try
            {
                if(File.Exists(m_striTunesSDPath))
                    File.Delete(m_striTunesSDPath);
            }
            catch(Exception ex)
            {
            }

            m_strDevArtworkDBFullPath = Path.Combine(device.DevicePath, device.ControlFolder, ARTWORK_FULLPATH);
            m_strDevArtworkDBRootPath = Path.Combine(device.DevicePath, device.ControlFolder, ARTWORK_DIR);
            // The local artwork folder is wiped and recreated. CopyTmpFileToDev later creates the
            // device artwork folder only if this local folder exists.
            m_strArtworkDBRootPath = Path.Combine(localTempPath, device.ControlFolder, ARTWORK_DIR);

            //dev ArtworkDB file full path
            //delete old artwork dir
            try
            {
                if (Directory.Exists(m_strArtworkDBRootPath))
                    Directory.Delete(m_strArtworkDBRootPath, true);
                Directory.CreateDirectory(m_strArtworkDBRootPath);
            }
            catch(Exception ex)
            {
            }

            m_strDBXmlPath = Path.Combine(localTempPath, "iTunesDB_download.xml");
            m_strArtworkXmlPath = Path.Combine(localTempPath, "ArtworkDB_download.xml");
            m_strArtworkDBPath = Path.Combine(localTempPath, "ArtworkDB_tmp");
            // Stale temp ArtworkDB and iTunesDB files are removed so that a missing device file
            // leaves no file behind, instead of leftovers from an earlier device or session.
            if (File.Exists(m_strArtworkDBPath))
                File.Delete(m_strArtworkDBPath);

            m_striTunesDBPath = Path.Combine(localTempPath, "iTunesDB_tmp");

            if (File.Exists(m_striTunesDBPath))
                File.Delete(m_striTunesDBPath);

            //for shuffle
            if (productType.ToLower().Contains("shuffle"))
            {
                // Shuffle product types write an iTunesSD on every sync. This same flag also keeps
                // the ArtworkDB from being copied to them.
                bWriteiTunesSD = true;
            }
            //init Trackcount
            m_listMedia = new List<iPodMedia>();
            m_listPlaylist = new List<iPodPlayListInfo>();
            ArtworkIthmbs = new List<string>();
            // Marks the temp files as readable. The device iTunesDB is copied into
            // m_striTunesDBPath right after this line.
            bReadTmpFile = true;
            //init xml of iTunesDB
            m_strDBXmlContext = string.Empty;	    

            //c# sync the itunesDB to the tmp dir
            CopyFromFileToNewPath(m_strDeviTunesDB, m_striTunesDBPath);
        }
        #endregion

        #region bool MediaService()
        //copy tmp File to Device
        private bool CopyTmpFileToDev()
        {
            // Pushes the temp database, the iTunesSD and the ArtworkDB to the device. Each copy
            // overwrites bCopyOK, so the result reflects the last copy attempted, not all of them.
            bool bCopyOK = false;
            try
            {
                // A missing temp iTunesDB counts as success in CopyFromFileToNewPath, so this step
                // returns true even when there was nothing to copy.
                bCopyOK = CopyFromFileToNewPath(m_striTunesDBPath, m_strDeviTunesDB);
                //copy iTuensSD to dev
                if (bWriteiTunesSD)
                    bCopyOK = CopyFromFileToNewPath(m_striTunesSDPath, m_strDeviTunesSD);
                
                //copy artwork to device
                if (bArtworkDBOK && !bWriteiTunesSD)
                {				
                    // The device artwork folder is created only when the local one exists, which
                    // the constructor ensures unless its own create call failed.
                    if (fileSystem.DirectoryExists(m_strArtworkDBRootPath) && !fileSystem.DirectoryExists(m_strDevArtworkDBRootPath))
                        fileSystem.CreateDirectory(m_strDevArtworkDBRootPath);
                    bCopyOK = CopyFromFileToNewPath(m_strArtworkDBPath, m_strDevArtworkDBFullPath);
                }
            }
            catch (Exception ex)
            {
                bCopyOK = false;
            }
            return bCopyOK;
        }

        /// <summary>
        /// Reads the correlation IDs from the parsed ArtworkDB and turns each one into a file name.
        /// It returns false when there is no artwork object or the list of IDs is empty, and then
        /// leaves the list unchanged.
        /// </summary>
        private bool GetArtworkIthmbs()
        {
            if (artWork == null)
                return false;

            string[] correlationIDs;
            ArtworkHelper.GetCorrelationIDCount(artWork, out correlationIDs);
            if (correlationIDs != null && correlationIDs.Length > 0)
            {
                ArtworkIthmbs.Clear();
                ArtworkIthmbs.AddRange(correlationIDs);
                for (int i = 0; i < ArtworkIthmbs.Count; i++)
                {
                    // An ID without ".ithmb" gets "_1.ithmb" appended, so "abc" becomes
                    // "abc_1.ithmb", while "abc_1.ithmb" is kept as it is.
                    ArtworkIthmbs[i] = ArtworkIthmbs[i].Contains(".ithmb") ? ArtworkIthmbs[i] : ArtworkIthmbs[i] + "_1.ithmb";
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the file name starts with any non-empty entry, so "abc_1.ithmb" matches the
        /// prefix "abc". A null or empty name, or an empty array, gives false.
        /// </summary>
        private bool ArtworkFileExsite(string filename, string[] ithmbs)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return false;
            }

            if (ithmbs.Length == 0)
            {
                return false;
            }

            bool isExist = false;
            foreach (string ithmb in ithmbs)
            {
                if (!String.IsNullOrEmpty(ithmb) && filename.StartsWith(ithmb))
                {
                    isExist = true;
                    break;
                }
            }

            return isExist;
        }
        //copy  ipodmanger file from device to tmp dir
        private bool CopyDevArtworkFilesToTmp()
        {
            // Copies the device ArtworkDB over the temp one. A missing device file leaves the temp
            // file as it was and still returns true.
            return CopyFromFileToNewPath(m_strDevArtworkDBFullPath,m_strArtworkDBPath);
        }

        /// <summary>
        /// Refreshes the temp copies from the device. The database and artwork copies run only when
        /// their flags ask for them and the device file exists; the iTunesSD copy runs only for
        /// shuffle product types. The result is true only if no attempted copy failed and nothing
        /// threw.
        /// </summary>
        private bool CopyDevMangeerFileToTmp(bool bArtwork = false, bool bcopycdb = true)
        {
            bool bCopyDBOK = true;
            bool bCopyArtworkOK = true;
            bool bCopyiTunesSDOK = true;
            bool bCopyiTunesixFilesOk = true;
            bool bResult = false;
            // bReadTmpFile is cleared for the whole copy and set again afterwards, even when an
            // exception was caught.
            bReadTmpFile = false;
            try
            {
                //copy itunesDB
                if (fileSystem.FileExists(m_strDeviTunesDB) && bcopycdb)
                {
                    bCopyDBOK = CopyFromFileToNewPath(m_strDeviTunesDB, m_striTunesDBPath);
                }
                //copy ArtworkDB
                if (fileSystem.FileExists(m_strDevArtworkDBFullPath) && bArtwork)
                {
                    bCopyArtworkOK = CopyDevArtworkFilesToTmp();
                }
                //copy the itunesSD
                if (bWriteiTunesSD)
                {
                    if (fileSystem.FileExists(m_strDeviTunesSD))
                    { 
                        bCopyiTunesSDOK = CopyFromFileToNewPath(m_strDeviTunesSD, m_striTunesSDPath);
                    }
                }

                // bCopyiTunesixFilesOk is never changed here, so it does not affect the result.
                if (bCopyDBOK && bCopyArtworkOK && bCopyiTunesSDOK && bCopyiTunesixFilesOk)
                {
                    bResult = true;
                }
            }
            catch(Exception ex)
            {
                Loger.WriteLine("CopyDevMangeerFileToTmp error is: " + ex.Message, LogLevel.FatalError);
            }
            bReadTmpFile = true;
            return bResult;
        }

        /// <summary>
        /// Copies through the file system, as one side is on the device. A missing source counts
        /// as success and nothing is copied. Only a copy that throws returns false.
        /// </summary>
        private bool CopyFromFileToNewPath(string srcPath, string filepath)
        {
            bool bOK = true;
            try
            {
                if (fileSystem.FileExists(srcPath))
                {
                    using (Stream src = fileSystem.Open(srcPath, OpenMode.ReadOnly))
                    using (Stream dst = fileSystem.Open(filepath, OpenMode.WriteNew))
                    {
                        src.CopyTo(dst);
                    }
                }
            }
            catch(Exception ex)
            {
                Loger.WriteLine("CopyFromFileToNewPath failed: " + ex.Message, LogLevel.FatalError);
                bOK = false;
            }
            return bOK;
        }
        #endregion

        #region Playlists

        /// <summary>
        /// Parses the temp database if needed, renames the master playlist, then writes the temp
        /// iTunesDB and copies all temp files to the device. This happens immediately; the
        /// SuspendSync/PerformSync queue is not used.
        /// </summary>
        public void SetDefaultplaylistName(string strname)
        {
            bool bOk = true;
            if (itunesDB == null)
            {
                bOk = ParseCDB(out itunesDB);
            }
            if (bOk)
            {
                long PID = 0;
                iTunesCDBHelper.GetMasterPlaylistPid(itunesDB, out PID);
                iTunesCDBHelper.EditPlayList(itunesDB, PID, strname);
                CreateNewiTunesDB(itunesDB);
                CompleteOperationCopyFilesToDev();
            }
        }

        /// <summary>
        /// Returns false only when the requested CDB rebuild fails. Any exception is logged and
        /// true is still returned. The itunesDB parameter hides the field of the same name, so the
        /// rebuilt database is not stored in the field.
        /// </summary>
        public bool RepairiPodDevice(iTunesCDB itunesDB, bool bRepairCDB, string devname, string devtype, string firwireid, string devpath, string uuid, int hashtype)
        {
            try
            {
                if (bRepairCDB)//only shuffle,nano5 support it
                {
                    // The rebuilt database is written through CreateNewiTunesDB, which also copies
                    // it to the device unless IsRepair is set.
                    bRepairCDB = iTunesCDBHelper.RepairediTunesCDBFile(1, devtype, devname, firwireid, out itunesDB);
                    if (!bRepairCDB)
                    {
                        return false;
                    }
                    CreateNewiTunesDB(itunesDB);    
                }
                // Same normalisation as in the constructor. Only product types containing nano5,
                // nano6 or nano7 get the library folder and database checked.
                string productTypeTmp = (devtype.Trim().ToLower()).Replace(" ", "");
                if (productTypeTmp.Contains("nano6") || productTypeTmp.Contains("nano5") || productTypeTmp.Contains("nano7"))
                {
                    // The folder is created if needed, and the library database inside it is
                    // rebuilt only when it is missing; an existing one is left alone.
                    string librarypath = Path.Combine(devpath, @"iPod_Control\iTunes\iTunes Library.itlp");
                    if (!Directory.Exists(librarypath))
                    {
                        Directory.CreateDirectory(librarypath);
                    }
                    if (!File.Exists(Path.Combine(librarypath, "Library.itdb")))
                    {
                        //recreate
                        iTunesCDBHelper.RepairedNanoSQLiteDB(itunesDB, librarypath, devtype, uuid, hashtype);
                    }
                }             
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RepairiPodDevice failed: " + ex, LogLevel.FatalError);
            }

            return true;
        }
        /// <summary>
        /// Falls back to the product type as the name when the temp database cannot be parsed. It
        /// returns false only when an exception is thrown.
        /// </summary>
        public bool GetDefaultplaylistName(out string strname)
        {
            strname = string.Empty;
            bool bOK = true;
            try
            {
                if (itunesDB == null)
                {
                    bOK = ParseCDB(out itunesDB);
                }
                if (bOK)
                {

                    strname = iTunesCDBHelper.GetMasterPlaylistName(itunesDB);
                }
                else
                {
                    strname = productType;
                }
                Loger.WriteLine("GetDefaultplaylistName  is :" + strname, LogLevel.FatalError);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces m_listPlaylist with the helper's list. A null database leaves the old list in
        /// place.
        /// </summary>
        private void GetAllPlayLists()
        {
            if (itunesDB == null)
            {
                Loger.WriteLine("IPOD-> GetAllPlayLists itunesDB is null", LogLevel.Debug);
                return;
            }
            m_listPlaylist.Clear();
            m_listPlaylist = iTunesCDBHelper.GetAllPlayLists(itunesDB);
            Loger.WriteLine(string.Format("IPOD-> GetAllPlayLists end playlistCount ={0}", m_listPlaylist.Count), LogLevel.Error);
        }

        /// <summary>
        /// Linear search of the media cache by Id. It returns null for an Id that is not cached,
        /// such as a track the database holds but GetAllMedias did not load.
        /// </summary>
        private iPodMedia GetPlaylistItem(long pid)
        {
            int i = 0;
            for (i = 0; i < m_listMedia.Count; i++)
            {
                if (pid == m_listMedia[i].Id)
                {
                    return m_listMedia[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the ids of the playlist's tracks that are in the media cache and match the
        /// category. It returns null only when the database cannot be parsed. A playlist with no
        /// matches gives an empty array.
        /// </summary>
        public long[] GetPlaylistTracks(long playlist_pid, MediaDBCategoryType category)
        {
            long[] pids = new long[1];
            int nitemCount = 0;
            List<long> appSongpids = new List<long>();
            bool bOK = true;
            if (itunesDB == null)
                bOK = ParseCDB(out itunesDB);
            if (bOK)
            {

                // pids is replaced by the helper's array, and nitemCount bounds the loop below.
                iTunesCDBHelper.GetPlaylistItemPids(playlist_pid, itunesDB, out pids, out nitemCount);
                int i = 0;
                //添加判断可见文件类型
                int[] categoryTypeArr = MediaDBType2Values(category);
                for (i = 0; i < nitemCount; i++)
                {
                    iPodMedia itunesInfo = new iPodMedia();
                    itunesInfo = GetPlaylistItem(pids[i]);
                    if (itunesInfo != null)
                    {
                        foreach (int vlaue in categoryTypeArr)
                        {
                            // Subset test: a track matches when every bit of its Category is also
                            // set in the value. For example, Category 2 and value 6 give 2 & 6 =
                            // 2, which matches. A Category of 0 matches any value.
                            if ((int)itunesInfo.Category == ((int)itunesInfo.Category & vlaue))
                            {
                                appSongpids.Add(itunesInfo.Id);
                                break;
                            }
                        }
                    }
                }

            }
            else
            {
                return null;
            }
            return appSongpids.ToArray();   //get the pids who in the playlist by playlist_pid
            
        }

        #endregion

        #region GetAllMedias()
        /// <summary>
        /// Rebuilds the media cache and the music and video lists from the parsed database. Each
        /// track is read by index, its fields are copied into an iPodMedia, and its position
        /// becomes its addorder.
        /// </summary>
        private void GetAllMedias()
        {
            if (itunesDB == null)
            {
                Loger.WriteLine("IPOD-> MediaDB GetAllMedias itunesDB is null", LogLevel.Debug);
                return;
            }
            MaxAddOrder = 0;
            m_listMedia.Clear();
            musicList.Clear();
            videoList.Clear();
            m_nTrackCount = iTunesCDBHelper.GetMediaAllCount(itunesDB);

            int i = 0;
            for (i = 0; i < m_nTrackCount; i++)
            {
                iPodMedia info = new iPodMedia();
                iTunesDB_Track trackInfo = new iTunesDB_Track();

                iTunesCDBHelper.GetMediaTrack(i, itunesDB, out trackInfo);
                info.Id = trackInfo.ituensdb_track.pid;
                info.FileSize = (long)trackInfo.ituensdb_track.filesize;
                info.Bitrate = (int)trackInfo.ituensdb_track.bitrate;
                info.BPM = trackInfo.ituensdb_track.BPM;
                info.Volume = trackInfo.ituensdb_track.Volume;
                // Date fields are 1904-based stamps converted by DateTimeUtils.DateTimeFrom1904. A
                // stamp of 0 leaves the property at its default.
                if (trackInfo.ituensdb_track.LastPlayedTime != 0)
                {
                    info.LastPlayDate = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.LastPlayedTime);
                }
                if (trackInfo.ituensdb_track.LastSkipped != 0)
                {
                    info.LastSkipDate = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.LastSkipped);
                }
                if (trackInfo.ituensdb_track.addtime != 0)
                {
                    info.AddedTime = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.addtime);
                }
                if (trackInfo.ituensdb_track.modifytime != 0)
                {
                    info.ModifiedTime = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.modifytime);
                }
                if (trackInfo.ituensdb_track.ReleaseData != 0)
                {
                    info.ReleasedDate = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.ReleaseData);
                }

                // Category comes from the track's media type. MediaType is Video only when
                // MovieFileFlag is 1 and Audio otherwise, so each track lands in exactly one of
                // the two lists below.
                info.Category = iTunesCDBHelper.MediaCategoryToMediaType((int)trackInfo.ituensdb_track.MediaType);
                info.MediaType = trackInfo.ituensdb_track.MovieFileFlag == 1 ? MediaDBType.Video : MediaDBType.Audio;
                info.MediaKind = (int)trackInfo.ituensdb_track.MediaType;
                info.SampleRate = (int)trackInfo.ituensdb_track.sampleRate;
                info.Year = (int)trackInfo.ituensdb_track.year;
                info.Season = (int)trackInfo.ituensdb_track.SeasonNumber;
                info.PlayCountUser = (int)trackInfo.ituensdb_track.playCount;
                info.TrackCount = (int)trackInfo.ituensdb_track.TotalTracks;
                info.TrackNumber = (int)trackInfo.ituensdb_track.TrackNumber;
                info.Duration = trackInfo.ituensdb_track.length;
                info.DiscNumber = (int)trackInfo.ituensdb_track.DiscNumber;
                info.DiscCount = (int)trackInfo.ituensdb_track.TotalDisc;
                info.Rating = (int)trackInfo.ituensdb_track.StartRating;
                if (trackInfo.ituensdb_track.Purchased != 0)
                {
                    info.PurchasedDate = DateTimeUtils.DateTimeFrom1904(trackInfo.ituensdb_track.Purchased);
                }
                info.EpisodeNumber = (int)trackInfo.ituensdb_track.EpisodeNumber;
                info.SkipCountUser = (int)trackInfo.ituensdb_track.Skipcount;
                info.AlbumRating = (int)trackInfo.ituensdb_track.AlbumStars;
                info.SkipWhenShuffling = trackInfo.ituensdb_track.Skip_when_shuffling;
                info.RememberPlaybackPosition = trackInfo.ituensdb_track.Remember_playback_position;
                info.Name = trackInfo.title;
                // Database paths use ':' as a separator. A leading ':' makes the path relative to
                // the device root, so ":iPod_Control:Music:F00:a.mp3" becomes the device path
                // joined with iPod_Control\Music\F00\a.mp3 on Windows.
                string strTmpPath = trackInfo.path.Replace(':', Path.DirectorySeparatorChar);
                if (trackInfo.path.StartsWith(":") && trackInfo.path.Length > 1)
                {
                    strTmpPath = Path.Combine(device.DevicePath, trackInfo.path.Substring(1).Replace(':', Path.DirectorySeparatorChar));
                }
                info.Path = strTmpPath;
                info.Album = trackInfo.album;
                info.Artist = trackInfo.artist;
                info.Genre = trackInfo.genre;
                info.Description = trackInfo.description;
                info.Composer = trackInfo.composer;
                info.Artist = trackInfo.artist;
                info.AlbumArtist = trackInfo.albumartist;
                info.Comments = trackInfo.comments;
                info.Properties.Add(MediaPropertyKind.Kind, trackInfo.kind);
                info.Properties.Add(MediaPropertyKind.UserType, trackInfo.category);
                info.Properties.Add(MediaPropertyKind.EpisodeShow, trackInfo.EpisodeShow);
                info.Properties.Add(MediaPropertyKind.EpisodeID, trackInfo.EpisodeID);
                info.Properties.Add(MediaPropertyKind.Description, trackInfo.grouping);

                m_nTotalMediaSize += info.FileSize;

                // After the loop MaxAddOrder equals the track count. For 3 tracks the addorders
                // are 0, 1 and 2, and MaxAddOrder is 3.
                info.addorder = i;
                MaxAddOrder = i + 1;
                if ((info.MediaType & MediaDBType.Video) == MediaDBType.Video)
                {
                    videoList.Add(info);
                }
                else if ((info.MediaType & MediaDBType.Audio) == MediaDBType.Audio)
                {
                    musicList.Add(info);
                }

                m_listMedia.Add(info);
            }
            Loger.WriteLine("IPOD-> MediaDB GetAllMedias() Media Count = " + m_listMedia.Count.ToString(),LogLevel.Debug);
            
        }
        /// <summary>
        /// /Not use
        /// </summary>
        /// <param name="mediaTitle"></param>
        /// <returns></returns>
        private int CompareFromMediaList(string mediaTitle)
        {
            // Always returns 0.
            return 0;
        }

        /// <summary>
        /// Not use
        /// </summary>
        /// <param name="addmedia"></param>
        private void ModifyDevShowMediaOrder(iPodMedia addmedia)
        {
            // With CompareFromMediaList returning 0, the media is inserted at the front of
            // m_listMedia.
            int iResult = CompareFromMediaList(addmedia.Name);
            m_listMedia.Insert(iResult, addmedia);
        }

        /// <summary>
        /// Re-parses the temp database into the itunesDB field and writes its XML form to
        /// m_strDBXmlPath. When the temp file is missing or fails to parse, the field is set to
        /// null and no XML is written.
        /// </summary>
        private void ChangeiTunesDBToXMLFile()
        {
            try
            {
                // The existence check goes through fileSystem although the path is a local temp
                // file.
                if (fileSystem.FileExists(m_striTunesDBPath))
                {            
                    if (ParseCDB(out itunesDB))
                    {
                        using (FileStream localStream = new FileStream(m_strDBXmlPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                        {
                            iTunesCDBHelper.ReadCDBXMLContent(itunesDB, localStream);
                        }
                    }
                    else
                    {
                        itunesDB = null;
                    }
                }
                else
                {
                    itunesDB = null;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ChangeiTunesDBToXMLFile () error is: " + ex.Message, LogLevel.FatalError);
            }
        }
        #endregion

        /// <summary>
        /// Reads the whole XML file as UTF-8. A missing file or any read error leaves the string
        /// empty.
        /// </summary>
        private void GetXMLFileContent(out String strcontent)
        {
            strcontent = string.Empty;           //self device file not exsist
            try
            {
                byte[] bXMLArray;
                long iLength = 0;

                if (File.Exists(m_strDBXmlPath))
                {
                    FileInfo info = new FileInfo(m_strDBXmlPath);
                    iLength = info.Length;
                    bXMLArray = new byte[iLength];
                    FileStream stream = new FileStream(m_strDBXmlPath, FileMode.Open);
                    stream.Read(bXMLArray, 0, (int)iLength);
                    stream.Close();

                    strcontent = Encoding.UTF8.GetString(bXMLArray);
                }
            }
            catch (Exception ex)
            {
            }

        }

        //after funciton ChangeiTunesDBToXMLFile write new iTunesDB to xml file
        //we get the strings of iTunesDB
        private void GetitunesDBContent(out string strcontent)
        {
            // The string stays empty; the XML ends up in m_strDBXmlPath, where GetXMLFileContent
            // can read it.
            strcontent = string.Empty;   //self device file not exsist
            ChangeiTunesDBToXMLFile();
        }

        // this is a real function to get itunesDB
        // first open the files
        // in this function will check itunesDB exist or not and try to reparse itunesDB
        // return the iTunesDB
        private bool ParseCDB(out iTunesCDB itunesDB)
        {
            // Always parses the temp copy, never the device file, so callers must have copied the
            // device file to temp first.
            return iTunesCDBHelper.ParseCDB(fileSystem, m_striTunesDBPath, nitunesCDB, out itunesDB);
        }

        /// <summary>
        /// Queuing any operation makes HasOperation true, which is what lets the outer PerformSync
        /// write the database. It always returns true.
        /// </summary>
        private bool AddNormalOperation(IProgress progress)
        {
            normalOperations.Add(new Operation(progress));
            return true;
        }

        /// <summary>
        /// Records what was uploaded, including its thumbnail, so that PerformSync can dispose the
        /// thumbnail. It always returns true.
        /// </summary>
        private bool AddUploadOperation(long id, string uid, string mediaPath, IFileProvider source, Bitmap thumbnail, IProgress progress)
        {
            uploadOperations.Add(new UploadOperation(id, uid, mediaPath, source, thumbnail, progress));
            return true;
        }

        #region GetCount
        /// <summary>
        /// Sums the helper's per-category counts for every raw category the type expands to. Unlike
        /// GetMediaCount, it does not check itunesDB for null first.
        /// </summary>
        public int GetCount(MediaDBCategoryType type)
        {
            int count = 0;
            int[] categorys = MediaDBType2Values(type);

            foreach (int lowCategory in categorys)
            {
                count = count + iTunesCDBHelper.GetMediaTrackCount(itunesDB, lowCategory);
            }
            return count;
        }

        /// <summary>
        /// Returns false with count 0 when no database is parsed. Otherwise count is the sum over
        /// the expanded categories, for example two values for Podcast.
        /// </summary>
        public bool GetMediaCount(out int count, MediaDBCategoryType category)
        {
            count = 0;
            if (itunesDB == null)
                return false;
            int[] categorys = MediaDBType2Values(category);

            foreach (int low in categorys)
            {
                count = count + iTunesCDBHelper.GetMediaTrackCount(itunesDB, low);
            }

            return true;
        }
        #endregion

        #region GetSize
        /// <summary>
        /// Sums FileSize over cached media whose Category equals one of the expanded values. This
        /// is an exact match, unlike the bit-subset test in GetPlaylistTracks.
        /// </summary>
        public bool GetSize(out long size, MediaDBCategoryType type)
        {
            size = 0;
            if (itunesDB == null)
                return false;

            int iCount = m_listMedia.Count;
            int i = 0;
            int[] vidoTypes = MediaDBType2Values(type);
            for (i = 0; i < iCount; i++)
            {
                foreach (int vlaue in vidoTypes)
                {
                    if ((int)m_listMedia[i].Category == vlaue)
                    {
                        size += m_listMedia[i].FileSize;
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reports the result of GetSize through the progress object and always fires Complete,
        /// even on failure.
        /// </summary>
        public bool GetMediaSize(out long size, MediaDBCategoryType category, IProgress progress)
        {
            bool ret = GetSize(out size, category);
            if (!ret)
            {
                progress.ErrorText = "GetSize Error";
                progress.SyncResult = SyncResult.Exception;
            }
            else
            {
                progress.SyncResult = SyncResult.Successful;
            }
            progress.FireComplete();
            return ret;
        }
        #endregion

        #region Clear
        /// <summary>
        /// Adds one "delete_track" dictionary with the media's pid to the operations array for each
        /// media of the type. It returns false when GetMedias gives null.
        /// </summary>
        public bool Clear(MediaDBCategoryType type)
        {
            Media[] medias = GetMedias(type);
            if (medias == null)
                return false;

            foreach (Media media in medias)
            {
                NSDictionary dict = new NSDictionary();
                dict.Add("operation", "delete_track");
                dict.Add("pid", media.Id);
                operations.Add(dict);
            }
            return true;
        }

        /// <summary>
        /// Queues a normal operation inside a suspend/perform pair. When the call is not nested,
        /// the PerformSync in finally writes the database at once.
        /// </summary>
        public bool Clear(MediaDBCategoryType category, IProgress progress)
        {
            try
            {
                SuspendSync();
                Clear(category);
                AddNormalOperation(progress);

                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB Clear() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region GetMedias
        /// <summary>
        /// Filters the cache by exact category match against the expanded values. It never returns
        /// null; no match gives an empty array.
        /// </summary>
        private Media[] GetMediasByType(MediaDBCategoryType category)
        {
            List<Media> appmedias = new List<Media>();
            int iCount = m_listMedia.Count;
            int i = 0;

            int[] vidoTypes = MediaDBType2Values(category);
            for (i = 0; i < iCount; i++)
            {
                foreach (int vlaue in vidoTypes)
                {
                    if ((int)m_listMedia[i].Category == vlaue)
                    {
                        appmedias.Add(m_listMedia[i]);
                        break;
                    }
                }
            }
            return appmedias.ToArray();
        }

        /// <summary>
        /// Both Audio and Video flags give the whole cache. A single flag gives that list, and
        /// neither flag gives null. The lists come from the last GetAllMedias, so uploads made
        /// since then appear only in the full set.
        /// </summary>
        public Media[] GetMedias(MediaDBType mediatype)
        {
            if (((mediatype & MediaDBType.Audio) == MediaDBType.Audio) &&
                ((mediatype & MediaDBType.Video) == MediaDBType.Video))
            {
                return m_listMedia.ToArray();
            }
            else if ((mediatype & MediaDBType.Video) == MediaDBType.Video)
            {
                return videoList.ToArray();
            }
            else if ((mediatype & MediaDBType.Audio) == MediaDBType.Audio)
            {
                return musicList.ToArray();
            }

            return null;
        }

        public Media[] GetMedias(MediaDBCategoryType category)
        {
            Loger.WriteLine("GetMedias is run ", LogLevel.FatalError);
            return GetMediasByType(category);
        }

        /// <summary>
        /// Linear search of the cache by Id; null when not found.
        /// </summary>
        public Media GetMedia(long id)
        {
            foreach (Media media in m_listMedia)
            {
                if (media.Id == id)
                {
                    return media;
                }
            }
            return null;
        }
        #endregion
        
        #region EditMedia
        /// <summary>
        /// Edits the parsed database and renames the cached entry. bArtworkDBOK is false during the
        /// edit, so the PerformSync in finally does not copy the ArtworkDB to the device; the flag
        /// is restored afterwards.
        /// </summary>
        public bool EditMedia(Media media, IProgress progress)
        {
            try
            {
                SuspendSync();

                if (itunesDB != null)
                {
                    //set the flag
                    bArtworkDBOK = false;
                    
                    if (iTunesCDBHelper.EditiPodMedia(itunesDB, media))
                    {
                        int i = m_listMedia.FindIndex(
                            delegate(iPodMedia info)
                            {
                                return info.Id == media.Id;
                            });

                        if (i >= 0)
                        {
                            // Only Name is copied to the cached entry; other edited fields appear
                            // in the cache after the next refresh.
                            m_listMedia[i].Name = media.Name;
                        }
                    }                    
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB EditMedia() error is " + ex.Message,LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
                bArtworkDBOK = true;
            }
        }	
        #endregion

        #region DeleteMedia
        /// <summary>
        /// Removes a media from the database, the iTunesSD, the artwork store, the device file
        /// system, the cache and every playlist. The database is written when the outer PerformSync
        /// runs.
        /// </summary>
        public bool DeleteMedia(long id, IProgress progress)
        {
            Loger.WriteLine("DeleteMedia start", LogLevel.FatalError);
            try
            {
                SuspendSync();

                Media media = GetMedia(id);
                if (itunesDB != null && media != null)
                {
                    // These steps run only when both the database and the cached media exist. An
                    // unknown id still queues an operation and returns true.
                    iTunesCDBHelper.DeleteiPodMedia(itunesDB, id);
                    if (bWriteiTunesSD)
                    {
                        iTunesSDHelper.DelMediaFromiTunesSD(itunesSD, media);
                    }
                    ArtworkHelper.DelArtworkDBItem(ArtworkIthmbs.ToArray(), artWork, media.Id, 0, m_strDevArtworkDBRootPath);
                    DelFromDev(media.Path);
                    
                    int i = m_listMedia.FindIndex(
                        delegate(iPodMedia info)
                        {
                            return info.Id == id;
                        });
                    if (i >= 0)
                    {
                        m_listMedia.RemoveAt(i);
                    }
                    //delete the malbum
                    int playlistCount = 0;
                    // The helper calls return 0 on success. Each playlist is visited because one
                    // media can belong to several playlists.
                    if (itunesDB.GetPlayListCount(out playlistCount) == 0)
                    {
                        i = 0;
                        for (i = 0; i < playlistCount; i++)
                        {
                            long pid;
                            if (itunesDB.GetPlayListPid(i, out pid) == 0)
                            {
                                iTunesCDBHelper.RemoveMediaFromPlaylist(itunesDB, pid, id);         //delete the media pid from all playlists(!1 media belong to 2 playlist))
                            }
                        }
                    }
                    iTunesCDBHelper.RemoveMediaFromDefaultPlaylist(itunesDB, id);
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB DeleteMedia() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region  DownloadMedia
        /// <summary>
        /// Streams the media file from the device into the consumer's stream with progress
        /// reporting. A missing media entry or a missing file sets an error and fires Complete
        /// before returning false.
        /// </summary>
        public bool DownloadMedia(long id, IFileConsumer storage, IProgress process)
        {
            Media media = GetMedia(id);
            if (media != null)
            {
                if (fileSystem.FileExists(media.Path))
                {
                    using (Stream rstream = fileSystem.Open(media.Path, OpenMode.ReadOnly))
                    {
                        using (Stream wstream = storage.Create(FileOptions.SequentialScan))
                        {
                            StreamProcessCopyer copyer = new StreamProcessCopyer(rstream, wstream, process, null, 1048576);
                            copyer.Excute();
                            return true;
                        }
                    }
                } 
                else
                {
                    process.ErrorText = "MedieFile do not Exsist";
                    process.SyncResult = SyncResult.Exception;
                }
            } 
            else
            {
                process.ErrorText = "MediaInfo do not Exsist";
                process.SyncResult = SyncResult.Exception;
            }
            process.FireComplete();

            return false;
        }

        /// <summary>
        /// The id is random; FixId later keeps it unchanged.
        /// </summary>
        public bool CreateNewId(out long mediaId)
        {
            mediaId = IOSUtils.GenerateRandomLongId();
            return true;
        }

        #endregion

        #region UploadMedia(...)

        private bool DelFromDev(string filepath)
        {
            return fileSystem.DeleteFile(filepath);
        }

        /// <summary>
        /// Builds a device path UPLOAD_DIR + random folder + "/" + random name + the source
        /// extension. It creates the folder if needed and draws new names until no file has that
        /// path.
        /// </summary>
        private string GenerateUniFilePath(string filename)
        {
            string diskpublicFolder = String.Empty;
            if (bWriteiTunesSD)
                diskpublicFolder = UPLOAD_DIR + IOSUtils.GetRandomMusicName(3);
            else
                diskpublicFolder = UPLOAD_DIR + IOSUtils.GetRandomMusicName(49);

            if (!fileSystem.DirectoryExists(diskpublicFolder))
            { 
                fileSystem.CreateDirectory(diskpublicFolder);
            }
            string strname = IOSUtils.GetRandomFileName();
            string strfilepath = diskpublicFolder + @"/" + strname+Path.GetExtension(filename);

            // Rerolls until the path is free. The returned string is built from the same parts, so
            // it equals the last path checked.
            while (fileSystem.FileExists(strfilepath))
            {
                strname = IOSUtils.GetRandomFileName();
                strfilepath = diskpublicFolder + @"/" + strname + Path.GetExtension(filename);
            }

            return diskpublicFolder + @"/" + strname + Path.GetExtension(filename);
        }

        /// <summary>
        /// Returns null when the tag reader throws, so callers must allow for a null tag file.
        /// </summary>
        private static AbstractMetaFile CreateTagFile(string name, Stream srcStream)
        {
            MediaFile mediaFile = new MediaFile(name, srcStream);
            try
            {
                return AbstractMetaFile.Create(mediaFile);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateTagFile Error" + ex.Message,LogLevel.FatalError);
                return null;
            }
        }

        /// extract iPod media artwork
        private Bitmap GetArtwork(AbstractMetaFile tagFile,string name, Stream srcStream, MediaDBType type)            // get the picture from  mediafile
        {
            // Uses the first embedded picture in the tags. Only when there is none and the type is
            // exactly Video does it ask the media-info component for a 480 by 240 frame near the 3
            // second mark.
            Bitmap thumbNail = null;
            if (tagFile != null)
            {
                if (tagFile.Tag.Pictures.Length > 0)
                {
                    byte[] imageData = tagFile.Tag.Pictures[0].Data.Data;
                    if (imageData != null && imageData.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            using (Image image = Image.FromStream(ms))
                            {
                                thumbNail = new Bitmap(image);
                            }
                        }
                    }
                }
                else
                {
                    thumbNail = null;
                }
            }
            IMarshalBitmapData bitmapData = null;
            IRemoteMediaInfo mediaInfo = null;
            // The stream position is saved and restored in finally, so a caller reading the same
            // stream continues from where it was.
            long position = srcStream.Position;
            try
            {
                srcStream.Position = 0;
                mediaInfo = RemoteMediaInfoHelper.CreateInstance();
                if (thumbNail == null && type == MediaDBType.Video)
                {
                    double nseek = 3;
                    bitmapData = mediaInfo.GetThumbnail(name, new StreamProvider(srcStream, name, false), 480, 240, DEC_MODEL.UNKNOWN, ref nseek);
                    using (Image image = MarshalBitmapData.ToBitmap(bitmapData))
                    {
                        thumbNail = new Bitmap(image);
                    }
                    COMHelper.DisposeComObject(bitmapData);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Get MediaInfo Exception:{0}",ex.StackTrace),LogLevel.FatalError);
            }
            finally
            {
                srcStream.Position = position;
                COMHelper.DisposeComObject(mediaInfo);
            }
            return thumbNail;
        }

        /// <summary>
        /// Uploads one file. It checks local space and the database, parses the stream into a new
        /// iPodMedia, copies the file to the device when needed, and adds it to the database, the
        /// default playlist and, for shuffle product types, the iTunesSD. The write is deferred to
        /// PerformSync through an upload operation.
        /// </summary>
        public bool UploadMedia(long mediaId, string name, string fileName, string filepath, IFileProvider source,  MediaDBCategoryType category, IProgress progress)
        {
            Loger.WriteLine("start UploadMedia " + name, LogLevel.Error);
            Bitmap bitmap;
            try
            {
                iPodMedia item;
                // This check runs before SuspendSync. Its return still reaches the PerformSync in
                // finally, which does nothing when syncLevel is 0.
                if (!iPodMediaDataManger.IsSpaceEnough(device))
                {
                    string error = "PC is no enough space";
                    Loger.WriteLine(error, LogLevel.FatalError);
                    progress.ErrorText = error;
                    progress.ErrorCode = -36;
                    progress.SyncResult = SyncResult.Exception;
                    progress.FireComplete();
                    return false;
                }
                // When the database is not parsed and the helper reports a problem, RepairCDB
                // supplies the database that is used from here on.
                if (itunesDB == null && !iTunesCDBHelper.IsCDBNoProblem(fileSystem, m_strDeviTunesDB,m_striTunesDBPath, nitunesCDB, out itunesDB))
                {
                     itunesDB = iTunesCDBHelper.RepairCDB(this, device, m_strDeviTunesDB);
                    
                }

                // Loads the ArtworkDB now if no Refresh has done so yet.
                if (artWork == null)
                {
                    BeginArtworkRead(null);
                }

				// Every return from here on also passes through finally, so this SuspendSync is
				// always balanced by one PerformSync.
				SuspendSync();
				
				if (source == null)
				{
					progress.SyncResult = SyncResult.Exception;
					progress.FireComplete();
					return false;
				}

				item = new iPodMedia();
				item.Id = mediaId;
				
				using (Stream srcStream = source.OpenRead(FileOptions.RandomAccess))
				{
				    List<String> pathList = new List<String>();
				    // Fills item's fields and path, adds the paths it uses to pathList, and gives
				    // back a thumbnail bitmap. A parse failure ends the upload before any device
				    // write.
				    if (!iPodMediaDataManger.ParseMediaStream(item, fileName, srcStream, category, device.DevicePath, pathList,out bitmap, device.ControlFolder))
				    {
						progress.SyncResult = SyncResult.Exception;
						progress.FireComplete();
						return false;
				    }

			        // A file that already lies on the device is used in place, and its Location
			        // becomes "parent folder/fileName".
			        if (!String.IsNullOrEmpty(filepath) && fileSystem.FileExists(filepath) && filepath.ToLower().Contains(device.DevicePath.ToLower()))
			        {
			            item.Path = filepath;

			            String folderName = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(filepath));
			            item.Location = folderName + "/" + fileName;

			            pathList.Add(item.Location);
			        }
                  
                    
                        // The upload needs more free space than the file size plus 1048576 bytes.
                        // With 5 MiB free and a 4.5 MiB file, 5 − 1 = 4 MiB is not enough, so it
                        // fails.
                        DriveInfo podDi = new DriveInfo(m_stripodRootpath);
                    
                    //space is not large enough
                    if (podDi.AvailableFreeSpace - 1048576L <= item.FileSize)
                    {
                        Loger.WriteLine("Threre  is not enough space on the Device.", LogLevel.Debug);
                        progress.SyncResult = SyncResult.Exception;
                        progress.FireComplete();
                        return false;
                    }
                    string longformpath = item.Path;
                    char splitchar = Path.DirectorySeparatorChar;
                    // The long path is cut after the device root and turned into a slash path.
                    // For example, "E:\iPod_Control\Music\F12\x.mp3" becomes
                    // "/iPod_Control/Music/F12/x.mp3", the form the database stores.
                    int spliti = m_stripodRootpath.TrimEnd(splitchar).Length;
                    item.Path = item.Path.Substring(spliti);
                    item.Path = item.Path.Replace(splitchar, '/');
                    // The new media takes the next addorder value and joins the full cache, but
                    // not the music or video list.
                    item.addorder = MaxAddOrder;
                    m_listMedia.Add(item);
                    MaxAddOrder++;
                    // Podcast and iTunesU uploads go through the helper, which is given the cached
                    // playlists as well as the database.
                    if (item.Category == MediaDBCategoryType.iTunesU || item.Category == MediaDBCategoryType.Podcast)
                    {
                        iTunesCDBHelper.PodcastORiTunesUPlaylistExsit(itunesDB, m_listPlaylist, item, FamilyID);
                    }
                    int artworksize = 0;
                    int artworkid = 0;
                    // Artwork is added only when the temp ArtworkDB exists, a bitmap was found and
                    // at least two artwork file names are known. Otherwise the id and size stay 0.
                    if (fileSystem.FileExists(m_strArtworkDBPath) && bitmap != null && ArtworkIthmbs != null && ArtworkIthmbs.Count > 1)
                    {
                        // The size stored is the pixel count minus one, so a 320 by 320 image
                        // gives 102399.
                        artworksize = (bitmap.Height * bitmap.Width) - 1;
                        artworkid = ArtworkHelper.GetNexArtworkID(artWork);
                        ArtworkHelper.AddArtworkItem(ArtworkIthmbs.ToArray(), artWork, bitmap, item.Id, artworkid, m_strDevArtworkDBRootPath);
                    }
                    item.ArtworkCacheId = artworkid;
                    item.artworksize = artworksize;

                    //write file to dev
                    if (!File.Exists(longformpath))
                    {
                        // The parent folder is created on the device if needed. The stream is
                        // rewound because ParseMediaStream read from it.
                        String localFolder = Path.GetDirectoryName(longformpath);
                        if (!fileSystem.DirectoryExists(localFolder))
                        {
                            fileSystem.CreateDirectory(localFolder);
                        }

                        srcStream.Position = 0;
                        using (Stream dstStream = fileSystem.Open(longformpath, OpenMode.WriteNew))
                        {
                            StreamProcessCopyer copyer = new StreamProcessCopyer(srcStream, dstStream, new Progress(), null, 1048576, false);
                            copyer.Excute();
                            dstStream.Close ();
                        }
                    }

                    // A null database skips the records, but the file copy above has already
                    // happened.
                    if (itunesDB != null)
                    {
                        iTunesCDBHelper.AddiPodMedia(itunesDB, item, category, item.ArtworkCacheId, item.artworksize, FamilyID);
                        iTunesCDBHelper.AddMediaToDefaultPlaylist(itunesDB, item.Id);
                        if (bWriteiTunesSD)
                        {
                            iTunesSDHelper.AddMediaToiTunesSD(itunesSD, item);
                        }
                    }
                }
                // The returned operation keeps the bitmap, which PerformSync disposes when it
                // clears the upload list.
                return AddUploadOperation(item.Id, item.Id.ToString(), item.Path, source, bitmap, progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Upload Media FileOperation Exception:{0}", ex.StackTrace), LogLevel.FatalError);
                progress.ErrorText = ex.Message;
                progress.SyncResult = SyncResult.Exception;
                return false;
            }
            finally
            {
                // Complete is fired again here even on paths that already fired it.
                PerformSync();
                if (progress != null)
                {
                    progress.FireComplete();
                }
            }
        }
        #endregion

        #region FixId
        /// <summary>
        /// Ids are final once created, so the upload id is returned unchanged.
        /// </summary>
        public bool FixId(long uploadId, out long fixedId)
        {
            fixedId = uploadId;
            return true;
        }
        #endregion

        /// <summary>
        /// Lists the cached playlists except those whose record has a master or podcast flag set or
        /// a distinguished value of 34 or 11.
        /// </summary>
        private IPlayListInfo[] GetiPodPlaylists()
        {
            List<iPodPlayListInfo> lplaylistInfos = new List<iPodPlayListInfo>();
            foreach (iPodPlayListInfo list in m_listPlaylist)
            {
                MEDIA_PLAYLIST ipodplaylist;
                ipodplaylist = new MEDIA_PLAYLIST();
                iTunesCDBHelper.GetMediaPlayLists(list.Id, itunesDB, out ipodplaylist);
                if (ipodplaylist.isMasterPlaylistflag != 0 || ipodplaylist.podcastFlag != 0 || ipodplaylist.distinguished == 34 || ipodplaylist.distinguished == 11)
                {
                    continue;
                }
                lplaylistInfos.Add(list);
            }
            return lplaylistInfos.ToArray();
        }

        #region Playlists Opertion

        public IPlayListInfo[] GetPlaylists()
        {
            Loger.WriteLine("GetPlaylists is run ", LogLevel.FatalError);
            return GetiPodPlaylists();
        }

        /// <summary>
        /// Linear search of the cached playlists by id; null when not found.
        /// </summary>
        public IPlayListInfo GetPlaylist(long id)
        {
            int i = 0;
            for (i = 0; i < m_listPlaylist.Count; i++)
            {
                if (id == m_listPlaylist[i].Id)
                {
                    return m_listPlaylist[i];
                }
            }
            return null;
        }

        public long[] GetPlaylistMedias(long id, MediaDBCategoryType category)
        {
            Loger.WriteLine("GetPlaylistMedias is run ", LogLevel.FatalError);
            return GetPlaylistTracks(id, category);
        }

        #region AddPlaylist
        /// <summary>
        /// Creates a playlist with a new random id and Common kind and adds it to the parsed
        /// database. The playlist is returned even when there is no database.
        /// </summary>
        public bool AddPlaylist(string title, out IPlayListInfo playlist, IProgress progress)
        {
            try
            {
                SuspendSync();
                long id = IOSUtils.GenerateRandomLongId();
                playlist = new PlayListBase(id, title, string.Empty, DateTime.Now, DateTime.Now, false, false, false, null, null, DistinguishedKind.Common);
                IPlayListInfo list = playlist;
                if (itunesDB != null)
                {
                    iTunesCDBHelper.AddPlayList(itunesDB, list);
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddPlaylist() error is " + ex.Message, LogLevel.FatalError);
                playlist = null;
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region DeletePlaylist
        /// <summary>
        /// Deletes the playlist from the parsed database. The cached playlist list changes at the
        /// next GetAllPlayLists, which PerformSync runs.
        /// </summary>
        public bool DeletePlaylist(long id, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (itunesDB != null)
                {
                    iTunesCDBHelper.DeletePlaylist(itunesDB, id);
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB DeletePlaylist() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region EditPlaylist
        public bool EditPlaylist(long id, string title, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (itunesDB != null)
                {
                    iTunesCDBHelper.EditPlayList(itunesDB, id, title);
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB EditPlaylist() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region AddMediaToPlaylist
        /// <summary>
        /// Adding to the master playlist is skipped, because uploads are already added there
        /// through AddMediaToDefaultPlaylist. An operation is still queued.
        /// </summary>
        public bool AddMediaToPlaylist(long id, long mediaId, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (itunesDB != null)
                {
                    if (!iTunesCDBHelper.IsMasterPlaylistPid(itunesDB, id))             //itunesDB is not a master palylist
                    {
                        iTunesCDBHelper.AddMediaToPlayList(itunesDB, id, mediaId);      //add media to playlist
                    }
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddMediaToPlaylist() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion

        #region RemoveMediaFromPlaylist
        /// <summary>
        /// Removes the media only from this playlist; the media itself stays in the database.
        /// </summary>
        public bool RemoveMediaFromPlaylist(long id, long mediaId, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (itunesDB != null)
                {
                    iTunesCDBHelper.RemoveMediaFromPlaylist(itunesDB, id, mediaId);     //remove the media from the itunesDB
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB RemoveMediaFromPlaylist() error is " + ex.Message, LogLevel.FatalError);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// Expands category flags into the raw database category values. For example, Music |
        /// Podcast gives [MEDIA_MUSIC, MEDIA_PODCAST, MEDIA_PODCAST_VIDEO]. No matching flags give
        /// an empty array.
        /// </summary>
        private int[] MediaDBType2Values(MediaDBCategoryType type)
        {
            List<int> values = new List<int>();

            if ((type & MediaDBCategoryType.Music) == MediaDBCategoryType.Music)
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC);

            if ((type & MediaDBCategoryType.Movie) == MediaDBCategoryType.Movie)
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MOVIE);

            if ((type & MediaDBCategoryType.Podcast) == MediaDBCategoryType.Podcast)
            {
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_PODCAST);
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_PODCAST_VIDEO);
            }
            if ((type & MediaDBCategoryType.iTunesU) == MediaDBCategoryType.iTunesU)
            {
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU);
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU_NANO6);
            }
            if ((type & MediaDBCategoryType.Audiobook) == MediaDBCategoryType.Audiobook)
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_AUDIOBOOK);

            if ((type & MediaDBCategoryType.MusicVideo) == MediaDBCategoryType.MusicVideo)
            {
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC_VIDEO);
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC_VIDEO_1);
            }
            if ((type & MediaDBCategoryType.TVShow) == MediaDBCategoryType.TVShow)
            {
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_TV_EPISODE);
                values.Add((int)ITUNESDB_MEDIA_CATEGORY.MEDIA_TV_EPISODE_CLASSIC);
            }
            return values.ToArray();
        }

        /// <summary>
        /// The order of the tests matters: "nano1" and "nano2" are caught before the general "nano"
        /// test, and "nano6" and "nano7" before it as well. For example, "nano5" reaches the third
        /// branch and has no iTunesU.
        /// </summary>
        public MediaDBCategoryType GetSupportCategory()
        {
            string lower = productType.ToLower();
            if (lower.Contains("shuffle") || lower.Contains("nano1") || lower.Contains("nano2"))
                return MediaDBCategoryType.Music | MediaDBCategoryType.Podcast | MediaDBCategoryType.Audiobook;
            if (lower.Contains("nano6") || lower.Contains("nano7") || lower.Contains("classic"))
                return MediaDBCategoryType.Music | MediaDBCategoryType.Movie | MediaDBCategoryType.Podcast |
                    MediaDBCategoryType.Audiobook | MediaDBCategoryType.iTunesU | MediaDBCategoryType.MusicVideo | MediaDBCategoryType.TVShow;
            if (lower.Contains("nano") || lower.Contains("video"))
                return MediaDBCategoryType.Music | MediaDBCategoryType.Movie | MediaDBCategoryType.Podcast |
                    MediaDBCategoryType.Audiobook | MediaDBCategoryType.MusicVideo | MediaDBCategoryType.TVShow;
            return MediaDBCategoryType.Music;
        }
		#region Refresh()
		/// <summary>
		/// A normal refresh, which the time window below can skip.
		/// </summary>
		public bool Refresh(IProgress progress)
		{
			return Refresh(false, progress);
		}

        /// <summary>
        /// Checks the database through the helper, then re-parses the temp copy and rebuilds the
        /// media and playlist caches. Error code -20 means the check failed; code 1 means the parse
        /// failed or the temp file is missing.
        /// </summary>
        private bool BeginCDBReady(IProgress progress)
        {
            bool ret = iTunesCDBHelper.IsCDBNoProblem(fileSystem, m_strDeviTunesDB,m_striTunesDBPath, nitunesCDB, out itunesDB);
            if (!ret)
            {
                if (progress != null)
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.ErrorCode = -20;
                    progress.ErrorText = "the ipod cdb load failed!";
                }
                return false;
            }
            // ret is reset so the block below always runs when the temp file exists.
            ret = false;
            //------Read media infomation
            if (fileSystem.FileExists(m_striTunesDBPath) && !ret)
            {
                // The old database is released and every cache emptied before re-parsing, so a
                // failed parse leaves empty lists rather than stale ones.
                if (itunesDB != null)
                {
                    iTunesCDBHelper.ReleaseiTunesCDB(itunesDB);
                    itunesDB = null;
                    m_listMedia.Clear();
                    musicList.Clear();
                    videoList.Clear();
                    m_listPlaylist.Clear();
                }
                ret = ParseCDB(out itunesDB);
                if (ret)
                {
                    //Get All the iPodMedia
                    GetAllMedias();
                    GetAllPlayLists();
                }
            }
            if (!ret)
            {
                Loger.WriteLine("MediaDB CDBReady() parseCDB failed", LogLevel.FatalError);
                if (progress != null)
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.ErrorCode = 1;
                    progress.ErrorText = "MediaDatebase do not Exists";
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses the temp iTunesSD only for shuffle product types that have a temp copy. Otherwise
        /// it returns true and leaves itunesSD unchanged.
        /// </summary>
        private bool BeginSDReady(IProgress progress)
        {
            if (fileSystem.FileExists(m_striTunesSDPath) && bWriteiTunesSD)
            {
                //parse iTunes SD, it is only for shuffle
                if (!iTunesSDHelper.ParseSD(m_striTunesSDPath, out itunesSD))
                {
                    Loger.WriteLine("MediaDB Refresh() ParseSD failed", LogLevel.FatalError);
                    if (progress != null)
                    {
                        progress.SyncResult = SyncResult.Exception;
                        progress.ErrorCode = 1;
                        progress.ErrorText = "MediaDatebase iTunesSD do not Exists";
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the temp ArtworkDB into a new artwork object and writes its XML form. It is
        /// skipped entirely when FamilyID is between 128 and 133, and returns false only when
        /// something throws.
        /// </summary>
        private bool BeginArtworkRead(IProgress progress)
        {
            try
            {
                if (!(FamilyID >= 128 && FamilyID <= 133))
                {
                    if (fileSystem.FileExists(m_strArtworkDBPath))
                    {
                        Loger.WriteLine("MediaDB Refresh() Read ArtwrokDB", LogLevel.FatalError);
                        using (Stream srcStream = fileSystem.Open(m_strArtworkDBPath, OpenMode.ReadOnly))
                        {
                            // A file of 4 bytes or fewer is not parsed, so the previous artwork
                            // object and flags stay as they were.
                            if (srcStream.Length > 4)
                            {
                                byte[] bData = new byte[srcStream.Length];
                                srcStream.Read(bData, 0, (int)srcStream.Length);
                                if (artWork != null)
                                {
                                    // The previous COM object is released before it is replaced.
                                    Marshal.ReleaseComObject(artWork);
                                }
                                artWork = IOSFactory.CreateObject(typeof(IArtWork)) as IArtWork;
                                int iRet = artWork.Parse(bData, bData.Length);
                                if (iRet == 0)
                                {
                                    bArtworkDBOK = true;
                                    ArtworkHelper.WriteArtworkDBXmlToLocal(bData, m_strArtworkXmlPath);
                                }
                                else
                                {
                                    bArtworkDBOK = false;
                                }

                                // The artwork file names are loaded only once per MediaDB, after
                                // the first successful parse.
                                if (!bIthmbsOK && bArtworkDBOK)
                                {
                                    bIthmbsOK = GetArtworkIthmbs();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("MediaDB BeginArtworkRead read  failed is: " + e.Message, LogLevel.FatalError);
                if (progress != null)
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.ErrorCode = 1;
                    progress.ErrorText = "MediaDatebase  is doing";
                }
                return false;
            }
            return true;
        }

		/// <summary>
		/// Reloads everything from the device unless it is throttled. The steps run in order: copy
		/// the artwork and iTunesSD to temp, check and parse the database, parse the iTunesSD, then
		/// read the artwork. The first failure fires Complete and returns false.
		/// </summary>
		public bool Refresh(bool forceRefresh, IProgress progress)
		{
			try
			{
                Loger.WriteLine("Refresh Media", LogLevel.FatalError);
                // The progress helper's result decides whether to go on; false ends the refresh as
                // an exception.
                if(progress != null && !CamDBHelper.DoProgress(progress, 30, 50))
                    
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.FireComplete();
                    return false;
                }
                
                // Skipped, with true returned, when not forced and within 5000 ms of the last
                // attempt, while operations are queued, or while temp files are being copied. For
                // example, last 10000 and now 12000 gives 2000 < 5000, so it skips.
                if ((!forceRefresh && Environment.TickCount - lastRefreshTime < REFRESH_FADE_TIME) || HasOperation || !bReadTmpFile)
				{
					lastRefreshTime = Environment.TickCount;
					return true;
				}				
				
                if(progress != null && !CamDBHelper.DoProgress(progress, 60, 80))
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.FireComplete();
                    return false;
                }
                    

				lastRefreshTime = Environment.TickCount;
				
                // The database itself is not copied here; BeginCDBReady passes both the device and
                // temp paths to the helper's check.
                CopyDevMangeerFileToTmp(true, false);

                if(!BeginCDBReady(progress))
                {
                    if (progress != null)
                    {
                        progress.FireComplete();
                    }
                    return false;
                }

                if(!BeginSDReady(progress))
                {
                    if(progress != null)
                    {
                        progress.FireComplete();
                    }
                    return false;
                }
			    
			    if (!BeginArtworkRead(progress))
			    {
			        if (progress != null)
			        {
			            progress.FireComplete();
			        }
			        return false;
			    }
				
			}
			catch (Exception ex)
			{
				Loger.WriteLine("Refush failed: " + ex,LogLevel.FatalError);
                if (progress != null)
                {
                    progress.SyncResult = SyncResult.Exception;
                    progress.ErrorText = "Refush failed";
                    progress.FireComplete();
                }
                return false;
			}

			lastRefreshTime = Environment.TickCount;

            if (progress != null)
            {
                progress.SyncResult = SyncResult.Successful;
                progress.FireComplete();
            }

			return true;
		}
		#endregion
        /// <param name="strFilePath">判断路径是否为空</param>
		private bool IsFileNullEmpty(string strFilePath)
		{
		    // A null or empty path, a zero-length file or any error reading the length (such as a
		    // missing file) all count as empty.
		    if (String.IsNullOrEmpty(strFilePath))
		    {
		        return true;
		    }
		    bool isEmpty = false;
            try
            {
                isEmpty = new FileInfo(strFilePath).Length == 0;
            }
            catch (Exception)
            {
                isEmpty = true;
            }

            return isEmpty;
		}

		/// <summary>
		/// Each call must be matched by one PerformSync; only the last one of a nested run writes
		/// to the device.
		/// </summary>
		public void SuspendSync()
		{
			syncLevel++;
			if (syncLevel == 1)
			{
				Loger.WriteLine("SupendSync() syncLevel = 1", LogLevel.Verbos);
			}
		}

		/// <summary>
		/// Returns true and does nothing else.
		/// </summary>
		private bool ExcuteCommand()
		{          
			return true;
		}

        /// <summary>
        /// Rebuilds a playlist's items. For an existing playlist, it saves the current cached
        /// tracks, removes every item, then adds podcasts, iTunesU media or the saved tracks,
        /// depending on its kind. A missing playlist is created first, then filled the same way.
        /// </summary>
        private void FixSmartPlaylist(iPodPlayListInfo playlist)
        {
            long pid = playlist.Id;
            bool isUsable = false;
            long[] playlistMedias = new long[0];
            if (iTunesCDBHelper.ExistPlaylist(itunesDB, pid))
            {
                long mediaIid;
                int nitemCount;
                // Saved before the items are removed, because the default case adds these ids
                // back. It goes through GetPlaylistTracks, so only cached media matching All are
                // kept.
                playlistMedias = GetPlaylistMedias(pid, MediaDBCategoryType.All);

                if (itunesDB.GetPlayListItemCount(pid, out nitemCount) == 0)
                {
                    // Removes items from the last index down, so earlier indexes stay valid while
                    // the list shrinks.
                    for (int i = nitemCount - 1; i >= 0; i--)
                    {
                        if (itunesDB.GetPlayListItem(pid, i, out mediaIid) == 0)
                        {
                            itunesDB.DelPlayListItem(pid, mediaIid);
                        }
                    }
                }
                
                isUsable = true;
            }
            else
            {
                //add new playlist
                isUsable = itunesDB.AddPlayList(pid, 0, 0, 24, playlist.DistinguishedKind == DistinguishedKind.Podcast ? 1 : 0, 0, 0, 0,
                    (int)playlist.DistinguishedKind, 0, (int)playlist.CreateTime.ToEpoch1904(), playlist.Title) == 0;
            }

            // A playlist created by the else branch starts empty, so in the default case nothing
            // is added to it.
            if (isUsable)
            {
                switch (playlist.DistinguishedKind)
                {
                    case DistinguishedKind.Podcast :
                    {
                        foreach (iPodMedia media in GetMedias(MediaDBCategoryType.Podcast))
                        {
                            iTunesCDBHelper.AddMediaToPlayList(itunesDB, pid, media.Id);
                        }
                    }
                        break;
                    case DistinguishedKind.iTunesU :
                    {
                        foreach (iPodMedia media in GetMedias(MediaDBCategoryType.iTunesU))
                        {
                            iTunesCDBHelper.AddMediaToPlayList(itunesDB, pid, media.Id);
                        }
                    }
                        break;
                    default :
                    {
                        foreach (long mediaId in playlistMedias)
                        {
                            iTunesCDBHelper.AddMediaToPlayList(itunesDB, pid, mediaId);
                        }
                    }
                        break;
                }
            }
        }
        
		/// <summary>
		/// SuspendSync and PerformSync nest like a counter. Only the call that brings syncLevel
		/// back to 0 writes the iTunesSD, playlists, ArtworkDB and iTunesDB to the device, and
		/// only when operations were queued since. An unmatched PerformSync at level 0 does
		/// nothing.
		/// </summary>
		public void PerformSync()
		{
            Loger.WriteLine("PerformSync", LogLevel.Debug);
			// A call at level 0 leaves syncLevel at 0, so an extra call cannot make it negative.
			if (syncLevel > 0)
			{
				syncLevel--;
                if (syncLevel == 0 && HasOperation)
				{
                    Loger.WriteLine("syncLevel == 0", LogLevel.Debug);
					try
					{
                        #region handle

                        #region export itunesSD to Dev
                        // For shuffle product types the ArtworkDB copy is switched off, and the
                        // iTunesSD is written to its temp file, which CopyTmpFileToDev then
                        // copies.
                        if (bWriteiTunesSD)
                        {
                            bArtworkDBOK = false;
                            if (itunesSD != null)
                            {
                                using (Stream localstream = fileSystem.Open(m_striTunesSDPath, OpenMode.WriteNew))
                                {
                                    iTunesSDHelper.WriteiTunesSD(itunesSD, localstream);
                                }
                            }
                        }
                        #endregion
                        #region export itunesDB To Dev

                        if (itunesDB != null)
                        {
                            // Playlists are re-read first so that ones added or deleted during
                            // this run are included when smart, Podcast and iTunesU playlists are
                            // rebuilt.
                            GetAllPlayLists();
                            //修正Smart Playlist中的数据
                            foreach (iPodPlayListInfo playlist in m_listPlaylist.ToArray())
                            {
                                if (playlist.Smart || 
                                    playlist.DistinguishedKind == DistinguishedKind.iTunesU ||
                                    playlist.DistinguishedKind == DistinguishedKind.Podcast)
                                {
                                    FixSmartPlaylist(playlist);
                                }
                            }

                            #region write ArtworkDB to Dev
                            // The ArtworkDB is written to temp. If that fails, a new one is
                            // created on the device and copied back to temp; otherwise the temp
                            // file is copied to the device.
                            bool bNewArtworkDB = false;
                            //first write to a tmp file then copy it to dev
                            using (Stream localstream = fileSystem.Open(m_strArtworkDBPath, OpenMode.WriteNew))
                            {
                                if (!ArtworkHelper.WriteArtworkDB(artWork, localstream))
                                {
                                    bNewArtworkDB = true;
                                }
                            }
                            //write artwork fail
                            if (bNewArtworkDB)
                            {
                                //create new ArtworkDB due to write failed
                                if (ArtworkHelper.CreateNewArtworkDB(artWork, m_strDevArtworkDBRootPath, fileSystem,device.FamilyId))
                                {
                                    CopyFromFileToNewPath(m_strDevArtworkDBFullPath, m_strArtworkDBPath);
                                }
                            }
                            else
                            {
                                CopyFromFileToNewPath(m_strArtworkDBPath, m_strDevArtworkDBFullPath);
                            }
                            #endregion
                            #region export Dev
                            // CreateNewiTunesDB writes the database and copies it.
                            // CompleteOperationCopyFilesToDev then copies every temp file again,
                            // and both device copies are skipped while IsRepair is set.
                            if (CreateNewiTunesDB(itunesDB))
                            {
                                if (!IsRepair)
                                {
                                    CompleteOperationCopyFilesToDev();
                                }
                                Loger.WriteLine("MediaDb Complete performSync()", LogLevel.Error);
                            }
 
                            #endregion
                        }
                        #endregion
                        #endregion                    
                    }
                    catch (Exception ex)
					{
						Loger.WriteLine("MediaDB performSync() error is :" + ex.Message, LogLevel.FatalError);
                    }
                    finally
                    {
                        // Both queues are cleared even after an exception, so a failed write is
                        // not retried by the next PerformSync.
                        normalOperations.Clear();
                        foreach (UploadOperation uploadOperation in uploadOperations)
                        {
                            if (uploadOperation.Thumbnail != null)
                            {
                                uploadOperation.Thumbnail.Dispose();
                            }
                        }
                        uploadOperations.Clear();
                    }
				}
			}
		}

		/// <summary>
		/// A forced refresh with no progress object, so the time window and progress steps are
		/// skipped.
		/// </summary>
		public void BeginRead()
		{
			Refresh(true, null);
		}

		public void EndRead()
		{
		}

		/// <summary>
		/// From now on database writes stay in temp until EndRepair.
		/// </summary>
		public bool BeginRepair()
		{
		    IsRepair = true;
            return true;
		}

		/// <summary>
		/// Clears the flag, then copies all temp files to the device in one go.
		/// </summary>
		public bool EndRepair()
		{
		    IsRepair = false;
		    return CompleteOperationCopyFilesToDev();
		}

		/// <summary>
		/// Serializes the parsed database into the temp iTunesDB file and copies it to the device
		/// unless a repair is running. It returns true once the temp file is written, whatever the
		/// device copy does.
		/// </summary>
		private bool CreateNewiTunesDB(iTunesCDB tmpDB)
        {
            try
			{
                using (Stream dstStream = fileSystem.Open(m_striTunesDBPath, OpenMode.WriteNew))
				{
                    // Hashtype 1 serializes with the lower-case FirewireID and then adds the hash
                    // to the temp file; other hash types use the UDID.
                    iTunesCDBHelper.ReadCDBContent(tmpDB, productType, Hashtype == 1 ? FirewireID : uniqueDeviceID, dstStream);
					dstStream.Close();
				}
                if (Hashtype == 1)
                {
                    //add for nano6&7's hash
                    iTunesCDBHelper.CreateHash58iTunesDB(m_striTunesDBPath,FirewireID);
                }
			    if (!IsRepair)
                {
                    CopyFromFileToNewPath(m_striTunesDBPath, m_strDeviTunesDB);
                }
				return true;
			}
			catch (Exception ex)
			{
                Loger.WriteLine("MeidaDB CreateNewiTunesDB() error is: " + ex.Message, LogLevel.FatalError);
				return false;
			}
		}

		/// <summary>
		/// Wraps CopyTmpFileToDev. Its result reflects the last copy made there.
		/// </summary>
		private bool CompleteOperationCopyFilesToDev()
		{
		    bool CopyTmpFileToDevOK = true;
			try
			{
                CopyTmpFileToDevOK = CopyTmpFileToDev();
			}
			catch (Exception ex)
			{
                Loger.WriteLine("MeidaDB CompleteOperationCopyFilesToDev() error is: " + ex.Message, LogLevel.FatalError);
                CopyTmpFileToDevOK = false;
            }
            return CopyTmpFileToDevOK;
		}

        /// <summary>
        /// True when any edit or upload was queued since the last write by PerformSync.
        /// </summary>
        public bool HasOperation
		{
			get
			{
				return normalOperations.Count > 0 || uploadOperations.Count > 0;
			}
		}

		public void Dispose()
		{
            Dispose(true);
     
		}

	    /// <summary>
	    /// Drops references to the databases and empties the lists. The artwork COM object is left
	    /// as it is.
	    /// </summary>
	    protected virtual void Dispose(bool disposing)
	    {
            if (itunesDB != null)
            {
                itunesDB = null;
            }

		    if (itunesSD != null)
		    {
                itunesSD = null;
		    }

            if (m_listMedia != null)
            {
                m_listMedia.Clear();
                m_listMedia = null;
            }

            if (m_listPlaylist != null)
            {
                m_listPlaylist.Clear();
                m_listPlaylist = null;
            }

            musicList.Clear();
            videoList.Clear();
        }

        /// <summary>
        /// Random id, kept unchanged by EndAddMedia.
        /// </summary>
        public bool BeginAddMedia(out long mediaId, MediaDBCategoryType category)
        {
            mediaId = IOSUtils.GenerateRandomLongId();
            return true;
        }

        public bool EndAddMedia(long uploadId, MediaDBCategoryType category, out long fixedId)
        {
            fixedId = uploadId;
            return true;
        }

        /// <summary>
        /// Random id for a playlist that is then created by the AddPlaylist overload that takes an
        /// id.
        /// </summary>
        public bool BeginAddPlaylist(out long id)
        {
            id = IOSUtils.GenerateRandomLongId();
            return true;
        }

        public bool AddPlaylist(long id, string title, out IPlayListInfo playlist, IProgress progress)
        {
            try
            {
                SuspendSync();
                // The id passed in is used for the new playlist.
                playlist = new PlayListBase(id, title, string.Empty, DateTime.Now, DateTime.Now, false, false, false, null, null,DistinguishedKind.Common);
                IPlayListInfo list = playlist;
                if (itunesDB != null)
                {
                    iTunesCDBHelper.AddPlayList(itunesDB, list);
                }

                return AddNormalOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddPlaylist() error is " + ex.Message, LogLevel.FatalError);
                playlist = null;
                return false;
            }
            finally
            {
                PerformSync();
            }
        }

        public bool EndAddPlaylist(long id, out long fixedId)
        {
            fixedId = id;
            return true;
        }

        #region Artwork
        /// <summary>
        /// Returns false for an empty cache or when the id belongs to a non-podcast media. It
        /// returns true with the podcast's artwork id, or true with 0 when the id is not cached.
        /// </summary>
        private bool GetPodcastMediaArtworkPid(long pid, out long artworpid)
        {
            artworpid = 0;
            int tracksCount = m_listMedia.Count;
            if (tracksCount <= 0)
            {
                return false;
            }
            int i = 0;
            for (i = 0; i < tracksCount; i++)
            {
                if (m_listMedia[i].Id == pid)
                {
                    if (m_listMedia[i].Category == MediaDBCategoryType.Podcast)
                    {
                        artworpid = m_listMedia[i].ArtworkCacheId;
                        break;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            return true;
        }
        /// <summary>
        /// Copies one artwork image for a media into the consumer. It needs the device ArtworkDB, a
        /// parsed artwork object and no copy in progress. It picks the stored item that best fits
        /// the requested size; each failure sets an error and fires Complete.
        /// </summary>
        public bool ReadArtwork(long id, IFileConsumer storage,int height, int width, IProgress progress)
        {
            if (!fileSystem.FileExists(m_strDevArtworkDBFullPath))
            {
                progress.SyncResult = SyncResult.Exception;
                progress.ErrorText = "Artwork is not exist";
                Loger.WriteLine(progress.ErrorText, LogLevel.FatalError);
                progress.FireComplete();
                return false;
            }

            if (artWork == null || !bArtworkDBOK || !bReadTmpFile)
            {
                progress.SyncResult = SyncResult.Exception;
                progress.ErrorText = "Artwork is null";
                Loger.WriteLine(progress.ErrorText, LogLevel.FatalError);
                progress.FireComplete();
                return false;
            }
            // 320 is passed to the helper as the largest size when listing the media's artwork
            // items.
            int iLargetSize = 320;
            int itemCount;

            ArtworkItem[] artworkItems = ArtworkHelper.GetAtrworkItems(iLargetSize, artWork, id, 0, m_strDevArtworkDBRootPath, out itemCount);
            if (artworkItems == null || artworkItems.Length == 0)
            {
                progress.SyncResult = SyncResult.Exception;
                progress.ErrorText = "UploadItem has not Artwork";
                progress.FireComplete();
                return false;
            }
            //get files
            bool bResult = false;
            ArtworkItem artworkitem = ArtworkHelper.GetProperArtWorkItem(width, height, artworkItems);
            if (artworkitem == null)
            {
                progress.SyncResult = SyncResult.Exception;
                progress.ErrorText = "UploadItem has not Artwork";
                progress.FireComplete();
                return false;
            }
            if (fileSystem.FileExists(artworkitem.ArtworkFilePath))
            {
                //Maybe the file is used by system
                for (int i = 0; i < 3; i++)
                {
                    // Up to three attempts, 200 ms apart. The file and a new output stream are
                    // reopened on each attempt.
                    using (Stream readStream = fileSystem.Open(artworkitem.ArtworkFilePath, OpenMode.ReadOnly))
                    {
                        using (Stream writestream = storage.Create(FileOptions.SequentialScan))
                        {
                            bResult = ArtworkHelper.ReadArtwork(artworkitem, readStream, writestream, progress);
                        }
                    }
                    if (bResult)
                    {
                        break;
                    }
                    AsyncTask.ThreadSleep(200);
                }
                progress.SyncResult = bResult ? SyncResult.Successful : SyncResult.Exception;
                progress.FireComplete();
                return bResult;
            }
            progress.SyncResult = SyncResult.Exception;
            progress.ErrorText = "Artwork file is not exist";
            progress.FireComplete();
            return bResult;
        }
        #endregion

        /// <summary>
        /// The parsed database, or null before a successful parse.
        /// </summary>
        public iTunesCDB ITunesCDB
        {
            get { return itunesDB; }
        }

    	/// <summary>
    	/// Lower-cased because this value feeds the database serialization and the hash step when
    	/// Hashtype is 1.
    	/// </summary>
    	public string FirewireID
    	{
			get
			{
                return device._firewireId.ToLower();
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.PlaylistMedia | MobileSyncSupports.IncrementalSyncMedia; }
		}

		public MobileSyncMethods SyncMethods
		{
			get { return MobileSyncMethods.Smart; }
		}

		#region nested operation classes
		/// <summary>
		/// Base record for a queued change; holds only the caller's progress object.
		/// </summary>
		public class Operation
		{
			private IProgress progress;

			public Operation(IProgress progress)
			{
				this.progress = progress;
			}

			public IProgress Progress
			{
				get { return progress; }
			}
		}

		/// <summary>
		/// Holds an int and a string through the Id and SortName properties.
		/// </summary>
		public class MediaItemSort : IComparetor     //for file Track# show
		{
			private int addsort;
			private string sortname;

			public MediaItemSort()
			{
			}

			public MediaItemSort(int id, string name)
			{
				this.addsort = id;
				this.sortname = name;
			}
			public int Id
			{
				get
				{
					return addsort;
				}
				set
				{
					addsort = value;
				}
			}

			public string SortName
			{
				get
				{
					return sortname;
				}
				set
				{
					sortname = value;
				}
			}
		}

		/// <summary>
		/// Queued upload record: the media id, its id string, the device path, the source provider
		/// and the thumbnail that PerformSync disposes.
		/// </summary>
		public class UploadOperation : Operation
		{
			private long id;
			private string uid;
			private IFileProvider source;
			public StepsProgress stepsProgress;
            private string mediaPath;
            private Bitmap thumbnail;
            private bool uploadComplete;

			public UploadOperation(long id, string uid, string mediaPath, IFileProvider source, Bitmap thumbnail, IProgress progress) : base(progress)
			{
                this.id = id;
                this.uid = uid;
                this.source = source;
                this.mediaPath = mediaPath;
                this.thumbnail = thumbnail;
            }

			public long Id
			{
				get { return id; }
			}

			public string Uid
			{
				get { return uid; }
			}

            public string MediaPath
            {
                get { return mediaPath; }
            }
            
            public IFileProvider Source
            {
                get { return source; }
            }

            public Bitmap Thumbnail
            {
                get { return thumbnail; }
            }

            /// <summary>
            /// Stored flag, readable and writable by the holder.
            /// </summary>
            public bool UploadComplete
		    {
		        get { return uploadComplete; }
		        set { uploadComplete = value; }
		    }
        }
        #endregion
		#region attend for add video
	    /// <summary>
	    /// Forwards every IProgress member to the wrapped object and adds its own Complete event.
	    /// </summary>
	    public class ProgressAdapter: IProgress, ITaskProgresser
	    {
	        private IProgress owner;

	        public ProgressAdapter(IProgress progress)
	        {
	            owner = progress;
	        }

            public  event EventHandler Complete;
            /// <summary>
            /// The wrapped object completes first, then this adapter's Complete subscribers are
            /// raised.
            /// </summary>
            public void FireComplete()
            {
                owner.FireComplete();
                OnComplete(EventArgs.Empty);
            }

	        public bool UserAbort
	        {
                get { return owner.UserAbort; }
	        }

	        public object SyncRoot
	        {
                get { return owner.SyncRoot; }
	        }

	        public string ErrorText
	        {
                get { return owner.ErrorText; }
				set { owner.ErrorText = value; }
	        }

	        public int ErrorCode
	        {
                get { return owner.ErrorCode; }
				set { owner.ErrorCode = value; }
	        }

	        public SyncResult SyncResult
	        {
                get { return owner.SyncResult; }
				set { owner.SyncResult = value; }
	        }

	        public void OnProgress(int percent)
	        {
                owner.OnProgress(percent);
            }

	        public int ProgressPercentage
	        {
                get { return owner.ProgressPercentage; }
	        }

            protected virtual void OnComplete(EventArgs e)
            {
                if (Complete != null)
                {
                    Complete(this, e);
                }
            }
	    }
	    #endregion
	}
}
