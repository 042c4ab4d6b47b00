/*
 * Reads and writes the notes SQLite store of an iOS device, for device versions 9 through 11 and
 * later. Rows become BaseNoteRecord, BaseIOSNoteFolderRecord, attachment and thumbnail records,
 * and new notes and folders are written back as rows. Construction can first build an empty
 * database with a version-specific schema, then caches entity numbers from Z_PRIMARYKEY that later
 * SQL splices in. Reads run NoteSql queries into small private row classes whose Fill methods copy
 * columns into the shared record types; a note body is decompressed and a length-prefixed UTF-8
 * text is cut out of it. Writes enter through UpdateItem and UpdateFolder, which take new keys
 * from the current table maxima and insert matching ZICCLOUDSYNCINGOBJECT, ZICCLOUDSTATE and
 * ZICNOTEDATA rows. They then link the note to its folder in a version-dependent way and write the
 * new maxima back to Z_PRIMARYKEY.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Text;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Tasks;
using DORLAVIO.Zip.Compression.Streams;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Each instance works on one database through the inherited helper and keeps per-instance
    /// state: entity keys loaded once, table maxima reloaded before each write, two once-only flags
    /// and the folder-title dictionary. Reads go through GetItems, GetFolders, GetAttachments and
    /// GetThumbnails; writes go through UpdateItem, UpdateFolder and ClearAll.
    /// </summary>
    public class NotesDB9 : NotesDB, INotesDB, IDisposable
    {
        /// <summary>
        /// Values 0 and 1 equal the ZICCLOUDSTATE.ZINCLOUD values that GetRootFolders reads into
        /// FolderItem.foldertype. FolderItem.Fill turns each value into a category and a kind.
        /// </summary>
        public enum NoteFolderType
        { 
            Local = 0,
            iCloud=1,
            UserLocal=2,
            UseriCloud = 3,
        }
        
        /// <summary>
        /// Row shape shared by GetRootFolders and GetUserFolders; its field names equal the column
        /// aliases those queries select. User-folder rows fill isdelete and root rows fill
        /// foldertype, so each kind of row leaves the other field at its default.
        /// </summary>
        private class FolderItem
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int parentid;
            [System.Reflection.Obfuscation]
            public string title;
            [System.Reflection.Obfuscation]
            public string syncid;
            [System.Reflection.Obfuscation]
            public NoteFolderType foldertype;
            [System.Reflection.Obfuscation]
            public bool isdelete;

            /// <summary>
            /// Copies a folder row into a record, choosing category and kind from foldertype. The
            /// caller owns the record and may overwrite category afterwards, as GetFolders does for
            /// user folders.
            /// </summary>
            public void Fill(BaseIOSNoteFolderRecord record)
            {
                record.isdelete = this.isdelete;
                record.id = this.id;
                // An account row written by AddLocalRootFolder owns itself (ZOWNER equals Z_PK).
                // Copying that value would make it its own parent, so such rows leave
                // record.parentid as it already was.
                if (this.parentid != this.id)
                    record.parentid = this.parentid;
                record.title = this.title;
                record.syncid = this.syncid;
                // Root rows map Local to category Local and iCloud to category iCloud, both with
                // kind Folder|Note. User-folder rows never select foldertype, so they arrive as
                // Local (0) and take that branch; GetFolders then replaces their category with the
                // owning root's.
                switch (this.foldertype)
                {
                    case NoteFolderType.Local:
                        record.category = MediaFolderCategory.Local;
                        record.kind = (MediaFolderKind.Folder | MediaFolderKind.Note);
                        break;
                    case NoteFolderType.iCloud:
                        record.kind = (MediaFolderKind.Folder | MediaFolderKind.Note);
                        record.category = MediaFolderCategory.iCloud;
                        break;
                    case NoteFolderType.UserLocal:
                    // These two values set only kind and leave category as the record already had
                    // it.
                    case NoteFolderType.UseriCloud:
                        record.kind = MediaFolderKind.Note;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Row shape of GetiOS9AttachmentThumbnails; Fill copies every field one to one into the
        /// record.
        /// </summary>
        private class ThumbnailItem
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int attachmentid;
            [System.Reflection.Obfuscation]
            public string typename;
            [System.Reflection.Obfuscation]
            public string thumbname;
            [System.Reflection.Obfuscation]
            public int height;
            [System.Reflection.Obfuscation]
            public int width;

            public void Fill(BaseIOSNoteAttachmentThumbnailRecord item)
            {
                item.id = this.id;
                item.attachmentid = this.attachmentid;
                item.typename = this.typename;
                item.thumbname = this.thumbname;
                item.height = this.height;
                item.width = this.width;
            }
        }

        /// <summary>
        /// Row shape of GetiOS9NoteAttachment and GetiOS9NoteGalleryChildAttachment. folder and
        /// filename come from the left-joined media row, so both are null when the attachment has
        /// no ZMEDIA.
        /// </summary>
        private class AttachmentItem
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int noteid;
            [System.Reflection.Obfuscation]
            public int parentid;
            [System.Reflection.Obfuscation]
            public string typename;
            [System.Reflection.Obfuscation]
            public string title;
            [System.Reflection.Obfuscation]
            public string thumbname;
            [System.Reflection.Obfuscation]
            public int height;
            [System.Reflection.Obfuscation]
            public int width;
            [System.Reflection.Obfuscation]
            public string utitype;
            [System.Reflection.Obfuscation]
            public string folder;
            [System.Reflection.Obfuscation]
            public string filename;

            /// <summary>
            /// Derives the record's device path, file name, extension, MIME type and media type
            /// from the UTI. A missing filename is defaulted and also written back into this row,
            /// so a second Fill on the same row keeps the same name.
            /// </summary>
            public void Fill(BaseIOSNoteAttachmentRecord item)
            {
                item.id = this.id;
                item.thumbname = this.thumbname;
                item.folder = this.folder;
                item.parentid = this.parentid;
                // Only the drawing branch and the default branch set Path. Gallery and table
                // attachments keep whatever Path the new record starts with.
                switch (this.utitype)
                {
                    // Example: thumbname "A1" with no filename gives A1.jpg and the Path
                    // /var/mobile/Applications/group.com.apple.notes/FallbackImages/A1.jpg. The
                    // media folder is not part of this path.
                    case "com.apple.drawing":
                        if (string.IsNullOrEmpty(this.filename))
                            this.filename = this.thumbname + ".jpg";
                        item.Path = string.Format("/var/mobile/Applications/group.com.apple.notes/FallbackImages/{0}", this.filename);
                        break;
                    // The gallery's children are added separately by GetAttachments. Its title
                    // stands in as the file name when none was selected.
                    case "com.apple.notes.gallery":
                        if (string.IsNullOrEmpty(this.filename))
                            this.filename = this.title;
                        break;
                    // Tables get neither a default file name nor a Path, so FileName stays exactly
                    // as selected, null included.
                    case "com.apple.notes.table":
                        break;
                    // Example: folder "F1", empty filename and thumbname "T" give T.jpg and the
                    // Path .../group.com.apple.notes/Media/F1/T.jpg, joined by UnixPath.Combine.
                    default:
                        if (string.IsNullOrEmpty(this.filename))
                            this.filename = this.thumbname + ".jpg";
                        item.Path = UnixPath.Combine("/var/mobile/Applications/group.com.apple.notes/Media", this.folder, this.filename);
                        break;
                }
                item.FileName = this.filename;
                item.Extension = UnixPath.GetExtensionWithoutDot(this.filename);
                item.MimeType = MimeTypes.MimeTypeByExtension(item.Extension);
                item.Title = this.title;
                item.width = this.width;
                item.height = this.height;
                // When the extension gives no MIME type, such as a gallery whose title has no
                // extension, the UTI is used instead. MediaType is then derived from whichever
                // MIME type results.
                if (string.IsNullOrEmpty(item.MimeType))
                    item.MimeType = MimeTypes.FromUTIType(this.utitype);
                item.MediaType = MediaTypeHelper.MediaTypeByMimeType(item.MimeType);
            }
        }


        #region private members

        /// <summary>
        /// Z_ENT numbers read by name from Z_PRIMARYKEY in InitFolderKeys. With the seed rows this
        /// class writes, accountFolderKey is 10, userFolderKey 11 and noteKey 8, and noteOpt holds
        /// ICNote's Z_SUPER, which is 2.
        /// </summary>
        private int accountFolderKey, userFolderKey, noteKey, noteOpt;
        /// <summary>
        /// With the seed rows, mediaKey is 7, attachmentKey 3, thumbKey 4 and noteDataKey 15; the
        /// *Opt fields hold Z_SUPER values. localFolderid is the Z_PK of the
        /// DefaultFolder-LocalAccount row, or whatever the scalar helper gives when there is none.
        /// </summary>
        private int mediaKey, mediaOpt, attachmentKey, thumbKey, thumbOpt, noteDataKey, localFolderid;
        /// <summary>
        /// Highest Z_PK values of ZICCLOUDSTATE, ZICCLOUDSYNCINGOBJECT and ZICNOTEDATA. InitMaxId
        /// reloads them; the insert paths pre-increment them to get new keys and then store them in
        /// Z_PRIMARYKEY.Z_MAX.
        /// </summary>
        private int maxCloud, maxObject, maxNoteData;
        /// <summary>
        /// bRootFolder records that this instance has already ensured the local account folders, so
        /// the count query is skipped afterwards. bShowHidden makes ShowHiddenFolder run its update
        /// only once per instance.
        /// </summary>
        private bool bRootFolder, bShowHidden;

        /// <summary>
        /// Row deletes that ClearAll runs for every version. Z_PRIMARYKEY, Z_METADATA and
        /// Z_MODELCACHE are not touched, so entity numbers and Z_MAX values survive a clear.
        /// </summary>
        private static readonly string[] clearDBSqls = new string[]{
            "delete from ZICCLOUDSTATE",
            "delete from ZICCLOUDSYNCINGOBJECT",
            "delete from ZICLOCATION",
            "delete from ZICNOTEDATA",
            "delete from ZICSEARCHINDEXTRANSACTION",
            "delete from ZICSERVERCHANGETOKEN",
            "delete from ZNEXTID",
        };

        /// <summary>
        /// ZICNOTECHANGE exists only in the schema below major version 11, so ClearAll runs this
        /// only for major 10 or lower.
        /// </summary>
        private static readonly string[] clear10DBSqls = new string[]{
            "delete from ZICNOTECHANGE",
        };

        /// <summary>
        /// Schema for major version 11 and later. A note names its folder in the indexed
        /// ZICCLOUDSYNCINGOBJECT.ZFOLDER column, and there is no Z_11NOTES join table and no
        /// ZICNOTECHANGE table. The ACHANGE and ATRANSACTION tables are added.
        /// </summary>
        private static readonly string[] create11DBSqls = new string[]{ 
            @"CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB );",
            @"CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
            @"CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
            @"CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
            @"CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);",
            @"CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
            @"CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
            @"CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGEFILTERTYPE INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZNOTEUSINGTITLEFORNOTETITLE INTEGER, ZPARENTATTACHMENT INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT INTEGER, ZTYPE INTEGER, ZACCOUNT1 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZISPINNED INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZPAPERSTYLETYPE INTEGER, ZACCOUNT2 INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLESOURCEATTACHMENT INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT3 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERMODIFICATIONDATE TIMESTAMP, ZLASTNOTIFIEDDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR UNIQUE, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZADDITIONALINDEXABLETEXT VARCHAR, ZFALLBACKSUBTITLEIOS VARCHAR, ZFALLBACKSUBTITLEMAC VARCHAR, ZFALLBACKTITLE VARCHAR, ZREMOTEFILEURLSTRING VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZUSERTITLE VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSELECTEDINKCOLORSTRING VARCHAR, ZSELECTEDINKIDENTIFIER VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZSERVERRECORDDATA BLOB, ZSERVERSHAREDATA BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZUSERSPECIFICSERVERRECORDDATA BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA BLOB, ZMETADATADATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZLASTNOTIFIEDTIMESTAMPDATA BLOB, ZLASTVIEWEDTIMESTAMPDATA BLOB, ZREPLICAIDTOUSERIDDICTDATA BLOB, ZCRYPTOVERIFIER BLOB );",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEUSINGTITLEFORNOTETITLE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEUSINGTITLEFORNOTETITLE);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZFOLDER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZFOLDER);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZTITLESOURCEATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZTITLESOURCEATTACHMENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
            @"CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARKDATA BLOB );",
            @"CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
            @"CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
            @"CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
            @"CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
            @"CREATE TABLE ZICSEARCHINDEXTRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZLASTTRANSACTIONID INTEGER, ZIDENTIFIER VARCHAR );",
            @"CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKENDATA BLOB );",
            @"CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
            @"CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER );",
            @"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
            @"CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
            @"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
        };

        /// <summary>
        /// Schema below major 11, where folder membership lives in Z_11NOTES. Its numbers 11 and 8
        /// equal the ICFolder and ICNote Z_ENT values in createDBBaseDataSqls, so on a database
        /// created here the Z_{0}NOTES templates filled from userFolderKey and noteKey name this
        /// table.
        /// </summary>
        private static readonly string[] create10DBSqls = new string[]{ 
            @"CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
            @"CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
            @"CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGEFILTERTYPE INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZPARENTATTACHMENT INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT INTEGER, ZTYPE INTEGER, ZACCOUNT1 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZINTEGERID INTEGER, ZLEGACYNOTEINTEGERID INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZACCOUNT2 INTEGER, ZNOTEDATA INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT3 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERSMODIFICATIONDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR UNIQUE, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZSERVERRECORD BLOB, ZSERVERSHARE BLOB, ZUSERSPECIFICSERVERRECORD BLOB, ZREMOTEFILEURL BLOB, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZCRYPTOVERIFIER BLOB );",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
            @"CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
            @"CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARK BLOB );",
            @"CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
            @"CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
            @"CREATE TABLE ZICNOTECHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZFOLDER INTEGER, ZLEGACYNOTEINTEGERIDS BLOB, ZNOTEIDENTIFIERS BLOB );",
            @"CREATE INDEX ZICNOTECHANGE_ZFOLDER_INDEX ON ZICNOTECHANGE (ZFOLDER);",
            @"CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
            @"CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
            @"CREATE TABLE ZICSEARCHINDEXTRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZLASTTRANSACTIONID INTEGER, ZIDENTIFIER VARCHAR );",
            @"CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKEN BLOB );",
            @"CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
            @"CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER );",
            @"CREATE TABLE Z_11NOTES ( Z_11FOLDERS INTEGER, Z_8NOTES INTEGER, PRIMARY KEY (Z_11FOLDERS, Z_8NOTES) );",
            @"CREATE INDEX Z_11NOTES_Z_8NOTES_INDEX ON Z_11NOTES (Z_8NOTES, Z_11FOLDERS);",
            @"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
            @"CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
            @"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
        };


        /// <summary>
        /// Seeds Z_PRIMARYKEY with each entity's name, Z_ENT number, parent (Z_SUPER) and starting
        /// Z_MAX. InitFolderKeys reads the numbers back by name, so the names must stay exactly as
        /// written. Entity 14 is left out here and added only for the schema below 11.
        /// </summary>
        private static readonly string[] createDBBaseDataSqls = new string[]{
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'ICCloudState', 0, 118)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'ICCloudSyncingObject', 0, 117)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'ICAttachment', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(4, 'ICAttachmentPreviewImage', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(5, 'ICDeviceMigrationState', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(6, 'ICLegacyTombstone', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(7, 'ICMedia', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(8, 'ICNote', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(9, 'ICNoteContainer', 2, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(10, 'ICAccount', 9, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(11, 'ICFolder', 9, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(12, 'ICLocation', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(13, 'ICAttachmentLocation', 12, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(15, 'ICNoteData', 0, 67)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16, 'ICSearchIndexTransaction', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(17, 'ICServerChangeToken', 0, 4)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(18, 'NextId', 0, 1)",
        };
        
        /// <summary>
        /// Run only below major 11, next to the ZICNOTECHANGE table that schema creates.
        /// </summary>
        private static readonly string[] createDB10BaseDataSqls = new string[]{
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(14, 'ICNoteChange', 0, 18)",
        };
        
        /// <summary>
        /// SQL text for the whole class. Strings with Z_{0} or Z_{1} placeholders must be completed
        /// with string.Format from the entity keys first. Pieces that begin with " and" only work
        /// when appended after a WHERE clause such as GetNotesiOS9Where.
        /// </summary>
        private static class NoteSql
        {
            /// <summary>
            /// Field list for 10.0 and later, taking creation time from ZCREATIONDATE1. Dates are
            /// stored as seconds since 2001-01-01, and 978307200 is the number of seconds from
            /// 1970-01-01 to 2001-01-01. Adding it lets SQLite's unixepoch modifier produce local
            /// date-time text; for example, a stored 0 becomes 2001-01-01 00:00:00 UTC shown in
            /// local time.
            /// </summary>
            public static string GetNotesiOS10Fields = @"select a.Z_PK as id, a.ZIDENTIFIER as syncid, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as deletion,DATETIME(a.ZCREATIONDATE1 + 978307200, ""unixepoch"", ""localtime"") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, ""unixepoch"", ""localtime"") as modifyTime, a.[ZSUMMARY] as summary, a.ZTITLE1 as title,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent ";
            /// <summary>
            /// Same as the 10.0 list except that creation time comes from ZCREATIONDATE.
            /// </summary>
            public static string GetNotesiOS9Fields = @"select a.Z_PK as id, a.ZIDENTIFIER as syncid, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as deletion,DATETIME(a.ZCREATIONDATE + 978307200, ""unixepoch"", ""localtime"") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, ""unixepoch"", ""localtime"") as modifyTime, a.[ZSUMMARY] as summary, a.ZTITLE1 as title,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent ";
            /// <summary>
            /// Appended for 9.3 up to 10.0; adds the password flag that NoteDB9Item reads into
            /// isEncry.
            /// </summary>
            public static string GetNotesiOS93Fields = ", a.ZISPASSWORDPROTECTED as isEncry ";

            /// <summary>
            /// Notes (a) left-joined to their body row (c) and cloud state (b). Notes lacking
            /// either still appear, with gzipcontent or isiCloud null.
            /// </summary>
            public static string GetNotesiOS9From = @"from ZICCLOUDSYNCINGOBJECT as a left join  ZICNOTEDATA as c on  c.Z_PK = a.ZNOTEDATA left join ZICCLOUDSTATE as b on a.ZCLOUDSTATE = b.Z_PK ";
            /// <summary>
            /// A base condition that holds for every positive key, so each later filter can start
            /// with " and".
            /// </summary>
            public static string GetNotesiOS9Where = " where a.Z_PK > 0 ";
            public static string GetNoteiOS9Attachid = "select ZTHUMBNAILATTACHMENTIDENTIFIER as artworkid from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1 and artworkid is not null";
            public static string GetNoteiOS9Attachid2 = "select ZIDENTIFIER as artworkid from  ZICCLOUDSYNCINGOBJECT where Z_PK in  (select ZMEDIA from ZICCLOUDSYNCINGOBJECT where ZNOTE in (select Z_PK from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1))";
            public static string GetNoteiOS9Deleted = " and a.ZMARKEDFORDELETION = 1 ORDER BY a.ZMODIFICATIONDATE1 DESC ";
            /// <summary>
            /// Keeps notes that have a title or a non-empty summary, newest modification first. It
            /// carries the ORDER BY, so GetItems appends it last.
            /// </summary>
            public static string GetNoteiOS9Order = " and (a.ZTITLE1 is not null or length(a.[ZSUMMARY])>0) ORDER BY a.ZMODIFICATIONDATE1 DESC ";


            /// <summary>
            /// Top-level attachments of one note: rows with a UTI and no parent attachment. They
            /// are joined to their media row b, whose identifier and file name become folder and
            /// filename.
            /// </summary>
            public static string GetiOS9NoteAttachment = "select a.Z_PK as id, a.ZNOTE as noteid, a.ZMEDIA as attachmenfolderid, a.ZSUMMARY as typename, a.ZTITLE as title, a.ZIDENTIFIER as thumbname, a.ZSIZEHEIGHT as height, a.ZSIZEWIDTH as width, a.ZTYPEUTI as utitype, b.ZIDENTIFIER as folder, b.ZFILENAME as filename,a.ZPARENTATTACHMENT as parentid from ZICCLOUDSYNCINGOBJECT as a left join ZICCLOUDSYNCINGOBJECT as b on a.ZMEDIA=b.Z_PK where a.ZTYPEUTI is not null and a.ZPARENTATTACHMENT is null and a.ZNOTE = @noteid";
            /// <summary>
            /// Children of one gallery attachment, ordered by their media key so they come back in
            /// a fixed order.
            /// </summary>
            public static string GetiOS9NoteGalleryChildAttachment = "select a.Z_PK as id, a.ZNOTE as noteid, a.ZMEDIA as attachmenfolderid, a.ZSUMMARY as typename, a.ZTITLE as title, a.ZIDENTIFIER as thumbname, a.ZSIZEHEIGHT as height, a.ZSIZEWIDTH as width, a.ZTYPEUTI as utitype, b.ZIDENTIFIER as folder, b.ZFILENAME as filename,a.ZPARENTATTACHMENT as parentid from ZICCLOUDSYNCINGOBJECT as a left join ZICCLOUDSYNCINGOBJECT as b on a.ZMEDIA=b.Z_PK where a.ZTYPEUTI is not null and a.ZPARENTATTACHMENT = @parentid ORDER BY a.ZMEDIA ASC";
            /// <summary>
            /// Preview rows of one attachment; rows without an identifier are skipped.
            /// </summary>
            public static string GetiOS9AttachmentThumbnails = "select Z_PK as id, ZATTACHMENT as attachmentid, ZSUMMARY as typename, ZIDENTIFIER as thumbname, ZHEIGHT as height, ZWIDTH as width from ZICCLOUDSYNCINGOBJECT  where ZIDENTIFIER is not null and ZATTACHMENT = @attachmentid";
            
            /// <summary>
            /// This and the next two queries look up Z_ENT by entity name so the SQL built from
            /// them matches whatever numbers this database uses.
            /// </summary>
            public static string GetAccountFolderKey = "select Z_ENT as rootfoldertype from Z_PRIMARYKEY where Z_NAME = 'ICAccount' ";
            public static string GetUserFolderKey = "select Z_ENT as foldertype from Z_PRIMARYKEY where Z_NAME = 'ICFolder'";
            public static string GetNoteKey = "select Z_ENT as notetype from Z_PRIMARYKEY where Z_NAME = 'ICNote'";
            /// <summary>
            /// Account rows (Z_ENT equal to the ICAccount key) inner-joined to their cloud state.
            /// ZINCLOUD is read as foldertype, so 0 and 1 become NoteFolderType Local and iCloud.
            /// An account with no cloud-state row is not returned.
            /// </summary>
            public static string GetRootFolders = "select a.Z_PK as id, a.ZOWNER as parentid, a.ZNAME as title, a.ZIDENTIFIER as syncid, b.ZINCLOUD as foldertype from ZICCLOUDSYNCINGOBJECT as a inner join ZICCLOUDSTATE as b on a.Z_PK = b.ZCLOUDSYNCINGOBJECT where a.Z_ENT = @accountType order by a.ZSORTORDER";
            /// <summary>
            /// Folders owned by one account row, sorted like the device. No foldertype column is
            /// selected, so FolderItem.foldertype stays 0.
            /// </summary>
            public static string GetUserFolders = "select Z_PK as id, ZOWNER as parentid, ZTITLE2 as title, ZIDENTIFIER as syncid, ZMARKEDFORDELETION as isdelete from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid order by ZSORTORDER";

            /// <summary>
            /// Join-table lookup used below version 11; {0} is the folder key and {1} the note key.
            /// </summary>
            public static string GetNoteFolderiOS9 = "select Z_{0}FOLDERS as folderid from Z_{0}NOTES where Z_{1}NOTES  = @noteid";
            public static string GetNoteFolderiOS11 = "select ZFOLDER as folderid from  ZICCLOUDSYNCINGOBJECT where Z_PK = @noteid";
            
            /// <summary>
            /// FROM piece that adds the join table as d; {0} is the folder key.
            /// </summary>
            public static string SelectFolderNoteRecordsFrom = " , Z_{0}NOTES as d";
            public static string SelectFolderNoteRecordsWhereiOS9 = "and a.ZMARKEDFORDELETION = 0 and a.Z_PK = d.Z_{0}NOTES  and d.Z_{1}FOLDERS = @folderid ";
            public static string SelectFolderNoteRecordsWhereiOS11 = "and a.ZMARKEDFORDELETION = 0 and a.ZFOLDER = @folderid ";
            public static string SelectLocalFolderNoteRecords = " and isiCloud != 1 and a.ZMARKEDFORDELETION = 0";
            public static string SelectiCloudFolderNoteRecords = " and isiCloud = 1 and a.ZMARKEDFORDELETION = 0";
            public static string SelectAllFolders = "select Z_PK as folderid from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER != 'TrashFolder-LocalAccount' and ZIDENTIFIER = 'TrashFolder-CloudKit' and ZOWNER = @folderid";
            public static string WhereExist = " and a.ZMARKEDFORDELETION = 0 ";
   
            public static string GetNoteTypeOpt = "select Z_SUPER as noteopt FROM Z_PRIMARYKEY where Z_NAME = 'ICNote'";
            public static string GetAttachmentMediaKey = "select Z_ENT as mediatype FROM Z_PRIMARYKEY where Z_NAME = 'ICMedia'";
            public static string GetAttachmentMediaOpt = "select  Z_SUPER as mediaopt FROM Z_PRIMARYKEY where Z_NAME = 'ICMedia'";
            public static string GetAttachmentKey = "select Z_ENT as attachmenttype FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachment'";
            public static string GetAttachmentImageKey = "select Z_ENT as thumbtype FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachmentPreviewImage'";
            public static string GetAttachmentImageOpt = "select Z_SUPER as thumbopt FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachmentPreviewImage'";
            public static string GetNoteDataKey = "select Z_ENT as notedatatype FROM Z_PRIMARYKEY where Z_NAME = 'ICNoteData'";

            /// <summary>
            /// MAX over an empty table yields NULL, so what these give on a fresh database depends
            /// on ExecuteIntScalar.
            /// </summary>
            public static string GetCloudStateMax = "select MAX(Z_PK)  as maxcloud from ZICCLOUDSTATE";
            public static string GetCloudObjectMax = "select MAX(Z_PK)  as maxnote from ZICCLOUDSYNCINGOBJECT";
            public static string GetNoteDataMax = "select MAX(Z_PK) as maxnotedataid from ZICNOTEDATA";
            /// <summary>
            /// Key of the row whose identifier is DefaultFolder-LocalAccount, the local default
            /// notes folder that AddLocalRootFolder creates.
            /// </summary>
            public static string GetLocalFolderId = "select Z_PK as localfolderid from  ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'DefaultFolder-LocalAccount'";
            
            /// <summary>
            /// Account of the target folder (its ZACCOUNT3). AddNoteItem stores it in the new
            /// note's ZACCOUNT2.
            /// </summary>
            public static string InsertTextSelectAccountId = "select ZACCOUNT3 as id from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid";
            /// <summary>
            /// Cloud-state row of a new note. Z_ENT 1 is ICCloudState; ZCLOUDSYNCINGOBJECT points
            /// back to the note and Z2_CLOUDSYNCINGOBJECT holds the note's entity number.
            /// </summary>
            public static string InsertTextNoteCloudStateTable = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@notecloudid, 1, @noteopt, 1, 0, 0, @noteid, @notekey, @doubleTime)";
            /// <summary>
            /// Object row of a new note. ZCLOUDSTATE and ZNOTEDATA must name the keys used for the
            /// cloud-state and note-data inserts, and the title goes into ZTITLE1, the column the
            /// read queries select as title.
            /// </summary>
            public static string InsertTextNoteObjectTable = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZACCOUNT2, ZATTACHMENTVIEWTYPE, ZLEGACYNOTEWASPLAINTEXT, ZNOTEHASCHANGES, ZNOTEDATA, ZCREATIONDATE1, ZLASTVIEWEDMODIFICATIONDATE, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZTHUMBNAILATTACHMENTIDENTIFIER, ZTITLE1) values(@noteid, @notekey, 3, 0, 0, 0, 0, 0, @cloudstateid, @accountid, 0, 0, 0,  @notedataid, @doublecreatetime, @lastviewtime, @doublemodifytime, @uid, '', @thumbuid, @notetext)";

            public static string InsertAttachmentFileCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@attachmentfilecloudid, 1, @mediaopt, 2, 0, 0, @attachmentfileid, @mediatype, @doubleTime)";
            public static string InsertAttachmentFileObject = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZATTACHMENT1, ZIDENTIFIER, ZFILENAME) values(@attachmentfileid, @mediatype, 1, 0, 0, 0, 0, 0, @attachmentfilecloudid, @attachmentinfoid, @attachmentuid, @filename)";

            public static string InsertAttachmentThumbInfoCloustState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@thumbcloudstateid, 1, @attachmenttype, 5, 0, 0, @thumbid, @attachmenttype, @doubleTime)";
            public static string InsertAttachmentThumbInfoObject = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZCHECKEDFORLOCATION, ZFILESIZE, ZHASMARKUPDATA,ZIMAGEFILTERTYPE,ZORIENTATION,ZSECTION,ZMEDIA,ZNOTE,ZCREATIONDATE, ZCROPPINGQUADBOTTOMLEFTX, ZCROPPINGQUADBOTTOMLEFTY, ZCROPPINGQUADBOTTOMRIGHTX, ZCROPPINGQUADBOTTOMRIGHTY, ZCROPPINGQUADTOPLEFTX, ZCROPPINGQUADTOPLEFTY, ZCROPPINGQUADTOPRIGHTX, ZCROPPINGQUADTOPRIGHTY, ZDURATION, ZMODIFICATIONDATE, ZORIGINX, ZORIGINY, ZPREVIEWUPDATEDATE,  ZSIZEHEIGHT,  ZSIZEWIDTH, ZIDENTIFIER, ZTYPEUTI) values(@thumbid, @mediatype, 1, 0, 0, 0, 0, 0, @cloudstateid, 1, @filesize, 0, 0, 0, 1, @attachmentfileid, @noteid,  @doublecreatetime, 0, 0, 1, 0, 0, 1, 1, 1, @duartion,  @doublemodifytime, 0, 0, @doubleviewtime, @jpgheight, @jpgwidth, @thumbuid, @type)";
            
            public static string InsertAttachmentThumbFileCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT) values(@thumbcloudstateid, 1, 1, 0, 0, 0, @thumbid, @thumbent)";
            public static string InsertAttachmentThumbFileObject = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZSCALEWHENDRAWING, ZVERSION, ZATTACHMENT, ZHEIGHT, ZMODIFICATIONDATE, ZSCALE, ZWIDTH, ZIDENTIFIER) values(@thumbid, @thumbent, @thumbopt, 0, 0, 0, 0, 0, @thumbcloudstateid, 1, 0, @attachmentinfoid, @thumb_height, @doublemodifytime, 1, @thumb_width,  @thumb_uid)";
            /// <summary>
            /// Body row of a new note; ZNOTE points back to the note object and ZDATA holds the
            /// bytes built by NoteData.
            /// </summary>
            public static string InsertNoteDataTable = "insert into ZICNOTEDATA(Z_PK, Z_ENT, Z_OPT, ZNOTE, ZDATA) values(@notedataid, @notedatatype, 2, @noteid, @notedata)";
            /// <summary>
            /// Cloud-state row shared by account and folder inserts; Z2_CLOUDSYNCINGOBJECT receives
            /// the entity number of the folder kind.
            /// </summary>
            public static string InsNoteFolderCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,  Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@cloudstate, 1, 3, @localversion, @incloud, 0, @folderid, @foldertype, @doubleTime)";
            /// <summary>
            /// Object row of a user folder; the folder name fills both ZNESTEDTITLEFORSORTING and
            /// ZTITLE2.
            /// </summary>
            public static string InsertNoteInLocalFolderObjectiOS = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZFOLDERTYPE, ZACCOUNT3, ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZTITLE2)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, @hidden, @sort, @parentid, @type, @account3id, @doubletime, @uid, @accountname, @foldername, @foldername)";
            /// <summary>
            /// Object row of an account. ZISHIDDENNOTECONTAINER is fixed to 1 and
            /// ZNESTEDTITLEFORSORTING is left empty.
            /// </summary>
            public static string InsertRootFolderObjectiOS = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZACCOUNTTYPE, ZDIDCHOOSETOMIGRATE, ZDIDFINISHMIGRATION, ZDIDMIGRATEONMAC,  ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZNAME)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, 1, @sort, @parentid,  @accounttype, @choose, @finish, @mac, @doubletime, @uid, @accountname, '', @name)";
            public static string updateRootFolderNameObject = "update ZICCLOUDSYNCINGOBJECT set NAME = @name where Z_PK = @folderid";
            
            public static string InsertFolderSelectAccountId = "select ZACCOUNT3 as id from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid";
            public static string InsertNoteSelectAccountNameiOS = "select ZACCOUNTNAMEFORACCOUNTLISTSORTING as accountname from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'";

            /// <summary>
            /// Membership row used below version 11. {0} is userFolderKey and {1} is noteKey, so 11
            /// and 8 give "insert into Z_11NOTES(Z_11FOLDERS, Z_8NOTES)".
            /// </summary>
            public static string UpdateNoteInLocalFolderiOS9 = "insert into Z_{0}NOTES(Z_{0}FOLDERS, Z_{1}NOTES) values(@folderid, @noteid)";
            /// <summary>
            /// Version 11 membership, stored on the note row itself.
            /// </summary>
            public static string UpdateNoteFolderiOS11 = "update ZICCLOUDSYNCINGOBJECT set ZFOLDER = @folderid where Z_PK = @noteid ";
            
            /// <summary>
            /// These three store the new maxima as Z_MAX of the matching entity rows after a write.
            /// </summary>
            public static string UpdateNoteDataMax = "update  Z_PRIMARYKEY set Z_MAX = @notedataid where Z_NAME = 'ICNoteData'";
            public static string UpdateCloudStateMax = "update  Z_PRIMARYKEY set Z_MAX = @maxcloud where Z_NAME = 'ICCloudState'";
            public static string UpdateObjectMax = "update  Z_PRIMARYKEY set Z_MAX = @maxnote where Z_NAME = 'ICCloudSyncingObject' ";
        }


        /// <summary>
        /// Maps folder title to folder record for IsExistFolder. GetFolders clears and refills it,
        /// and the first folder seen with a given title wins.
        /// </summary>
        private Dictionary<string,BaseIOSNoteFolderRecord> DicFoldersNames;

        #endregion
        
        #region database method

        /// <summary>
        /// Creation must happen before InitFolderKeys, because the keys are read from the
        /// Z_PRIMARYKEY rows that creation seeds.
        /// </summary>
        public NotesDB9(string dbPath, Version version, bool needCheckCreateDB) : base(dbPath, version)
        {
            if (needCheckCreateDB)
                this.CheckCreateDB();


            this.InitFolderKeys();
            DicFoldersNames = new Dictionary<string, BaseIOSNoteFolderRecord>();
        }

        /// <summary>
        /// Ensures a usable file exists. A missing or zero-length file is created, and so is one
        /// that SQLite reports as corrupt, after it is deleted. The schema and seed rows are picked
        /// by major version, and any failure is logged rather than thrown.
        /// </summary>
        private void CheckCreateDB()
        {
            FileInfo fileInfo = new FileInfo(this.dbPath);
            bool bNeedCreate = !fileInfo.Exists || fileInfo.Length == 0;
            // The probe runs only for an existing, non-empty file whose connection is not yet
            // open. The MAX query is just a read that surfaces a corruption error.
            if (!bNeedCreate && helper.Connection.State != ConnectionState.Open)
            {
                try
                {
                    int result = helper.ExecuteIntScalar("select MAX(Z_PK) as maxnote from ZICCLOUDSYNCINGOBJECT");
                }
                catch (SQLiteException ex)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", dbPath), ex);
                    // Only SQLiteErrorCode.Corrupt leads to recreation. Any other error is logged
                    // and the existing file is kept as it is.
                    if(ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        bNeedCreate = true;
                        // The connection is dropped before the delete so the file is not held open
                        // while it is removed.
                        helper.DisConnect();
                        fileInfo.Delete(); 
                    }
                }
            }
            if (bNeedCreate)
            {
                try
                {
                    if (!fileInfo.Directory.Exists)
                        fileInfo.Directory.Create();
                    // CreateFile makes an empty database file; for major version 11 and later the
                    // 11 schema follows, otherwise the schema with the Z_11NOTES join table and
                    // ZICNOTECHANGE.
                    SQLiteConnection.CreateFile(dbPath);
                    if(version.Major >= 11)
                        helper.ExecuteNonQuery(create11DBSqls);
                    else
                        helper.ExecuteNonQuery(create10DBSqls);

                    // Seed rows go in after the tables exist. Entity 14 is added only where the
                    // ZICNOTECHANGE table was created.
                    helper.ExecuteNonQuery(createDBBaseDataSqls);
                    if (version.Major < 11)
                        helper.ExecuteNonQuery(createDB10BaseDataSqls);
                }
                catch(Exception ex)
                {
                    // The error is logged and swallowed; the constructor still goes on to
                    // InitFolderKeys.
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Reloads the three table maxima from the live tables rather than from Z_PRIMARYKEY, so
        /// rows added by other writers are counted. Callers increment the fields before using them
        /// as new keys.
        /// </summary>
        private void InitMaxId()
        {
            maxCloud = helper.ExecuteIntScalar(NoteSql.GetCloudStateMax);
            maxObject = helper.ExecuteIntScalar(NoteSql.GetCloudObjectMax);
            maxNoteData = helper.ExecuteIntScalar(NoteSql.GetNoteDataMax);
        }

        /// <summary>
        /// Loads all cached keys in one go, guarded by accountFolderKey. While that key is still 0,
        /// for example when no ICAccount row exists, every call queries again; once it is set,
        /// later calls do nothing.
        /// </summary>
        private void InitFolderKeys()
        {
            if (this.accountFolderKey == 0)
            {
                this.accountFolderKey = helper.ExecuteIntScalar(NoteSql.GetAccountFolderKey);
                this.userFolderKey = helper.ExecuteIntScalar(NoteSql.GetUserFolderKey);
                this.noteKey = helper.ExecuteIntScalar(NoteSql.GetNoteKey);
                this.noteOpt = helper.ExecuteIntScalar(NoteSql.GetNoteTypeOpt);
                this.attachmentKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentKey);
                this.thumbKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentImageKey);
                this.thumbOpt = helper.ExecuteIntScalar(NoteSql.GetAttachmentImageOpt);
                this.mediaKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentMediaKey);
                this.mediaOpt = helper.ExecuteIntScalar(NoteSql.GetAttachmentMediaOpt);
                this.noteDataKey = helper.ExecuteIntScalar(NoteSql.GetNoteDataKey);
                this.localFolderid = helper.ExecuteIntScalar(NoteSql.GetLocalFolderId);
            }
        }


        /// <summary>
        /// Highest rowid in the object table, or 4 when that comes back as zero or less, such as on
        /// an empty table.
        /// </summary>
        public int GetMaxPK()
        {
            int pk = helper.ExecuteIntScalar("SELECT max(ROWID) FROM ZICCLOUDSYNCINGOBJECT");
            if (pk <= 0)
                pk = 4;
            return pk;
        }

        /// <summary>
        /// Counts body rows, so a note without a ZICNOTEDATA row is not counted.
        /// </summary>
        public int GetNotesCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZICNOTEDATA");
        }

        /// <summary>
        /// Counts every object row that has a UTI, which includes gallery children.
        /// </summary>
        public int GetNotesAttachmentsCount()
        {
            return helper.ExecuteIntScalar("select count(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZTYPEUTI is not null");
        }

        /// <summary>
        /// Returns the note's top-level attachments in query order, each gallery followed directly
        /// by its children. When Exists is false, an empty list is returned without querying.
        /// </summary>
        public IList<BaseIOSNoteAttachmentRecord> GetAttachments(INoteItem item)
        {
            var result = new List<BaseIOSNoteAttachmentRecord>();
            if (this.Exists)
            {
                SQLiteParameter[] ps = { new SQLiteParameter("@noteid", item.Id) };
                var attachments = helper.ExecuteDataList<AttachmentItem>(NoteSql.GetiOS9NoteAttachment, ps);
                foreach (AttachmentItem attachment in attachments)
                {
                    var newAttachment = new BaseIOSNoteAttachmentRecord();
                    attachment.Fill(newAttachment);
                    result.Add(newAttachment);
                    // Only an exact, case-sensitive match of the gallery UTI triggers the child
                    // query keyed by the gallery's own Z_PK.
                    if (string.Compare(attachment.utitype, "com.apple.notes.gallery") == 0)
                    {
                        SQLiteParameter[] cps = { new SQLiteParameter("@parentid", attachment.id) };
                        var childitems = helper.ExecuteDataList<AttachmentItem>(NoteSql.GetiOS9NoteGalleryChildAttachment, cps);
                        if(childitems != null)
                        {
                            foreach (AttachmentItem child in childitems)
                            {
                                var childNewAttachment = new BaseIOSNoteAttachmentRecord();
                                child.Fill(childNewAttachment);
                                result.Add(childNewAttachment);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the preview rows whose ZATTACHMENT is the given attachment's id, or an empty
        /// list when Exists is false.
        /// </summary>
        public IList<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord item)
        {
            var result = new List<BaseIOSNoteAttachmentThumbnailRecord>();
            if(Exists)
            {
                SQLiteParameter[] ps = { new SQLiteParameter("@attachmentid", item.id) };
                var thumbnails = helper.ExecuteDataList<ThumbnailItem>(NoteSql.GetiOS9AttachmentThumbnails, ps);
                foreach (ThumbnailItem thumbnail in thumbnails)
                {
                    var newThumbnail = new BaseIOSNoteAttachmentThumbnailRecord();
                    thumbnail.Fill(newThumbnail);
                    result.Add(newThumbnail);
                }
            }
            return result;
        }


        /// <summary>
        /// Row shape of the GetItems query; its field names equal the selected aliases. isEncry is
        /// filled only when the 9.3 field piece is in the query and stays 0 otherwise.
        /// </summary>
        private class NoteDB9Item
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int bodyId;
            [System.Reflection.Obfuscation]
            public int deletion;
            [System.Reflection.Obfuscation]
            public DateTime creatTime;
            [System.Reflection.Obfuscation]
            public DateTime modifyTime;
            [System.Reflection.Obfuscation]
            public string syncid;
            [System.Reflection.Obfuscation]
            public string summary;
            [System.Reflection.Obfuscation]
            public string title;
            [System.Reflection.Obfuscation]
            public int store;
            [System.Reflection.Obfuscation]
            public int operationid;
            [System.Reflection.Obfuscation]
            public int isiCloud;
            [System.Reflection.Obfuscation]
            public byte[] gzipcontent;
            [System.Reflection.Obfuscation]
            public int isEncry;


            /// <summary>
            /// Copies one note row into a record. The body comes from the decompressed gzipcontent.
            /// A password-protected note shows its title as content, and any other note falls back
            /// to its title when its cleaned body is empty.
            /// </summary>
            public void Fill(BaseNoteRecord item, bool isiOS93)
            {
                item.id = this.id;
                item.syncId = this.syncid;
                item.addedTime = this.creatTime;
                item.modifiedTime = this.modifyTime;
                item.title = this.title;
                item.encryption = false;
                item.summary = this.summary;
                item.content = DeEncryContent(this.gzipcontent);
                if (isiOS93)
                {
                    // Only a value of exactly 1 marks the note as protected; before 9.3 encryption
                    // stays false.
                    item.encryption = (isEncry == 1 ? true : false);
                }
                if (item.encryption)
                {
                    item.content = item.title;
                }
                else
                {
                    // The body passes through NoteHelper.CutHTMLLables before the empty check, so
                    // a body that is empty after that step is also replaced by the title.
                    NoteHelper.CutHTMLLables(ref item.content);
                    if (string.IsNullOrEmpty(item.content) && !string.IsNullOrEmpty(item.title))
                    {
                        item.content = item.title;
                    }
                }
            }

            /// <summary>
            /// Null bytes give an empty string. Any exception during decompression or text
            /// extraction is logged and also gives an empty string, so Fill never throws from here.
            /// </summary>
            string DeEncryContent(byte[] gzipcontent)
            {
                string deErcontent = string.Empty;
                try
                {
                    if (gzipcontent != null)
                    {
                        byte[] content = GetZipContent(gzipcontent);
                        if (content != null)
                        {
                            deErcontent = ReadDeErcryContent(content);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("DeEncryContent failed: " + ex.Message, LogLevel.Error);
                    deErcontent = string.Empty;
                }
                return deErcontent;
            }

            /// <summary>
            /// Copies the nContentLen bytes that start at the index found by GetContentLen and
            /// decodes them as UTF-8. A length of zero or less, including the -1 for short input,
            /// gives an empty string.
            /// </summary>
            string ReadDeErcryContent(byte[] bycontent)
            {
                string nodeContent = string.Empty;

                int nStartIndex = 0;
                int nContentLen = GetContentLen(bycontent, out nStartIndex);
                if (nContentLen > 0)
                {
                    byte[] byNoteContent = new byte[nContentLen];
                    Array.Copy(bycontent, nStartIndex, byNoteContent, 0, nContentLen);
                    nodeContent = Encoding.UTF8.GetString(byNoteContent);
                }
                else
                {
                    nodeContent = string.Empty;
                }

                return nodeContent;
            }

            /// <summary>
            /// Bytes 1f 8b 08 are the gzip signature with the deflate method, so such input goes to
            /// GZipStream; anything else is treated as zlib data. Input shorter than three bytes
            /// throws here, and DeEncryContent catches that.
            /// </summary>
            byte[] GetZipContent(byte[] input)
            {
                byte[] content = null;
                if (input[0] == (byte)0x1f && input[1] == (byte)0x8b && input[2] == (byte)0x08)
                {
                    content = Decompress(input);
                }
                else
                {
                    content = uncompress(input);
                }
                return content;
            }

            /// <summary>
            /// Inflates gzip data into a byte list, 64 KiB per read, and returns it as an array.
            /// Returns null after logging on any failure.
            /// </summary>
            byte[] Decompress(byte[] input)
            {
                List<byte> resultlist = new List<byte>();
                try
                {
                    using (MemoryStream srcMs = new MemoryStream(input))
                    using (GZipStream gzipDecompressStream = new GZipStream(srcMs, CompressionMode.Decompress))
                    {
                        // Each read copies only the bytes actually returned into a fresh array
                        // before appending, so stale buffer bytes never enter the result.
                        const int size = 65536;
                        byte[] buffer = new byte[size];
                        int currentBufferSize = 0;
                        while (true)
                        {
                            currentBufferSize = gzipDecompressStream.Read(buffer, 0, buffer.Length);
                            if (currentBufferSize <= 0)
                            {
                                break;
                            }
                            byte[] byReadBuffer = new byte[currentBufferSize];
                            Array.Copy(buffer, byReadBuffer, currentBufferSize);
                            resultlist.AddRange(byReadBuffer);
                        }
                    }
                    return resultlist.ToArray();
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Decompress failed: " + ex, LogLevel.Error);
                    return null;
                }

            }

            /// <summary>
            /// Inflates zlib data through DORLAVIO.Zip. Output accumulates in a MemoryStream in 4 KiB
            /// reads. On failure it logs and returns null.
            /// </summary>
            byte[] uncompress(byte[] input)
            {
                try
                {
                    MemoryStream input_stream = new MemoryStream(input);
                    InflaterInputStream s = new InflaterInputStream(input_stream);
                    MemoryStream output_stream = new MemoryStream();
                    byte[] b = new byte[4096];
                    while (true)
                    {
                        int n = s.Read(b, 0, b.Length);
                        if (n <= 0)
                            break;
                        output_stream.Write(b, 0, n);
                    }
                    s.Close();
                    return output_stream.ToArray();
                }
                catch(Exception ex)
                {
                    Loger.WriteLine("uncompress failed:" + ex, LogLevel.Error);
                    return null;
                }
            }

            /// <summary>
            /// Combines a value and the next byte into a length. Odd nsign adds addnum unchanged;
            /// even nsign first takes 128 off addnum. Example: nsign 3, addnum 5 gives 1*256+5 =
            /// 261; nsign 2, addnum 200 gives 1*256+72 = 328.
            /// </summary>
            int GetNoteLength(int nsign, int addnum)
            {
                int nNoteLength = 0;
                int nmod = nsign % 2;
                int ndiv = nsign / 2;
                if (nmod > 0)
                {
                    nNoteLength = ndiv * 256 + addnum;
                }
                else
                {
                    nNoteLength = ndiv * 256 + (addnum - 128);
                }

                return nNoteLength;
            }

            /// <summary>
            /// Turns the reversed length bytes from GetContentLen into a number. One byte is used
            /// as is. Two bytes go through GetNoteLength(first, second). More than two combine the
            /// first two that way and then merge the result with the remaining bytes read by
            /// BitConverterHelper.ToUInt32. An empty array throws on the single-byte read.
            /// </summary>
            int GetNoteLength(byte[] bylen)
            {
                int nNoteLength = 0;
                if (bylen != null)
                {
                    if (bylen.Length > 2)
                    {
                        UInt32 uilen = BitConverterHelper.ToUInt32(bylen, 2, bylen.Length - 2);
                        int nNoteLength0 = GetNoteLength((int)bylen[0], (int)bylen[1]);
                        nNoteLength = GetNoteLength(nNoteLength0, (int)uilen);
                    }
                    else if (bylen.Length > 1)
                    {
                        // Example: bytes read as 95 01 arrive reversed as 01 95, giving
                        // GetNoteLength(1, 149) = 0*256+149 = 149; read as 80 02 they give
                        // GetNoteLength(2, 128) = 256+0 = 256.
                        nNoteLength = GetNoteLength((int)bylen[0], (int)bylen[1]);
                    }
                    else
                    {
                        nNoteLength = ((int)bylen[0]);
                    }
                }
                return nNoteLength;
            }

            /// <summary>
            /// Finds where the note text starts and how long it is. It locates the fixed pattern
            /// and then the first 0x12 byte after it, reads the length bytes that follow, and
            /// returns the length with nStartIndex set just past them. Input of 13 bytes or fewer
            /// gives -1 and leaves nStartIndex at -1.
            /// </summary>
            int GetContentLen(byte[] byContent, out int nStartIndex)
            {
                int nRealndex = 0;
                nStartIndex = -1;
                if (byContent != null && byContent.Length > 13)
                {
                    byte[] byCharArry = new byte[] { 0x08, 0x00, 0x10, 0 };

                    int n = FindIndex(byContent, byCharArry, 0);
                    int nStartIndex1 = 0;
                    // If the pattern is absent, nStartIndex1 stays 0 and length bytes are read
                    // from index 1. If no 0x12 follows the pattern, the scan reaches the end and
                    // the next read throws, which DeEncryContent turns into an empty string.
                    if (n >= 0)
                    {
                        nStartIndex1 = n + 4;
                        for (; nStartIndex1 < byContent.Length; nStartIndex1++)
                        {
                            if (byContent[nStartIndex1] == (byte)0x12)
                                break;
                        }
                    }
                    List<byte> lenList = new List<byte>();
                    // Collects bytes up to and including the first one below 128; each byte of 128
                    // or more means another byte follows. Example: 95 01 stops after 01 because 01
                    // is below 128.
                    do
                    {
                        nStartIndex1++;

                        lenList.Add(byContent[nStartIndex1]);
                    }
                    while (byContent[nStartIndex1] >= 128);
                    // Reversing puts the last-read byte first, the order GetNoteLength(byte[])
                    // expects.
                    lenList.Reverse();
                    nRealndex = GetNoteLength(lenList.ToArray());
                    // The text begins right after the last length byte.
                    nStartIndex = nStartIndex1 + 1;
                }
                else
                {
                    nRealndex = -1;
                }
                return nRealndex;

            }

            /// <summary>
            /// Returns the first index at or after startindex where pattern occurs, or -1 if it does
            /// not. The scan stops once fewer than pattern.Length bytes remain.
            /// </summary>
            int FindIndex(byte[] array, byte[] pattern, int startindex)
            {
                //search the array.
                for (int i = startindex; i < array.Length; i++)
                {
                    //if enough data left to match.
                    if (i + pattern.Length <= array.Length)
                    {
                        int j;//now check to see if it matches that bit of the main array.
                        for (j = 0; j < pattern.Length; j++)
                        {
                            if (array[i + j] != pattern[j])
                                break;
                        }
                        if (j == pattern.Length)
                            return i;
                    }
                    else
                    {
                        break;
                    }
                }
                //not found
                return -1;
            }


        }

        /// <summary>
        /// Builds the note query for one folder, runs it and turns each row into a BaseNoteRecord
        /// through NoteDB9Item.Fill. The field list and folder filter depend on the version: a 10.3
        /// device uses the 10.0 field list with the join-table filter, while 11.x filters on
        /// ZFOLDER.
        /// </summary>
        public IList<BaseNoteRecord> GetItems(INoteFolder folder)
        {
            List<BaseNoteRecord> result = new List<BaseNoteRecord>();
            string fields = NoteSql.GetNotesiOS9Fields;
            string where = string.Empty;
            bool isiOS93 = version >= new Version(9, 3);
            if (isiOS93)
            {
                fields += NoteSql.GetNotesiOS93Fields;
            }
            // The 10.0 list replaces the fields chosen above instead of extending them.
            if(version >= new Version(10,0))
            {
                fields = NoteSql.GetNotesiOS10Fields;
            }
            
            string sql;
            if (version.Major >= 11)
            {
                sql = fields + NoteSql.GetNotesiOS9From + NoteSql.GetNotesiOS9Where + NoteSql.SelectFolderNoteRecordsWhereiOS11 + where + NoteSql.GetNoteiOS9Order;
            }
            else
            {
                // With userFolderKey 11 and noteKey 8 these become ", Z_11NOTES as d" and "a.Z_PK
                // = d.Z_8NOTES and d.Z_11FOLDERS = @folderid". The FROM piece must come before the
                // WHERE text.
                string selectFrom = string.Format(NoteSql.SelectFolderNoteRecordsFrom, userFolderKey);
                string selectWhere = string.Format(NoteSql.SelectFolderNoteRecordsWhereiOS9, noteKey, userFolderKey);
                sql = fields + NoteSql.GetNotesiOS9From + selectFrom + NoteSql.GetNotesiOS9Where + selectWhere + where + NoteSql.GetNoteiOS9Order;
            }
            // @folderid is bound to the folder's Id for both query forms.
            SQLiteParameter[] ps = { new SQLiteParameter("@folderid", folder.Id) };
            var notes = helper.ExecuteDataList<NoteDB9Item>(sql, ps);
            if (notes != null && notes.Count > 0)
            {
                foreach (NoteDB9Item note in notes)
                {
                    BaseNoteRecord newItem = new BaseNoteRecord();
                    note.Fill(newItem, isiOS93);
                    result.Add(newItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Registers a folder under its title only if that title is not taken yet, so earlier
        /// folders win over later duplicates.
        /// </summary>
        private void SetFolderDic(BaseIOSNoteFolderRecord folder)
        {
            BaseIOSNoteFolderRecord findfolder;
            if (!this.DicFoldersNames.TryGetValue(folder.title, out findfolder))
            {
                DicFoldersNames.Add(folder.title, folder);
            }
        }

        /// <summary>
        /// Rebuilds DicFoldersNames and returns the user folders of every account, in account order
        /// and then folder sort order. Accounts themselves go only into the dictionary, not into
        /// the result.
        /// </summary>
        public IList<BaseIOSNoteFolderRecord> GetFolders()
        {
            DicFoldersNames.Clear();
            var result = new List<BaseIOSNoteFolderRecord>();
            SQLiteParameter[] ps = { new SQLiteParameter("@accountType", this.accountFolderKey) };
            IList<FolderItem> rootFolders = helper.ExecuteDataList<FolderItem>(NoteSql.GetRootFolders, ps);
            // Each account's FolderItem is converted first, so its title and category are
            // available to its child folders.
            foreach (FolderItem rootFolder in rootFolders)
            {
                var newrootfolder = new BaseIOSNoteFolderRecord();
                rootFolder.Fill(newrootfolder);

                SQLiteParameter[] ps2 = { new SQLiteParameter("@parentid", rootFolder.id) };
                foreach (FolderItem userFolder in helper.ExecuteDataList<FolderItem>(NoteSql.GetUserFolders, ps2))
                {
                    var newUserfolder = new BaseIOSNoteFolderRecord();
                    userFolder.Fill(newUserfolder);
                    // A folder with no title takes its account's title and category. That title is
                    // then the dictionary key, so at most one untitled folder is registered per
                    // account title.
                    if (string.IsNullOrEmpty(newUserfolder.title))
                        newUserfolder.title = newrootfolder.title;
                    newUserfolder.category = newrootfolder.category;
                    // Folders marked for deletion are left out of the result but still registered
                    // in the dictionary, which lets AddFolder find and restore them.
                    if(newUserfolder.isdelete == false)
                        result.Add(newUserfolder);
                    SetFolderDic(newUserfolder);
                }
                // Each account is registered after its own folders, so a user folder with the same
                // title as its account takes that key.
                SetFolderDic(newrootfolder);
            }

            return result;
        }
        #endregion

        #region update method

        int DeleteCallItem(INoteItem noteItem)
        {
            return 0;
        }

        /// <summary>
        /// Narrows the helper's last rowid to int.
        /// </summary>
        int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// Dispatches one note by state: Add inserts it into item.FolderId and Delete removes it.
        /// Any other state leaves the database alone and returns 0.
        /// </summary>
        public int UpdateItem(INoteItem item)
        {
            int result = 0;
            switch (item.ItemState)
            {
                case DataItemState.Add:
                    result = this.AddItem(item, item.FolderId);
                    break;
                case DataItemState.Delete:
                    result = this.DeleteItem(item);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reloads the folder dictionary through GetFolders and looks the folder up by its Title.
        /// isdelete reports the deletion flag of the folder found, and is false when none is found.
        /// </summary>
        bool IsExistFolder(INoteFolder folder, out bool isdelete)
        {
            isdelete = false;
            GetFolders();
            BaseIOSNoteFolderRecord folderItem;
            bool bexist = this.DicFoldersNames.TryGetValue(folder.Title, out folderItem);
            if (bexist)
            {
                isdelete = folderItem.isdelete;
            }
            return bexist;
        }

        /// <summary>
        /// Deletes the object and cloud-state rows of every attachment the caller lists, then the
        /// note's object, cloud-state and body rows. Rows are matched by the Ids the caller
        /// supplies, and the method returns 1 whatever was removed.
        /// </summary>
        int DeleteItem(INoteItem note)
        {
            string sql = "delete from  ZICCLOUDSYNCINGOBJECT where Z_PK = @id";
            string sqlstate = "delete from  ZICCLOUDSTATE where ZCLOUDSYNCINGOBJECT = @id";
            string sqldata = "delete from ZICNOTEDATA where ZNOTE = @id";

            foreach (INoteAttachment attachment in note.Attachments)
            {
                helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", attachment.Id));
                helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", attachment.Id));
            }
            helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", note.Id));
            helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", note.Id));
            helper.ExecuteNonQuery(sqldata, new SQLiteParameter("@id", note.Id));
            helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", note.Id));
            helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", note.Id));
            return 1;
        }

        /// <summary>
        /// Removes every note in the folder together with its attachments, then the folder row. For
        /// versions 9 and 10, the Z_&lt;folder&gt;NOTES rows naming the folder are removed as
        /// well.
        /// </summary>
        int DeleteFolder(INoteFolder Item)
        {
            string sql = "delete from  ZICCLOUDSYNCINGOBJECT where Z_PK = @id";
            string sqlstate = "delete from  ZICCLOUDSTATE where ZCLOUDSYNCINGOBJECT = @id";
            string sqldata = "delete from ZICNOTEDATA where ZNOTE = @id";
            
            foreach (INoteItem note in Item.Items)
            {
                foreach (INoteAttachment attachment in note.Attachments)
                {
                    helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", attachment.Id));
                    helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", attachment.Id));
                }
                
                helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", note.Id));
                helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", note.Id));
                helper.ExecuteNonQuery(sqldata, new SQLiteParameter("@id", note.Id));
            }
            // The folder's own rows are removed after all of its notes.
            helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", Item.Id));
            helper.ExecuteNonQuery(sqlstate, new SQLiteParameter("@id", Item.Id));

            if (version.Major >= 9 && version.Major < 11)
            {
                // Ensures userFolderKey is loaded before it is spliced into the join-table name.
                this.InitFolderKeys();
                string sqlNotes = string.Format("delete from  Z_{0}NOTES  where Z_{0}FOLDERS = @id", this.userFolderKey);
                helper.ExecuteNonQuery(sqlNotes, new SQLiteParameter("@id", Item.Id));
            }

            return 1;
        }

        /// <summary>
        /// Counts rows whose sorting account name ends in "iPhone" or whose identifier ends in
        /// "LocalAccount". Zero means the local account folders still have to be created.
        /// </summary>
        int GetLocalFolderCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iPhone' or ZIDENTIFIER like '%LocalAccount'");
        }

        /// <summary>
        /// Counts rows whose sorting account name ends in "iCloud".
        /// </summary>
        int GetiCloudFolderCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud'");
        }

        /// <summary>
        /// Z_PK of the local account row; callers treat 0 as "no local account".
        /// </summary>
        int GetLocalRootFolderId()
        {
            return helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'");
        }

        string GetLocalRootFolderAccountName()
        {
            return helper.ExecuteStringScalar("select ZACCOUNTNAMEFORACCOUNTLISTSORTING from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'");
        }


        /// <summary>
        /// Z_PK of the local default notes folder, the first fallback target in AddNoteItem.
        /// </summary>
        int GetLocalNotesFolderId()
        {
            return helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'DefaultFolder-LocalAccount'");
        }

        /// <summary>
        /// Z_PK of an iCloud account row that has a user record name; callers treat 0 as "no iCloud
        /// account".
        /// </summary>
        int GetiCloudRootFolderId()
        {
            return helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and ZUSERRECORDNAME is not null");
        }

        /// <summary>
        /// Z_PK of the iCloud folder whose sorting title is "Notes", the last fallback target in
        /// AddNoteItem.
        /// </summary>
        int GetiCloudNotesFolderId()
        {
            return helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and ZNESTEDTITLEFORSORTING == 'Notes'");
        }

        /// <summary>
        /// Creates the local account with a trash folder and a default notes folder, taking three
        /// consecutive keys in each table above the current maxima. Example: object max 10 and
        /// cloud max 7 give trash 11/8, notes 12/9 and account 13/10, after which Z_MAX becomes 13
        /// and 10.
        /// </summary>
        int AddLocalRootFolder()
        {
            this.InitFolderKeys();
            this.InitMaxId();
            maxCloud++;
            maxObject++;
            double dtTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            string accountName = "3_On My iPhone";
            string trash = "Recently Deleted";
            string notes = "Notes";
            string account = "On My iPhone";

            int parentRootid = maxObject;
            int parentRootCloud = maxCloud;
            maxCloud++;
            maxObject++;
            int notesid = maxObject;
            int notesidcloud = maxCloud;
            maxCloud++;
            maxObject++;
            int localroot = maxObject;
            int localrootcloud = maxCloud;

            // Both folders are owned by the account key and also store it as their ZACCOUNT3. The
            // trash is hidden with sort 3 and type 1; the notes folder is visible with sort 1 and
            // type 0.
            InsertUserFolder(parentRootCloud, parentRootid, 3, 1, 1, dtTime, localroot, localroot, "TrashFolder-LocalAccount", trash, accountName, 1, 0);
            InsertUserFolder(notesidcloud, notesid, 1, 0, 0, dtTime, localroot, localroot, "DefaultFolder-LocalAccount", notes, accountName, 1, 0);
            // The account owns itself (parent equals its own key) and is written with local
            // version 0, account type 3 and choose flag 1.
            InsertRootFolder(localrootcloud, localroot, 0, dtTime, localroot, "LocalAccount", accountName, 0, account, 3, 1, 0, 0);
            
            // The stored maxima must cover all three new keys, otherwise a later InitMaxId-based
            // insert could not rely on Z_MAX being current.
            helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", maxCloud));
            helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", maxObject));
            return 0;
        }

        /// <summary>
        /// Writes an account as a cloud-state row plus an object row under the ICAccount entity
        /// number. The ZINCLOUD column is always 0 here.
        /// </summary>
        void InsertRootFolder(int cloudid, int folderid, int sort, double dtTime, int parentid, string uid, string accountname, int localuser, string name, int accounttype, int choose, int finsh, int mac)
        {
            helper.ExecuteNonQuery(NoteSql.InsNoteFolderCloudState,
                    new SQLiteParameter("@cloudstate", cloudid),
                    new SQLiteParameter("@folderid", folderid),
                    new SQLiteParameter("@foldertype", this.accountFolderKey),
                    new SQLiteParameter("@incloud", 0),
                    new SQLiteParameter("@doubleTime", dtTime),
                    new SQLiteParameter("@localversion", localuser));

            helper.ExecuteNonQuery(NoteSql.InsertRootFolderObjectiOS,
                    new SQLiteParameter("@folderid", folderid),
                    new SQLiteParameter("@foldertype", this.accountFolderKey),
                    new SQLiteParameter("@cloudstate", cloudid),
                    new SQLiteParameter("@parentid", parentid),
                    new SQLiteParameter("@accounttype", accounttype),
                    new SQLiteParameter("@choose", choose),
                    new SQLiteParameter("@finish", finsh),
                    new SQLiteParameter("@mac", mac),
                    new SQLiteParameter("@sort", sort),
                    new SQLiteParameter("@doubletime", dtTime),
                    new SQLiteParameter("@uid", uid),
                    new SQLiteParameter("@accountname", accountname),
                    new SQLiteParameter("@name", name)
                );
        }

        /// <summary>
        /// Writes a user folder as a cloud-state row plus an object row under the ICFolder entity
        /// number. iscloud sets ZINCLOUD and localuser sets ZCURRENTLOCALVERSION.
        /// </summary>
        void InsertUserFolder(int cloudid, int folderid, int sort, int type, int hidden, double dtTime, int parentid, int accountid, string uid, string foldername, string accountname, int localuser, int iscloud)
        {
            helper.ExecuteNonQuery(NoteSql.InsNoteFolderCloudState,
                    new SQLiteParameter("@cloudstate", cloudid), new SQLiteParameter("@folderid", folderid), new SQLiteParameter("@foldertype", this.userFolderKey), new SQLiteParameter("@incloud", iscloud), new SQLiteParameter("@doubleTime", dtTime), new SQLiteParameter("@localversion", localuser)
                );
            helper.ExecuteNonQuery(NoteSql.InsertNoteInLocalFolderObjectiOS,
                   new SQLiteParameter("@folderid", folderid),
                   new SQLiteParameter("@foldertype", this.userFolderKey),
                   new SQLiteParameter("@hidden", hidden),
                   new SQLiteParameter("@cloudstate", cloudid),
                   new SQLiteParameter("@parentid", parentid),
                   new SQLiteParameter("@type", type),
                   new SQLiteParameter("@account3id", accountid),
                   new SQLiteParameter("@sort", sort),
                   new SQLiteParameter("@doubletime", dtTime),
                   new SQLiteParameter("@uid", uid),
                   new SQLiteParameter("@accountname", accountname),
                   new SQLiteParameter("@foldername", foldername));
        }

        bool IsFolderIdExist(int folderid)
        {
            return helper.ExecuteIntScalar("select count(*) from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid", new SQLiteParameter("@folderid", folderid)) > 0;
        }

        /// <summary>
        /// Chooses the account that will own a new folder and its sorting account name. The
        /// requested parentid is replaced in every case. iCloud prefers the iCloud account and
        /// falls back to the local one; anything else prefers the local account and falls back to
        /// iCloud.
        /// </summary>
        int GetFolderParentId(int parentid, MediaFolderCategory foldercategory, out string accountname)
        {
            int retparentid = parentid;
            if (foldercategory == MediaFolderCategory.iCloud)
            {
                accountname = "1_iCloud";
                retparentid = GetiCloudRootFolderId();
                // Example: category iCloud, no iCloud account (0) and local account 13 give 13
                // together with the local account's stored name.
                if (retparentid == 0)
                {
                    retparentid = GetLocalRootFolderId();
                    if (retparentid > 0)
                        accountname = GetLocalRootFolderAccountName();
                    else
                        accountname = "3_On My iPhone";
                }
            }
            else
            {
                accountname = "3_On My iPhone";
                retparentid = GetLocalRootFolderId();
                if (retparentid == 0)
                {
                    accountname = "1_iCloud";
                    retparentid = GetiCloudRootFolderId();
                }
                else
                {
                    accountname = GetLocalRootFolderAccountName();
                }
            }
            return retparentid;
        }

        /// <summary>
        /// Looks for an existing folder with the same title in the local account, or in the iCloud
        /// account when the folder is iCloud and such an account exists. It matches on either the
        /// sorting title or ZTITLE2, and falls back to folder.Id when the query gives zero or less.
        /// </summary>
        int GetFolderRealId(INoteFolder folder)
        {
            int realfolderId = 0;
            string realFolderSql = "select Z_PK from ZICCLOUDSYNCINGOBJECT where  ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iPhone' and (ZNESTEDTITLEFORSORTING = @foldername or ZTITLE2 = @foldername)";
            if (folder.Category == MediaFolderCategory.iCloud && GetiCloudRootFolderId() > 0)
            {
                realFolderSql = "select Z_PK from ZICCLOUDSYNCINGOBJECT where  ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and (ZNESTEDTITLEFORSORTING = @foldername or ZTITLE2 = @foldername)";
            }
            realfolderId = helper.ExecuteIntScalar(realFolderSql, new SQLiteParameter("@foldername", folder.Title));
            if (realfolderId <= 0)
            {
                realfolderId = folder.Id;
            }
            return realfolderId;
        }

        /// <summary>
        /// Unhides every container row that has a sorting account name and is not an account. This
        /// makes folders written with ZISHIDDENNOTECONTAINER 1 visible before a note is added, and
        /// the flag limits the update to once per instance.
        /// </summary>
        void ShowHiddenFolder()
        {
            if (!this.bShowHidden)
            {
                this.bShowHidden = true;
                helper.ExecuteNonQuery("update ZICCLOUDSYNCINGOBJECT set ZISHIDDENNOTECONTAINER = 0 where ZACCOUNTNAMEFORACCOUNTLISTSORTING is not null and  Z_ENT != @rootfoldertype", new SQLiteParameter("@rootfoldertype", accountFolderKey));
            }
        }


        /// <summary>
        /// Adds a folder by title, reusing an existing folder's key when one matches. It inserts
        /// rows only when no folder with that title exists, and clears the deletion mark when the
        /// match is marked deleted. It always returns 1.
        /// </summary>
        int AddFolder(INoteFolder folder)
        {
            this.InitFolderKeys();
            this.InitMaxId();
            // The local account is created at most once per instance, and only when neither its
            // account name nor its identifier is found.
            if (!bRootFolder && GetLocalFolderCount() <= 0)
            {
                AddLocalRootFolder();
                bRootFolder = true;
            }
            string accountName = "3_On My iPhone";
            int parentid = GetFolderParentId(folder.ParentId, folder.Category, out accountName);
            
            maxCloud++;
            // The folder's key is its existing Z_PK when the title matches, otherwise the caller's
            // Id. The caller's folder.Id is updated to match either way.
            maxObject = GetFolderRealId(folder);
            folder.Id = maxObject;
            maxNoteData++;

            double dtTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            string uuid = ZALRELIN.Common.GuidHelper.ToUUIDString(Guid.NewGuid());
            int realfolderId = maxObject;
            bool isdelete = false;
            // This runs a fresh GetFolders, so the title check sees folders created just above,
            // including the local trash and notes folders.
            if (!IsExistFolder(folder, out isdelete))
            {
                int isCloud = 0;
                // The account name decides ZINCLOUD; "1_iCloud" or any stored name containing
                // "icloud" in any case gives 1.
                if(accountName.ToLower().Contains("icloud")) 
                {
                    isCloud = 1;
                }
                // maxCloud was already raised once above, so the new cloud-state key is two above
                // the table maximum. Example: maximum 40 gives 42, which is also written as Z_MAX.
                maxCloud++;
                // The folder takes its ZACCOUNT3 from a sibling already under the chosen parent.
                int accountid = helper.ExecuteIntScalar(NoteSql.InsertFolderSelectAccountId, new SQLiteParameter("@parentid", parentid));
                realfolderId = maxObject;
                InsertUserFolder(maxCloud, realfolderId, 2, 0, 0, dtTime, parentid, accountid, uuid, folder.Title, accountName, 1, isCloud);

                helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", maxCloud));
                helper.ExecuteNonQuery(NoteSql.UpdateNoteDataMax, new SQLiteParameter("@notedataid", maxNoteData));
                helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", maxObject));
            }
            else if (isdelete)
            {
                // The existing row keeps its key; only its deletion mark is cleared.
                helper.ExecuteNonQuery("update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION = 0 where Z_PK = @folderid ", new SQLiteParameter("@folderid", realfolderId));
            }

            return 1;
        }

        /// <summary>
        /// Converts the item's ModifiedTime with DateTimeUtils.ToEpoch2001 and inserts the note;
        /// always returns 1.
        /// </summary>
        private int AddItem(INoteItem item, int folderid)
        {
            AddNoteItem(folderid, DateTimeUtils.ToEpoch2001(item.ModifiedTime), item);
            return 1;
        }

        /// <summary>
        /// Inserts one note with its object, cloud-state and body rows, links it to a folder and
        /// writes back the new maxima. Item.Content and Item.Title must not be null. The new object
        /// key is item.Id itself, not a value derived from the table maximum.
        /// </summary>
        void AddNoteItem(int folderid, double addTime, INoteItem item)
        {
            if (!bRootFolder && GetLocalFolderCount() <= 0)
            {
                AddLocalRootFolder();
                bRootFolder = true;
            }
            // An unknown folder key is replaced by the local default notes folder, then by the
            // iCloud "Notes" folder, and stays 0 if neither exists.
            if (!IsFolderIdExist(folderid))
            {
                folderid = GetLocalNotesFolderId();
                if (folderid == 0)
                {
                    folderid = GetiCloudNotesFolderId();
                }
            }

            ShowHiddenFolder();
            this.InitMaxId();
            maxCloud++;
            // maxObject is set from item.Id and later written to Z_PRIMARYKEY as the object
            // maximum.
            maxObject = item.Id;
            maxNoteData++;


            string uuid = ZALRELIN.Common.GuidHelper.ToUUIDString(Guid.NewGuid());
            string thumbUUid = null;
            string attachUUiid = ZALRELIN.Common.GuidHelper.ToUUIDString(Guid.NewGuid());
            // A negative time is replaced by the current time. The same value is used as both
            // creation and modification time.
            if (addTime < 0.0)
                addTime = DateTimeUtils.ToEpoch2001(DateTime.Now);

            // U+FFFC object-replacement characters are removed from body and title before the body
            // is encoded.
            item.Content = item.Content.Replace("￼", "");
            item.Title = item.Title.Replace("￼", "");


            // Bodies of 145 characters or more are padded with spaces when the remainder modulo
            // 256, or the first byte of NoteData.GetNodeContentLength for that length, falls in
            // 145..152. Example: 401 characters gives 401 - 256 = 145, so spaces are added.
            if (item.Content.Length >= 145)
            {
                byte[] bylenContent = NoteData.GetNodeContentLength(item.Content.Length, false, false).ToArray();
                int noLeft = item.Content.Length - (item.Content.Length / 256 * 256);
                if ((noLeft >= 145 && noLeft <= 152) || (bylenContent[0] >= 145 && bylenContent[0] <= 152))
                {
                    item.Content += "           ";
                }
            }




            // The bytes are taken after padding, so they and the Length passed to
            // CreateEncryNoteData describe the same text; Length counts characters, not UTF-8
            // bytes.
            byte[] bycontent = System.Text.Encoding.UTF8.GetBytes(item.Content);
            SQLiteParameter[] ps = { new SQLiteParameter("@folderid", folderid) };
            // The note's account is copied from the chosen folder's ZACCOUNT3.
            int accountid = helper.ExecuteIntScalar(NoteSql.InsertTextSelectAccountId, ps);
            SQLiteParameter[] tparams = {
                    new SQLiteParameter("@noteid", maxObject),
                    new SQLiteParameter("@notekey", this.noteKey) ,
                    new SQLiteParameter("@cloudstateid", maxCloud),
                    new SQLiteParameter("@accountid", accountid) ,
                    new SQLiteParameter("@notedataid", maxNoteData),
                    new SQLiteParameter("@doublecreatetime", addTime),
                    new SQLiteParameter("@lastviewtime", DateTime.MinValue),
                    new SQLiteParameter("@doublemodifytime", addTime),
                    new SQLiteParameter("@uid", uuid),
                    new SQLiteParameter("@thumbuid", thumbUUid),
                    new SQLiteParameter("@notetext", item.Title)
            };
            // The object row goes in first; the cloud-state and body rows that follow point back
            // to maxObject.
            helper.ExecuteNonQuery(NoteSql.InsertTextNoteObjectTable, tparams);

            SQLiteParameter[] stateParams = {
                    new SQLiteParameter("@notecloudid", maxCloud),
                    new SQLiteParameter("@noteopt", this.noteOpt),
                    new SQLiteParameter("@noteid", maxObject),
                    new SQLiteParameter("@notekey", this.noteKey) ,
                    new SQLiteParameter("@doubleTime", addTime)
            };
            helper.ExecuteNonQuery(NoteSql.InsertTextNoteCloudStateTable, stateParams);

            List<BaseIOSNoteAttachmentRecord> attachResult = new List<BaseIOSNoteAttachmentRecord>();
            var hasNoteContent = !string.IsNullOrEmpty(item.Content);
            NoteData notedata = new NoteData();
            // NoteData builds the stored body from the UTF-8 bytes and the character count;
            // attachResult is passed in empty.
            byte[] content = notedata.CreateEncryNoteData(hasNoteContent, folderid, bycontent, item.Content.Length, attachResult);
            SQLiteParameter[] noteParams = {
                    new SQLiteParameter("@notedataid", maxNoteData),
                    new SQLiteParameter("@notedatatype", noteDataKey),
                    new SQLiteParameter("@noteid", maxObject),
                    new SQLiteParameter("@notedata", content)
            };
            helper.ExecuteNonQuery(NoteSql.InsertNoteDataTable, noteParams);

            // Below version 11 membership is a Z_{folder}NOTES row, from 11 onwards it is the
            // note's ZFOLDER column, matching the two schemas above.
            if (version.Major < 11)
            {
                string noteAddFdlder = string.Format(NoteSql.UpdateNoteInLocalFolderiOS9, this.userFolderKey, this.noteKey);
                helper.ExecuteNonQuery(noteAddFdlder,
                    new SQLiteParameter("@folderid", folderid),
                    new SQLiteParameter("@noteid", maxObject));
            }
            else
            {
                helper.ExecuteNonQuery(NoteSql.UpdateNoteFolderiOS11,
                    new SQLiteParameter("@folderid", folderid),
                    new SQLiteParameter("@noteid", maxObject));
            }


            // The three maxima are written last, after every row that uses them exists.
            helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", maxCloud));
            helper.ExecuteNonQuery(NoteSql.UpdateNoteDataMax, new SQLiteParameter("@notedataid", maxNoteData));
            helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", maxObject));

        }

        void AddAttachment(int maxCloud, int noteid, int folderid, double addTime, BaseIOSNoteAttachmentRecord attachment)
        {
        }

        /// <summary>
        /// Gzip-compresses a byte array in memory.
        /// </summary>
        private byte[] Compress(byte[] input)
        {
            using (MemoryStream memo = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so its final block and trailer
                // are written into memo.
                using (GZipStream gzip = new GZipStream(memo, CompressionMode.Compress))
                {
                    gzip.Write(input, 0, input.Length);
                }

                return memo.ToArray();
            }
        }

        /// <summary>
        /// Applies Add and Delete for each item of a Modify folder; added items go into folder.Id
        /// rather than each item's FolderId. The result is that of the last item handled, or 0 when
        /// there are none.
        /// </summary>
        int ModifyNoteFolder(INoteFolder folder)
        {
            int result = 0;
            if(folder.Items != null && folder.Items.Count > 0)
            {
                foreach(INoteItem item in folder.Items)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Add:
                            result = this.AddItem(item, folder.Id);
                            break;
                        case DataItemState.Delete:
                            result = this.DeleteItem(item);
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Dispatches a folder by state: Delete removes it with its notes, Modify applies its
        /// items' changes and Add creates it. Any other state returns 0.
        /// </summary>
        public int UpdateFolder(INoteFolder folder)
        {
            int result = 0;
            switch (folder.ItemState)
            {
                case DataItemState.Delete:
                    result = this.DeleteFolder(folder);
                    break;
                case DataItemState.Modify:
                    result = this.ModifyNoteFolder(folder);
                    break;
                case DataItemState.Add:
                    result = this.AddFolder(folder);
                    break;
            }
            return result;
        }

        public int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment)
        {
            return -1;
        }

        /// <summary>
        /// Empties the data tables and, at major 10 or lower, ZICNOTECHANGE, returning the sum of
        /// what the ExecuteNonQuery batches report. The schema and Z_PRIMARYKEY stay in place.
        /// </summary>
        public int ClearAll()
        {
            int result = 0;
            result += helper.ExecuteNonQuery(clearDBSqls);
            if(version.Major <= 10)
                result += helper.ExecuteNonQuery(clear10DBSqls);
            return result;
        }


        public void Commit()
        { }

        #endregion
    }
}
