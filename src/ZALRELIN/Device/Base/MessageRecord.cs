using System;
using System.Collections.Generic;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    using Common;

    using DORLAVIO;

    /// <summary>
    /// One chat thread row. The trailing comments name the source column for each field.
    /// </summary>
    public class BaseWhatsappMsgThreadRecord : DataRecord
    {
        public int id;    // Z_PK  Zid integer primary key,
        public int flag;    // ZFLAGS Zflags integer,
        public ChatType chattype;    //  ZCHATTYPE Zchattype integer, 
        public int groupid;    //ZGROUPID Zgroupid integer,   
        public int lastmsgid;    // ZLASTMSG Zlastmsg integer,
        public DateTime modifytime;    //ZMODIFYTIME Zmodifytime timestamp,
        public string contactuid;    //ZPARTNERJID Zpartnerjid varchar, 
        public string contactwhatsappid;    //ZPARTNERUID Zpartneruid varchar, 
        public string chatname;    //ZTITLE Ztitle varchar,
        /// <summary>
        /// The two lists are filled by whoever loads the thread. The constructor starts them empty
        /// so readers can count or enumerate them without null checks.
        /// </summary>
        public List<string> contactslist;
        public List<BaseWhatsappMessageRecord> msglist;

        #region for  ContactThread

        /// <summary>
        /// These are kept apart from contactslist and chatname. The thread item above reads only
        /// the latter pair.
        /// </summary>
        public string[] numbers;
        public string snippet;

        #endregion

        public BaseWhatsappMsgThreadRecord()
        {
            msglist = new List<BaseWhatsappMessageRecord>();
            this.contactslist = new List<string>();
        }
    }

    /// <summary>
    /// One message row. attachmentslist starts empty and holds the attachments belonging to this
    /// message.
    /// </summary>
    public class BaseWhatsappMessageRecord : BaseBaseSmsRecord
    {
        public int docid;    // ZDOC Zdoc integer,
        public int flag;    //ZFLAGS Zflags integer,--
        public int grouptype;    //ZGROUP_MEMBER_TYPE Zgroup_member_type integer, 
        public bool isfromme;    //ZISFROMME Zisfromme integer,
        public int msgstatus;    //ZMESSAGESTATUS Zmessagestatus integer,
        public int msgtype;    //ZMESSAGETYPE Zmessagetype integer,
        public int sort;    //ZSORT Zsort integer, 
        public int parentmsgid;    //ZPARENTMESSAGE Zparentmessage integer,
        public DateTime sendtime;    //ZSENTDATE Zsentdate timestamp,
        public string fromJID;    //ZFROMJID Zfromjid varchar,---
        public string msgname;    //ZMESSAGEDATA Zmessagedata varchar,
        public string stanzaid;    //ZSTANZAID Zstanzaid varchar, 
        public string toJID;    //ZTOJID Ztojid varchar, 
        public List<BaseWhatsappMsgAttachmentRecord> attachmentslist;
        public BaseWhatsappMessageRecord()
        {
            this.attachmentslist = new List<BaseWhatsappMsgAttachmentRecord>();
        }
    }

    public class BaseWhatsappMsgAttachmentRecord : BaseAttachmentRecord
    {

        public bool needFlipPreview = false;

        #region Property

        #region Attachment

        public String localPath;
        #endregion

        #region Thumbnail

        public string locthumbPath;
        #endregion

        #region Base Attachment

        /// <summary>
        /// Message key of the owning message, used to match attachments to their message.
        /// </summary>
        public int msgid;    //ZMESSAGE Zmessage integer,
        #endregion

        #region Location
        public Double latitude;    //ZLATITUDEVAR Zlatitudevar float,
        public Double longitude;    //ZLONGITUDEVAR, Zlongitudevar float
        #endregion
        #region media

        public string authorname;//    ZAUTHORNAME    Zauthorname    varchar
        public string attachmenturl;//    ZMEDIAURL    Zmediaurl    varchar
        public string vcardname;//    ZMEDIAURL    Zmediaurl    varchar
        public string vcardtype;//    ZMEDIAURL    Zmediaurl    varchar
        public string thumbpath;//    ZMEDIAURLDATA    Zmediaurldata    varchar
        public int duration;//    ZMOVIEDURATIONVAR    Zmovieduration
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Builds attachment metadata from a display title and file name. mimeType is derived from
        /// the extension only when it is empty, and mediaType is derived from mimeType only when it
        /// is Unknown, so values the caller passes in are kept.
        /// </summary>
        public void From(string title, string fileName, string mimeType, MediaType mediaType)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = UnixPath.ReplaceFileNameInvalidChars(fileName, ' ');
                // Over-long names keep their last 100 characters, so the extension survives. For
                // example, a 150-character name drops its first 50 characters.
                fileName = fileName.Length > 100 ? fileName.Substring(fileName.Length - 100, 100) : fileName;
            }

            // The extension is taken from the cleaned and trimmed name, and its leading dot is
            // removed, as in "photo.jpg" giving "jpg".
            string ext = UnixPath.GetExtension(fileName).TrimStart(new char[] { '.' });
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = MimeTypes.MimeTypeByExtension(ext);
            }

            if (mediaType == MediaType.Unknown)
            {
                mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
            }

            this.text = title;
            this.fileName = fileName;
            this.mediaType = mediaType;
            this.mimeType = mimeType;
            this.extension = ext;
        }

        /// <summary>
        /// Builds attachment metadata from a file path. path keeps the raw argument, while text,
        /// fileName and extension come from a copy with invalid characters replaced.
        /// </summary>
        public void From(String filePath)
        {
            String filePath1 = UnixPath.ReplacePathInvalidChars(filePath, ' ');
            this.text = UnixPath.GetFileName(filePath1);
            this.fileName = UnixPath.GetFileName(filePath1);
            this.path = filePath;
            String ext = UnixPath.GetExtension(filePath1).TrimStart(new char[] { '.' });
            this.extension = ext;
            this.mimeType = MimeTypes.MimeTypeByExtension(ext);
            this.mediaType = MediaTypeHelper.MediaTypeByMimeType(this.mimeType);
            // Both timestamps are set to the current time and the size to 0. Nothing is read from
            // the file on disk.
            this.modifiedTime = this.createTime = DateTime.Now;
            this.fileSize = 0;
        }
        #endregion

    }

}
