using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
    public class IOSDatabaseTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "iosdb_" + Guid.NewGuid().ToString("N"));

        public IOSDatabaseTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// An address book in the phone's schema (the tables and columns ContactDB selects), with
        /// one local contact and her mobile number under the phone's own label.
        /// </summary>
        private string CreateAddressBook()
        {
            string path = Path.Combine(dir, "AddressBook.sqlitedb");
            using (SqliteHelper db = new SqliteHelper(path))
            {
                db.ExecuteNonQuery(new[] {
                    "CREATE TABLE ABStore (ROWID INTEGER PRIMARY KEY, Name TEXT, Type INTEGER)",
                    "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, CreationDate INTEGER, ModificationDate INTEGER, ExternalIdentifier TEXT, StoreID INTEGER, DisplayName TEXT, ExternalModificationTag TEXT, ExternalUUID TEXT, FirstSortSection TEXT, LastSortSection TEXT, FirstSortLanguageIndex INTEGER, LastSortLanguageIndex INTEGER, PersonLink INTEGER, ImageURI TEXT, IsPreferredName INTEGER)",
                    "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT)",
                    "CREATE TABLE ABMultiValueLabel (value TEXT)" });
                db.ExecuteNonQuery("INSERT INTO ABStore (ROWID, Name, Type) VALUES (1, 'Local', 0)");
                db.ExecuteNonQuery("INSERT INTO ABPerson (ROWID, First, Last, Organization, StoreID, CreationDate) VALUES (1, @first, @last, @org, 1, 600000000)",
                    new System.Data.SQLite.SQLiteParameter("@first", "Anna"),
                    new System.Data.SQLite.SQLiteParameter("@last", "Berg"),
                    new System.Data.SQLite.SQLiteParameter("@org", "Acme"));
                db.ExecuteNonQuery("INSERT INTO ABMultiValueLabel (rowid, value) VALUES (1, '_$!<Mobile>!$_')");
                db.ExecuteNonQuery("INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES (5, 1, 3, 0, 1, '+46 70 123 45 67')");
            }
            string images = Path.Combine(dir, "AddressBookImages.sqlitedb");
            using (SqliteHelper db = new SqliteHelper(images))
            {
                db.ExecuteNonQuery(new[] {
                    "CREATE TABLE ABThumbnailImage (record_id INTEGER, data BLOB)",
                    "CREATE TABLE ABFullSizeImage (record_id INTEGER, data BLOB)" });
            }
            return path;
        }

        [Fact]
        public void ContactDB_ReadsContactAndLabelledPhoneNumber()
        {
            string addressBook = CreateAddressBook();
            using (ContactDB db = new ContactDB(null, addressBook, Path.Combine(dir, "AddressBookImages.sqlitedb"), new Version(8, 0)))
            {
                Assert.True(db.Exists);
                Assert.Equal(1, db.GetContactCount(SelectDataKind.OnlyLocal));
                Assert.Equal(0, db.GetContactCount(SelectDataKind.ExcludeLocal));

                DBContactItem contact = db.GetContacts(SelectDataKind.All).Single();
                Assert.Equal(1, contact.Id);
                Assert.Equal("Anna", contact.First);
                Assert.Equal("Berg", contact.Last);
                Assert.Equal("Acme", contact.org);
                Assert.Equal(600000000d, contact.createTime);

                DBContactNormalPropertyItem phone = db.GetNormalProperties(contact, PropertyKind.PhoneNumber).Single();
                Assert.Equal("+46 70 123 45 67", phone.Value);
                Assert.Equal("Mobile", phone.Name);
                Assert.Equal("3/1/0", phone.Key);
                Assert.Empty(db.GetNormalProperties(contact, PropertyKind.EmailAddress));
            }
        }

        /// <summary>
        /// An iOS 5 sms.db made by SMSDB5 itself, with an SMS group holding two read messages and one
        /// unread and an internet chat with one read message.
        /// </summary>
        [Fact]
        public void SMSDB5_ThreadsCountUnreadSmsAndReadTheChatsColumns()
        {
            string path = Path.Combine(dir, "sms.db");
            using (ZALRELIN.Device.Base.SMS.SMSDB5 db = new ZALRELIN.Device.Base.SMS.SMSDB5(path, new Version(5, 1), true))
            {
                using (SqliteHelper sql = new SqliteHelper(path))
                {
                    sql.ExecuteNonQuery(new[] {
                        "INSERT INTO msg_group (ROWID, type, unread_count) VALUES (1, 0, 0)",
                        "INSERT INTO group_member (group_id, address, country) VALUES (1, '5551234', 'us')",
                        "INSERT INTO message (address, date, text, flags, group_id, read, is_madrid) VALUES ('5551234', 1300000000, 'seen', 2, 1, 1, 0)",
                        "INSERT INTO message (address, date, text, flags, group_id, read, is_madrid) VALUES ('5551234', 1300000050, 'ok', 2, 1, 1, 0)",
                        "INSERT INTO message (address, date, text, flags, group_id, read, is_madrid) VALUES ('5551234', 1300000100, 'new', 0, 1, 0, 0)",
                        "INSERT INTO madrid_chat (ROWID, style, chat_identifier, service_name) VALUES (1, 45, 'friend@example.com', 'Madrid')",
                        "INSERT INTO message (date, text, flags, read, madrid_handle, madrid_service, madrid_flags, is_madrid) VALUES (330000000, 'hi', 0, 1, 'friend@example.com', 'Madrid', 12289, 1)" });
                }

                IList<IOSThreadRecord> threads = db.GetThreads();
                Assert.Equal(2, threads.Count);
                IOSThreadRecord sms = threads.Single(t => !t.ismadrid);
                Assert.Equal(3, sms.msgcount);
                Assert.Equal(1, sms.unreadcount);
                Assert.False(sms.read);
                Assert.Equal("new", sms.snippet);
                Assert.Equal(new[] { "5551234" }, sms.numbers);
                IOSThreadRecord chat = threads.Single(t => t.ismadrid);
                Assert.Equal(1, chat.msgcount);
                Assert.Equal(0, chat.unreadcount);
                Assert.Equal("hi", chat.snippet);
                Assert.Equal(DateTimeUtils.DateTimeFrom2001(330000000), chat.time);
                Assert.Equal("friend@example.com", chat.roomName);
            }
        }

        [Fact]
        public void TelephoneUtils_NumbersInInternationalForm()
        {
            Assert.Equal("+8613812345678", TelephoneUtils.CombineNumber("138 1234 5678", "CN"));
            Assert.Equal("+49301234567", TelephoneUtils.CombineNumber("030 1234567", "DE"));
            Assert.Equal("+15551234567", TelephoneUtils.CombineNumber("1 (555) 123-4567", "US"));
            Assert.Equal("+390612345678", TelephoneUtils.CombineNumber("06 1234 5678", "IT"));
            Assert.Equal("+447911123456", TelephoneUtils.CombineNumber("00447911123456", "CN"));
            Assert.Equal("10086", TelephoneUtils.CombineNumber("10086", "CN"));
            Assert.Equal("a@b.com", TelephoneUtils.CombineNumber("a@b.com", "CN"));

            string region, raw;
            Assert.True(TelephoneUtils.ParseNumber("+44 7911 123456", out region, out raw));
            Assert.Equal("GB", region);
            Assert.Equal("7911123456", raw);
            Assert.False(TelephoneUtils.ParseNumber("07911 123456", out region, out raw));
            Assert.Null(region);
        }
    }
}
