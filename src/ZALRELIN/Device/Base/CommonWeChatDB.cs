/*
 * Defines the record types for contacts, chat threads, messages and attachments, plus generic item
 * wrappers that expose a record's public fields as interface properties. A BaseWeChatChatRecord
 * holds its thread's messages in msglist and its contact in chatidInfo, and a BaseWeChatMsgRecord
 * can link to a BaseWeChatAttachmentRecord. The attachment record is filled by From, which takes
 * the local file and thumbnail paths and then calls GetAttachmentInfo to build the matching
 * device-side paths under Documents, the account folder, a type subfolder and an MD5 of the chat
 * id. Most wrapper properties read or write the wrapped Record directly and keep no state of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRELIN.Common;
namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Describes one message attachment in two forms: paths on the device (devfilepath,
    /// devthumbpath) and local copies (localpath, localthumb). fileSize stays 0 unless From finds
    /// the local file.
    /// </summary>
    public class BaseWeChatAttachmentRecord : DataRecord
    {
        public int id;
        public string devfilepath;
        public string devthumbpath;
        public string localpath;
        public string localthumb;
        public string extension;
        public string fileName;
        public long fileSize;
        public BaseWeChatAttachmentRecord() { }
        /// <summary>
        /// Builds devfilepath and devthumbpath from the chat and message ids, naming the per-chat
        /// folder with the MD5 of the chat id's UTF-8 bytes. The Img, Video and Redbag types
        /// overwrite fileName with a name built from localid, which replaces any name taken earlier
        /// from the local path. Example: Img with localid 12 gives fileName 12.pic and devfilepath
        /// Documents/accdir/Img/hash folder/12.pic, with the thumbnail 12.pic_thum in the same
        /// folder.
        /// </summary>
        public void GetAttachmentInfo(string accdir, string chatid, int localid, WeChatAttachmentType msgtype, string extension)
        {
            string tempthumbsubfileName = string.Empty;
            string tempsubdirName = string.Empty;
            string temphashName = HashHelper.ComputeMD5(chatid, Encoding.UTF8);
            switch (msgtype)
            {
                case WeChatAttachmentType.Img:
                    this.fileName = localid + ".pic";
                    tempthumbsubfileName = localid + ".pic_thum";
                    tempsubdirName = "Img";
                    break;
                case WeChatAttachmentType.Video:
                    this.fileName = localid + ".mp4";
                    tempthumbsubfileName = localid + ".video_thum";
                    tempsubdirName = "Video";
                    break;
                case WeChatAttachmentType.Redbag:
                    // Uses the passed extension as it is; when it is null the concatenation gives
                    // a name ending in a dot, such as "12.".
                    this.fileName = localid + "." + extension;
                    tempthumbsubfileName = localid + ".pic_thum";
                    tempsubdirName = "OpenData";
                    break;
                // Other types set no fileName here, so devfilepath is built only when From already
                // took a name from the local path. A thumbnail path is built only when localthumb
                // was set before this call.
                default:
                    if (!string.IsNullOrEmpty(this.localthumb))
                    {
                        tempthumbsubfileName = localid + ".pic_thum";
                        tempsubdirName = "OpenData";
                    }
                    break;
            }
            // An empty file name or thumbnail name leaves the earlier devfilepath or devthumbpath
            // value untouched.
            if (!string.IsNullOrEmpty(this.fileName))
            {
                this.devfilepath = UnixPath.Combine("Documents", accdir, tempsubdirName, temphashName, this.fileName);
            }
            if (!string.IsNullOrEmpty(tempthumbsubfileName))
            {
                this.devthumbpath = UnixPath.Combine("Documents", accdir, tempsubdirName, temphashName, tempthumbsubfileName);
            }
        }
        /// <summary>
        /// Fills the local-side fields first and then derives the device-side paths, so localthumb
        /// and extension are already set when GetAttachmentInfo reads them. An empty filepath or
        /// thumbpath leaves the matching fields as they were.
        /// </summary>
        public void From(string accdir, string chatid, int localid, WeChatAttachmentType msgtype, string filepath, string thumbpath)
        {
            if (!string.IsNullOrEmpty(filepath))
            {
                this.fileName = UnixPath.GetFileName(filepath);
                // From here on the extension, the existence check and the size all use this
                // rewritten path, not the raw filepath.
                this.localpath = UnixPath.ReplaceFileNameInvalidChars(filepath, ' ');
                // TrimStart removes the leading dot, so a path ending in .mp4 gives mp4.
                this.extension = UnixPath.GetExtension(localpath).TrimStart('.');
                // A missing local file is not an error; fileSize simply keeps its previous value.
                if (File.Exists(localpath))
                {
                    var fileinfo = new FileInfo(localpath);
                    this.fileSize = fileinfo.Length;
                }
            }
            if (!string.IsNullOrEmpty(thumbpath))
            {
                this.localthumb = UnixPath.ReplaceFileNameInvalidChars(thumbpath, ' ');
            }
            GetAttachmentInfo(accdir, chatid, localid, msgtype, this.extension);
        }
    }
    /// <summary>
    /// Exposes a BaseWeChatContactRecord through IWeChatContactItem. Every property except
    /// IsDeleted reads or writes one record field, with no conversion or checks. The lowercase type
    /// property returns the record's enum field type, while Type maps to leveltype, and
    /// WeChatAccount returns name.
    /// </summary>
    public class BaseWeChatContactItem<T> : DataItem<T>, IWeChatContactItem where T : BaseWeChatContactRecord, new()
    {
        public BaseWeChatContactItem() : base()
        { }
        public BaseWeChatContactItem(T record)
            : base(record)
        {
        }
        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }
        public string WeChatAccount
        {
            get { return Record.name; }
        }
        public string Alias
        {
            get { return Record.alias; }
        }
        public string Description
        {
            get { return Record.description; }
        }
        public WechatContactType type
        {
            get { return Record.type; }
        }
        public string[] ContactHeadImage
        {
            get
            {
                return Record.wechatheadimages;
            }
        }
        public string WeChatId
        {
            get
            {
                return Record.wechatid;
            }
            set
            {
                Record.wechatid = value;
            }
        }
        public string UserName
        {
            get
            {
                return Record.username;
            }
            set
            {
                Record.username = value;
            }
        }
        public int Type
        {
            get
            {
                return Record.leveltype;
            }
            set
            {
                Record.leveltype = value;
            }
        }
        public int CertificationFlag
        {
            get
            {
                return Record.flag;
            }
            set
            {
                Record.flag = value;
            }
        }
        public string EncodeUserName
        {
            get
            {
                return Record.encodename;
            }
            set
            {
                Record.encodename = value;
            }
        }
        public byte[] DBContactLocal
        {
            get
            {
                return Record.localcontact;
            }
            set
            {
                Record.localcontact = value;
            }
        }
        public byte[] DBContactOther
        {
            get
            {
                return Record.othercontact;
            }
            set
            {
                Record.othercontact = value;
            }
        }
        public byte[] DBContactRemark
        {
            get
            {
                return Record.remarkcontact;
            }
            set
            {
                Record.remarkcontact = value;
            }
        }
        public byte[] DBContactHeadImage
        {
            get
            {
                return Record.byheadimage;
            }
            set
            {
                Record.byheadimage = value;
            }
        }
        public byte[] DBContactProfile
        {
            get
            {
                return Record.profile;
            }
            set
            {
                Record.profile = value;
            }
        }
        public byte[] DBContactSocial
        {
            get
            {
                return Record.social;
            }
            set
            {
                Record.social = value;
            }
        }
        public byte[] DBContactChatRoom
        {
            get
            {
                return Record.chatroom;
            }
            set
            {
                Record.chatroom = value;
            }
        }
        public byte[] DBContactBrand
        {
            get
            {
                return Record.brand;
            }
            set
            {
                Record.brand = value;
            }
        }
        /// <summary>
        /// Hides the base IsDeleted with new, so code holding this concrete type always sees false,
        /// while calls made through a base DataItem reference still reach the base member.
        /// </summary>
        public new bool IsDeleted
        {
            get { return false; }
        }
    }
    /// <summary>
    /// One contact row. Its byte-array fields are passed through unchanged by the DB properties of
    /// the contact item.
    /// </summary>
    public class BaseWeChatContactRecord : DataRecord
    {
        public int id;
        public int leveltype;
        public string username;
        public string wechatid;
        public string name;
        public string alias;
        public string description;
        public WechatContactType type;
        public string[] wechatheadimages;
        public int flag;
        public int imgstatus;
        public string encodename;
        public byte[] localcontact;
        public byte[] othercontact;
        public byte[] remarkcontact;
        public byte[] byheadimage;
        public byte[] profile;
        public byte[] social;
        public byte[] chatroom;
        public byte[] brand;
        public BaseWeChatContactRecord() { }
    }
    /// <summary>
    /// Wraps a BaseWeChatChatRecord as an IWeChatThread. Id is stored on the wrapper itself, not in
    /// the record. Time and ChatTime both expose modifytime, and ChatName and ChatImage read
    /// through the record's chatidInfo contact.
    /// </summary>
    public class BaseWeChatMessageThreadItem<T> : DataItem<T>, IWeChatThread where T : BaseWeChatChatRecord, new()
    {
        private IWeChatMsgItemList items;
        public BaseWeChatMessageThreadItem() : base()
        { }
        public BaseWeChatMessageThreadItem(T record)
            : base(record)
        {
        }
        public int Id { get; set; }
        /// <summary>
        /// Counts the record's msglist, so msglist must be assigned before this is read.
        /// </summary>
        public int MessageCount
        {
            get
            {
                return this.Record.msglist.Count;
            }
        }
        public int UnReadCount
        {
            get { return Record.unreadcount; }
        }
        public DateTime Time
        {
            get { return Record.modifytime; }
        }
        public IWeChatMsgItemList WeChatMsgItems
        {
            get { return items; }
        }
        public string ChatId
        {
            get
            {
                return Record.chatid;
            }
            set
            {
                Record.chatid = value;
            }
        }
        public DateTime ChatTime
        {
            get
            {
                return Record.modifytime;
            }
            set
            {
                Record.modifytime = value;
            }
        }
        public string StrRes
        {
            get
            {
                return Record.strres;
            }
            set
            {
                Record.strres = value;
            }
        }
        public byte[] ByteRes
        {
            get
            {
                return Record.byres;
            }
            set
            {
                Record.byres = value;
            }
        }
        public string ChatName
        {
            get
            {
                return Record.chatidInfo.Alias;
            }
        }
        public string[] ChatImage
        {
            get
            {
                return Record.chatidInfo.ContactHeadImage;
            }
        }
        public WeChatThreadType ThreadType
        {
            get
            {
                return Record.chattype;
            }
        }
        /// <summary>
        /// Works as in the contact item: it hides the base member and reports false through this
        /// type.
        /// </summary>
        public new bool IsDeleted
        {
            get { return false; }
        }
    }

    /// <summary>
    /// One chat thread. msglist holds its messages, and chatidInfo is the contact whose Alias and
    /// head images the thread item shows as its name and image.
    /// </summary>
    public class BaseWeChatChatRecord : DataRecord
    {
        public string chatid;
        public DateTime modifytime;
        public int unreadcount;
        public string strres;
        public byte[] byres;
        public WeChatThreadType chattype;
        public List<BaseWeChatMsgRecord> msglist;
        public BaseWeChatContactItem<BaseWeChatContactRecord> chatidInfo;
        public BaseWeChatChatRecord() { }
    }
    /// <summary>
    /// One message row. Its attachmentRecord, when present, carries the file paths built by From.
    /// </summary>
    public class BaseWeChatMsgRecord : DataRecord
    {
        public string chatid;
        public int tableid;
        public int localid;
        public long serverid;
        public DateTime modifytime;
        public string msg;
        public int status;
        public int imgstatus;
        /// <summary>
        /// 1：接收方，0：发送方
        /// </summary>
        public int type;
        /// <summary>
        /// 3：发送方， 4：接收方
        /// </summary>
        public int des;
        public string sender;
        public string sendername;
        public WeChatAttachmentType msgType;
        public string[] sendheadimages;
        public BaseWeChatAttachmentRecord attachmentRecord;
        public BaseWeChatMsgRecord() { }
    }
}
