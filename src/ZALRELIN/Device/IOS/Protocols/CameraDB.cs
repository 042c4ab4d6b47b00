/*
 * Reads photo and video records from a local copy of the device photo library SQLite database. The
 * constructor picks SQL text by the database's major version. Each query method first loads the
 * Z_PRIMARYKEY table once, to learn the entity numbers that name the album-to-asset join table,
 * formats those numbers into the SQL, and maps the rows onto PhotoInfo objects. Results come only
 * from rows that have a file name and a saved asset type of 3, newest creation date first. Dispose
 * closes the SqliteHelper connection; the finalizer leaves it alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Common.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class CameraDB : IDisposable
    {
        /// <summary>
        /// One row of Z_PRIMARYKEY. The field names match the column aliases in
        /// selectPrimaryKeySql, and super is the value that InitPrimaryKeys copies out for the
        /// named entities.
        /// </summary>
        class PrimaryKey
        {
            [Obfuscation(Exclude = true, Feature = "+rename(renameArrays=true)")]
            public int id;

            [Obfuscation(Exclude = true, Feature = "+rename(renameArrays=true)")]
            public string name;

            [Obfuscation(Exclude = true, Feature = "+rename(renameArrays=true)")]
            public int super;

            [Obfuscation(Exclude = true, Feature = "+rename(renameArrays=true)")]
            public int max;
        }
        internal  enum AssetKind : int
        {
            Photo,
            Video
        }
        internal enum AssetType : int
        {
            None = 0,
            MyStream = 2,
            /// <summary>
            /// Camera (3) is the value that every shown query filters on through ZSAVEDASSETTYPE =
            /// 3.
            /// </summary>
            Camera = 3,
            ShareStream = 4,
            PhotoLib = 0x100
        }

        /// <summary>
        /// One asset row, with field names matching the aliases in the select lists built by
        /// InitSqls. title, addedtime and trashed are selected only for version 8 and later. uid is
        /// kept as object; GuidFrom and ValueToGuidString accept bytes, a string or a Guid for it.
        /// </summary>
        internal class PhotoInfo
        {
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int id;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public object uid;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public string title;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public string filename;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public string directory;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public long filesize;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public AssetKind kind;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public double addedtime;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public double createdtime;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public double modifiedtime;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public AssetType assetype;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int thumbnailIndex;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public byte[] locationdata;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int width;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int height;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int complete;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public double duration;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public string originfilename;
            [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "+rename(renameArrays=true)")]
            public int trashed;

            /// <summary>
            /// No shown query fills this field, so it stays at DateTime.MinValue unless it is set
            /// elsewhere.
            /// </summary>
            [XmlIgnore]
            public DateTime TimeAccess = DateTime.MinValue;
            /// <summary>
            /// The three time properties convert to and from the stored doubles through
            /// DateTimeUtils. The SQL casts the date columns to double so that these fields receive
            /// numbers.
            /// </summary>
            [XmlIgnore]
            public DateTime TimeCreated
            {
                get
                {
                    return DateTimeUtils.DateTimeFrom2001(createdtime);
                }
                set
                {
                    createdtime = DateTimeUtils.ToEpoch2001(value);
                }
            }
            [XmlIgnore]
            public DateTime TimeModified
            {
                get
                {
                    return DateTimeUtils.DateTimeFrom2001(modifiedtime);
                }
                set
                {
                    modifiedtime = DateTimeUtils.ToEpoch2001(value);
                }
            }
            [XmlIgnore]
            public DateTime TimeAdded
            {
                get
                {
                    return DateTimeUtils.DateTimeFrom2001(addedtime);
                }
                set
                {
                    addedtime = DateTimeUtils.ToEpoch2001(value);
                }
            }
        }


        #region ³ÉÔ±
        private Version dbVersion;
        private SqliteHelper connection;
        private string dbPath;
        /// <summary>
        /// Null until InitPrimaryKeys first runs against an existing file. After that it is never
        /// reloaded for this instance.
        /// </summary>
        private List<PrimaryKey> primaryKeys;
        /// <summary>
        /// Entity numbers read from Z_PRIMARYKEY. Each stays 0 when its entity name is not found or
        /// the file is missing.
        /// </summary>
        private int albumsuper;
        private int facealbumsuper;
        private int assetsuper;

        private const string selectPhotoFieldsSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, cast(ZDATECREATED as double) as createdtime, cast(ZMODIFICATIONDATE as double) as modifiedtime, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration, ZORIGINALFILENAME as originfilename ";
        private const string selectPhotoFromSql = " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET";
        /// <summary>
        /// Filled by InitSqls. The _SE and count strings hold {0} and {1} placeholders for
        /// facealbumsuper and assetsuper.
        /// </summary>
        private string selectPhotosSql;
        private string selectUserCameraPhotosSql_SE;
        private string selectUserCameraPhotosSqlIOS8_SE;
        private string selectCameraPhotosCountSql;

        private const string selectdbRebuildUuid = "select Z_UUID from Z_METADATA where Z_VERSION = 1";
        private string selectPrimaryKeySql = "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";
        #endregion

        #region ¹¹Ôìº¯Êý
        public CameraDB(Version dbVersion, string dbPath)
        {
            // The SQL text is chosen first, so a null dbVersion throws here before any connection
            // object exists.
            InitSqls(dbVersion);
            this.dbVersion = dbVersion;
            this.dbPath = dbPath;
            // File existence is not checked here. InitPrimaryKeys skips its lookup when the file
            // is missing, but the query methods still run their SQL.
            this.connection = new SqliteHelper(dbPath);
        }
        ~CameraDB()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an explicit Dispose closes the connection. When called from the finalizer, the
        /// connection object may already have been finalized, so it is not touched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.connection.Close();
            }
        }
        #endregion

        #region ¹«¹²·½·¨
        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }
        public string GetRebuildUuid()
        {
            return QueryRebuildUuid();
        }
        #endregion

        #region ÄÚ²¿·½·¨
        private string QueryRebuildUuid()
        {
            return connection.ExecuteStringScalar(selectdbRebuildUuid);
        }

        private void InitPrimaryKeys()
        {
            // Runs at most once per instance: once primaryKeys is set, later calls do nothing. If
            // the file is missing nothing is cached, so a later call tries again.
            if (Exists && primaryKeys == null)
            {
                primaryKeys = GetPrimayKeys();
                var album = primaryKeys.Find(IsAlbumKey);
                if (album != null)
                {
                    albumsuper = album.super;
                }

                // The face album number comes from FaceAlbum when present, otherwise from
                // LegacyFaceAlbum, and otherwise it stays 0.
                var faceAlbum = primaryKeys.Find(IsFaceAlbumKey);
                if (faceAlbum != null)
                {
                    facealbumsuper = faceAlbum.super;
                }
                else
                {
                    var legacyFaceAlbum = primaryKeys.Find(IsLegacyFaceAlbumKey);
                    if (legacyFaceAlbum != null)
                    {
                        facealbumsuper = legacyFaceAlbum.super;
                    }
                }

                var asset = primaryKeys.Find(IsAssetKey);
                if(asset != null)
                {
                    assetsuper = asset.super;
                }
            }
        }
        private bool IsAlbumKey(PrimaryKey key)
        {
            // Entity names are compared ignoring case under the current culture.
            return string.Equals(key.name, "Album", StringComparison.CurrentCultureIgnoreCase);
        }
        private bool IsFaceAlbumKey(PrimaryKey key)
        {
            return string.Equals(key.name, "FaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }
        private bool IsLegacyFaceAlbumKey(PrimaryKey key)
        {
            return string.Equals(key.name, "LegacyFaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }
        private bool IsAssetKey(PrimaryKey key)
        {
            return string.Equals(key.name, "Asset", StringComparison.CurrentCultureIgnoreCase);
        }
        private List<PrimaryKey> GetPrimayKeys()
        {
            return this.connection.ExecuteDataList<PrimaryKey>(this.selectPrimaryKeySql);
        }

        internal IList<PhotoInfo> QueryCameraPhotos()
        {
            InitPrimaryKeys();
            // Version 8 and later uses the select list that includes title, added date and trashed
            // state.
            if (dbVersion.Major >= 8)
            {
                // Example: with facealbumsuper 22 and assetsuper 31, the join reads "left join
                // Z_22ASSETS as assets on assets.Z_31ASSETS = asset.Z_PK". With both at 0 it names
                // Z_0ASSETS.
                return this.connection.ExecuteDataList<PhotoInfo>(string.Format(this.selectUserCameraPhotosSqlIOS8_SE, facealbumsuper, assetsuper));
            }
            return this.connection.ExecuteDataList<PhotoInfo>(string.Format(this.selectUserCameraPhotosSql_SE, facealbumsuper, assetsuper));
        }
        internal IList<string> QueryCameraFolders()
        {
            InitPrimaryKeys();
            // Grouping by ZDIRECTORY gives one row per distinct directory of camera assets (saved
            // type 3); min() simply yields that directory's value.
            return this.connection.ExecuteList<string>("select min(ZDIRECTORY) as directory from ZGENERICASSET where ZSAVEDASSETTYPE = 3 group by ZDIRECTORY");
        }

        /// <summary>
        /// Same joins and filter as the photo queries, counted once per distinct asset.
        /// </summary>
        internal int GetCameraPhotosCount()
        {
            InitPrimaryKeys();
            return this.connection.ExecuteIntScalar(string.Format(this.selectCameraPhotosCountSql, facealbumsuper, assetsuper));
        }
        /// <summary>
        /// Byte arrays go through GuidHelper.Parse and strings through the Guid constructor, which
        /// throws FormatException on text it cannot read. A Guid is returned as is, and any other
        /// value, null included, gives Guid.Empty.
        /// </summary>
        public static Guid GuidFrom(object value)
        {
            if (value is byte[])
            {
                return GuidHelper.Parse((byte[])value);
            }
            else if (value is string)
            {
                return new Guid((string)value);
            }
            else if (value is Guid)
            {
                return (Guid)value;
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Uses the same type checks as GuidFrom but returns text: strings come back unchanged,
        /// bytes and Guids are formatted by GuidHelper.ToUUIDString, and anything else gives an
        /// empty string.
        /// </summary>
        public static string ValueToGuidString(object value)
        {
            if (value is byte[])
            {
                return GuidHelper.ToUUIDString(GuidHelper.Parse((byte[])value));
            }
            else if (value is string)
            {
                return (string)value;
            }
            else if (value is Guid)
            {
                return GuidHelper.ToUUIDString((Guid)value);
            }
            return string.Empty;
        }
        private void InitSqls(Version version)
        {
            // Major version 8 and up adds the ZTITLE, ZADDEDDATE and ZTRASHEDSTATE columns;
            // earlier stores are queried without them.
            if (version.Major >= 8)
            {
                selectPhotosSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, cast(ZDATECREATED as double) as createdtime, cast(ZMODIFICATIONDATE as double) as modifiedtime, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration, ZORIGINALFILENAME as originfilename , ZTITLE as title, cast(asset.ZADDEDDATE as double) as addedtime, ZTRASHEDSTATE as trashed  from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET"; 
            }
            else
            {
                this.selectPhotosSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, cast(ZDATECREATED as double) as createdtime, cast(ZMODIFICATIONDATE as double) as modifiedtime, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration, ZORIGINALFILENAME as originfilename  from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET";
            }

            // The left join keeps assets that belong to no album. DISTINCT in selectPhotosSql
            // collapses the identical rows produced when an asset is linked to more than one
            // album, because no join-table column is selected.
            selectUserCameraPhotosSql_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where asset.ZFILENAME is not null and asset.ZSAVEDASSETTYPE = 3  ORDER BY [createdtime] DESC";
            selectUserCameraPhotosSqlIOS8_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where asset.ZFILENAME is not null and asset.ZSAVEDASSETTYPE = 3 ORDER BY [createdtime] DESC ";
            // Uses the same joins and filter as the photo queries, so counting distinct Z_PK
            // values matches the number of rows those queries return.
            selectCameraPhotosCountSql = "select count(DISTINCT asset.Z_PK) as count  from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where asset.ZFILENAME is not null and asset.ZSAVEDASSETTYPE = 3";
        }
        #endregion
    }
}
