using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Reads and writes one chat message database file. Row ids come from cached counters that
	/// InitWhatsappKeys loads once, so one instance should be the only writer between BeginUpdate
	/// and EndUpdate.
	/// </summary>
	public class WhatsappMessage : IWhatsappMessage, IDisposable
	{
		private string dbPath;

		private Version version;

		protected SqliteHelper helper;

		private SQLiteTransaction transaction;

		/// <summary>
		/// The *ent fields hold entity numbers and the max* fields hold the last id used per table.
		/// Each add bumps a counter first and then writes it back to the primary key table, so ids
		/// stay unique across calls.
		/// </summary>
		private int groupzent;

		private int zmemberent;

		private int zchatent;

		private int msgent;

		private int attachzent;

		private int maxgroupid;

		private int maxmemberid;

		private int maxmsgid;

		private int maxchatid;

		private int maxattachid;

		public bool Exists
		{
			get
			{
				return File.Exists(this.dbPath);
			}
		}

		/// <summary>
		/// When needCheckCreateDB is true, CreateNewDB runs even if the file already holds data.
		/// </summary>
		public WhatsappMessage(string dbpath, Version version, bool needCheckCreateDB)
		{
			this.dbPath = dbpath;
			this.version = version;
			this.helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.NoBindFunctions | SQLiteConnectionFlags.LogModuleException);
			this.CheckCreateDB(needCheckCreateDB);
		}

		/// <summary>
		/// zchatent of zero is the marker for "not loaded yet". If the store really returns 0 for
		/// the chat entity, every call reloads all counters, and that also resets ids bumped in
		/// memory since the last load.
		/// </summary>
		private void InitWhatsappKeys()
		{
			if (this.zchatent == 0)
			{
				this.groupzent = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectGroupZent, null);
				this.zmemberent = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectGroupMemberZent, null);
				this.zchatent = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectChatZent, null);
				this.msgent = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectMsgZent, null);
				this.attachzent = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectAttachmentZent, null);
				this.maxgroupid = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectGroupMaxId, null);
				this.maxmemberid = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectGroupMemberMaxId, null);
				this.maxmsgid = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectMsgMaxId, null);
				this.maxchatid = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectChatMaxId, null);
				this.maxattachid = this.helper.ExecuteIntScalar(WhatsappMsgSql.selectAttachmentMaxId, null);
			}
		}

		private void CheckCreateDB(bool needCheckCreateDB)
		{
			FileInfo fileInfo = new FileInfo(this.dbPath);
			// A file that is missing or has zero length gets a fresh schema. A file that has
			// content is left alone unless the caller forces creation.
			if ((!fileInfo.Exists || fileInfo.Length == 0L) || needCheckCreateDB)
			{
				this.CreateNewDB();
			}
		}

		private bool CreateNewDB()
		{
			bool result;
			try
			{
				string directoryName = Path.GetDirectoryName(this.dbPath);
				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				// CreateFile truncates any existing file, so forced creation wipes the stored
				// chats before the schema is laid down.
				SQLiteConnection.CreateFile(this.dbPath);
				this.helper.ExecuteNonQuery(WhatsappMsgSql.CreateMessageDBSqls, new SQLiteParameter[0]);
				// The primary key table has to be seeded here, because InitWhatsappKeys later
				// reads the entity numbers and max ids from it.
				this.helper.ExecuteNonQuery(WhatsappMsgSql.InitZ_PRIMARYKEYTable, new SQLiteParameter[0]);
				this.helper.ExecuteNonQuery("INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES(1, @Z_UUID, @Z_PLIST);", new SQLiteParameter[]
				{
					new SQLiteParameter("@Z_UUID", Guid.NewGuid().ToString("d")),
					new SQLiteParameter("@Z_PLIST", GetTableZMETADATAPlist())
				});
				result = true;
			}
			catch (Exception e)
			{
				Loger.WriteLine("Create new Whatsapp db failed: ", e);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Builds the binary property list stored in Z_METADATA.Z_PLIST. The keys and values are
		/// fixed, so every created store carries the same metadata.
		/// </summary>
		private byte[] GetTableZMETADATAPlist()
		{
			ZALRELIN.Serialization.NSDictionary versionHashes = new ZALRELIN.Serialization.NSDictionary();
			versionHashes.Add("WABlackListItem", Convert.FromBase64String("tUA3p+9kSuWHiSPnaawz92JFG1ZbX1lYqXQ5LZKKJrI="));
			versionHashes.Add("WAChatProperties", Convert.FromBase64String("F4Z/TeC3UHNEjwQKYM7jaTKQUjuIIS1dGFGW9cRKyYg="));
			versionHashes.Add("WAChatPushConfig", Convert.FromBase64String("JsOqXCugh9yblQizJpgydq9NOq4tRR/+KkB7NzcnxdE="));
			versionHashes.Add("WAChatSession", Convert.FromBase64String("cIH0yhAdR0Dfnppo1uoKn4fOJFs+OlnxpgGe7hPEX1M="));
			versionHashes.Add("WAGroupInfo", Convert.FromBase64String("rR8insFrF+ZMe8OojOCPPev7xdUqTzRb7K4wXYfFEIA="));
			versionHashes.Add("WAGroupMember", Convert.FromBase64String("CW4183OS9qQQI5hK7r4Nf04YfTF0H4KGruSiI1MzCxo="));
			versionHashes.Add("WAGroupMembersChange", Convert.FromBase64String("d1Vvxbp9ZVNTSrDTv4Jj1NwSQEpxlldFu5JZZPknqqI="));
			versionHashes.Add("WAMediaItem", Convert.FromBase64String("5A9IQaGE0ilROaoxThmUjjmUzF3NRxpSQpm4Hm+/VTo="));
			versionHashes.Add("WAMessage", Convert.FromBase64String("m2CUa9KXTWD/Vq5Z5ZryQja+NOM6GqT3YyG8HlFRq4U="));
			versionHashes.Add("WAMessageDataItem", Convert.FromBase64String("egi1cp6MenetyRhAXkB9eJagoZZDqFnG+CJYItwG5c4="));
			versionHashes.Add("WAMessageInfo", Convert.FromBase64String("wp9GrwH/lqQ6AewpbnZAa+bqaZrRk6MIB2R06ezJ+GM="));
			versionHashes.Add("WAProfilePictureItem", Convert.FromBase64String("1hxXtAGIcw9H05Jk/hqNbr9DulKQfO62nZryrt9ENt0="));
			versionHashes.Add("WAProfilePushName", Convert.FromBase64String("a0yoL9zv2lEbusS9T6ty+DSQ1gNEl033Y4T2CmwJAt4="));
			versionHashes.Add("WAVCardMention", Convert.FromBase64String("+fHT1s28GefKfUQONYjLiZRrI1Bo0lM3JNA3ZS+ZhPg="));
			versionHashes.Add("WAZ1PaymentTransaction", Convert.FromBase64String("oquz/d0WrCIdfQ39lX8EeacTnIRuZo6/A21CeXmBZkQ="));
			ZALRELIN.Serialization.NSArray versionIdentifiers = new ZALRELIN.Serialization.NSArray();
			versionIdentifiers.Add("2.12.14");
			ZALRELIN.Serialization.NSDictionary metadata = new ZALRELIN.Serialization.NSDictionary();
			metadata.Add("BizChatSystemMessageAddedForTwoTiers", true);
			metadata.Add("GroupsRequested", 1.5457051503346729E+09);
			metadata.Add("ListsRequested", true);
			metadata.Add("MediaSectionID", true);
			metadata.Add("NSPersistenceFrameworkVersion", 866);
			metadata.Add("NSStoreModelVersionHashes", versionHashes);
			metadata.Add("NSStoreModelVersionHashesVersion", 3);
			metadata.Add("NSStoreModelVersionIdentifiers", versionIdentifiers);
			metadata.Add("NSStoreType", "SQLite");
			metadata.Add("VCardsMentionsIndex", new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc));
			metadata.Add("_NSAutoVacuumLevel", 2);
			metadata.Add("s.docIDOffset", 4);
			metadata.Add("wa.futureproofVersion", 1);
			metadata.Add("wa.repairedIndexes", 1);
			return metadata.GetBytes(ZALRELIN.Serialization.NSPropertyListFormat.Binary);
		}

		public int GetWhatsappChatCount()
		{
			return this.helper.ExecuteIntScalar("select count(*) from ZWACHATSESSION", null);
		}

		/// <summary>
		/// This counts rows in ZWAGROUPMEMBER for the chat, not rows in ZWAMESSAGE.
		/// </summary>
		public int GetWhatsappChatMsgCount(int chatid)
		{
			return this.helper.ExecuteIntScalar("select count(*) from ZWAGROUPMEMBER where ZCHATSESSION = @chatid ", new SQLiteParameter[]
			{
				new SQLiteParameter("@chatid", chatid)
			});
		}

		public int GetWhatsappMsgTotalCount()
		{
			// Messages with a null ZTEXT are left out of this count.
			return this.helper.ExecuteIntScalar("select count(*) from ZWAMESSAGE where ZTEXT is not null", null);
		}

		public IList<BaseWhatsappMsgThreadRecord> GetItems()
		{
			return this.GetChatslist();
		}

		public long GetTotalAttachmentSize()
		{
			long totalSize = 0L;
			// The filter uses the column alias, so rows with a null, zero or negative size are
			// skipped.
			string sqlStr = "select ZFILESIZE as filesize from ZWAMEDIAITEM where filesize > 0";
			using (SQLiteDataReader reader = this.helper.ExecuteReader(sqlStr, new SQLiteParameter[0]))
			{
				while (reader.Read())
				{
					// Each size is read as Int32 and summed into a long, so the total can pass int
					// range even though each row cannot.
					totalSize += (long)reader.GetInt32(0);
				}
			}
			return totalSize;
		}

		public IList<BaseWhatsappMsgAttachmentRecord> GetWhatsappAttachmentsItem()
		{
			List<BaseWhatsappMsgAttachmentRecord> list = new List<BaseWhatsappMsgAttachmentRecord>();
			foreach (WhatsappAttachment attachment in this.helper.ExecuteDataList<WhatsappAttachment>(WhatsappMsgSql.selectWhatsappAttachment))
			{
				BaseWhatsappMsgAttachmentRecord baseWhatsappMsgAttachmentRecord = new BaseWhatsappMsgAttachmentRecord();
				attachment.Fill(baseWhatsappMsgAttachmentRecord);
				list.Add(baseWhatsappMsgAttachmentRecord);
			}
			return list;
		}

		public int GetWhatsappAttachmentsCount()
		{
			return this.helper.ExecuteIntScalar("select count(*) from ZWAMEDIAITEM", null);
		}

		private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
		{
			return this.UpdateTableByDataItem(tableName, dataItem, null, currentObj);
		}

		private int GetLastInsertRowId()
		{
			return (int)this.helper.GetLastInsertRowId();
		}

		private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
		{
			// After a Create, the new row id is copied back to the item. Other states leave Id
			// unchanged.
			int changedRows = SqliteHelperHelper.UpdateTableByDataItem(this.helper, tableName, dataItem.ItemState, originalObj, currentObj);
			if (changedRows > 0 && dataItem.ItemState == DataItemState.Create)
			{
				dataItem.Id = this.GetLastInsertRowId();
			}
			return changedRows;
		}

		/// <summary>
		/// Child rows are deleted first, per message and then per chat, so no attachment or info
		/// rows are left pointing at a removed message. Only messages listed in the thread item
		/// have their attachments removed. This always returns 0.
		/// </summary>
		private int DeleteThread(IWhatsappThread thread)
		{
			for (int i = 0; i < thread.WhatsappMsgItems.Count; i++)
			{
				SQLiteParameter[] parms = new SQLiteParameter[]
				{
					new SQLiteParameter("@msgid", thread.WhatsappMsgItems[i].Id)
				};
				this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteAttachment, parms);
				this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteAttachmentUrl, parms);
				this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteMsgInfo, parms);
			}
			SQLiteParameter[] parms2 = new SQLiteParameter[]
			{
				new SQLiteParameter("@chatid", thread.Id)
			};
			this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteMessage, parms2);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteGroup, parms2);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteGroupMember, parms2);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteChat, parms2);
			return 0;
		}

		internal int AddGroupMembers(BaseWhatsappMessageThreadItem<BaseWhatsappMsgThreadRecord> thread)
		{
			int result = 0;
			// A group row is written only when there are two or more numbers. With fewer, the
			// result stays 0 and AddThread records 0 as the chat's group.
			if (thread.Numbers != null && thread.Numbers.Length > 1)
			{
				this.maxgroupid++;
				SQLiteParameter[] parms = new SQLiteParameter[]
				{
					new SQLiteParameter("@maxgroupid", this.maxgroupid),
					new SQLiteParameter("@groupzent", this.groupzent),
					new SQLiteParameter("@groupzopt", 3),
					new SQLiteParameter("@chatid", thread.Id),
					new SQLiteParameter("@createtime", thread.Time),
					new SQLiteParameter("@subjecttime", thread.Time),
					new SQLiteParameter("@createJID", thread.Numbers[0]),
					new SQLiteParameter("@pictureid", string.Empty),
					new SQLiteParameter("@srcJID", thread.Numbers[0]),
					new SQLiteParameter("@subjectownerJID", thread.Numbers[0])
				};
				int insertedRows = this.helper.ExecuteNonQuery(WhatsappMsgSql.insertGroupInfo, parms);
				// If the group insert changes no rows, no members are added, but maxgroupid has
				// already moved on.
				if (insertedRows > 0)
				{
					this.helper.ExecuteNonQuery(WhatsappMsgSql.updateGroupMaxid, new SQLiteParameter[]
					{
						new SQLiteParameter("@maxid", this.maxgroupid)
					});
					result = this.maxgroupid;
					int isAdmin = 0;
					bool isFirstNumber = true;
					string[] numbers = thread.Numbers;
					foreach (string value in numbers)
					{
						this.maxmemberid++;
						isAdmin = 0;
						// Only the first number in the list is marked admin (1). All the others
						// get 0.
						if (isFirstNumber)
						{
							isFirstNumber = false;
							isAdmin = 1;
						}
						SQLiteParameter[] parms2 = new SQLiteParameter[]
						{
							new SQLiteParameter("@maxmemberid", this.maxmemberid),
							new SQLiteParameter("@zmemberent", this.zmemberent),
							new SQLiteParameter("@zmemberopt", 2),
							new SQLiteParameter("@isadmin", isAdmin),
							new SQLiteParameter("@chatid", thread.Id),
							new SQLiteParameter("@contactuid", thread.Record.contactuid),
							new SQLiteParameter("@contactname", string.Empty),
							new SQLiteParameter("@memberJID", value)
						};
						this.helper.ExecuteNonQuery(WhatsappMsgSql.insertGroupMember, parms2);
						this.helper.ExecuteNonQuery(WhatsappMsgSql.updateGroupMemberMaxid, new SQLiteParameter[]
						{
							new SQLiteParameter("@maxid", this.maxmemberid)
						});
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Messages are inserted before the chat row, using the chat id reserved up front.
		/// </summary>
		internal void AddThread(BaseWhatsappMessageThreadItem<BaseWhatsappMsgThreadRecord> thread, int groupid)
		{
			this.maxchatid++;
			int i = 0;
			while (i < thread.Record.msglist.Count)
			{
				this.AddWhatsappMsg(thread.Record.msglist[i], this.maxchatid);
				i++;
			}
			// Chat status is 1 for group chats and -5 for everything else.
			int chatStatus = -5;
			if (thread.Record.chattype == ChatType.GroupChat)
			{
				chatStatus = 1;
			}
			SQLiteParameter[] parms = new SQLiteParameter[]
			{
				new SQLiteParameter("@maxchatid", this.maxchatid),
				new SQLiteParameter("@zchatent", this.zchatent),
				new SQLiteParameter("@zchatopt", thread.Record.msglist.Count * 2),
				new SQLiteParameter("@msgcount", thread.Record.msglist.Count),
				new SQLiteParameter("@chattype", thread.Record.chattype),
				new SQLiteParameter("@status", chatStatus),
				new SQLiteParameter("@groupinfo", groupid),
				new SQLiteParameter("@lastmsgid", thread.Record.lastmsgid),
				new SQLiteParameter("@lastmsgtime", thread.Record.modifytime),
				new SQLiteParameter("@contactuid", thread.Record.contactuid),
				new SQLiteParameter("@etag", null),
				new SQLiteParameter("@partnername", thread.Record.chatname)
			};
			this.helper.ExecuteNonQuery(WhatsappMsgSql.insertChat, parms);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.updateChatMaxid, new SQLiteParameter[]
			{
				new SQLiteParameter("@maxid", this.maxchatid)
			});
		}

		/// <summary>
		/// A message with no attachments becomes one row. A message with N attachments becomes N
		/// message rows, each with the same text and fields plus its own attachment id.
		/// </summary>
		internal void AddWhatsappMsg(BaseWhatsappMessageRecord msgitem, int chatid)
		{
			int attachmentId = 0;
			// groupMemberId is never changed, so it is always 0.
			int groupMemberId = 0;
			if (msgitem.attachmentslist.Count <= 0)
			{
				this.maxmsgid++;
				SQLiteParameter[] parms = new SQLiteParameter[]
				{
					new SQLiteParameter("@maxmsgid", this.maxmsgid),
					new SQLiteParameter("@zmsgent", this.msgent),
					new SQLiteParameter("@zmsgopt", 3),
					new SQLiteParameter("@isfromme", msgitem.isfromme),
					new SQLiteParameter("@sort", msgitem.sort),
					new SQLiteParameter("@chatid", chatid),
					new SQLiteParameter("@groupmemberid", groupMemberId),
					new SQLiteParameter("@attachmentid", null),
					new SQLiteParameter("@msgtime", msgitem.time),
					new SQLiteParameter("@sendtime", msgitem.sendtime),
					new SQLiteParameter("@fromJID", msgitem.fromJID),
					new SQLiteParameter("@hash", null),
					new SQLiteParameter("@pushname", msgitem.msgname),
					new SQLiteParameter("@stanzaid", msgitem.stanzaid),
					new SQLiteParameter("@text", msgitem.text),
					new SQLiteParameter("@toJID", msgitem.toJID)
				};
				this.helper.ExecuteNonQuery(WhatsappMsgSql.insertMessage, parms);
				this.helper.ExecuteNonQuery(WhatsappMsgSql.updateMsgMaxid, new SQLiteParameter[]
				{
					new SQLiteParameter("@maxid", this.maxmsgid)
				});
				return;
			}
			for (int i = 0; i < msgitem.attachmentslist.Count; i++)
			{
				this.maxmsgid++;
				// The attachment row is written before its message row. Its Z_OPT points at the
				// message id that was just reserved.
				attachmentId = this.AddWhatsappAttachment(msgitem.attachmentslist[i], this.maxmsgid);
				SQLiteParameter[] parms2 = new SQLiteParameter[]
				{
					new SQLiteParameter("@maxmsgid", this.maxmsgid),
					new SQLiteParameter("@zmsgent", this.msgent),
					new SQLiteParameter("@zmsgopt", 3),
					new SQLiteParameter("@isfromme", msgitem.isfromme),
					new SQLiteParameter("@sort", msgitem.sort),
					new SQLiteParameter("@chatid", chatid),
					new SQLiteParameter("@groupmemberid", groupMemberId),
					new SQLiteParameter("@attachmentid", attachmentId),
					new SQLiteParameter("@msgtime", msgitem.time),
					new SQLiteParameter("@sendtime", msgitem.sendtime),
					new SQLiteParameter("@fromJID", msgitem.fromJID),
					new SQLiteParameter("@hash", null),
					new SQLiteParameter("@pushname", msgitem.msgname),
					new SQLiteParameter("@stanzaid", msgitem.stanzaid),
					new SQLiteParameter("@text", msgitem.text),
					new SQLiteParameter("@toJID", msgitem.toJID)
				};
				this.helper.ExecuteNonQuery(WhatsappMsgSql.insertMessage, parms2);
				this.helper.ExecuteNonQuery(WhatsappMsgSql.updateMsgMaxid, new SQLiteParameter[]
				{
					new SQLiteParameter("@maxid", this.maxmsgid)
				});
			}
		}

		private int AddWhatsappAttachment(BaseWhatsappMsgAttachmentRecord attachment, int msgid)
		{
			this.maxattachid++;
			SQLiteParameter[] parms = new SQLiteParameter[]
			{
				new SQLiteParameter("@attachmentid", this.maxattachid),
				new SQLiteParameter("@attachzent", this.attachzent),
				new SQLiteParameter("@attachzopt", 8),
				new SQLiteParameter("@filesize", attachment.fileSize),
				new SQLiteParameter("@duration", attachment.duration),
				new SQLiteParameter("@msgid", msgid),
				new SQLiteParameter("@latitude", attachment.latitude),
				new SQLiteParameter("@longitude", attachment.longitude),
				new SQLiteParameter("@mediaurltime", attachment.modifiedTime),
				new SQLiteParameter("@attachmentpath", attachment.path),
				new SQLiteParameter("@mediaurl", attachment.attachmenturl),
				new SQLiteParameter("@title", attachment.text),
				new SQLiteParameter("@vcardname", attachment.vcardname),
				new SQLiteParameter("@vcardstring", this.maxattachid),
				new SQLiteParameter("@thumbpath", attachment.thumbpath),
				new SQLiteParameter("@mediakey", null),
				new SQLiteParameter("@metadata", null)
			};
			this.helper.ExecuteNonQuery(WhatsappMsgSql.insertAttachment, parms);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.updateAttachmentMaxid, new SQLiteParameter[]
			{
				new SQLiteParameter("@maxid", this.maxattachid)
			});
			return this.maxattachid;
		}

		/// <summary>
		/// The counters load on the first update. Modified items and unknown states change nothing
		/// and return 0.
		/// </summary>
		public int UpdateItem(BaseWhatsappMessageThreadItem<BaseWhatsappMsgThreadRecord> thread)
		{
			this.InitWhatsappKeys();
			int result = 0;
			switch (thread.ItemState)
			{
			case DataItemState.Create:
			{
				// The group has to be inserted first, because its id is saved on the chat row.
				int groupid = this.AddGroupMembers(thread);
				this.AddThread(thread, groupid);
				break;
			}
			case DataItemState.Delete:
				result = this.DeleteThread(thread);
				break;
			case DataItemState.Modified:
				break;
			}
			return result;
		}

		public int UpdateAttachment(IWhatsappAttachment attachment)
		{
			return 0;
		}

		/// <summary>
		/// This empties every message table but does not reset the max ids in the primary key
		/// table, so later inserts keep counting up from the old values.
		/// </summary>
		public int ClearAll()
		{
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearAttachment);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearAttachmentUrl);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearChat);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearGroup);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearGroupMember);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearMessage);
			this.helper.ExecuteNonQuery(WhatsappMsgSql.clearMsgInfo);
			return 0;
		}

		/// <summary>
		/// Pair each call with EndUpdate. Until then, all writes go through the open transaction.
		/// </summary>
		public void BeginUpdate()
		{
			this.helper.Open();
			this.transaction = this.helper.Connection.BeginTransaction();
		}

		public void EndUpdate()
		{
			// The field is cleared before commit, so a second EndUpdate does nothing, even if the
			// commit failed.
			SQLiteTransaction openTransaction = this.transaction;
			this.transaction = null;
			if (openTransaction != null)
			{
				try
				{
					openTransaction.Commit();
				}
				catch (Exception)
				{
					// If the commit fails, the transaction is rolled back and the original
					// exception is rethrown. The transaction is disposed either way.
					openTransaction.Rollback();
					throw;
				}
				finally
				{
					openTransaction.Dispose();
				}
			}
		}

		/// <summary>
		/// One query runs per chat and one per message, so the number of queries grows with the
		/// number of messages.
		/// </summary>
		private List<BaseWhatsappMsgThreadRecord> GetChatslist()
		{
			List<BaseWhatsappMsgThreadRecord> list = new List<BaseWhatsappMsgThreadRecord>();
			foreach (WhatsappChat chat in this.helper.ExecuteDataList<WhatsappChat>(WhatsappMsgSql.selectWhatsappChats, null))
			{
				List<BaseWhatsappMessageRecord> chatsMsglist = this.GetChatsMsglist(chat.chatid);
				BaseWhatsappMsgThreadRecord baseWhatsappMsgThreadRecord = new BaseWhatsappMsgThreadRecord();
				chat.Fill(baseWhatsappMsgThreadRecord, chatsMsglist);
				list.Add(baseWhatsappMsgThreadRecord);
			}
			return list;
		}

		private List<BaseWhatsappMessageRecord> GetChatsMsglist(int chatid)
		{
			List<BaseWhatsappMessageRecord> list = new List<BaseWhatsappMessageRecord>();
			foreach (WhatsappMsg msg in this.helper.ExecuteDataList<WhatsappMsg>(WhatsappMsgSql.selectWhatsappMsgFromChatid, new SQLiteParameter[]
			{
				new SQLiteParameter("@chatid", chatid)
			}))
			{
				List<BaseWhatsappMsgAttachmentRecord> msgAttachmentlist = this.GetMsgAttachmentlist(msg.msgid);
				BaseWhatsappMessageRecord baseWhatsappMessageRecord = new BaseWhatsappMessageRecord();
				msg.Fill(baseWhatsappMessageRecord, msgAttachmentlist);
				list.Add(baseWhatsappMessageRecord);
			}
			return list;
		}

		private List<BaseWhatsappMsgAttachmentRecord> GetMsgAttachmentlist(int msgid)
		{
			List<BaseWhatsappMsgAttachmentRecord> list = new List<BaseWhatsappMsgAttachmentRecord>();
			foreach (WhatsappAttachment attachment in this.helper.ExecuteDataList<WhatsappAttachment>(WhatsappMsgSql.selectWhatsappAttachmentFromMsgid, new SQLiteParameter[]
			{
				new SQLiteParameter("@msgid", msgid)
			}))
			{
				BaseWhatsappMsgAttachmentRecord baseWhatsappMsgAttachmentRecord = new BaseWhatsappMsgAttachmentRecord();
				attachment.Fill(baseWhatsappMsgAttachmentRecord);
				list.Add(baseWhatsappMsgAttachmentRecord);
			}
			return list;
		}

		public void Dispose()
		{
			this.helper.Dispose();
		}
	}
}
