using System;
using System.IO;
using System.Reflection;
using System.Text;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// One chat account's backup: account details plus its threads and contacts.
    /// </summary>
    internal class WeChatContent
    {
        [Obfuscation]
        public string Account;

        [Obfuscation]
        public string PhoneNumber;

        [Obfuscation]
        public string AccountName;

        [Obfuscation]
        public WeChatThreadRecord[] Threads;

        [Obfuscation]
        public WeChatContactRecord[] Contacts;
    }

    internal class WeChatThreadRecord : DataRecord
    {
        [Obfuscation]
        public string Chatid;

        [Obfuscation]
        public string ChatName;

        [Obfuscation]
        public DateTime ModifyTime;

        [Obfuscation]
        public int UnreadCount;

        [Obfuscation]
        public string StrRes;

        [Obfuscation]
        public byte[] ByRes;

        [Obfuscation]
        public string[] ChatImage;

        /// <summary>
        /// Each message also carries Chatid, which matches this thread's Chatid.
        /// </summary>
        [Obfuscation]
        public WeChatMsgRecord[] Items;

        [Obfuscation]
        public WeChatThreadType ChatType;
    }

    internal class WeChatMsgRecord : DataRecord
    {
        [Obfuscation]
        public string Chatid;

        /// <summary>
        /// Tableid, Localid and Serverid come straight from the device; Localid is used to build
        /// attachment file names.
        /// </summary>
        [Obfuscation]
        public int Tableid;

        [Obfuscation]
        public int Localid;

        [Obfuscation]
        public long Serverid;

        [Obfuscation]
        public DateTime Modifytime;

        [Obfuscation]
        public string MsgText;

        [Obfuscation]
        public int Status;

        [Obfuscation]
        public int Imgstatus;

        /// <summary>
        /// Type and Des are kept as raw integers; MsgType is the typed value that decides how
        /// attachments are located.
        /// </summary>
        [Obfuscation]
        public int Type;

        [Obfuscation]
        public int Des;

        [Obfuscation]
        public string Sender;

        [Obfuscation]
        public string SenderName;

        [Obfuscation]
        public WeChatAttachmentType MsgType;

        [Obfuscation]
        public string[] SendheadImages;

        [Obfuscation]
        public WeChatAttachmentRecord[] Attachments;
    }

    internal class WeChatAttachmentRecord : FileMediaRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public string DevfilePath;

        [Obfuscation]
        public string DevthumbPath;

        [Obfuscation]
        public string LocalPath;

        [Obfuscation]
        public string LocalThumb;

        /// <summary>
        /// Builds the device paths as Documents/accdir/folder/MD5(chatid)/name. For example,
        /// Picture with localid 42 gives the file 42.pic and the thumbnail 42.pic_thum under the
        /// Img folder.
        /// </summary>
        public void GetAttachmentInfo(
            string accdir, string chatid, int localid,
            WeChatAttachmentType msgtype, string extension)
        {
            string file = string.Empty;
            string thumb = string.Empty;
            // The per-chat folder name is the MD5 hash of the chat id in UTF-8; the false flag is
            // passed to HashHelper unchanged.
            string cid   = HashHelper.ComputeMD5(chatid, Encoding.UTF8, false);

            switch (msgtype)
            {
                case WeChatAttachmentType.Picture:
                    FileName = localid + ".pic";
                    file     = localid + ".pic_thum";
                    thumb    = "Img";
                    break;

                case WeChatAttachmentType.Video:
                    FileName = localid + ".mp4";
                    file     = localid + ".video_thum";
                    thumb    = "Video";
                    break;

                case WeChatAttachmentType.Default:
                    // The extension passed in has its dot removed, so one is added back here. An
                    // empty extension leaves a trailing dot, as in "42.".
                    FileName = localid + "." + extension;
                    file     = localid + ".pic_thum";
                    thumb    = "OpenData";
                    break;

                // For any other type FileName is left as it was, so DevfilePath can still come
                // from a name set by From. A thumbnail path is built only when LocalThumb is set.
                default:
                    if (!string.IsNullOrEmpty(LocalThumb))
                    {
                        file  = localid + ".pic_thum";
                        thumb = "OpenData";
                    }
                    break;
            }

            // DevfilePath and DevthumbPath stay unchanged when there is no name, so an earlier
            // value is kept rather than cleared.
            if (!string.IsNullOrEmpty(FileName))
            {
                DevfilePath = UnixPath.Combine("Documents", accdir, thumb, cid, FileName);
            }

            if (!string.IsNullOrEmpty(file))
            {
                DevthumbPath = UnixPath.Combine("Documents", accdir, thumb, cid, file);
            }
        }

        /// <summary>
        /// Fills in the local fields first, because GetAttachmentInfo uses the FileName, Extension
        /// and LocalThumb set here.
        /// </summary>
        public void From(string accdir, string chatid, int localid,
            WeChatAttachmentType msgtype, string filepath, string thumbpath)
        {
            if (!string.IsNullOrEmpty(filepath))
            {
                FileName  = UnixPath.GetFileName(filepath);
                // Invalid file-name characters become spaces, so LocalPath may differ from
                // filepath, and the existence check below uses the cleaned path.
                LocalPath = UnixPath.ReplaceFileNameInvalidChars(filepath, ' ');
                Extension = UnixPath.GetExtension(LocalPath).TrimStart('.');
                // A missing file leaves Size unchanged instead of raising an error.
                if (File.Exists(LocalPath))
                {
                    FileInfo fileinfo = new FileInfo(LocalPath);
                    Size = fileinfo.Length;
                }
            }

            if (!string.IsNullOrEmpty(thumbpath))
            {
                LocalThumb = UnixPath.ReplaceFileNameInvalidChars(thumbpath, ' ');
            }

            // Extension may be from an earlier call, or empty, when filepath is empty.
            GetAttachmentInfo(accdir, chatid, localid, msgtype, Extension);
        }
    }

    internal class WeChatContactRecord : DataRecord
    {
        [Obfuscation]
        public int Id;

        [Obfuscation]
        public int LevelType;

        [Obfuscation]
        public string UserName;

        [Obfuscation]
        public string WeChatid;

        [Obfuscation]
        public string Name;

        [Obfuscation]
        public string Alias;

        [Obfuscation]
        public string Description;

        [Obfuscation]
        public WechatContactType Type;

        [Obfuscation]
        public string[] WeChaTheadImages;

        [Obfuscation]
        public int Flag;

        [Obfuscation]
        public int ImgStatus;

        [Obfuscation]
        public string EncodeName;

        /// <summary>
        /// These blobs are stored without being interpreted and are written as base64.
        /// </summary>
        [Obfuscation]
        public byte[] LocalContact;

        [Obfuscation]
        public byte[] OtherContact;

        [Obfuscation]
        public byte[] RemarkContact;

        [Obfuscation]
        public byte[] ByHeadImage;

        [Obfuscation]
        public byte[] Profile;

        [Obfuscation]
        public byte[] Social;

        [Obfuscation]
        public byte[] ChatRoom;

        [Obfuscation]
        public byte[] Brand;
    }
}
