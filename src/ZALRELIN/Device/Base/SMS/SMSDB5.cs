/*
 * Reads and writes a SQLite message database that holds SMS tables (msg_group, group_member,
 * message, msg_pieces) next to Madrid tables (madrid_chat, madrid_attachment), and converts rows
 * to and from the IOS thread, message and attachment records. The static constructor registers the
 * read SQL function first, and that function is called by the schema's triggers. When an instance
 * opens, the file gets a new schema if it is missing, empty or reported corrupt. Reads go through
 * the DB* row classes, whose Fill methods convert epochs, flag values and '|'-joined address
 * lists; GetThreads then merges SMS and Madrid threads that share a one-number key. Writes go
 * through the *Table row images, built from model items inside UpdateThread, UpdateMsg and
 * UpdateAttachment, which switch on the item state. Those writes rely on ids assigned at insert
 * time: a thread's id reaches its messages, and a message's id reaches its attachments.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Xml.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS;
using System.Reflection;

namespace ZALRELIN.Device.Base.SMS
{
    /// <summary>
    /// Implements ISMSDB over one database file. Every statement runs through the single
    /// SqliteHelper created in the constructor, and each id produced by an insert is read back from
    /// that same helper through GetLastInsertRowId.
    /// </summary>
    internal sealed class SMSDB5 : ISMSDB, IDisposable
    {
        #region Comparsion Sqls
        /// <summary>
        /// A Madrid thread is removed by deleting its madrid_chat row alone; this statement touches
        /// no message rows.
        /// </summary>
        private static readonly string[] DeleteMadridThreadSqls = new string[] { "delete from madrid_chat where ROWID=@id" };
        private static readonly string[] DeleteSMSThreadSqls = new string[] { "delete from msg_group where ROWID=@id", "delete from group_member where group_id=@id" };

        /// <summary>
        /// In a database built from create5DBSqls, deleting a message row fires delete_message,
        /// delete_newest_message and delete_pieces. The unread count, the newest-message pointer
        /// and the message's msg_pieces rows are therefore updated with no further statements.
        /// </summary>
        private static readonly string[] DeleteSMSSqls = new string[] { "delete from message where ROWID=@id" };

        /// <summary>
        /// Both attachment deletes match on ROWID only; DeleteAttachment picks one of them by the
        /// owning message's type.
        /// </summary>
        private static readonly string[] DeleteMadridAttachmentSql = new string[] { "delete from madrid_attachment where ROWID=@id" };
        private static readonly string[] DeleteSMSAttachmentSql = new string[] { "delete from msg_pieces where ROWID=@id" };

        /// <summary>
        /// Counts every message row, SMS and Madrid alike.
        /// </summary>
        private const string SmsCountQuerySql = "select count(*) from message";

        /// <summary>
        /// Produces one row per thread as a union of SMS groups (is_madrid 0) and Madrid chats
        /// (is_madrid 1). An SMS row uses the group_member addresses joined with '|' as both
        /// room_name and number. A Madrid row uses room_name, or chat_identifier when that is null,
        /// which is the same key its messages are grouped by. Each stats subquery has a single
        /// max(), so SQLite takes text, subject and date from the message with the highest ROWID.
        /// Madrid unread messages are those with madrid_flags 4097, the MadridFlags.Unread value.
        /// The two halves store dates in different epochs, so GetThreads sorts again after
        /// converting them.
        /// </summary>
        private const string SMSThreadsQuerySql = "select chat.ROWID as id, handle.address as room_name, null as properties, null as participants, null as service_name, null as account_id, null as account_login, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, handle.address as number, handle.country as country, 0 as is_madrid from msg_group as chat left outer join (select group_id, group_concat(address, '|') as address, group_concat(country, '|') as country from group_member group by group_id) as handle on chat.ROWID=handle.group_id left outer join (select msg.group_id as chat_id, count(msg.ROWID) as msgcount, count(case when msg.read = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg where msg.is_madrid=0 group by msg.group_id) as chat_msg_stat on chat.ROWID=chat_msg_stat.chat_id union select chat.ROWID as id, ifnull(chat.room_name, chat.chat_identifier) as room_name, chat.properties as properties, chat.participants as participants, chat.service_name, chat.account_id as account_id, chat.account_login as account_login, chat_msg_stat.msgcount as msgcount, chat_msg_stat.unread_count as unread_count,chat_msg_stat.lastmsgid as lastmsgid, chat_msg_stat.text as text, chat_msg_stat.subject as subject, chat_msg_stat.date as date, null as number, null as country, 1 is_madrid from madrid_chat as chat left outer join (select ifnull(msg.madrid_roomname,msg.madrid_handle) as chat_id, count(msg.ROWID) as msgcount, count(case when (msg.is_madrid != 0 and msg.madrid_flags = 4097) or (msg.is_madrid == 0 and msg.flags = 0) then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.subject as subject, msg.date as date from message as msg where msg.is_madrid=1 group by ifnull(msg.madrid_roomname, msg.madrid_handle)) as chat_msg_stat on ifnull(chat.room_name,chat.chat_identifier)=chat_msg_stat.chat_id order by date desc, id desc";

        // 获取所有的SMS内容
        private const string SMSItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, message.flags, message.is_madrid from message left outer join (select group_id, group_concat(address, '|') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";

        /// <summary>
        /// Returns the same columns as SMSItemsQuerySql, limited to SMS rows of one msg_group.
        /// Neither query selects date_read or date_delivered, so those DBSmsRecord fields stay 0
        /// before conversion.
        /// </summary>
        private const string SMSThreadItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,message.address as number, message.read as is_read, message.flags, message.is_madrid from message left outer join (select group_id, group_concat(address, '|') as address from group_member group by group_id) as handle on message.group_id=handle.group_id  where message.is_madrid=0 and message.group_id=@chat_id";

        // 获取Madrid的SMS内容
        private const string SMSMadridItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date, message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message ";

        // 根据ID读取短信
        private const string SMSMadridThreadItemsQuerySql = "select message.ROWID as id, message.subject, message.text, message.date, message.madrid_date_read as date_read, message.madrid_date_delivered as date_delivered, message.madrid_attributedBody as attributedBody,message.madrid_attachmentInfo as attachmentInfo, message.madrid_account as account,message.madrid_service as service,message.madrid_error as error,ifnull(message.madrid_handle, message.madrid_account) as number, message.read as is_read, message.madrid_flags as flags, message.is_madrid, case when madrid_handle is null then 1 else 0 end as is_from_me from message  where message.is_madrid=1 and ifnull(message.madrid_roomname,message.madrid_handle)=@chat_id";

        // 获取所有的Attachment信息
        private const string SMSAttachmentQuerySql = "select attachment.ROWID as id, attachment.attachment_guid as guid, attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment";

        private const string SMSMessageAttachmentQuerySql = "select attachment.ROWID as id, attachment.attachment_guid as guid, attachment.filename, attachment.mime_type, attachment.created_date, attachment.start_date, attachment.transfer_state from madrid_attachment as attachment where attachment.attachment_guid=@msg_id";

        // 获取MMS的Attachment信息
        private const string SMSMMSAttachmentQuerySql = "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

        /// <summary>
        /// Matches both group and address exactly; UpdateThread uses it to check whether a member
        /// row already exists before inserting one.
        /// </summary>
        private const string SMSGroupMemberQuerySql = "select * from group_member where group_id=@group_id and address=@address";
        #endregion

        /// <summary>
        /// The iOS version given to the constructor. It reaches GenerateAttachmentAttributedBody
        /// through MessageTable when a Madrid message with attachments is written.
        /// </summary>
        private System.Version dbVersion;
        /// <summary>
        /// Path of the database file. CheckCreateDB may delete and recreate it, and Exists only
        /// checks that it is present.
        /// </summary>
        private string dbPath;
        /// <summary>
        /// The one helper used for every statement. Only an explicit Dispose call releases it.
        /// </summary>
        private SqliteHelper helper;

        #region 创建短信Db文件的SQL文
        /// <summary>
        /// CheckCreateDB runs these statements in order for a new file. The triggers keep
        /// msg_group.unread_count and newest_message in step with inserts, updates and deletes on
        /// message, and remove a deleted message's msg_pieces rows. They call the custom read()
        /// function, which returns its argument as an integer, so a message counts as unread only
        /// when its flags value is 0. For example, inserting a message with flags 2 leaves
        /// unread_count unchanged, while flags 0 adds one.
        /// </summary>
        private static readonly string[] create5DBSqls = new string[] {
            "CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT);",
            "CREATE TABLE madrid_attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, attachment_guid TEXT, created_date INTEGER, start_date INTEGER, filename TEXT, uti_type TEXT, mime_type TEXT, transfer_state INTEGER, is_incoming INTEGER, message_id INTEGER);",
            "CREATE INDEX madrid_attachment_message_index ON madrid_attachment(message_id);",
            "CREATE INDEX madrid_attachment_guid_index ON madrid_attachment(attachment_guid);",
            "CREATE INDEX madrid_attachment_filename_index ON madrid_attachment(filename);",
            "CREATE TABLE madrid_chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, guid TEXT, room_name TEXT, account_login TEXT, participants BLOB);",
            "CREATE INDEX madrid_chat_style_index ON madrid_chat(style);",
            "CREATE INDEX madrid_chat_state_index ON madrid_chat(state);",
            "CREATE INDEX madrid_chat_account_id_index ON madrid_chat(account_id);",
            "CREATE INDEX madrid_chat_chat_identifier_index ON madrid_chat(chat_identifier);",
            "CREATE INDEX madrid_chat_service_name_index ON madrid_chat(service_name);",
            "CREATE INDEX madrid_chat_guid_index ON madrid_chat(guid);",
            "CREATE INDEX madrid_chat_room_name_index ON madrid_chat(room_name);",
            "CREATE INDEX madrid_chat_account_login_index ON madrid_chat(account_login);",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, association_id INTEGER, height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB, recipients BLOB, read INTEGER, madrid_attributedBody BLOB, madrid_handle TEXT, madrid_version INTEGER, madrid_guid TEXT, madrid_type INTEGER, madrid_roomname TEXT, madrid_service TEXT, madrid_account TEXT, madrid_account_guid TEXT, madrid_flags INTEGER, madrid_attachmentInfo BLOB, madrid_url TEXT, madrid_error INTEGER, is_madrid INTEGER, madrid_date_read INTEGER, madrid_date_delivered INTEGER);",
            "CREATE INDEX message_group_index ON message(group_id, ROWID);",
            "CREATE INDEX message_flags_index ON message(flags);",
            "CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;",
            "CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read(old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;",
            "CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;",
            "CREATE TRIGGER delete_message AFTER DELETE ON message WHEN NOT read(old.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = old.group_id) - 1 WHERE ROWID = old.group_id; END;",
            "CREATE TRIGGER insert_newest_message AFTER INSERT ON message WHEN new.ROWID >= IFNULL((SELECT MAX(ROWID) FROM message WHERE message.group_id = new.group_id), 0) BEGIN UPDATE msg_group SET newest_message = new.ROWID WHERE ROWID = new.group_id; END;",
            "CREATE TRIGGER delete_newest_message AFTER DELETE ON message WHEN old.ROWID = (SELECT newest_message FROM msg_group WHERE ROWID = old.group_id) BEGIN UPDATE msg_group SET newest_message = (SELECT ROWID FROM message WHERE group_id = old.group_id AND ROWID = (SELECT max(ROWID) FROM message WHERE group_id = old.group_id)) WHERE ROWID = old.group_id; END;",
            "CREATE TRIGGER delete_pieces AFTER DELETE ON message BEGIN DELETE from msg_pieces where old.ROWID == msg_pieces.message_id; END;",
            "CREATE INDEX madrid_guid_index ON message(madrid_guid);",
            "CREATE INDEX madrid_roomname_service_index ON message(madrid_roomname, madrid_service);",
            "CREATE INDEX madrid_handle_service_index ON message(madrid_handle, madrid_service);",
            "CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER);",
            "CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, preview_part INTEGER, content_type TEXT, height INTEGER, version INTEGER, flags INTEGER, content_id TEXT, content_loc TEXT, headers BLOB);",
            "CREATE INDEX pieces_message_index ON msg_pieces(message_id);",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '21');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');"};
        #endregion

        /// <summary>
        /// Empties every table but keeps the schema and the _SqliteDatabaseProperties rows.
        /// msg_group is emptied before message, so the message delete triggers find no group row to
        /// update; delete_pieces still runs for each message before msg_pieces is cleared outright.
        /// </summary>
        private static readonly string[] ClearAllSqls = new string[] {
            "delete from madrid_chat",
            "delete from msg_group",
            "delete from group_member",
            "delete from message",
            "delete from madrid_attachment",
            "delete from msg_pieces" };

        /// <summary>
        /// Row image for madrid_attachment built from an attachment of a Madrid message; its public
        /// field names match that table's columns.
        /// </summary>
        [XmlRoot("madrid_attachment")]
        internal class AttachmentTable
        {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public string attachment_guid;

            [Obfuscation]
            public long created_date;

            [Obfuscation]
            public long start_date;

            [Obfuscation]
            public string filename;

            [Obfuscation]
            public string uti_type;

            [Obfuscation]
            public string mime_type;

            [Obfuscation]
            public int transfer_state;

            [Obfuscation]
            public bool is_incoming;

            [Obfuscation]
            public int message_id;

            /// <summary>
            /// Copies the attachment record, with both times converted by ToEpoch2001 and the
            /// stored path used as filename. uti_type comes from the MIME type when there is one,
            /// otherwise from the extension, otherwise it stays null. transfer_state is always 5
            /// and message_id always -1.
            /// </summary>
            public AttachmentTable(IBaseIOSAttachment attach)
            {
                IOSAttachmentRecord record = (IOSAttachmentRecord)attach.Record;

                this.ROWID = record.id;
                this.attachment_guid = record.guid;
                this.created_date = (long)DateTimeUtils.ToEpoch2001(record.createTime);
                this.start_date = (long)DateTimeUtils.ToEpoch2001(record.modifiedTime);
                this.filename = record.path;
                if (!string.IsNullOrEmpty(record.mimeType))
                {
                    this.uti_type = MimeTypes.UTIByMimeType(record.mimeType);
                }
                else if (!string.IsNullOrEmpty(record.extension))
                {
                    this.uti_type = MimeTypes.UTIByExtension(record.extension);
                }

                this.mime_type = record.mimeType;
                this.transfer_state = 5;
                // True only when the owning message was received; every other send state counts as
                // outgoing.
                this.is_incoming = attach.SmsItem.SendState == SmsSendState.Recv;

                this.message_id = -1;
            }
        }

        /// <summary>
        /// Row image for the message table, used for both Madrid and SMS messages; its field names
        /// match the message columns. UpdateMsg passes the table name message explicitly when
        /// writing it.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class MessageTable
        {
            [Obfuscation]
            public int ROWID;

            // 发送短信时，接收电话号码.
            [Obfuscation]
            public string address;

            // 发送/接受短信时间
            [Obfuscation]
            public long date;

            // 短信内容.
            [Obfuscation]
            public string text;

            // 读取短信标记.
            [Obfuscation]
            public int flags;

            [Obfuscation]
            public int replace;

            [Obfuscation]
            public string svc_center;

            // 群组号.
            [Obfuscation]
            public int group_id;

            [Obfuscation]
            public int association_id;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int UIFlags;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public string subject;

            // 国家.
            [Obfuscation]
            public string country;

            [Obfuscation]
            public byte[] headers;

            [Obfuscation]
            public byte[] recipients;

            [Obfuscation]
            public bool read;

            [Obfuscation]
            public byte[] madrid_attributedBody;

            [Obfuscation]
            public string madrid_handle;

            [Obfuscation]
            public int madrid_version;

            [Obfuscation]
            public string madrid_guid;

            [Obfuscation]
            public int madrid_type;

            [Obfuscation]
            public string madrid_roomname;

            [Obfuscation]
            public string madrid_service;

            [Obfuscation]
            public string madrid_account;

            [Obfuscation]
            public string madrid_account_guid;

            [Obfuscation]
            public int madrid_flags;

            [Obfuscation]
            public byte[] madrid_attachmentInfo;

            [Obfuscation]
            public string madrid_url;

            [Obfuscation]
            public int madrid_error;

            [Obfuscation]
            public bool is_madrid;

            [Obfuscation]
            public long madrid_date_read;

            [Obfuscation]
            public long madrid_date_delivered;

            /// <summary>
            /// Fills either the Madrid columns or the SMS columns, depending on item.SmsType; the
            /// other set keeps its default values. version and UIFlags are zeroed in both cases.
            /// </summary>
            public MessageTable(IBaseIOSSmsItem item, System.Version deviceVersion)
            {
                IOSSmsRecord record = (IOSSmsRecord)item.Record;

                this.ROWID = record.id;
                this.text = record.text;
                this.subject = record.subject;
                this.read = record.read;
                // A thread without telephony capability forces the item to CDMA2000. This changes
                // item.SmsType for later code as well, including the attachment-path check in
                // UpdateMsg, which runs after this constructor.
                if (!item.Thread.TelephonyCapability)
                {
                    item.SmsType = SmsType.CDMA2000;
                }
                if (item.SmsType == SmsType.CDMA2000)
                {
                    // A missing guid is generated in upper case and stored back on the record, so
                    // later writes of the same item reuse it.
                    if (string.IsNullOrEmpty(record.guid))
                    {
                        record.guid = Guid.NewGuid().ToString().ToUpper();
                    }

                    this.madrid_guid = record.guid;
                    // madrid_account has not been assigned on this new object yet, so it is always
                    // "Madrid" when it reaches CheckAddAccount.
                    if (string.IsNullOrEmpty(this.madrid_account))
                    {
                        this.madrid_account = "Madrid";
                    }
                    // CheckAddAccount supplies the account guid and CheckAddAccountLogin supplies
                    // the login to store, both in Madrid mode; an empty guid is then replaced with
                    // a new upper-case one.
                    this.madrid_account_guid = item.Thread.CheckAddAccount(this.madrid_account, true);
                    this.madrid_account = item.Thread.CheckAddAccountLogin(this.madrid_account, true);

                    if (string.IsNullOrEmpty(this.madrid_account_guid))
                    {
                        this.madrid_account_guid = Guid.NewGuid().ToString().ToUpper();
                    }

                    this.madrid_service = "Madrid";
                    // Always true inside this branch.
                    this.is_madrid = item.SmsType == SmsType.CDMA2000;

                    // Missing timestamps are filled from the message time and written back to the
                    // record: a received message gets a read time, and any other message gets a
                    // delivered time.
                    if (record.sendstate == SmsSendState.Recv)
                    {
                        if (record.readTime == DateTime.MinValue)
                        {
                            record.readTime = record.time;
                        }
                    }
                    else if (record.deliveredTime == DateTime.MinValue)
                    {
                        record.deliveredTime = record.time;
                    }
                    // Madrid dates go through ToEpoch2001, while the SMS branch uses ToEpoch1970.
                    // DBSmsRecord.Fill and DBThreadRecord.Fill reverse the same choice based on
                    // is_madrid.
                    this.date = (long)DateTimeUtils.ToEpoch2001(item.Time);
                    this.madrid_date_read = (long)DateTimeUtils.ToEpoch2001(record.readTime);
                    this.madrid_date_delivered = (long)DateTimeUtils.ToEpoch2001(record.deliveredTime);
                    this.madrid_error = record.error;

                    // More than one number makes a group chat: madrid_type 1, the thread's room
                    // name, and the sender's number as handle. Otherwise the handle is the chat
                    // identifier, which SMSMadridThreadItemsQuerySql uses as the chat key when
                    // madrid_roomname is null.
                    if (item.Thread.Numbers != null && item.Thread.Numbers.Length > 1)
                    {
                        this.madrid_type = 1;
                        this.madrid_roomname = item.Thread.RoomName;
                        this.madrid_handle = record.number;
                    }
                    else
                    {
                        this.madrid_type = 0;
                        this.madrid_handle = item.Thread.ChatIdentifier;
                    }

                    MadridFlags mFlags = MadridFlags.None;

                    // A received message maps to Read or Unread, a sent one to Sent, and every
                    // other send state to SentError; DBSmsRecord.Fill maps these values back.
                    switch (record.sendstate)
                    {
                        case SmsSendState.Recv:
                            if (record.read)
                            {
                                mFlags = MadridFlags.Read;
                            }
                            else
                            {
                                mFlags = MadridFlags.Unread;
                            }
                            break;
                        case SmsSendState.Send:
                            mFlags = MadridFlags.Sent;
                            break;
                        default:
                            mFlags = MadridFlags.SentError;
                            break;
                    }

                    this.madrid_flags = (int)mFlags;

                    bool hasAttachment = item.Attachments.Count > 0;
                    // When there are attachments and the text has no placeholder character yet,
                    // the text is rebuilt from the attachments alone: each file adds one '￼' and
                    // each non-file adds its title. For example, an image followed by a non-file
                    // part titled "hi" gives '￼' then "hi". ConvertAttachments later splits an
                    // item's Body on the same character.
                    if (hasAttachment && (this.text == null || this.text.IndexOf('￼') < 0))
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (IBaseIOSAttachment attach in item.Attachments)
                        {
                            if (attach.IsFile)
                            {
                                sb.Append('￼');
                            }
                            else
                            {
                                sb.Append(attach.Title);
                            }
                        }
                        this.text = sb.ToString();
                    }

                    // With attachments, both the attributed body and the attachment info blob are
                    // generated from the attachment list and the device version.
                    if (hasAttachment)
                    {
                        if (this.madrid_attributedBody == null)
                        {
                            this.madrid_attributedBody = IOSSMSDBGeneral.GenerateAttachmentAttributedBody(item.Attachments, deviceVersion);
                        }

                        this.madrid_attachmentInfo = IOSSMSDBGeneral.GenerateAttachmentInfo(item.Attachments);
                    }

                    // Without attachments, the attributed body is an archive holding only the
                    // record text; an empty text leaves it null.
                    if (this.madrid_attributedBody == null && !string.IsNullOrEmpty(record.text))
                    {
                        NSArchiver arc = new NSArchiver();
                        arc.Add(record.text);
                        this.madrid_attributedBody = arc.GetAttributeBody;
                    }
                }
                else
                {
                    // SMS message. The account lookups get a null name in SMS mode, and the row
                    // joins its msg_group through group_id. Thread.Id must therefore already be
                    // the msg_group id, which UpdateThread sets when it inserts the thread.
                    this.madrid_account_guid = item.Thread.CheckAddAccount(this.madrid_account, false);
                    this.madrid_account = item.Thread.CheckAddAccountLogin(this.madrid_account, false);
                    this.country = item.Thread.TwoLetterRegionName;
                    this.group_id = item.Thread.Id;
                    this.address = record.number;
                    // recipients holds a binary property list: an array with the single address.
                    NSArray recipientsObjs = new NSArray();
                    recipientsObjs.Add(this.address);
                    this.recipients = new NSPropertyList(recipientsObjs).GetBytes(NSPropertyListFormat.Binary);
                    this.date = (long)DateTimeUtils.ToEpoch1970(item.Time);
                    SMSFlags sFlags = SMSFlags.None;

                    // A received message becomes Read or None (the unread value, the one the
                    // unread triggers count), a sent one becomes Sent, and any other state becomes
                    // SentError.
                    switch (record.sendstate)
                    {
                        case SmsSendState.Recv:
                            if (record.read)
                            {
                                sFlags = SMSFlags.Read;
                            }
                            else
                            {
                                sFlags = SMSFlags.None;
                            }
                            break;
                        case SmsSendState.Send:
                            sFlags = SMSFlags.Sent;
                            break;
                        default:
                            sFlags = SMSFlags.SentError;
                            break;
                    }

                    this.flags = (int)sFlags;
                }

                this.version = 0;
                this.UIFlags = 0;
            }
        }

        /// <summary>
        /// Row image for msg_group; its field names match that table's columns.
        /// </summary>
        [XmlRoot("msg_group")]
        internal class GroupTable
        {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int type;

            [Obfuscation]
            public int newest_message;

            [Obfuscation]
            public int unread_count;

            [Obfuscation]
            public int hash;

            /// <summary>
            /// type is 1 when the thread has more than one number, else 0. newest_message is the Id
            /// of the last entry in thread.Items and stays 0 when there are no items. unread_count
            /// is copied from the record.
            /// </summary>
            public GroupTable(IBaseIOSSmsThread thread)
            {
                IOSThreadRecord record = (IOSThreadRecord)thread.Record;

                this.ROWID = record.id;
                this.type = 0;

                if (record.numbers != null && record.numbers.Length > 1)
                {
                    this.type = 1;
                }

                if (thread.Items.Count > 0)
                {
                    this.newest_message = thread.Items[thread.Items.Count - 1].Id;
                }

                this.unread_count = record.unreadcount;
                this.hash = CalcNumbersHash(record.numbers);
            }

            /// <summary>
            /// Joins the last four characters of each number (the whole number when it has four or
            /// fewer) and hashes the UTF-8 bytes. For example, {"13812345678", "555"} gives
            /// "5678555". A null or empty list hashes to 0.
            /// </summary>
            private int CalcNumbersHash(string[] phonenums)
            {
                if (phonenums == null || phonenums.Length == 0)
                    return 0;
                var sb = new StringBuilder();
                foreach (var num in phonenums)
                {
                    if (num.Length > 4)
                        sb.Append(num.Substring(num.Length - 4));
                    else
                        sb.Append(num);
                }
                return this.CalcHash(Encoding.UTF8.GetBytes(sb.ToString()));
            }

            /// <summary>
            /// 32-bit FNV-1a: each byte is XORed in, then the value is multiplied by the FNV prime.
            /// The long product wraps at 64 bits, but its low 32 bits match 32-bit arithmetic, and
            /// the final unchecked cast keeps exactly those bits, so the result may be negative.
            /// Empty input returns 0 rather than the offset basis.
            /// </summary>
            private int CalcHash(byte[] bt)
            {
                if (bt == null || bt.Length == 0)
                    return 0;
                long hash = unchecked((long)2166136261);
                for (int i = 0; i < bt.Length; i++)
                {
                    hash = unchecked(16777619 * (hash ^ bt[i]));
                }
                return unchecked((int)hash);
            }
        }

        /// <summary>
        /// Row image for madrid_chat; its field names match that table's columns.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class ChatTable
        {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int style; // 聊天类型，单人聊天为45，群发为43

            [Obfuscation]
            public int state;

            [Obfuscation]
            public string account_id;

            [Obfuscation]
            public byte[] properties;

            [Obfuscation]
            public string chat_identifier;

            [Obfuscation]
            public string service_name; // madrid

            [Obfuscation]
            public string guid;

            [Obfuscation]
            public string room_name;

            [Obfuscation]
            public string account_login;

            [Obfuscation]
            public byte[] participants; // single:nil, groupchat:BinaryPlist-NSArray

            /// <summary>
            /// Builds the chat row and writes several results back to the thread record (accountId,
            /// accountLogin, roomName, chatId), so a later write of the same thread reuses them.
            /// state is always 3.
            /// </summary>
            public ChatTable(IBaseIOSSmsThread thread)
            {
                IOSThreadRecord record = (IOSThreadRecord)thread.Record;
                this.ROWID = record.id;
                this.state = 3;

                bool isMadrid = thread.IsMadrid;
                // A thread without telephony capability is forced to Madrid, which also changes
                // thread.IsMadrid for later code. service_name is set only for Madrid chats and
                // stays null otherwise.
                if (!thread.TelephonyCapability)
                {
                    thread.IsMadrid = true;
                    isMadrid = true;
                }

                if (isMadrid)
                {
                    this.service_name = "Madrid";
                }

                record.accountId = this.account_id = thread.CheckAddAccount(record.accountLogin, isMadrid);
                record.accountLogin = this.account_login = thread.CheckAddAccountLogin(this.account_login, isMadrid);

                // chat_identifier, room_name and guid all come from the room name; guid is '+'
                // plus the name in upper case.
                if (record.numbers != null && record.numbers.Length > 1)
                {
                    //群发
                    this.style = 43;

                    // 有群名则使用
                    if (string.IsNullOrEmpty(record.roomName))
                    {
                        // Eight random bytes, seeded from a new Guid's hash, give a ulong.
                        // "chat{0:d17}" pads it to at least 17 digits, and Substring keeps 21
                        // characters, which is "chat" plus the first 17 digits. For example, 5
                        // becomes chat00000000000000005, and a 20-digit value loses its last three
                        // digits.
                        byte[] bts = new byte[8];
                        Random rd = new Random(Guid.NewGuid().GetHashCode());
                        rd.NextBytes(bts);
                        // 无群名随机生成
                        record.roomName = string.Format(NumberFormatInfo.InvariantInfo, "chat{0:d17}", BitConverter.ToUInt64(bts, 0)).Substring(0, 21);
                    }

                    this.chat_identifier = record.roomName;
                    this.room_name = record.roomName;
                    this.guid = string.Format("+{0}", record.roomName).ToUpper();

                    // The placeholder time, ToEpoch1970 of the thread time, is stored only when
                    // the thread has a time.
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        NSDictionary propDict = new NSDictionary();
                        propDict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                        this.properties = new NSPropertyList(propDict).GetBytes(NSPropertyListFormat.Binary);
                    }
                }
                else if (record.numbers != null && record.numbers.Length == 1)
                {
                    // Single-number chat: the number becomes the chat identifier and is written
                    // back as chatId, and guid is '-' plus the number in upper case. The
                    // properties also hold a nested dictionary that maps service_name to the
                    // account id.
                    this.style = 45;

                    string phone_num = record.numbers[0];
                    this.chat_identifier = phone_num;
                    record.chatId = this.chat_identifier;
                    this.guid = string.Format("-{0}", phone_num.ToUpper());

                    NSDictionary propDict = new NSDictionary();
                    NSDictionary preDict = new NSDictionary();

                    propDict.Add("CKChatPreviousAccountsDictionaryKey", preDict);
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        propDict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                    }
                    preDict.Add(this.service_name, this.account_id);
                    this.properties = new NSPropertyList(propDict).GetBytes(NSPropertyListFormat.Binary);
                }
                else if (thread.Time != System.DateTime.MinValue)
                {
                    // With no numbers at all, the only property stored is the placeholder time,
                    // and only when the thread has a time.
                    NSDictionary propDict = new NSDictionary();
                    propDict.Add("CKPlaceholderTimeSince1970Property", DateTimeUtils.ToEpoch1970(thread.Time));
                    this.properties = new NSPropertyList(propDict).GetBytes(NSPropertyListFormat.Binary);
                }

                // Participants are written whenever numbers is non-null, single-number chats
                // included, as a binary property list array of every number.
                if (record.numbers != null)
                {
                    NSArray participants = new NSArray();
                    participants.AddRange(record.numbers);
                    this.participants = new NSPropertyList(participants).GetBytes(NSPropertyListFormat.Binary);
                }
            }
        }

        /// <summary>
        /// Row image for msg_pieces; its field names match that table's columns.
        /// </summary>
        [XmlRoot("msg_pieces")]
        internal class MsgPiecesTable
        {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int message_id;

            [Obfuscation]
            public byte[] data;

            [Obfuscation]
            public int part_id;

            [Obfuscation]
            public int preview_part;

            [Obfuscation]
            public string content_type;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public string content_id;

            [Obfuscation]
            public string content_loc;

            [Obfuscation]
            public byte[] headers;

            
            /// <summary>
            /// UpdateAttachment uses this copy to add an extra piece before a non-text attachment.
            /// It keeps message_id and part_id, sets preview_part to that part_id, sets an empty
            /// content_type and version 1, and leaves ROWID, data and content_id at their defaults.
            /// </summary>
            public MsgPiecesTable(MsgPiecesTable piece) {
                this.message_id = piece.message_id;
                this.part_id = piece.part_id;
                this.preview_part = piece.part_id;
                this.content_type = string.Empty;
                this.version = 1;
            }

            /// <summary>
            /// Builds a piece from an attachment. message_id is the owning item's Id, so that item
            /// must already be inserted. A non-negative Index sets part_id to it and content_id to
            /// Index + 1 as text; for example, Index 0 gives "1". A negative Index leaves
            /// content_id null, and SMSMMSAttachmentQuerySql skips such rows.
            /// </summary>
            public MsgPiecesTable(IBaseIOSAttachment attach)
            {
                IOSAttachmentRecord record = (IOSAttachmentRecord)attach.Record;
                this.ROWID = record.id;
                this.message_id = ((IRWIntIdKeyDataItem)attach.SmsItem).Id;
                this.content_loc = record.fileName;
				this.content_type = attach.MimeType;
                int index = attach.Index;

                if (index >= 0)
                {
                    this.part_id = index;
                    this.content_id = (index + 1).ToString();
                }

                // A piece with no MIME type, or with Txt media, gets flags 4, and its data is the
                // UTF-8 bytes of the record text when that text is not empty.
                if (string.IsNullOrEmpty(attach.MimeType) || attach.MediaType == MediaType.Txt)
                {
                    this.flags = 4;
                    if (!string.IsNullOrEmpty(record.text))
                    {
                        this.data = Encoding.UTF8.GetBytes(record.text);
                    }
                }

                this.version = 1;
                // preview_part is -1 here, while the copy constructor sets it to the part id.
                this.preview_part = -1;
            }
        }

        /// <summary>
        /// Row read by SMSThreadsQuerySql; its field names match that query's column aliases.
        /// </summary>
        internal class DBThreadRecord
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public int msgcount;

            [Obfuscation]
            public int unread_count;

            [Obfuscation]
            public int lastmsgid;

            [Obfuscation]
            public string number;

            [Obfuscation]
            public string country;

            [Obfuscation]
            public string text;

            [Obfuscation]
            public bool is_madrid;

            [Obfuscation]
            public long date;

            [Obfuscation]
            public string room_name;

            [Obfuscation]
            public byte[] participants;

            [Obfuscation]
            public byte[] properties;

            [Obfuscation]
            public string account_id;

            [Obfuscation]
            public string account_login;

            /// <summary>
            /// Fills a thread record from one query row. Madrid rows convert the date with the 2001
            /// conversion and SMS rows with the 1970 one, matching how MessageTable writes them. A
            /// thread counts as read when its unread count is 0.
            /// </summary>
            public void Fill(IOSThreadRecord record)
            {
                record.id = this.id;
                record.msgcount = this.msgcount;
                record.unreadcount = this.unread_count;
                record.snippet = this.text;
                record.ismadrid = this.is_madrid;

                if (this.is_madrid)
                {
                    record.time = DateTimeUtils.DateTimeFrom2001(this.date);
                }
                else
                {
                    record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                }

                record.read = this.unread_count == 0;
                record.roomName = this.room_name;
                record.accountId = this.account_id;
                record.accountLogin = this.account_login;

                // number and country are joined with '|' by group_concat in the query, so both are
                // split on that character. When there is no country, only the numbers are added.
                if (!string.IsNullOrEmpty(this.number) && !string.IsNullOrEmpty(this.country))
                {
                    record.numberInfos.Add(this.number.Split(new char[]{'|'}), this.country.Split(new char[]{'|'}));
                }
                else if (this.number != null)
                {
                    record.numberInfos.Add(this.number.Split(new char[]{'|'}));
                }

                // numbers comes from the joined addresses first. Otherwise, for a named chat with
                // participants, it comes from the property list array, each element converted with
                // Convert.ToString. Otherwise it is a one-element array holding roomName, which
                // may itself be null.
                if (!string.IsNullOrEmpty(this.number))
                {
                    record.numbers = this.number.Split(new char[]{'|'});
                }
                else if (!string.IsNullOrEmpty(this.room_name) && this.participants != null)
                {
                    NSPropertyList array = NSPropertyList.FromData(this.participants);
                    if (array != null && array.ContectType == NSDataType.Array)
                    {
                        record.numbers = new string[((ArrayList)array.ContentArray).Count];
                        int i = 0;
                        foreach (var item in (ArrayList)array.ContentArray)
                        {
                            record.numbers[i] = Convert.ToString(item);
                            i++;
                        }
                    }
                }
                else
                {
                    record.numbers = new string[] { record.roomName };
                }

                if (this.properties != null)
                {
                    NSPropertyList dict = NSPropertyList.FromData(this.properties);
                    if (dict.ContectType == NSDataType.Dict)
                    {
                        dict.ContentDict.TryGetValue("CKPlaceholderTimeSince1970Property", 0d);
                        if (this.date == 0)
                        {
                            record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row image for group_member, used both for lookups by QueryGroupMembers and for inserts
        /// by UpdateThread.
        /// </summary>
        [XmlRoot("group_member")]
        internal class GroupMemberTable
        {
            [Obfuscation]
            public int ROWID;

            [Obfuscation]
            public int group_id;

            [Obfuscation]
            public string address;

            [Obfuscation]
            public string country;
        }

        /// <summary>
        /// Row read by the message queries; its field names match their column aliases.
        /// </summary>
        internal class DBSmsRecord
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public string subject;

            [Obfuscation]
            public string text;

            [Obfuscation]
            public string number;

            [Obfuscation]
            public string account;

            [Obfuscation]
            public string service;

            [Obfuscation]
            public long date;

            [Obfuscation]
            public long date_read;

            [Obfuscation]
            public long date_delivered;

            [Obfuscation]
            public bool is_read;

            [Obfuscation]
            public bool is_madrid;

            [Obfuscation]
            public int error;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public byte[] attachmentInfo;

            /// <summary>
            /// Copies a message row into a record. Madrid rows convert all three times with the
            /// 2001 conversion and SMS rows with the 1970 one. The flag switch then sets the send
            /// state, and for received flags it overrides read, which was first copied from
            /// is_read.
            /// </summary>
            public void Fill(IOSSmsRecord record)
            {
                record.id = this.id;
                record.subject = this.subject;
                record.text = this.text;
                record.number = this.number;
                record.read = this.is_read;
                record.error = this.error;
                record.attachmentInfo = this.attachmentInfo;

                if (this.is_madrid)
                {
                    record.readTime = DateTimeUtils.DateTimeFrom2001(this.date_read);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom2001(this.date_delivered);
                    record.time = DateTimeUtils.DateTimeFrom2001(this.date);
                }
                else
                {
                    record.readTime = DateTimeUtils.DateTimeFrom1970(this.date_read);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom1970(this.date_delivered);
                    record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                }

                if (this.is_madrid)
                {
                    // Madrid flags: the Unread and Read pairs mark received messages, the Sent
                    // group marks sent ones, and the two error values mark failures. For example,
                    // 4097 gives Recv and unread. SentLink2 has no case and falls to the default,
                    // Send.
                    switch ((MadridFlags)this.flags)
                    {
                        case MadridFlags.Unread:
                        case MadridFlags.UnreadLink:
                            record.sendstate = SmsSendState.Recv;
                            record.read = false;
                            break;
                        case MadridFlags.Read:
                        case MadridFlags.ReadLink:
                            record.sendstate = SmsSendState.Recv;
                            record.read = true;
                            break;
                        case MadridFlags.Sent:
                        case MadridFlags.Sent2:
                        case MadridFlags.Sent3:
                        case MadridFlags.SentLink:
                            record.sendstate = SmsSendState.Send;
                            break;
                        case MadridFlags.SentError:
                        case MadridFlags.SentLinkError:
                            record.sendstate = SmsSendState.SendFailed;
                            break;
                        default:
                            record.sendstate = SmsSendState.Send;
                            break;
                    }
                }
                else
                {
                    // SMS flags: 0 (None, also UnRead) means received and unread, Read means
                    // received and read, Sent and SentAsText mean sent, and both error values mean
                    // failed. Sent5 and any other value fall to the default, Send.
                    switch ((SMSFlags)this.flags)
                    {
                        case SMSFlags.None:
                            record.sendstate = SmsSendState.Recv;
                            record.read = false;
                            break;
                        case SMSFlags.Read:
                            record.sendstate = SmsSendState.Recv;
                            record.read = true;
                            break;
                        case SMSFlags.Sent:
                        case SMSFlags.SentAsText:
                            record.sendstate = SmsSendState.Send;
                            break;
                        case SMSFlags.SentError:
                        case SMSFlags.SentError2:
                            record.sendstate = SmsSendState.SendFailed;
                            break;
                        default:
                            record.sendstate = SmsSendState.Send;
                            break;
                    }
                }

                // "SMS" and any unknown service, null included, give SMS; "Madrid" and "iMessage"
                // give CDMA2000.
                switch (this.service)
                {
                    case "SMS":
                        record.smstype = SmsType.SMS;
                        break;
                    case "Madrid":
                    case "iMessage":
                        record.smstype = SmsType.CDMA2000;
                        break;
                    default:
                        record.smstype = SmsType.SMS;
                        break;
                }
            }
        }

        /// <summary>
        /// Row read from msg_pieces by SMSMMSAttachmentQuerySql.
        /// </summary>
        internal class DBSmsPiecesRecord
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public byte[] data;

            [Obfuscation]
            public int part_id;

            [Obfuscation]
            public int preview_part;

            [Obfuscation]
            public int height;

            [Obfuscation]
            public int version;

            [Obfuscation]
            public int flags;

            [Obfuscation]
            public string content_type;

            [Obfuscation]
            public int content_id;

            [Obfuscation]
            public string content_loc;

            [Obfuscation]
            public byte[] headers;

            /// <summary>
            /// Converts one piece into an attachment record. The extension is taken from the
            /// sanitized name with its leading dots removed. Both times are the owning message's
            /// time, and mediaType is derived from content_type.
            /// </summary>
            public void Fill(IBaseIOSSmsItem smsItem, IOSAttachmentRecord record, string smsRootPath)
            {
                record.id = this.id;
                record.fileName = this.content_loc;
                string replaceFileName = PathUtils.ReplacePathInvalidChars(this.content_loc, ' ');
                record.extension = UnixPath.GetExtension(replaceFileName).TrimStart(new char[]{'.'});
                // text/plain is matched case-insensitively and also needs data. Other pieces are
                // treated as files, with invalid path characters replaced by spaces before the RENVATEC
                // part lookup.
                if (this.data != null && string.Equals(this.content_type, "text/plain", StringComparison.CurrentCultureIgnoreCase))
                {
                    record.text = Encoding.UTF8.GetString(this.data);
                    record.fileName = this.content_loc;
                }
                else
                {
                    record.text = this.content_loc;
                    record.path = replaceFileName;

                    // FindRENVATECParts receives the sanitized name, content_id and part_id, fills
                    // localPath, locpreviewPath and needFlipPreview, and may change extension
                    // through the ref argument.
                    IOSSMSDBGeneral.FindRENVATECParts(smsItem, smsRootPath, replaceFileName, this.content_id, this.part_id, out record.localPath, out record.locpreviewPath, ref record.extension, out record.needFlipPreview);
                }

                record.createTime = ((IOSSmsRecord)smsItem.Record).time;
                record.modifiedTime = ((IOSSmsRecord)smsItem.Record).time;
                record.mimeType = this.content_type;
                record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
            }
        }

        /// <summary>
        /// Values of message.flags for SMS rows. None and UnRead share 0, so a switch can name only
        /// one of them.
        /// </summary>
        public enum SMSFlags
        {
            None = 0,
            UnRead = 0,
            Read = 2,
            Sent = 3,
            Sent5 = 5,
            SentError = 0x21,
            SentError2 = 35,
            SentAsText = 0x4003,
        }

        /// <summary>
        /// Values of message.madrid_flags for Madrid rows; MessageTable writes them and
        /// DBSmsRecord.Fill reads them back.
        /// </summary>
        public enum MadridFlags
        {
            None = 0,
            Read = 12289,
            ReadLink = 77825,
            Unread = 4097,
            UnreadLink = 0x11001,
            Sent = 36869,
            Sent2 = 45061,
            Sent3 = 32773,
            SentLink = 45069,
            SentLink2 = 102405,
            SentError = 5,
            SentLinkError = 65541,
        }

        #region SQL函数

        /// <summary>
        /// The SQL function read(x), called by the triggers, returns x as an integer. In a WHEN
        /// clause, any non-zero flags value therefore counts as read and 0 as unread.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class read : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return 33;
                }

                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// The SQL function delete_attachment_path(x) returns its argument converted with
        /// Convert.ToString.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return string.Empty;
                }

                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// Returns true only when the first argument converts to a positive integer and the
        /// second's text is non-empty; any conversion error returns false. For example, (1,
        /// "a.jpg") gives true, while (0, "a.jpg") and (1, "") give false.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 2)
                {
                    return false;
                }

                bool resultFlag = true;
                try
                {
                    int type = Convert.ToInt32(args[0]);

                    if (string.IsNullOrEmpty(args[1].ToString()) || type <= 0)
                    {
                        resultFlag = false;
                    }
                }
                catch
                {
                    resultFlag = false;
                }

                return resultFlag;
            }
        }
        #endregion

        /// <summary>
        /// Runs before any instance is created, so read() and delete_attachment_path() are
        /// registered before CheckCreateDB creates the triggers that call read(). Locking
        /// SqliteHelper.SyncRoot serializes the registration with other users of that lock.
        /// </summary>
        static SMSDB5()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
            }
        }

        /// <summary>
        /// The helper is created first because CheckCreateDB probes and builds the schema through
        /// it. needCheckCreateDB only decides whether a missing, empty or corrupt file gets a new
        /// schema.
        /// </summary>
        public SMSDB5(string dbPath, System.Version iOSVersion, bool needCheckCreateDB)
        {
            this.dbVersion = iOSVersion;
            this.dbPath = dbPath;
            this.helper = new SqliteHelper(this.dbPath, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.CheckCreateDB(needCheckCreateDB);
        }

        #region Dispose

        /// <summary>
        /// The finalizer passes false, which releases nothing; only Dispose() releases the helper.
        /// </summary>
        ~SMSDB5()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.helper != null)
                {
                    this.helper.Dispose();
                }
            }
        }
        #endregion

        #region Check Create
        /// <summary>
        /// Decides whether the file needs a new schema. A missing or zero-length file does. An
        /// existing file is probed, and only an SQLite error whose result code is Corrupt marks it
        /// for recreation, after the file is deleted.
        /// </summary>
        private void CheckCreateDB(bool needCheckCreateDB)
        {
            FileInfo fi = new FileInfo(this.dbPath);
            bool createFileFlag = !fi.Exists || fi.Length == 0;

            // 尝试执行Sql;
            if (!createFileFlag)
            {
                try
                {
                    // The probes touch message and _SqliteDatabaseProperties. A file lacking
                    // either table fails with an error other than Corrupt, which is only logged,
                    // and the file is kept as it is.
                    this.helper.ExecuteNonQuery("select * from message limit 1");
                    this.helper.ExecuteStringScalar("select value from _SqliteDatabaseProperties where key='_ClientVersion'");
                }
                catch (SQLiteException ex)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), ex);
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        createFileFlag = true;
                        // The connection is closed before the delete, so the file is not held open
                        // while it is removed.
                        this.helper.DisConnect();
                        fi.Delete();
                    }
                }
            }

            // With needCheckCreateDB false nothing is created, even after a corrupt file has been
            // deleted. Errors during creation are logged and swallowed, so the constructor still
            // returns normally.
            if (createFileFlag && needCheckCreateDB)
            {
                try
                {
                    if (!fi.Directory.Exists)
                    {
                        fi.Directory.Create();
                    }
                    // CreateFile makes an empty database file, then the schema statements run
                    // through the helper in order.
                    SQLiteConnection.CreateFile(this.dbPath);

                    this.helper.ExecuteNonQuery(create5DBSqls);

                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }
        #endregion

        #region Interface

        /// <summary>
        /// BeginUpdate and EndUpdate do nothing here; each Update call runs its statements
        /// immediately.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>
        /// Checks only that the file exists, not that its schema is valid.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }

        /// <summary>
        /// Builds the thread list. Rows arrive in the query's date-descending order, and threads
        /// that share a one-number key are merged: the first row for a key supplies the record, a
        /// later SMS row replaces its id and is added to Ids, and a later Madrid row only sets
        /// ismadrid. The result is sorted newest first.
        /// </summary>
        public IList<IOSThreadRecord> GetThreads()
        {
            List<IOSThreadRecord> lstRet = new List<IOSThreadRecord>();
            IList<DBThreadRecord> records = this.QueryThreads();
            var dic = new Dictionary<string, IOSThreadRecord>();
            foreach (var record in records)
            {
                // The key is the SMS address list or the Madrid room name or identifier. For
                // example, a Madrid chat for "+123" and an SMS group for "+123" merge in either
                // order into one record whose id and Ids hold the SMS group id, with ismadrid
                // true.
                var key = record.room_name ?? string.Empty;
                var ios = new IOSThreadRecord();
                IOSThreadRecord r;
                if (dic.TryGetValue(key, out r))
                {
                    if (!record.is_madrid)
                    {
                        r.id = record.id;
                        r.Ids.Add(record.id);
                    }
                    r.ismadrid |= record.is_madrid;
                    continue;
                }
                // Fill runs before the time check, so a row whose converted time is
                // DateTime.MinValue is dropped before it can join the list or become a key.
                record.Fill(ios);
                if (ios.time == DateTime.MinValue)
                    continue;
                lstRet.Add(ios);
                if (!record.is_madrid)
                    ios.Ids.Add(record.id);
                // Only one-number threads become merge targets; group threads are never merged.
                if (ios.numbers.Length == 1)
                {
                    dic.Add(key, ios);
                }
            }

            lstRet.Sort(CompareThread);
            return lstRet;
        }

        /// <summary>
        /// Descending by time, newest first.
        /// </summary>
        int CompareThread(IOSThreadRecord x, IOSThreadRecord y)
        {
            return y.time.CompareTo(x.time);
        }

        /// <summary>
        /// Every message row of both kinds, unfiltered, in query order.
        /// </summary>
        public IList<IOSSmsRecord> GetItems()
        {
            List<IOSSmsRecord> lstRet = new List<IOSSmsRecord>();
            foreach (DBSmsRecord record in this.QueryItems())
            {
                IOSSmsRecord item = new IOSSmsRecord();
                record.Fill(item);
                lstRet.Add(item);
            }
            return lstRet;
        }

        /// <summary>
        /// Reads one thread's messages. For a Madrid thread, its messages are first fetched by room
        /// name; then SMS messages are fetched for each id in the record's Ids. An empty Ids is
        /// seeded with the record's own id. Sorting by time, then id, happens only when Ids has
        /// more than one entry; otherwise Madrid messages stay ahead of SMS ones.
        /// </summary>
        public IList<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread)
        {
            var rootRecord = (IOSThreadRecord)thread.Record;
            if (rootRecord.Ids != null && rootRecord.Ids.Count == 0)
            {
                rootRecord.Ids.Add(rootRecord.id);
            }

            List<IOSSmsRecord> lstRet = new List<IOSSmsRecord>();
            if (thread.IsMadrid)
            {
                foreach (DBSmsRecord record in this.QueryMadridItems(thread.RoomName))
                {
                    IOSSmsRecord item = new IOSSmsRecord();
                    record.Fill(item);
                    // Every message gets the root record's id as chat_id, even one read through
                    // another id in Ids.
                    item.chat_id = rootRecord.id;
                    lstRet.Add(item);
                }
            }

            foreach (int id in rootRecord.Ids)
            {
                foreach (DBSmsRecord record in this.QueryItems(id))
                {
                    IOSSmsRecord item = new IOSSmsRecord();
                    record.Fill(item);
                    item.chat_id = rootRecord.id;
                    lstRet.Add(item);
                }
            }
            if (rootRecord.Ids.Count > 1)
                lstRet.Sort(CompareSmsItem);
            return lstRet;
        }

        int CompareSmsItem(IOSSmsRecord a, IOSSmsRecord b)
        {
            int x = a.time.CompareTo(b.time);
            if(x == 0)
                x = a.id.CompareTo(b.id);
            return x;
        }

        /// <summary>
        /// 根据原始SMS记录，获取原始附件记录.
        /// </summary>
        /// <param name="smsItem">SMS记录.</param>
        /// <param name="smsRootPath">SMS根目录.</param>
        /// <returns>附件记录.</returns>
        public IList<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName)
        {
            // Each string archived in the item's attachment info is looked up as an attachment
            // guid in madrid_attachment; a lookup that returns null is skipped.
            NSUnarchiver nsArchiver = new NSUnarchiver(smsItem.AttachmentInfo);
            List<DBAttachmentRecord> recordList = new List<DBAttachmentRecord>();
            foreach (string idKey in nsArchiver.Strings)
            {
                IList<DBAttachmentRecord> recordTemp = this.QueryAttachments(idKey);
                if (recordTemp != null)
                {
                    recordList.AddRange(recordTemp);
                }
            }

            // ConvertAttachments places the Madrid records in body order, mixed with the text
            // segments between them.
            IList<IOSAttachmentRecord> attachmentRercod = this.ConvertAttachments(smsItem, smsRootPath, useHashFileName, recordList);
            IList<DBSmsPiecesRecord> recordPiceList = this.QueryRENVATECAttachments(((IOSSmsRecord)smsItem.Record).id);
            // Any msg_pieces rows mark the item as RENVATEC, and their records are appended after the
            // internet attachments.
            if (recordPiceList != null && recordPiceList.Count > 0)
            {
                // This changes the item's type as a side effect of reading.
                smsItem.SmsType = SmsType.RENVATEC;
                foreach (DBSmsPiecesRecord piceRecord in recordPiceList)
                {
                    IOSAttachmentRecord attachRecord = new IOSAttachmentRecord();
                    piceRecord.Fill(smsItem, attachRecord, smsRootPath);
                    attachmentRercod.Add(attachRecord);
                }
            }

            return attachmentRercod;
        }

        /// <summary>
        /// Returns every non-empty madrid_attachment filename; msg_pieces locations are not
        /// included. Errors are logged, and whatever was read up to that point is returned.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            List<string> pathlist = new List<string>();
            try
            {
                string sql = "select filename from madrid_attachment";
                using (SQLiteDataReader sqlDataReader = this.helper.ExecuteReader(sql))
                {
                    while (sqlDataReader.Read())
                    {
                        string fileName = sqlDataReader.IsDBNull(0) ? null : sqlDataReader.GetString(0);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            pathlist.Add(fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return pathlist;
        }

        public long GetTotalAttachmentSize()
        {
            long fileSizeTotal = 0;

            return fileSizeTotal;
        }

        /// <summary>
        /// 将有Body属性的SMS转成有附件列表的SMS.
        /// </summary>
        /// <param name="smsItem">有Body属性的SMS项目.</param>
        /// <param name="smsRootPath">SMS附件的根目录.</param>
        /// <param name="attachmentRecords">附件列表.</param>
        /// <returns>附件的记录.</returns>
        private IList<IOSAttachmentRecord> ConvertAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName, IList<DBAttachmentRecord> attachmentRecords)
        {
            // Walks the body one character at a time. Each placeholder first emits the text
            // gathered since the previous one as a text record, then the next Madrid record in
            // order, and text after the last placeholder becomes a final text record. For example,
            // "Hi", a placeholder, then "there" with one record gives text "Hi", the record, then
            // text "there". A null body or no records gives an empty list.
            List<IOSAttachmentRecord> attachmentRecordRoot = new List<IOSAttachmentRecord>();

            if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0)
            {
                int attachmentRecordsIndex = 0;

                StringBuilder sbStr = new StringBuilder();
                foreach (char ch in smsItem.Body)
                {
                    if (ch == '￼')
                    {
                        if (sbStr.Length > 0)
                        {
                            string txt = sbStr.ToString();
                            IOSAttachmentRecord attachmentRecord = new IOSAttachmentRecord();
                            DBAttachmentRecord textMediaRecord = new DBAttachmentRecord(txt);
                            textMediaRecord.Fill(smsItem, attachmentRecord, smsRootPath, useHashFileName);
                            attachmentRecordRoot.Add(attachmentRecord);
                            sbStr.Remove(0, sbStr.Length);
                        }
                        // A placeholder beyond the number of records still advances the index but
                        // adds nothing.
                        if (attachmentRecords != null && attachmentRecords.Count - 1 >= attachmentRecordsIndex)
                        {
                            DBAttachmentRecord mediaRecord = attachmentRecords[attachmentRecordsIndex];
                            IOSAttachmentRecord attachmentRecord = new IOSAttachmentRecord();
                            mediaRecord.Fill(smsItem, attachmentRecord, smsRootPath, useHashFileName);
                            attachmentRecordRoot.Add(attachmentRecord);
                        }
                        attachmentRecordsIndex++;
                    }
                    else
                    {
                        sbStr.Append(ch);
                    }
                }

                if (attachmentRecords != null && sbStr.Length > 0)
                {
                    string strText = sbStr.ToString();
                    IOSAttachmentRecord attachmentRecord = new IOSAttachmentRecord();
                    DBAttachmentRecord mediaRecord = new DBAttachmentRecord(strText);
                    mediaRecord.Fill(smsItem, attachmentRecord, smsRootPath, useHashFileName);
                    attachmentRecordRoot.Add(attachmentRecord);
                }
            }

            return attachmentRecordRoot;
        }

        /// <summary>
        /// 通过数据项更新到数据库.
        /// </summary>
        /// <param name="tableName">表名.</param>
        /// <param name="dataItem">数据项.</param>
        /// <param name="dataObj">转成数据库的数据对象.</param>
        /// <returns>更新条数.</returns>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object dataObj)
        {
            // After an insert, the item's Id becomes the new row id so child rows can refer to it.
            // This depends on no other insert running through the helper in between.
            var ret = SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, dataItem.ItemState, dataObj);
            if (dataItem.ItemState == DataItemState.Added)
            {
                dataItem.Id = this.GetLastInsertRowId();
            }

            return ret;
        }

        /// <summary>
        /// Writes a thread according to its state and returns the row count of the last write.
        /// </summary>
        public int UpdateThread(IBaseIOSSmsThread thread)
        {
            int nRet = 0;

            switch (thread.ItemState)
            {
                case DataItemState.Deleted:
                    nRet = this.DeleteThread(thread);
                    break;
                case DataItemState.Modified:
                    // A modified thread goes to madrid_chat or msg_group depending on IsMadrid,
                    // after AddAllSmsNumbers.
                    thread.AddAllSmsNumbers();
                    if (thread.IsMadrid)
                    {
                        ChatTable chatRecord = new ChatTable(thread);
                        nRet = this.UpdateTableByDataItem("madrid_chat", thread, chatRecord);
                    }
                    else
                    {
                        GroupTable ssm_group = new GroupTable(thread);
                        nRet = this.UpdateTableByDataItem("msg_group", thread, ssm_group);
                    }
                    break;
                case DataItemState.Added:
                    thread.AddAllSmsNumbers();
                    var type = thread.SmsType;
                    int idChat = 0;
                    int idSSM = 0;
                    var record = (IOSThreadRecord)thread.Record;
                    // Ids is cleared and refilled with the new row ids. CDMA2000 or Auto inserts a
                    // madrid_chat row and points CDMA2000 items at it. SMS, RENVATEC or Auto
                    // inserts a msg_group row and points SMS and RENVATEC items at it. For Auto
                    // both inserts run: thread.Id ends as the msg_group id, Ids holds both ids,
                    // and nRet is the count from the msg_group insert.
                    record.Ids.Clear();
                    if (type == SmsType.CDMA2000 || type == SmsType.Auto)
                    {
                        ChatTable chatRecord = new ChatTable(thread);
                        nRet = SqliteHelperHelper.UpdateTableByDataItem(this.helper, "madrid_chat", thread.ItemState, chatRecord);
                        idChat = this.GetLastInsertRowId();
                        thread.Id = idChat;
                        record.Ids.Add(idChat);
                        foreach (IBaseIOSSmsItem sms in thread.Items)
                        {
                            if (sms.SmsType == SmsType.CDMA2000)
                                sms.ThreadId = idChat;
                        }
                    }
                    if (type == SmsType.SMS || type == SmsType.RENVATEC || type == SmsType.Auto)
                    {
                        GroupTable ssm_group = new GroupTable(thread);
                        nRet = SqliteHelperHelper.UpdateTableByDataItem(this.helper, "msg_group", thread.ItemState, ssm_group);
                        idSSM = this.GetLastInsertRowId();
                        thread.Id = idSSM;
                        record.Ids.Add(idSSM);
                        foreach (IBaseIOSSmsItem sms in thread.Items)
                        {
                            if (sms.SmsType == SmsType.SMS || sms.SmsType == SmsType.RENVATEC)
                                sms.ThreadId = idSSM;
                        }
                        // Each thread number without a matching group_member row is inserted with
                        // the new group id and the thread's region; a number that already matches
                        // is left alone.
                        GroupMemberTable memberTable = new GroupMemberTable();
                        foreach (string phoneNo in thread.Numbers)
                        {
                            IList<GroupMemberTable> members = this.QueryGroupMembers(ssm_group.ROWID, phoneNo);
                            if (members != null && members.Count > 0)
                            {
                                memberTable = members[0];
                            }
                            else
                            {
                                memberTable.ROWID = 0;
                                memberTable.group_id = idSSM;
                                memberTable.address = phoneNo;
                                memberTable.country = thread.TwoLetterRegionName;

                                if (SqliteHelperHelper.UpdateTableByDataItem(this.helper, "group_member", DataItemState.Added, memberTable) > 0)
                                {
                                    memberTable.ROWID = this.GetLastInsertRowId();
                                }
                            }
                        }
                    }
                    break;
            }
            return nRet;
        }

        /// <summary>
        /// Writes one message according to its state and returns the affected row count.
        /// </summary>
        public int UpdateMsg(IBaseIOSSmsItem item)
        {
            int nRet = 0;

            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    nRet = this.DeleteSms(item);
                    break;
                case DataItemState.Modified:
                    // MessageTable may force item.SmsType to CDMA2000, and the Added case checks
                    // that type only after building it.
                    MessageTable messageRecord = new MessageTable(item, dbVersion);
                    nRet = this.UpdateTableByDataItem("message", item, messageRecord);
                    break;
                case DataItemState.Added:
                    messageRecord = new MessageTable(item, dbVersion);
                    nRet = this.UpdateTableByDataItem("message", item, messageRecord);
                    // Attachment paths are built only after the insert, because they need the new
                    // item.Id; item.ThreadId must already hold the msg_group id. For example,
                    // ThreadId 300, Id 37, Index 0 and extension jpg give 2c/05/37-0.jpg, with
                    // preview 2c/05/37-0-preview, under the Parts directory.
                    if (item.SmsType != SmsType.CDMA2000)
                    {
                        foreach (IBaseIOSAttachment attach in item.Attachments)
                        {
                            attach.Path = UnixPath.Combine(@"/var/mobile/Library/SMS/Parts/",
                                string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}/{1:d2}/{2}-{3}.{4}",
                                item.ThreadId & 0xff, item.Id & 0xf, item.Id, attach.Index, attach.Extension));
                            (attach.Record as IOSAttachmentRecord).previewPath = UnixPath.Combine(@"/var/mobile/Library/SMS/Parts/",
                                string.Format(NumberFormatInfo.InvariantInfo, "{0:x2}/{1:d2}/{2}-{3}-preview",
                                item.ThreadId & 0xff, item.Id & 0xf, item.Id, attach.Index));
                        }
                    }
                    break;
            }

            return nRet;
        }

        /// <summary>
        /// Writes one attachment to madrid_attachment or msg_pieces, chosen by the owning message's
        /// type.
        /// </summary>
        public int UpdateAttachment(IBaseIOSAttachment attach)
        {
            int nRet = 0;

            switch (attach.ItemState)
            {
                case DataItemState.Deleted:
                    nRet = this.DeleteAttachment(attach);
                    break;
                case DataItemState.Modified:
                    if (attach.SmsItem.SmsType == SmsType.CDMA2000)
                    {
                        AttachmentTable madridAttachRecord = new AttachmentTable(attach);
                        nRet = this.UpdateTableByDataItem("madrid_attachment", attach, madridAttachRecord);
                    }
                    else
                    {
                        MsgPiecesTable messagePiecesRecord = new MsgPiecesTable(attach);
                        nRet = this.UpdateTableByDataItem("msg_pieces", attach, messagePiecesRecord);
                    }
                    break;
                case DataItemState.Added:
                    if (attach.SmsItem.SmsType == SmsType.CDMA2000)
                    {
                        // Madrid Txt parts get no attachment row, and 1 is returned as if one row
                        // had been written.
                        if (attach.MediaType != MediaType.Txt)
                        {
                            AttachmentTable madridAttachRecord = new AttachmentTable(attach);
                            nRet = this.UpdateTableByDataItem("madrid_attachment", attach, madridAttachRecord);
                        }
                        else
                        {
                            nRet = 1;
                        }
                    }
                    else
                    {
                        MsgPiecesTable messagePiecesRecord = new MsgPiecesTable(attach);

                        // A non-text SMS attachment first gets an extra piece from the copy
                        // constructor, then its own piece; the attachment's Id and nRet both end
                        // with the second insert.
                        if (attach.MediaType != MediaType.Txt)
                        {
                            MsgPiecesTable textData = new MsgPiecesTable(messagePiecesRecord);
                            nRet = this.UpdateTableByDataItem("msg_pieces", attach, textData);
                        }
                        nRet = this.UpdateTableByDataItem("msg_pieces", attach, messagePiecesRecord);
                    }
                    break;
            }

            return nRet;
        }

        public int ClearAll()
        {
            return this.helper.ExecuteNonQuery(ClearAllSqls);
        }

        /// <summary>
        /// thread.Id selects the row, and IsMadrid chooses which set of statements runs.
        /// </summary>
        private int DeleteThread(IBaseIOSSmsThread thread)
        {
            if (thread.IsMadrid)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridThreadSqls, new SQLiteParameter("@id", thread.Id));
            }
            else
            {
                return this.helper.ExecuteNonQuery(DeleteSMSThreadSqls, new SQLiteParameter("@id", thread.Id));
            }
        }

        private int DeleteSms(IBaseIOSSmsItem smsItem)
        {
            return this.helper.ExecuteNonQuery(DeleteSMSSqls, new SQLiteParameter("@id", smsItem.Id));
        }

        /// <summary>
        /// The owning message's type chooses the table, as in UpdateAttachment.
        /// </summary>
        private int DeleteAttachment(IBaseIOSAttachment attachment)
        {
            if (attachment.SmsItem.SmsType == SmsType.CDMA2000)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridAttachmentSql, new SQLiteParameter("@id", attachment.Id));
            }
            else
            {
                return this.helper.ExecuteNonQuery(DeleteSMSAttachmentSql, new SQLiteParameter("@id", attachment.Id));
            }
        }

        /// <summary>
        /// Narrows SQLite's 64-bit row id to int; in the default unchecked context, an id above
        /// int.MaxValue wraps.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }

        public int GetMsgCount()
        {
            return Convert.ToInt32(this.helper.ExecuteScalar(SmsCountQuerySql));
        }
        #endregion

        #region 数据库
        /// <summary>
        /// Member rows of one group with exactly this address.
        /// </summary>
        private IList<GroupMemberTable> QueryGroupMembers(int chatId, string address)
        {
            return this.helper.ExecuteDataList<GroupMemberTable>(SMSGroupMemberQuerySql, new SQLiteParameter("@group_id", chatId), new SQLiteParameter("@address", address));
        }

        /// <summary>
        /// Rows come back in the query's date-descending order, which GetThreads' first-seen merge
        /// relies on.
        /// </summary>
        private IList<DBThreadRecord> QueryThreads()
        {
            return this.helper.ExecuteDataList<DBThreadRecord>(SMSThreadsQuerySql);
        }

        /// <summary>
        /// threadId here is the Madrid chat key (room name or handle), not a numeric id.
        /// </summary>
        private IList<DBSmsRecord> QueryMadridItems(string threadId)
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSMadridThreadItemsQuerySql, new SQLiteParameter("@chat_id", threadId));
        }

        private IList<DBSmsRecord> QueryItems()
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSItemsQuerySql);
        }

        /// <summary>
        /// threadId here is a msg_group ROWID.
        /// </summary>
        private IList<DBSmsRecord> QueryItems(int threadId)
        {
            return this.helper.ExecuteDataList<DBSmsRecord>(SMSThreadItemsQuerySql, new SQLiteParameter("@chat_id", threadId));
        }

        private IList<DBAttachmentRecord> QueryAttachments(string msgItemId)
        {
            return this.helper.ExecuteDataList<DBAttachmentRecord>(SMSMessageAttachmentQuerySql, new SQLiteParameter("@msg_id", msgItemId));
        }

        /// <summary>
        /// Only pieces that have a content_id, ordered by it.
        /// </summary>
        private IList<DBSmsPiecesRecord> QueryRENVATECAttachments(int messageId)
        {
            return this.helper.ExecuteDataList<DBSmsPiecesRecord>(SMSMMSAttachmentQuerySql, new SQLiteParameter("@msg_id", messageId));
        }
        #endregion
    }
}
