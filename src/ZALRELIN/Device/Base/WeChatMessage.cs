/*
 * Exports chat sessions and their messages from two SQLite files and writes sessions back into
 * them. The session file's SessionAbstract table lists conversations. The message file has one
 * table per conversation, named "Chat_" plus the MD5 of its user name, which each per-chat method
 * rebuilds. GetItems skips the names weixin and newsapp and any name starting gh_, then attaches
 * each chat's contact and messages; MsgInfo splits off group sender prefixes and classifies each
 * message. UpdateItem creates missing session rows and tables and appends messages, and ClearAll
 * empties both files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base {
    public class WeChatMessage : IWeChatMessage 
    {
        #region 字段
        /// <summary>
        /// {0} is filled with the Chat_ table name through string.Format, because SQLite cannot
        /// bind a table name as a parameter; MesLocalID autoincrements, so inserts leave it out.
        /// </summary>
        private const string CreateChatMsgTable = "CREATE TABLE {0}(TableVer INTEGER DEFAULT 1,MesLocalID INTEGER PRIMARY KEY AUTOINCREMENT,MesSvrID INTEGER DEFAULT 0,CreateTime INTEGER DEFAULT 0,Message TEXT,Status INTEGER DEFAULT 0,ImgStatus INTEGER DEFAULT 0,Type INTEGER,Des INTEGER)";
        /// <summary>
        /// The placeholders match the parameters UpdateItem binds; MesLocalID is omitted so SQLite
        /// assigns it.
        /// </summary>
        private const string InsertChatMsg = "insert into {0}(TableVer, MesSvrID, CreateTime, Message, Status, ImgStatus, Type, Des)  values(@tablever, @svrid, @createtime, @msg, @status, @imgstatus, @type, @des)";

        private string msgPath = null;
        private string chatPath = null;
        private SqliteHelper msghelper = null;
        private SqliteHelper chathelper = null;
        private string wechatAccountDir = null;
        private string wechatbackupPath;
        /// <summary>
        /// Resolves chat and sender user names to contact records; this object creates it in the
        /// constructor and disposes it in Dispose.
        /// </summary>
        private WeChatContacts chatContact;
        #endregion

        #region WeChatDBContext构造函数
        public WeChatMessage(string dbmsgpath, string chatdbpath, string contactpath, string wechataccdir, bool needCheckCreateDB)
        {
            msgPath = dbmsgpath;
            chatPath = chatdbpath;
            wechatAccountDir = wechataccdir;
            wechatbackupPath = Path.GetDirectoryName(dbmsgpath);
            msghelper = new SqliteHelper(msgPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
            chathelper = new SqliteHelper(chatPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
            chatContact = new WeChatContacts(contactpath, needCheckCreateDB);
        }
        public void Dispose()
        {
            msghelper.Dispose();
            chathelper.Dispose();
            chatContact.Dispose();
        }
        #endregion
        public bool Exists
        {
            get { return File.Exists(msgPath) && File.Exists(chatPath); }
        }
        public void Commit() { }
        #region 导出微信聊天记录
        public int GetMaxLocalId(string chatid)
        {
            string md5hash = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatid, Encoding.UTF8, false));
            string selectCountSql = "select MAX(MesLocalID) from " + md5hash;
            return msghelper.ExecuteIntScalar(selectCountSql);
        }
        /// <summary>
        /// 获取微信所有聊天消息数
        /// </summary>
        /// <returns></returns>
        public int GetWeChatMsgTotalCount()
        {
            int count = 0;
            // The escape clause makes the underscore in 'gh\_%' literal; without it _ matches any
            // character, so a name like "ghx1" would also be dropped. SQLite LIKE ignores ASCII
            // case, so "GH_1" is excluded too.
            string selectChatIdAllList = "select UsrName from SessionAbstract  where UsrName != 'weixin' and UsrName != 'newsapp' and UsrName not like 'gh\\_%' escape '\\'";
            List<string> chatlists = chathelper.ExecuteList<string>(selectChatIdAllList);
            foreach (string chatid in chatlists)
            {
                count += GetWeChatChatMsgCount(chatid);
            }
            return count;
        }
        /// <summary>
        /// 获取微信聊天列表数
        /// </summary>
        /// <returns></returns>
        public int GetWeChatChatCount()
        {
            string selectChatIdAllList = "select count(*) from SessionAbstract  where UsrName != 'weixin'and UsrName != 'newsapp' and UsrName not like 'gh\\_%' escape '\\'";
            return chathelper.ExecuteIntScalar(selectChatIdAllList);
        }
        /// <summary>
        /// 获取微信聊天会话消息数
        /// </summary>
        /// <param name="wechatid"></param>
        /// <returns></returns>
        public int GetWeChatChatMsgCount(string wechatid)
        {
            // "weixin" is matched ignoring case but the gh_ prefix is case-sensitive, unlike the
            // SQL filter; those names return 0 without a query. "newsapp" is not excluded here, so
            // a direct call for it queries its table.
            if (!wechatid.Equals("weixin", StringComparison.InvariantCultureIgnoreCase) && !wechatid.StartsWith("gh_"))
            {
                string md5hash = string.Format("Chat_{0}", HashHelper.ComputeMD5(wechatid, Encoding.UTF8, false));
                string countSql = "select count(*) from " + md5hash;
                return msghelper.ExecuteIntScalar(countSql);
            }
            return 0;
        }
        /// <summary>
        /// 获取聊天会话消息记录
        /// </summary>
        /// <param name="chatusrname"></param>
        /// <returns></returns>
        private List<BaseWeChatMsgRecord> GetWeChatMsgItems(string chatusrname)
        {
            string md5hash = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatusrname, Encoding.UTF8, false));
            string selectMsgs = "select TableVer as tableid, MesLocalID as localid, MesSvrID as serverid, CreateTime as createtime, Message as msg, Status as status, ImgStatus as imgstatus, Type as type, Des as des  from " + md5hash;
            List<MsgInfo> msglist = msghelper.ExecuteDataList<MsgInfo>(selectMsgs);
            List<BaseWeChatMsgRecord> msgRecords = new List<BaseWeChatMsgRecord>();
            foreach (MsgInfo info in msglist)
            {
                BaseWeChatMsgRecord record = new BaseWeChatMsgRecord();
                info.Fill(record,chatusrname);
                // sender stays empty for rows whose des is 0 and for group rows with no usable
                // prefix, so those messages get no sender name or head images.
                if (!string.IsNullOrEmpty(record.sender))
                {
                    // One contact query runs per message with a sender, so long chats issue many
                    // lookups against the contact file.
                    BaseWeChatContactItem<BaseWeChatContactRecord> sendercontact = chatContact.GetContactInfo(record.sender);
                    record.sendername = sendercontact.Alias;
                    record.sendheadimages = sendercontact.ContactHeadImage;
                }                
                //附件信息记录
                if (record.msgType != WeChatAttachmentType.Unknown ||
                    record.msgType != WeChatAttachmentType.Text ||
                    record.msgType != WeChatAttachmentType.Notice ||
                    record.msgType != WeChatAttachmentType.Zuobiao ||
                    record.msgType != WeChatAttachmentType.Position ||
                    record.msgType != WeChatAttachmentType.RedPocket)
                {
                    string attfileext = string.Empty;
                    if (record.msgType == WeChatAttachmentType.File)
                    {
                        string[] fileSplits = new string[] { "<fileext>", "</fileext>" };
                        // Splitting on both tags with RemoveEmptyEntries puts the extension at
                        // index 1: for "<m><fileext>pdf</fileext></m>" the parts are "<m>", "pdf"
                        // and "</m>". Fewer than three parts leaves the extension empty.
                        string[] fileDatas = record.msg.Split(fileSplits, StringSplitOptions.RemoveEmptyEntries);
                        if (fileDatas != null && fileDatas.Length > 2)
                        {
                            attfileext = fileDatas[1];
                        }
                    }
                    //处理附件信息
                    BaseWeChatAttachmentRecord attachment = new BaseWeChatAttachmentRecord();
                    // The lookup receives the account folder, the chat's user name, the row's
                    // local id, the message type and the file extension found above.
                    attachment.GetAttachmentInfo(wechatAccountDir, chatusrname, info.localid, record.msgType, attfileext);
                    record.attachmentRecord = attachment;
                }
                msgRecords.Add(record);
            }
            return msgRecords;
        }
        /// <summary>
        /// 导出消息
        /// </summary>
        /// <returns></returns>
        public IList<BaseWeChatChatRecord> GetItems()
        {
            // Builds one chat record per kept session, each with its contact and its full message
            // list, all held in memory.
            List<BaseWeChatChatRecord> records = new List<BaseWeChatChatRecord>();
            //读取所有的聊天会话
            string msgAllSql = "select UsrName as username, CreateTime as lmodifytime, unreadcount, ConStrRes1 as strres, ConStrRes2 as byres from SessionAbstract";
            List<ChatInfo> infos = chathelper.ExecuteDataList<ChatInfo>(msgAllSql);
            foreach (ChatInfo info in infos)
            {
                // Skips weixin and newsapp ignoring case, and names starting with gh_ as written;
                // a row with a null UsrName would throw here.
                if (!info.username.Equals("weixin", StringComparison.InvariantCultureIgnoreCase) && !info.username.Equals("newsapp", StringComparison.InvariantCultureIgnoreCase) && !info.username.StartsWith("gh_"))
                {
                    BaseWeChatChatRecord record = new BaseWeChatChatRecord();
                    info.Fill(record);
                    record.chatidInfo = chatContact.GetContactInfo(record.chatid);
                    record.msglist = GetWeChatMsgItems(record.chatid);
                    records.Add(record);
                }
            }
            return records;
        }
        /// <summary>
        /// 获取附件信息
        /// </summary>
        /// <returns></returns>
        public IList<BaseWeChatAttachmentRecord> GetAttachments()
        {
            List<BaseWeChatAttachmentRecord> attachments = new List<BaseWeChatAttachmentRecord>();
            // Runs the whole export, including every contact lookup, just to collect attachments;
            // a record is kept when it has a device file path or a thumbnail path.
            IList<BaseWeChatChatRecord> chatinfos = GetItems();
            foreach (BaseWeChatChatRecord chat in chatinfos)
            {
                foreach (BaseWeChatMsgRecord msg in chat.msglist)
                {
                    if (msg.attachmentRecord != null)
                    {
                        if (!string.IsNullOrEmpty(msg.attachmentRecord.devfilepath) || !string.IsNullOrEmpty(msg.attachmentRecord.devthumbpath))
                        {
                            attachments.Add(msg.attachmentRecord);
                        }
                    }
                }
            }
            return attachments;
        }
        #endregion
        #region 更新数据库
        /// <summary>
        /// Returns 1 when the chat's table exists or was just created, else 0; this is not the
        /// number of messages written. For a new chat with three messages, the session row is
        /// inserted, the table created, count becomes 1, three rows are inserted and 1 is returned.
        /// A null item or one with no messages returns 0 without touching either file.
        /// </summary>
        public int UpdateItem(BaseWeChatMessageThreadItem<BaseWeChatChatRecord> item)
        {
            int count = 0;
            if (item != null && item.MessageCount > 0)
            {
                string md5hash = string.Format("Chat_{0}", HashHelper.ComputeMD5(item.Record.chatid, Encoding.UTF8, false));
                string selectCountSql = "select count(*) from sqlite_master where type = 'table' and name = @tablename";//count(*)是聚合查询，查询总数
                int tablecount = msghelper.ExecuteIntScalar(selectCountSql, new SQLiteParameter("@tablename", md5hash));
                // The session row is inserted only together with a new table. For an existing
                // table the messages are appended with no duplicate check, so repeating a call
                // writes them again.
                if (tablecount <= 0)
                {
                    //插入chats一行聊天
                    string insertChatSql = "insert into SessionAbstract(UsrName,CreateTime, unreadcount, ConIntRes1, ConIntRes2, ConStrRes1, ConStrRes2) values(@usrname, @createtime, @unreadcount, 0, 0, @strres, @byres)";
                    // The modify time is stored as the long from ToEpoch1970, and ConIntRes1 and
                    // ConIntRes2 are fixed to 0 in the SQL.
                    chathelper.ExecuteNonQuery(insertChatSql,
                        new SQLiteParameter("@usrname", item.Record.chatid),
                        new SQLiteParameter("@createtime", (long)item.Record.modifytime.ToEpoch1970()),
                        new SQLiteParameter("@unreadcount", item.Record.unreadcount),
                        new SQLiteParameter("@strres", item.Record.strres),
                        new SQLiteParameter("@byres", item.Record.byres));
                    //插入聊天记录信息
                    string tablesql = string.Format(CreateChatMsgTable, md5hash);
                    // Whether the table exists after the CREATE TABLE statement decides whether
                    // the inserts run. A zero result takes the error branch below.
                    msghelper.ExecuteNonQuery(tablesql);
                    count = msghelper.ExecuteIntScalar(selectCountSql, new SQLiteParameter("@tablename", md5hash));
                }
                else {
                    count = tablecount;
                }
                if (count > 0)
                {
                    string insertMsgSql = string.Format(InsertChatMsg, md5hash);
                    foreach (BaseWeChatMsgRecord record in item.Record.msglist)
                    {
                        string msg = record.msg;
                        // For incoming group messages, the "sender:" prefix that MsgInfo.Fill
                        // stripped is put back: sender "u1" with text "hi" is stored as "u1:hi".
                        // This test uses Contains on item.ChatId, while Fill uses EndsWith.
                        if (record.des != 0 && item.ChatId.Contains("@chatroom"))
                        {
                            msg = record.sender + ":" + record.msg;
                        }
                        SQLiteParameter[] paras = new SQLiteParameter[] {
                            new SQLiteParameter("@tablever", record.tableid),
                            new SQLiteParameter("@svrid", record.serverid),
                            new SQLiteParameter("@createtime", (long)record.modifytime.ToEpoch1970()),
                            new SQLiteParameter("@msg", msg),
                            new SQLiteParameter("@status", record.status),
                            new SQLiteParameter("@imgstatus", record.imgstatus),
                            new SQLiteParameter("@type", record.type),
                            new SQLiteParameter("@des", record.des)
                        };
                        // Each message is a separate statement; BeginUpdate and EndUpdate do
                        // nothing here, so nothing groups them.
                        msghelper.ExecuteNonQuery(insertMsgSql, paras);
                    }
                }
                else
                {
                    // Reached when the table is still missing after CREATE TABLE; no messages are
                    // written and 0 is returned.
                    Loger.WriteLine("Create chat table failed: " + item.Record.chatid, LogLevel.Error);
                }
            }
            return count;
        }
        /// <summary>
        /// Deletes every session row without a filter, then drops each table whose name matches
        /// LIKE 'Chat%'. That match ignores ASCII case and takes any name starting that way. Always
        /// returns 0.
        /// </summary>
        public int ClearAll()
        {
            string deleteSql = "delete from SessionAbstract";
            chathelper.ExecuteNonQuery(deleteSql);
            //删除所有微信聊天记录数据
            string selectSql = "select name from sqlite_master where type = 'table' and name like 'Chat%'";
            List<string> tablelst = msghelper.ExecuteList<string>(selectSql);
            foreach (string tablename in tablelst)
            {
                msghelper.ExecuteNonQuery("drop table " + tablename);
            }
            return 0;
        }
        /// <summary>
        /// A no-op, so callers may bracket UpdateItem with BeginUpdate and EndUpdate here even
        /// though the contact store throws for the same calls.
        /// </summary>
        public void BeginUpdate()
        {
        }
        public void EndUpdate()
        {
        }
        #endregion
    }
    #region wechat信息解析处理
    //Chat表
    internal class ChatInfo {
        [Obfuscation]
        public string username;
        [Obfuscation]
        public long lmodifytime;
        [Obfuscation]
        public int unreadcount;
        [Obfuscation]
        public string strres;
        [Obfuscation]
        public byte[] byres;

        /// <summary>
        /// Copies the session row into the chat record, keeping strres and byres as read so
        /// UpdateItem can write them back.
        /// </summary>
        public void Fill(BaseWeChatChatRecord record) {
            record.chatid = this.username;
            record.strres = strres;
            record.byres = byres;
            record.unreadcount = unreadcount;            
            record.modifytime = DateTimeUtils.DateTimeFrom1970(lmodifytime);
        }
    }
    //获取message消息记录
    internal class MsgInfo {
        [Obfuscation]
        public int tableid;
        [Obfuscation]
        public int localid;
        [Obfuscation]
        public long serverid;
        /// <summary>
        /// Epoch value from CreateTime; Fill converts it with DateTimeFrom1970 and UpdateItem
        /// converts back with ToEpoch1970.
        /// </summary>
        [Obfuscation]
        public long createtime;
        [Obfuscation]
        public string msg;
        [Obfuscation]
        public int status;
        [Obfuscation]
        public int type;
        [Obfuscation]
        public int des;

        public void Fill(BaseWeChatMsgRecord record, string chatid) {
            bool ischatggroup = chatid.EndsWith("@chatroom");
            record.tableid = this.tableid;
            record.localid = this.localid;
            record.des = this.des;
            record.msg = this.msg;
            record.serverid = this.serverid;
            record.type = this.type;
            record.status = this.status;
            record.chatid = chatid;
            record.modifytime = DateTimeUtils.DateTimeFrom1970(createtime);
            if (ischatggroup && des != 0)
            {
                // IndexOf finds the first colon, so the sender part never contains one and any
                // later colons stay in the text; a null msg throws here.
                int senderindex = this.msg.IndexOf(":");
                if (senderindex > 0)
                {
                    record.sender = this.msg.Substring(0, senderindex);
                    int msglen = this.msg.Length - (senderindex + 1);
                    record.msg = this.msg.Substring(senderindex + 1, msglen);
                }
            }
            else if(des != 0){
                record.sender = chatid;
            }
            // Classification reads the field msg, not the stripped record.msg, so it sees the
            // sender prefix too.
            record.msgType = GetMsgType(type, msg);
        }

        /// <summary>
        /// Listed type codes map straight to a kind. Code 49 and any unlisted code fall back to
        /// scanning the text, and code 50 picks voice or video from the invitetype marker.
        /// </summary>
        private WeChatAttachmentType GetMsgType(int type, string msg)
        {
            WeChatAttachmentType msgtype = WeChatAttachmentType.Text;
            switch (type)
            {
                case 1://文本
                    msgtype = WeChatAttachmentType.Text;
                    break;
                case 3://图片
                    msgtype = WeChatAttachmentType.Image;
                    break;
                case 42://名片
                    msgtype = WeChatAttachmentType.Card;
                    break;
                case 43:
                    msgtype = WeChatAttachmentType.Video;
                    break;
                case 47://表情
                    msgtype = WeChatAttachmentType.EmotionPackage;
                    break;
                case 48://地理位置
                    msgtype = WeChatAttachmentType.Position;
                    break;
                case 49:
                    msgtype = GetMsgTypeByText(msg);
                    break;
                case 50:
                    if (msg.Contains("<invitetype>0</invitetype>"))
                    {
                        msgtype = WeChatAttachmentType.AVVoice;
                    }
                    else
                    {
                        msgtype = WeChatAttachmentType.AVVideo;
                    }
                    break;
                case 10000:
                    msgtype = WeChatAttachmentType.Notice;
                    break;
                default:
                    msgtype = GetMsgTypeByText(msg);
                    break;
            }
            return msgtype;
        }
        /// <summary>
        /// Markers are tested in a fixed order and the first hit wins, so a text holding both
        /// "&lt;type&gt;6&lt;/type&gt;" and "&lt;type&gt;5&lt;/type&gt;" is a File. No marker gives
        /// Unknown, and a null msg throws.
        /// </summary>
        private WeChatAttachmentType GetMsgTypeByText(string msg)
        {
            WeChatAttachmentType msgtype = WeChatAttachmentType.Unknown;
            if (msg.Contains("<type>17</type>"))
            {
                msgtype = WeChatAttachmentType.Zuobiao;
            }
            else if (msg.Contains("<type>6</type>"))
            {
                msgtype = WeChatAttachmentType.File;
            }
            else if (msg.Contains("<type>5</type>"))
            {
                msgtype = WeChatAttachmentType.Link;
            }
            else if (msg.Contains("<type>4</type>"))
            {
                msgtype = WeChatAttachmentType.Music;
            }
            else if (msg.Contains("<type>2000</type>"))
            {
                msgtype = WeChatAttachmentType.Turnmoney;
            }
            else if (msg.Contains("<type><![CDATA[2001]]></type>"))
            {
                msgtype = WeChatAttachmentType.RedPocket;
            }
            return msgtype;
        }
    }
    #endregion
}
