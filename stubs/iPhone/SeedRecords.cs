// Stand-in phone (see iPhone.csproj): the rest of what the phone holds at its first start, made
// from seed.json in Apple's schema (the tables, columns and keys the program reads and writes):
// the calendar database with its events and reminders (Calendar.sqlitedb), the notes store
// (NoteStore.sqlite of the notes app group, iOS 10), Safari's bookmarks (Bookmarks.db) and
// history (History.db in Safari's container), the voicemails (voicemail.db with their audio),
// the clock's alarms (com.apple.mobiletimer.plist) and the block list
// (com.apple.cmfsyncagent.plist), and the files of message attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Claunia.PropertyList;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace StandIn.Phone
{
	internal partial class Seed
	{
		private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private JArray List(string key)
		{
			return (JArray)this.seed[key] ?? new JArray();
		}

		/// <summary>
		/// Builds the records' databases and files and puts them into the store.
		/// </summary>
		private void BuildRecords(BackupStore store, string temp)
		{
			string calendar = Path.Combine(temp, "Calendar.sqlitedb");
			this.BuildCalendar(calendar);
			store.PutFile("HomeDomain", "Library/Calendar/Calendar.sqlitedb", calendar, null);

			string notes = Path.Combine(temp, "NoteStore.sqlite");
			this.BuildNotes(notes);
			store.PutFile("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite", notes, null);

			string bookmarks = Path.Combine(temp, "Bookmarks.db");
			this.BuildBookmarks(bookmarks);
			store.PutFile("HomeDomain", "Library/Safari/Bookmarks.db", bookmarks, null);

			string history = Path.Combine(temp, "History.db");
			this.BuildHistory(history);
			store.PutFile("AppDomain-com.apple.mobilesafari", "Library/Safari/History.db", history, null);

			string voicemail = Path.Combine(temp, "voicemail.db");
			this.BuildVoicemail(voicemail, store, temp);
			store.PutFile("HomeDomain", "Library/Voicemail/voicemail.db", voicemail, null);

			string alarms = Path.Combine(temp, "com.apple.mobiletimer.plist");
			this.BuildAlarms(alarms);
			store.PutFile("HomeDomain", "Library/Preferences/com.apple.mobiletimer.plist", alarms, null);

			string blocked = Path.Combine(temp, "com.apple.cmfsyncagent.plist");
			this.BuildBlockList(blocked);
			store.PutFile("HomeDomain", "Library/Preferences/com.apple.cmfsyncagent.plist", blocked, null);

			foreach (KeyValuePair<string, byte[]> file in this.attachmentFiles)
			{
				string path = Path.Combine(temp, Guid.NewGuid().ToString("N"));
				File.WriteAllBytes(path, file.Value);
				store.PutFile("MediaDomain", file.Key, path, null);
			}
		}

		#region calendar

		private static readonly string[] calendarSchema =
		{
			"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key))",
			"CREATE TABLE Store (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, default_alarm_offset INTEGER, type INTEGER, constraint_path TEXT, disabled INTEGER, external_id TEXT, persistent_id TEXT, flags INTEGER, display_order INTEGER)",
			"CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, store_id INTEGER, title TEXT, flags INTEGER, color TEXT, color_is_display INTEGER, type TEXT, supported_entity_types INTEGER, external_id TEXT, external_mod_tag TEXT, external_id_tag TEXT, external_rep BLOB, display_order INTEGER, UUID TEXT, shared_owner_name TEXT, shared_owner_address TEXT, sharing_status INTEGER, sharing_invitation_response INTEGER, published_URL TEXT, is_published INTEGER, invitation_status INTEGER, sync_token TEXT, self_identity_id INTEGER, owner_identity_id INTEGER, notes TEXT, bulk_requests BLOB, subcal_account_id TEXT, push_key TEXT, digest BLOB, refresh_date REAL, subscription_id TEXT, last_sync_start REAL, last_sync_end REAL, subcal_url TEXT, refresh_interval INTEGER, pubcal_account_id TEXT, shared_owner_url TEXT, locale TEXT)",
			"CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location_id INTEGER, description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER, orig_item_id INTEGER, orig_date REAL, organizer_id INTEGER, self_attendee_id INTEGER, status INTEGER, availability INTEGER, privacy_level INTEGER, url TEXT, last_modified REAL, sequence_num INTEGER, birthday_id INTEGER, modified_properties INTEGER, external_tracking_status INTEGER, external_id TEXT, external_mod_tag TEXT, unique_identifier TEXT, external_schedule_id TEXT, external_rep BLOB, response_comment TEXT, hidden INTEGER, has_recurrences INTEGER, has_attendees INTEGER, UUID TEXT, entity_type INTEGER, priority INTEGER, due_date REAL, due_tz TEXT, due_all_day INTEGER, completion_date REAL, creation_date REAL, conference TEXT, display_order INTEGER, created_by_id INTEGER, modified_by_id INTEGER, shared_item_created_date REAL, shared_item_created_tz TEXT, shared_item_modified_date REAL, shared_item_modified_tz TEXT, invitation_status INTEGER, action TEXT, client_location_id INTEGER, can_forward INTEGER)",
			"CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, address TEXT, latitude REAL, longitude REAL, reference_frame INTEGER, radius REAL, client_location_id INTEGER, map_kit_handle BLOB, route_type TEXT, item_owner_id INTEGER, alarm_owner_id INTEGER)",
			"CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, frequency INTEGER, interval INTEGER, week_start INTEGER, count INTEGER, cached_end_date REAL, cached_end_date_tz TEXT, end_date REAL, specifier TEXT, by_month_months INTEGER, owner_id INTEGER, external_id TEXT, external_mod_tag TEXT, external_id_tag TEXT, external_rep BLOB, UUID TEXT)",
			"CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, trigger_date REAL, trigger_interval INTEGER, type INTEGER, proximity INTEGER, disabled INTEGER, location_id INTEGER, calendar_id INTEGER, owner_id INTEGER, calendaritem_owner_id INTEGER, external_id TEXT, external_mod_tag TEXT, external_id_tag TEXT, external_rep BLOB, acknowledged_date REAL, default_time_of_day_offset INTEGER, UUID TEXT)",
			"CREATE TABLE OccurrenceCache (day REAL, event_id INTEGER, calendar_id INTEGER, store_id INTEGER, occurrence_date REAL, occurrence_start_date REAL, occurrence_end_date REAL, next_reminder_date REAL)",
			"CREATE TABLE OccurrenceCacheDays (calendar_id INTEGER, store_id INTEGER, day REAL, count INTEGER)",
			"CREATE TABLE AlarmChanges (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record INTEGER, type INTEGER, calendar_id INTEGER, store_id INTEGER)",
			"CREATE TABLE CalendarItemChanges (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record INTEGER, type INTEGER, calendar_id INTEGER, store_id INTEGER)",
			"CREATE TABLE RecurrenceChanges (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record INTEGER, type INTEGER, calendar_id INTEGER, store_id INTEGER)",
			"CREATE TABLE CalendarChanges (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record INTEGER, type INTEGER, store_id INTEGER)",
			"INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('_ClientVersion', '16016')",
			"INSERT INTO Store (name, type, disabled, flags, display_order) VALUES ('Default', 0, 0, 0, 0)",
		};

		/// <summary>
		/// The events' calendars (entity types 4) and the reminders' lists (8) with their items
		/// (entity_type 2 for events, 3 for reminders); times count seconds from 2001.
		/// </summary>
		private void BuildCalendar(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				foreach (string sql in calendarSchema)
				{
					Execute(db, sql);
				}
				Dictionary<string, long> calendars = new Dictionary<string, long>();
				foreach (JObject item in this.List("calendars"))
				{
					string title = (string)item["title"];
					calendars[title] = Insert(db, "INSERT INTO Calendar (store_id, title, flags, color, color_is_display, supported_entity_types, display_order, UUID) VALUES (1, @title, 0, @color, 1, @types, @order, @uuid)",
						"@title", title, "@color", (string)item["color"] ?? "#1BADF8", "@types", (bool?)item["reminders"] == true ? 8 : 4, "@order", calendars.Count, "@uuid", NewGuid());
				}
				foreach (JObject item in this.List("events"))
				{
					double start = Seconds2001((string)item["start"]);
					long id = Insert(db, "INSERT INTO CalendarItem (summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, organizer_id, self_attendee_id, status, availability, privacy_level, url, sequence_num, birthday_id, modified_properties, external_tracking_status, unique_identifier, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_all_day, creation_date, last_modified) " +
						"VALUES (@summary, 0, @description, @start, 'Europe/Berlin', @end, @allDay, @calendar, 0, 0, 0, 0, 0, 0, NULL, 0, 0, 0, 0, @uid, 0, 0, 0, @uuid, 2, 0, 0, @start, @start)",
						"@summary", (string)item["title"], "@description", (string)item["notes"], "@start", start, "@end", Seconds2001((string)item["end"]),
						"@allDay", (bool?)item["allDay"] == true ? 1 : 0, "@calendar", calendars[(string)item["calendar"]], "@uid", NewGuid(), "@uuid", NewGuid());
					if (item["place"] != null)
					{
						long location = Insert(db, "INSERT INTO Location (title, item_owner_id, alarm_owner_id) VALUES (@title, @owner, 0)", "@title", (string)item["place"], "@owner", id);
						Execute(db, "UPDATE CalendarItem SET location_id = @location WHERE ROWID = @id", "@location", location, "@id", id);
					}
					if (item["alarmMinutes"] != null)
					{
						Execute(db, "INSERT INTO Alarm (trigger_interval, type, proximity, disabled, location_id, calendaritem_owner_id, owner_id, UUID) VALUES (@interval, 0, 0, 0, 0, @owner, @owner, @uuid)",
							"@interval", -60 * (int)item["alarmMinutes"], "@owner", id, "@uuid", NewGuid());
					}
					Execute(db, "INSERT INTO OccurrenceCache (day, event_id, calendar_id, store_id, occurrence_date, occurrence_end_date) VALUES (@day, @id, @calendar, 1, @start, @end)",
						"@day", Math.Floor(start / 86400) * 86400, "@id", id, "@calendar", calendars[(string)item["calendar"]], "@start", start, "@end", Seconds2001((string)item["end"]));
				}
				foreach (JObject item in this.List("reminders"))
				{
					double created = Seconds2001((string)item["created"]);
					Execute(db, "INSERT INTO CalendarItem (summary, location_id, client_location_id, description, start_date, end_date, all_day, calendar_id, last_modified, unique_identifier, has_recurrences, UUID, entity_type, priority, due_date, due_all_day, creation_date, can_forward, hidden) " +
						"VALUES (@summary, 0, 0, @description, @created, NULL, 0, @list, @created, @uid, 0, @uuid, 3, @priority, @due, 0, @created, 1, 0)",
						"@summary", (string)item["title"], "@description", (string)item["notes"], "@created", created, "@list", calendars[(string)item["list"]],
						"@uid", NewGuid(), "@uuid", NewGuid(), "@priority", (int?)item["priority"] ?? 0, "@due", item["due"] == null ? (object)null : Seconds2001((string)item["due"]));
				}
			}
		}

		#endregion

		#region notes

		private static readonly string[] notesSchema =
		{
			"CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
			"CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGEFILTERTYPE INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZPARENTATTACHMENT INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT INTEGER, ZTYPE INTEGER, ZACCOUNT1 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZINTEGERID INTEGER, ZLEGACYNOTEINTEGERID INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZACCOUNT2 INTEGER, ZNOTEDATA INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT3 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERSMODIFICATIONDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR UNIQUE, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZSERVERRECORD BLOB, ZSERVERSHARE BLOB, ZUSERSPECIFICSERVERRECORD BLOB, ZREMOTEFILEURL BLOB, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZCRYPTOVERIFIER BLOB );",
			"CREATE TABLE ZICNOTECHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZFOLDER INTEGER, ZLEGACYNOTEINTEGERIDS BLOB, ZNOTEIDENTIFIERS BLOB );",
			"CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
			"CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER );",
			"CREATE TABLE Z_11NOTES ( Z_11FOLDERS INTEGER, Z_8NOTES INTEGER, PRIMARY KEY (Z_11FOLDERS, Z_8NOTES) );",
			"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
			"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (1, 'ICCloudState', 0, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (2, 'ICCloudSyncingObject', 0, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (3, 'ICAttachment', 2, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (4, 'ICAttachmentPreviewImage', 2, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (7, 'ICMedia', 2, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (8, 'ICNote', 2, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (9, 'ICNoteContainer', 2, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (10, 'ICAccount', 9, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (11, 'ICFolder', 9, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (14, 'ICNoteChange', 0, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (15, 'ICNoteData', 0, 0)",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (18, 'NextId', 0, 0)",
		};

		/// <summary>
		/// The note's text as the notes store keeps it: a message whose text field (0x12, with its
		/// length as a varint) follows the marker 08 00 10 00, gzipped.
		/// </summary>
		private static byte[] NoteData(string text)
		{
			byte[] utf8 = Encoding.UTF8.GetBytes(text);
			List<byte> data = new List<byte> { 0x08, 0x00, 0x12, 0x00, 0x08, 0x00, 0x10, 0x00, 0x1A, 0x00, 0x12 };
			for (int length = utf8.Length; ; length >>= 7)
			{
				if (length < 0x80)
				{
					data.Add((byte)length);
					break;
				}
				data.Add((byte)(0x80 | (length & 0x7F)));
			}
			data.AddRange(utf8);
			data.AddRange(new byte[] { 0x1A, 0x10, 0x0A, 0x04, 0x08, 0x00, 0x10, 0x00 });
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
				{
					gzip.Write(data.ToArray(), 0, data.Count);
				}
				return output.ToArray();
			}
		}

		/// <summary>
		/// The "On My iPhone" account (ICAccount) with its Notes folder (ICFolder) and the notes
		/// (ICNote, their text in ZICNOTEDATA, in the folder through Z_11NOTES); each object has
		/// its ZICCLOUDSTATE row. Times count seconds from 2001.
		/// </summary>
		private void BuildNotes(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				foreach (string sql in notesSchema)
				{
					Execute(db, sql);
				}
				double now = (DateTime.UtcNow - Epoch2001).TotalSeconds;
				Execute(db, "INSERT INTO ZICCLOUDSTATE (Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) VALUES (1, 1, 1, 0, 0, 0, 1, 10, @now)", "@now", now);
				Execute(db, "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, Z_OPT, ZMARKEDFORDELETION, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZACCOUNTTYPE, ZIDENTIFIER, ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZNAME) " +
					"VALUES (1, 10, 1, 0, 1, 1, 0, NULL, 3, 'LocalAccount', '3_On My iPhone', '', 'On My iPhone')");
				Execute(db, "INSERT INTO ZICCLOUDSTATE (Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) VALUES (2, 1, 1, 1, 0, 0, 2, 11, @now)", "@now", now);
				Execute(db, "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, Z_OPT, ZMARKEDFORDELETION, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZFOLDERTYPE, ZACCOUNT3, ZIDENTIFIER, ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZTITLE2) " +
					"VALUES (2, 11, 1, 0, 2, 0, 1, 1, 0, 1, 'DefaultFolder-LocalAccount', '3_On My iPhone', 'Notes', 'Notes')");
				int pk = 2;
				foreach (JObject note in this.List("notes"))
				{
					pk++;
					double time = Seconds2001((string)note["modified"]);
					string text = (string)note["text"];
					Execute(db, "INSERT INTO ZICCLOUDSTATE (Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) VALUES (@pk, 1, 1, 1, 0, 0, @pk, 8, @time)", "@pk", pk, "@time", time);
					Execute(db, "INSERT INTO ZICNOTEDATA (Z_PK, Z_ENT, Z_OPT, ZNOTE, ZDATA) VALUES (@pk, 15, 1, @pk, @data)", "@pk", pk, "@data", NoteData(text));
					Execute(db, "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZCLOUDSTATE, ZACCOUNT2, ZNOTEDATA, ZCREATIONDATE1, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZSUMMARY, ZTITLE1) " +
						"VALUES (@pk, 8, 1, 0, 0, 0, @pk, 1, @pk, @time, @time, @uid, @snippet, @snippet, @title)",
						"@pk", pk, "@time", time, "@uid", NewGuid(), "@snippet", text.Length > 40 ? text.Substring(0, 40) : text, "@title", (string)note["title"]);
					Execute(db, "INSERT INTO Z_11NOTES (Z_11FOLDERS, Z_8NOTES) VALUES (2, @pk)", "@pk", pk);
				}
				Execute(db, "UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME IN ('ICCloudState', 'ICCloudSyncingObject', 'ICNoteData')", "@max", pk);
			}
		}

		#endregion

		#region Safari

		/// <summary>
		/// The bookmarks table: the root (0), the favorites bar and the reading list (special
		/// folders), then the seed's folders and links, each under its folder (none: the root).
		/// </summary>
		private void BuildBookmarks(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				Execute(db, "CREATE TABLE bookmarks (id INTEGER PRIMARY KEY AUTOINCREMENT, special_id INTEGER DEFAULT 0, parent INTEGER, type INTEGER, title TEXT, url TEXT COLLATE NOCASE, num_children INTEGER DEFAULT 0, editable INTEGER DEFAULT 1, deletable INTEGER DEFAULT 1, hidden INTEGER DEFAULT 0, hidden_ancestor_count INTEGER DEFAULT 0, order_index INTEGER NOT NULL, external_uuid TEXT, read INTEGER DEFAULT NULL, last_modified REAL DEFAULT NULL, server_id TEXT, sync_key TEXT, sync_data BLOB, added INTEGER DEFAULT 1, deleted INTEGER DEFAULT 0, extra_attributes BLOB DEFAULT NULL, local_attributes BLOB DEFAULT NULL, fetched_icon BOOL DEFAULT 0, icon BLOB DEFAULT NULL, dav_generation INTEGER DEFAULT 0, locally_added BOOL DEFAULT 0, archive_status INTEGER DEFAULT 0, syncable BOOL DEFAULT 1, web_filter_status INTEGER DEFAULT 0, modified_attributes UNSIGNED BIG INT NOT NULL DEFAULT 0)");
				Execute(db, "CREATE INDEX parent_index ON bookmarks (parent, order_index)");
				Execute(db, "INSERT INTO bookmarks (id, special_id, parent, type, title, editable, deletable, order_index, external_uuid) VALUES (0, 0, NULL, 1, 'Root', 0, 0, 0, 'Root')");
				Execute(db, "INSERT INTO bookmarks (id, special_id, parent, type, title, editable, deletable, order_index, external_uuid) VALUES (1, 1, 0, 1, 'BookmarksBar', 0, 0, 0, @uuid)", "@uuid", NewGuid());
				Execute(db, "INSERT INTO bookmarks (id, special_id, parent, type, title, editable, deletable, order_index, external_uuid) VALUES (2, 3, 0, 1, 'com.apple.ReadingList', 0, 0, 1, @uuid)", "@uuid", NewGuid());
				Dictionary<string, long> folders = new Dictionary<string, long>();
				double now = (DateTime.UtcNow - Epoch2001).TotalSeconds;
				foreach (JObject item in this.List("bookmarks"))
				{
					string folder = (string)item["folder"];
					long parent = folder != null ? folders[folder] : 0;
					bool isFolder = item["url"] == null;
					long id = Insert(db, "INSERT INTO bookmarks (special_id, parent, type, title, url, order_index, external_uuid, last_modified) VALUES (0, @parent, @type, @title, @url, (SELECT count(*) FROM bookmarks WHERE parent = @parent), @uuid, @now)",
						"@parent", parent, "@type", isFolder ? 1 : 0, "@title", (string)item["title"], "@url", (string)item["url"], "@uuid", NewGuid(), "@now", now);
					if (isFolder)
					{
						folders[(string)item["title"]] = id;
					}
				}
				Execute(db, "UPDATE bookmarks SET num_children = (SELECT count(*) FROM bookmarks AS b WHERE b.parent = bookmarks.id) WHERE type = 1");
			}
		}

		/// <summary>
		/// History.db: an item per address with its visit count, a visit per seed entry.
		/// </summary>
		private void BuildHistory(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				Execute(db, "CREATE TABLE history_items (id INTEGER PRIMARY KEY AUTOINCREMENT, url TEXT NOT NULL UNIQUE, domain_expansion TEXT NULL, visit_count INTEGER NOT NULL, daily_visit_counts BLOB NOT NULL, weekly_visit_counts BLOB NULL, autocomplete_triggers BLOB NULL, should_recompute_derived_visit_counts INTEGER NOT NULL, visit_count_score INTEGER NOT NULL)");
				Execute(db, "CREATE TABLE history_visits (id INTEGER PRIMARY KEY AUTOINCREMENT, history_item INTEGER NOT NULL REFERENCES history_items(id) ON DELETE CASCADE, visit_time REAL NOT NULL, title TEXT NULL, load_successful BOOLEAN NOT NULL DEFAULT 1, http_non_get BOOLEAN NOT NULL DEFAULT 0, synthesized BOOLEAN NOT NULL DEFAULT 0, redirect_source INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE, redirect_destination INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE, origin INTEGER NOT NULL DEFAULT 0, generation INTEGER NOT NULL DEFAULT 0, attributes INTEGER NOT NULL DEFAULT 0, score INTEGER NOT NULL DEFAULT 0)");
				Execute(db, "CREATE INDEX history_visits__last_visit ON history_visits (history_item, visit_time DESC, synthesized ASC)");
				Execute(db, "CREATE TABLE metadata (key TEXT NOT NULL UNIQUE, value)");
				Execute(db, "INSERT INTO metadata (key, value) VALUES ('version', 10)");
				foreach (JObject item in this.List("history"))
				{
					string url = (string)item["url"];
					long id = Insert(db, "INSERT INTO history_items (url, domain_expansion, visit_count, daily_visit_counts, should_recompute_derived_visit_counts, visit_count_score) VALUES (@url, @domain, 1, x'', 1, 100)",
						"@url", url, "@domain", new Uri(url).Host);
					Execute(db, "INSERT INTO history_visits (history_item, visit_time, title, load_successful) VALUES (@item, @time, @title, 1)",
						"@item", id, "@time", Seconds2001((string)item["time"]), "@title", (string)item["title"]);
				}
			}
		}

		#endregion

		#region voicemail, alarms, block list

		/// <summary>
		/// voicemail.db (date in seconds from 1970, flags bit 0: heard) with each voicemail's
		/// audio beside it as Library/Voicemail/ROWID.amr.
		/// </summary>
		private void BuildVoicemail(string path, BackupStore store, string temp)
		{
			using (SqliteConnection db = Open(path))
			{
				Execute(db, "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key))");
				Execute(db, "CREATE TABLE voicemail (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, remote_uid INTEGER, date INTEGER, token TEXT, sender TEXT, callback_num TEXT, duration INTEGER, expiration INTEGER, trashed_date INTEGER, flags INTEGER)");
				Execute(db, "CREATE INDEX date_index ON voicemail(date)");
				Execute(db, "INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('_ClientVersion', '11')");
				foreach (JObject item in this.List("voicemails"))
				{
					DateTime date = Time((string)item["date"]);
					long id = Insert(db, "INSERT INTO voicemail (remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags) VALUES ((SELECT ifnull(max(remote_uid), 0) + 1 FROM voicemail), @date, 'Invalid', @sender, @sender, @duration, 0, 0, @flags)",
						"@date", (long)(date - Epoch1970).TotalSeconds, "@sender", (string)item["sender"], "@duration", (int?)item["duration"] ?? 0, "@flags", (bool?)item["heard"] == true ? 1 : 0);
					string audio = Path.Combine(temp, id + ".amr");
					File.WriteAllBytes(audio, Encoding.ASCII.GetBytes("#!AMR\n" + (string)item["audio"]));
					store.PutFile("HomeDomain", "Library/Voicemail/" + id + ".amr", audio, null);
				}
			}
		}

		/// <summary>
		/// com.apple.mobiletimer.plist: the Alarms array.
		/// </summary>
		private void BuildAlarms(string path)
		{
			NSArray alarms = new NSArray();
			foreach (JObject item in this.List("alarms"))
			{
				NSDictionary alarm = new NSDictionary();
				alarm["alarmId"] = new NSString(NewGuid());
				alarm["title"] = new NSString((string)item["title"] ?? "Alarm");
				alarm["hour"] = new NSNumber((int)item["hour"]);
				alarm["minute"] = new NSNumber((int)item["minute"]);
				alarm["daySetting"] = new NSNumber((int?)item["days"] ?? 0);
				alarm["allowsSnooze"] = new NSNumber((bool?)item["snooze"] ?? true);
				alarm["sound"] = new NSString((string)item["sound"] ?? "<default>");
				alarm["vibrate"] = new NSNumber(true);
				alarm["enabled"] = new NSNumber((bool?)item["enabled"] ?? true);
				alarm["lastModified"] = new NSDate(DateTime.UtcNow);
				alarms.Add(alarm);
			}
			NSDictionary root = new NSDictionary();
			root["Alarms"] = alarms;
			root["AlarmsEnabled"] = new NSNumber(alarms.Count > 0);
			File.WriteAllBytes(path, BinaryPropertyListWriter.WriteToArray(root));
		}

		/// <summary>
		/// com.apple.cmfsyncagent.plist: the blocked numbers and addresses.
		/// </summary>
		private void BuildBlockList(string path)
		{
			NSArray entries = new NSArray();
			foreach (JObject item in this.List("blocked"))
			{
				NSDictionary entry = new NSDictionary();
				entry["__kCMFItemVersionKey"] = new NSNumber(1);
				string email = (string)item["email"];
				if (email != null)
				{
					entry["__kCMFItemTypeKey"] = new NSNumber(1);
					entry["__kCMFItemEmailUnformattedKey"] = new NSString(email);
				}
				else
				{
					NSDictionary phone = new NSDictionary();
					phone["__kCMFItemPhoneNumberNumberKey"] = new NSString((string)item["number"]);
					phone["__kCMFItemPhoneNumberCountryCodeKey"] = new NSString((string)item["country"] ?? "de");
					phone["__kCMFItemPhoneNumberUnformattedKey"] = new NSString((string)item["raw"] ?? (string)item["number"]);
					entry["__kCMFItemTypeKey"] = new NSNumber(0);
					entry["__kCMFItemPhoneNumberKey"] = phone;
				}
				entries.Add(entry);
			}
			NSDictionary root = new NSDictionary();
			root["__kCMFBlockListStoreArrayKey"] = entries;
			root["__kCMFBlockListStoreRevisionKey"] = new NSNumber(1);
			File.WriteAllBytes(path, BinaryPropertyListWriter.WriteToArray(root));
		}

		#endregion
	}
}
