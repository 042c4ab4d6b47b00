/*
 * Reads contacts from the Friend table of a SQLite database into contact records, and can add
 * missing contacts or delete them. WeChatContacts runs parameterised queries through one
 * SqliteHelper created in the constructor and held until Dispose. Each row lands in a FriendItem.
 * Its Fill copies the raw columns into a BaseWeChatContactRecord, then decodes the head-image blob
 * into a string array and the remark blob into typed name entries. The contact kind comes from the
 * shape of the user name. BeginUpdate and EndUpdate throw NotSupportedException, and each write is
 * a single statement through the helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Data.SQLite;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 微信主要是消息存储，使用数据库存储，主要从数据库中读取各类信息数据
    /// </summary>
    public class WeChatContacts : IWeChatContacts
    {
        //从系统通讯录表中通过联系人ID取联系人东西
        string selectContactInfoFromId = "select userName as username, type, certificationFlag as flag, imgStatus as imgstatus, encodeUserName as encodename, dbContactlocal as localcontact, dbContactOther as othercontact, dbContactRemark as remarkcontact, dbContactHeadImage as headimage, dbContactProfile as profile, dbContactSocial as social, dbContactChatRoom as chatroom, dbContactBrand as brand  from Friend where userName = @chatid";
        /// <summary>
        /// Uses the same columns as the single-contact query, but keeps only rows with type 2 or
        /// more other than type 4, so type 3 is listed while types 1 and 4 are not.
        /// GetWheChatContactsCount uses the same filter, so its count matches what GetItems
        /// returns.
        /// </summary>
        string selectContactItems = "select userName as username, type, certificationFlag as flag, imgStatus as imgstatus, encodeUserName as encodename, dbContactlocal as localcontact, dbContactOther as othercontact, dbContactRemark as remarkcontact, dbContactHeadImage as headimage, dbContactProfile as profile, dbContactSocial as social, dbContactChatRoom as chatroom, dbContactBrand as brand  from Friend where type >= 2 and type != 4";
        //插入新的一行在系统通讯录表，表示一个联系人
        string insertContactItem = "insert into Friend(userName, type, certificationFlag, imgStatus, encodeUserName, dbContactlocal, dbContactOther, dbContactRemark, dbContactHeadImage, dbContactProfile, dbContactSocial, dbContactChatRoom, dbContactBrand, extFlag) values(@username, @type, @flag, @imgstatus, @encodename, @localcontact, @othercontact, @remarkcontact, @headimage, @profile, @social, @chatroom, @brand, 0)";


        private string dbPath = null;
        protected SqliteHelper helper = null;
        /// <summary>
        /// The helper is opened with Unix-epoch UTC dates and WAL journaling, and every query in
        /// this class shares it until Dispose.
        /// </summary>
        public WeChatContacts(string dbpath, bool needCheckCreateDB)
        {
            dbPath = dbpath;
            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
        }
        public void Commit()
        {
        }
        /// <summary>
        /// Only checks that the file is present; it says nothing about whether a Friend table
        /// exists in it.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }
        /// <summary>
        /// 获取记录总数
        /// </summary>
        /// <returns></returns>
        public int GetWheChatContactsCount()
        {
            return helper.ExecuteIntScalar("select count(*) from Friend where type >= 2 and type != 4");
        }
        /// <summary>
        /// 获取联系人信息
        /// </summary>
        /// <param name="chatid"></param>
        /// <returns></returns>
        public BaseWeChatContactItem<BaseWeChatContactRecord> GetContactInfo(string chatid)
        {
            // The query's column aliases are spelled like FriendItem's fields, so each column
            // lines up with the field of the same name.
            FriendItem item = helper.ExecuteDataItem<FriendItem>(selectContactInfoFromId, new SQLiteParameter("@chatid", chatid));
            BaseWeChatContactRecord record = new BaseWeChatContactRecord();
            // Fill copies the raw columns and then derives the head images, contact kind, id,
            // name, alias and description.
            item.Fill(record);
            return new BaseWeChatContactItem<BaseWeChatContactRecord>(record);
        }
        /// <summary>
        /// Builds one record per row of the filtered query; an empty table gives an empty list
        /// rather than null.
        /// </summary>
        public IList<BaseWeChatContactRecord> GetItems()
        {
            List<BaseWeChatContactRecord> list = new List<BaseWeChatContactRecord>();
            List<FriendItem> items = helper.ExecuteDataList<FriendItem>(selectContactItems);
            foreach (FriendItem item in items)
            {
                BaseWeChatContactRecord record = new BaseWeChatContactRecord();
                item.Fill(record);
                list.Add(record);
            }
            return list;
        }
        /// <summary>
        /// Inserts only when the user name is absent. An existing row is left untouched and 1 is
        /// returned as if one row were written; otherwise the insert's affected-row count is
        /// returned. The existence check reads item.UserName, while the insert binds
        /// item.CurrentRecord.username.
        /// </summary>
        public int UpdateItem(BaseWeChatContactItem<BaseWeChatContactRecord> item)
        {
            string selectCountFromId = "select count(*) from Friend where userName = @username";
            int count = helper.ExecuteIntScalar(selectCountFromId, new SQLiteParameter("@username", item.UserName));
            if (count <= 0)
            {
                // Each name matches a placeholder in insertContactItem, and extFlag is fixed to 0
                // in the SQL. leveltype and byheadimage go back into type and dbContactHeadImage,
                // the raw values Fill copied out, so a record from GetItems can be written back as
                // read.
                SQLiteParameter[] pairs = new SQLiteParameter[] {
                    new SQLiteParameter("@username", item.CurrentRecord.username),
                    new SQLiteParameter("@type", item.CurrentRecord.leveltype),
                    new SQLiteParameter("@flag", item.CurrentRecord.flag),
                    new SQLiteParameter("@imgstatus", item.CurrentRecord.imgstatus),
                    new SQLiteParameter("@encodename", item.CurrentRecord.encodename),
                    new SQLiteParameter("@localcontact", item.CurrentRecord.localcontact),
                    new SQLiteParameter("@othercontact", item.CurrentRecord.othercontact),
                    new SQLiteParameter("@remarkcontact", item.CurrentRecord.remarkcontact),
                    new SQLiteParameter("@headimage", item.CurrentRecord.byheadimage),
                    new SQLiteParameter("@profile", item.CurrentRecord.profile),
                    new SQLiteParameter("@social", item.CurrentRecord.social),
                    new SQLiteParameter("@chatroom", item.CurrentRecord.chatroom),
                    new SQLiteParameter("@brand", item.CurrentRecord.brand)
                };
                return helper.ExecuteNonQuery(insertContactItem, pairs);
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Removes every row with type 2 or more, including the type 4 rows that the count and
        /// GetItems leave out; rows below 2 stay. The deleted-row count is returned.
        /// </summary>
        public int ClearAll()
        {
            string deleteAll = "delete from Friend where type >= 2";
            return helper.ExecuteNonQuery(deleteAll);
        }
        public void BeginUpdate()
        {
            throw new NotSupportedException();
        }
        public void EndUpdate()
        {
            throw new NotSupportedException();
        }
        public void Dispose()
        {
            helper.Dispose();
        }
    }

    /// <summary>
    /// Holds one Friend row as read through the query aliases; the byte-array fields keep raw
    /// blobs, and only Fill decodes them.
    /// </summary>
    public class FriendItem
    {
        [Obfuscation]
        public string username = null;
        [Obfuscation]
        public int type;
        [Obfuscation]
        public int flag;
        [Obfuscation]
        public int imgstatus;
        [Obfuscation]
        public string encodename = null;
        [Obfuscation]
        public byte[] localcontact = null;
        [Obfuscation]
        public byte[] othercontact = null;
        [Obfuscation]
        public byte[] remarkcontact = null;
        [Obfuscation]
        public byte[] headimage = null;
        [Obfuscation]
        public byte[] profile = null;
        [Obfuscation]
        public byte[] social = null;
        [Obfuscation]
        public byte[] chatroom = null;
        [Obfuscation]
        public byte[] brand = null;

        /// <summary>
        /// Maps the tag byte that starts each remark entry to an AccountType; any byte outside the
        /// eight listed gives Unknown, which makes ParseContactRemark stop.
        /// </summary>
        private AccountType GetFiledType(byte flag)
        {
            AccountType type;
            switch (flag)
            {
                case 0x12:
                    type = AccountType.WeChatId;
                    break;
                case 0x22:
                    type = AccountType.AliasFirst;
                    break;
                case 0x32:
                    type = AccountType.NamePinyin;
                    break;
                case 0x42:
                    type = AccountType.Tag;
                    break;
                case 0x0A:
                    type = AccountType.Name;
                    break;
                case 0x1A:
                    type = AccountType.Alias;
                    break;
                case 0x2A:
                    type = AccountType.AliasUpperFirst;
                    break;
                case 0x3A:
                    type = AccountType.Description;
                    break;
                default:
                    type = AccountType.Unknown;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Walks the blob as back-to-back entries, each one tag byte, one length byte (0 to 255)
        /// and that many UTF-8 bytes. For example, 0x0A 0x02 'A' 'B' 0x12 0x01 'c' yields Name "AB"
        /// from positions 0 to 3 and WeChatId "c" from 4 to 6; position then equals the length, 7,
        /// and the loop ends.
        /// </summary>
        private List<FriendAccount> ParseContactRemark(byte[] byRemark, string username)
        {
            List<FriendAccount> itemlist = new List<FriendAccount>();
            if (byRemark != null && byRemark.Length > 0)
            {
                int length = 0;
                int position = 0;
                do
                {
                    FriendAccount account = new FriendAccount();
                    // The loop reads at least one byte, so an empty blob is skipped before the
                    // loop starts.
                    byte flag = byRemark[position];
                    account.type = GetFiledType(flag);
                    if (account.type == AccountType.Unknown)
                    {
                        // Parsing stops at the first unrecognised tag; entries read before it are
                        // kept and the rest of the blob is ignored.
                        break;
                    }
                    position++;
                    length = (byRemark[position]);
                    position++;
                    byte[] value = new byte[length];
                    // Throws when the stated length runs past the end of the blob, so a truncated
                    // entry fails the whole Fill instead of being skipped.
                    Array.Copy(byRemark, position, value, 0, length);
                    account.value = Encoding.UTF8.GetString(value);
                    // An empty value whose type is AccountType's default member (the one with
                    // value 0) is replaced by the contact's user name.
                    if (string.IsNullOrEmpty(account.value) && account.type == default(AccountType))
                    {
                        account.value = username;
                    }
                    position += length;
                    itemlist.Add(account);
                } while (position < byRemark.Length);
            }
            return itemlist;
        }

        /// <summary>
        /// Scans for a 0x01 byte beyond index 2, takes the byte just before it as a length and
        /// reads that many UTF-8 bytes after it as one string. Example: byimage[4] = 3 and
        /// byimage[5] = 0x01 give a string from bytes 6 to 8. Position and i then become 8, the
        /// loop's i++ resumes at 9, and the next match must lie past 8.
        /// </summary>
        private string[] ParseContactHeadImage(byte[] byimage)
        {
            List<string> list = new List<string>();
            if (byimage != null && byimage.Length != 0)
            {
                int length = 0;
                int position = 2;
                for (int i = 0; i < byimage.Length; i++)
                {
                    // The i > position test keeps the first match from taking its length from the
                    // first two bytes. After a match, it skips any 0x01 bytes inside the string
                    // just read.
                    if (byimage[i] == 0x01 && i > position)
                    {
                        length = byimage[i - 1];
                        string hashString = Encoding.UTF8.GetString(byimage, i + 1, length);
                        list.Add(hashString);
                        position = i + length;
                        i = position;
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Copies the raw columns first, then derives the values; the alias fallback at the end
        /// needs the remark entries to have been applied already.
        /// </summary>
        public void Fill(BaseWeChatContactRecord record)
        {
            record.leveltype = this.type;
            record.username = this.username;
            record.profile = this.profile;
            record.chatroom = this.chatroom;
            record.localcontact = this.localcontact;
            record.imgstatus = this.imgstatus;
            record.othercontact = this.othercontact;
            record.byheadimage = this.headimage;
            record.remarkcontact = this.remarkcontact;
            record.brand = this.brand;
            record.encodename = this.encodename;
            record.flag = this.flag;
            record.social = this.social;
            //实际头像
            record.wechatheadimages = ParseContactHeadImage(this.headimage);
            //如果是群聊，就修改类型
            if (username.ToLower().Contains("@chatroom"))
            {
                // The lowered name is tested for "@chatroom" anywhere before the "gh_" prefix
                // test, so a name matching both is a group chat; a null username throws at
                // ToLower.
                record.type = WechatContactType.GroupChat;
            }
            else if (username.ToLower().StartsWith("gh_"))
            {
                //公众账号是"gh_"
                record.type = WechatContactType.Biz;
            }
            else
            {
                //个人账号，有昵称、备注、微信ID
                record.type = WechatContactType.Normal;
            }
            // Only WeChatId, Name, Alias and Description entries are copied; the other types are
            // parsed and dropped. When a type repeats, the later entry overwrites the earlier one.
            List<FriendAccount> friendaccounts = ParseContactRemark(this.remarkcontact, this.username);
            foreach (FriendAccount account in friendaccounts)
            {
                switch (account.type)
                {
                    case AccountType.WeChatId: record.wechatid = account.value;
                        break;
                    case AccountType.Name: record.name = account.value;
                        break;
                    case AccountType.Alias: record.alias = account.value;
                        break;
                    case AccountType.Description: record.description = account.value;
                        break;
                }
            }
            // With no Alias entry the alias takes the name, which is itself null if there was no
            // Name entry either; the message export shows this alias as the sender name.
            if (string.IsNullOrEmpty(record.alias))
            {
                record.alias = record.name;
            }
        }
    }

    public class FriendAccount
    {
        public string value;
        public AccountType type;
    }
}
