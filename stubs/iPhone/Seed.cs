// Stand-in phone (see iPhone.csproj): what the phone holds at its first start, made from seed.json:
// the lockdown values, the media folders, the apps, and the phone's databases in Apple's schema
// (the tables and columns the program reads): the address book (AddressBook.sqlitedb with its
// images database), the messages (sms.db, the iOS 10 schema, with their attachments' files) and
// the call history (CallHistory.storedata), put into the backup store under their domains; the
// other records are in SeedRecords.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Claunia.PropertyList;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace StandIn.Phone
{
	internal partial class Seed
	{
		private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private readonly JObject seed;

		/// <summary>
		/// The files of the messages' attachments (MediaDomain path, content).
		/// </summary>
		private readonly Dictionary<string, byte[]> attachmentFiles = new Dictionary<string, byte[]>();

		private Seed(JObject seed)
		{
			this.seed = seed;
		}

		public static Seed Load(string path)
		{
			return new Seed(JObject.Parse(File.ReadAllText(path)));
		}

		private JObject Device
		{
			get { return (JObject)this.seed["device"] ?? new JObject(); }
		}

		private string DeviceString(string key, string defaultValue)
		{
			JToken value = this.Device[key];
			return value != null ? (string)value : defaultValue;
		}

		/// <summary>
		/// A seed's time (ISO 8601, UTC unless it says otherwise) in UTC.
		/// </summary>
		private static DateTime Time(string isoTime)
		{
			return DateTime.Parse(isoTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		private static double Seconds2001(string isoTime)
		{
			return (Time(isoTime) - Epoch2001).TotalSeconds;
		}

		private static string NewGuid()
		{
			return Guid.NewGuid().ToString().ToUpperInvariant();
		}

		#region lockdown values

		/// <summary>
		/// {Values: root values, Domains: {domain: values}} with a new unique device id.
		/// </summary>
		public NSDictionary MakeDeviceValues(byte[] devicePublicKeyPem, string systemBuid)
		{
			byte[] id = new byte[20];
			new Random().NextBytes(id);
			string udid = BitConverter.ToString(id).Replace("-", string.Empty).ToLowerInvariant();

			NSDictionary values = new NSDictionary();
			values["ActivationState"] = new NSString("Activated");
			values["BasebandVersion"] = new NSString(this.DeviceString("BasebandVersion", "3.70.00"));
			values["BluetoothAddress"] = new NSString(this.DeviceString("BluetoothAddress", "a0:b1:c2:d3:e4:f6"));
			values["BuildVersion"] = new NSString(this.DeviceString("BuildVersion", "14G60"));
			values["CPUArchitecture"] = new NSString("arm64");
			values["DeviceClass"] = new NSString(this.DeviceString("DeviceClass", "iPhone"));
			values["DeviceColor"] = new NSString(this.DeviceString("DeviceColor", "1"));
			values["DeviceEnclosureColor"] = new NSString(this.DeviceString("DeviceEnclosureColor", "1"));
			values["DeviceName"] = new NSString(this.DeviceString("DeviceName", "Stand-in phone"));
			values["DevicePublicKey"] = new NSData(devicePublicKeyPem);
			values["HardwareModel"] = new NSString(this.DeviceString("HardwareModel", "D101AP"));
			values["InternationalMobileEquipmentIdentity"] = new NSString(this.DeviceString("IMEI", "355300000000017"));
			values["PasswordProtected"] = new NSNumber(false);
			values["PhoneNumber"] = new NSString(this.DeviceString("PhoneNumber", "+49 151 00000000"));
			values["ProductName"] = new NSString("iPhone OS");
			values["ProductType"] = new NSString(this.DeviceString("ProductType", "iPhone9,3"));
			values["ProductVersion"] = new NSString(this.DeviceString("ProductVersion", "10.3.3"));
			values["SerialNumber"] = new NSString(this.DeviceString("SerialNumber", "SIMULATED001"));
			values["TelephonyCapability"] = new NSNumber(true);
			values["TimeZone"] = new NSString(this.DeviceString("TimeZone", "Europe/Berlin"));
			values["UniqueChipID"] = new NSNumber(BitConverter.ToInt64(id, 0) & 0xFFFFFFFFFFFFL);
			values["UniqueDeviceID"] = new NSString(udid);
			values["UntrustedHostBUID"] = new NSString(systemBuid);
			values["WiFiAddress"] = new NSString(this.DeviceString("WiFiAddress", "a0:b1:c2:d3:e4:f5"));

			NSDictionary itunes = new NSDictionary();
			itunes["CustomerRingtones"] = new NSNumber(true);
			itunes["MinITunesVersion"] = new NSString("12.5");
			itunes["Ringtones"] = new NSNumber(true);
			itunes["ScreenHeight"] = new NSNumber(1334);
			itunes["ScreenWidth"] = new NSNumber(750);
			itunes["SupportsAirTraffic"] = new NSNumber(false);
			itunes["VoiceMemosSupported"] = new NSNumber(true);

			NSDictionary wireless = new NSDictionary();
			wireless["EnableWifiConnections"] = new NSNumber(false);
			wireless["SupportsWifiSyncing"] = new NSNumber(true);

			NSDictionary international = new NSDictionary();
			international["Language"] = new NSString(this.DeviceString("Language", "en"));
			international["Locale"] = new NSString(this.DeviceString("Locale", "en_US"));

			NSDictionary backup = new NSDictionary();
			backup["WillEncrypt"] = new NSNumber(false);

			NSDictionary fmip = new NSDictionary();
			fmip["IsAssociated"] = new NSNumber(false);

			// The whole disk and what is free for data; the system partition as a phone of this size has it.
			long diskTotal = this.Device.Value<long?>("TotalDiskCapacity").GetValueOrDefault(32000000000L);
			long dataAvailable = this.Device.Value<long?>("AmountDataAvailable").GetValueOrDefault(21000000000L);
			NSDictionary diskUsage = new NSDictionary();
			diskUsage["TotalDiskCapacity"] = new NSNumber(diskTotal);
			diskUsage["AmountDataAvailable"] = new NSNumber(dataAvailable);
			diskUsage["TotalSystemCapacity"] = new NSNumber(4000000000L);
			diskUsage["TotalSystemAvailable"] = new NSNumber(1000000000L);
			diskUsage["TotalDataCapacity"] = new NSNumber(diskTotal - 4000000000L);
			diskUsage["TotalDataAvailable"] = new NSNumber(dataAvailable);

			NSDictionary domains = new NSDictionary();
			domains["com.apple.mobile.iTunes"] = itunes;
			domains["com.apple.mobile.wireless_lockdown"] = wireless;
			domains["com.apple.international"] = international;
			domains["com.apple.mobile.backup"] = backup;
			domains["com.apple.fmip"] = fmip;
			domains["com.apple.disk_usage"] = diskUsage;
			domains["com.apple.mobile.data_sync"] = new NSDictionary();

			NSDictionary device = new NSDictionary();
			device["Values"] = values;
			device["Domains"] = domains;
			return device;
		}

		#endregion

		#region media and apps

		public void BuildMedia(string mediaDir)
		{
			foreach (string dir in new[] { "DCIM/100APPLE", "PhotoData", "Downloads", "Recordings", "iTunes_Control/iTunes" })
			{
				Directory.CreateDirectory(Path.Combine(mediaDir, dir));
			}
			JArray files = (JArray)this.seed["media"];
			if (files != null)
			{
				foreach (JObject file in files)
				{
					string path = Path.Combine(mediaDir, ((string)file["path"]).TrimStart('/'));
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllText(path, (string)file["text"] ?? string.Empty);
				}
			}
			this.BuildCameraRoll(mediaDir);
			this.BuildMediaLibrary(mediaDir);
			this.BuildRingtones(mediaDir);
			this.BuildRecordings(mediaDir);
		}

		/// <summary>
		/// The app installer's list (lockdown/apps.plist); each app gets a data container.
		/// </summary>
		public void BuildApps(string appsPath)
		{
			NSArray apps = new NSArray();
			JArray list = (JArray)this.seed["apps"];
			if (list != null)
			{
				foreach (JObject app in list)
				{
					string bundleId = (string)app["id"];
					NSDictionary dict = new NSDictionary();
					dict["CFBundleIdentifier"] = new NSString(bundleId);
					dict["CFBundleDisplayName"] = new NSString((string)app["name"] ?? bundleId);
					dict["CFBundleName"] = new NSString((string)app["name"] ?? bundleId);
					dict["CFBundleVersion"] = new NSString((string)app["version"] ?? "1.0");
					dict["CFBundleShortVersionString"] = new NSString((string)app["version"] ?? "1.0");
					dict["ApplicationType"] = new NSString((string)app["type"] ?? "User");
					dict["Path"] = new NSString("/private/var/containers/Bundle/Application/" + NewGuid() + "/" + ((string)app["name"] ?? "App") + ".app");
					dict["Container"] = new NSString("/private/var/mobile/Containers/Data/Application/" + NewGuid());
					dict["StaticDiskUsage"] = new NSNumber(app.Value<long?>("staticSize").GetValueOrDefault(10485760L));
					dict["DynamicDiskUsage"] = new NSNumber(app.Value<long?>("dataSize").GetValueOrDefault(1048576L));
					NSDictionary entitlements = new NSDictionary();
					NSDictionary groups = new NSDictionary();
					JArray groupIds = (JArray)app["groups"];
					if (groupIds != null)
					{
						NSArray ids = new NSArray();
						foreach (JToken group in groupIds)
						{
							ids.Add(new NSString((string)group));
							groups[(string)group] = new NSString("/private/var/mobile/Containers/Shared/AppGroup/" + NewGuid());
						}
						entitlements["com.apple.security.application-groups"] = ids;
					}
					dict["Entitlements"] = entitlements;
					dict["GroupContainers"] = groups;
					apps.Add(dict);
				}
			}
			Plist.SaveXml(apps, appsPath);
		}

		#endregion

		#region databases

		/// <summary>
		/// Builds the phone's databases and puts them into the store.
		/// </summary>
		public void BuildContent(BackupStore store)
		{
			string temp = Path.Combine(Path.GetTempPath(), "phone-seed-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			try
			{
				string addressBook = Path.Combine(temp, "AddressBook.sqlitedb");
				string images = Path.Combine(temp, "AddressBookImages.sqlitedb");
				this.BuildAddressBook(addressBook, images);
				store.PutFile("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", addressBook, null);
				store.PutFile("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb", images, null);

				string sms = Path.Combine(temp, "sms.db");
				this.BuildMessages(sms);
				store.PutFile("HomeDomain", "Library/SMS/sms.db", sms, null);

				string calls = Path.Combine(temp, "CallHistory.storedata");
				this.BuildCallHistory(calls);
				store.PutFile("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", calls, null);

				this.BuildWallpaper(store, temp);
				this.BuildRecords(store, temp);
			}
			finally
			{
				SqliteConnection.ClearAllPools();
				Directory.Delete(temp, true);
			}
		}

		private static SqliteConnection Open(string path)
		{
			SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
			connection.Open();
			return connection;
		}

		private static void Execute(SqliteConnection connection, string sql, params object[] nameValues)
		{
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			{
				for (int i = 0; i + 1 < nameValues.Length; i += 2)
				{
					command.Parameters.Add(new SqliteParameter((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value));
				}
				command.ExecuteNonQuery();
			}
		}

		private static long Insert(SqliteConnection connection, string sql, params object[] nameValues)
		{
			Execute(connection, sql, nameValues);
			using (SqliteCommand command = new SqliteCommand("SELECT last_insert_rowid()", connection))
			{
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		private static readonly string[] addressBookSchema =
		{
			"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key))",
			"CREATE TABLE ABAccount (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, AccountIdentifier TEXT, DefaultSourceID INTEGER)",
			"CREATE TABLE ABStore (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, Type INTEGER, ConstraintsPath TEXT, ExternalModificationTag TEXT, ExternalSyncTag TEXT, AccountID INTEGER, Enabled INTEGER DEFAULT 1, SyncData BLOB, MeIdentifier INTEGER DEFAULT -1, Capabilities INTEGER DEFAULT 0, ExternalSyncData BLOB, LastSyncDate INTEGER, ContactsCapabilities INTEGER DEFAULT 0)",
			"CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, CreationDate INTEGER, ModificationDate INTEGER, CompositeNameFallback TEXT, ExternalIdentifier TEXT, ExternalModificationTag TEXT, ExternalUUID TEXT, StoreID INTEGER, DisplayName TEXT, ExternalRepresentation BLOB, FirstSortSection TEXT, LastSortSection TEXT, FirstSortLanguageIndex INTEGER DEFAULT 2147483647, LastSortLanguageIndex INTEGER DEFAULT 2147483647, PersonLink INTEGER DEFAULT -1, ImageURI TEXT, IsPreferredName INTEGER DEFAULT 1, guid TEXT, PhonemeData TEXT, AlternateBirthday TEXT, MapsData TEXT, FirstPronunciation TEXT, MiddlePronunciation TEXT, LastPronunciation TEXT, OrganizationPhonetic TEXT, OrganizationPronunciation TEXT, PreviousFamilyName TEXT, PreferredLikenessSource TEXT, PreferredPersonaIdentifier TEXT)",
			"CREATE INDEX ABPerson_StoreID_index ON ABPerson(StoreID)",
			"CREATE TABLE ABGroup (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, StoreID INTEGER, ExternalModificationTag TEXT, ExternalRepresentation BLOB, ExternalUUID TEXT, guid TEXT)",
			"CREATE TABLE ABGroupMembers (UID INTEGER PRIMARY KEY, group_id INTEGER, member_type INTEGER, member_id INTEGER, UNIQUE(group_id, member_type, member_id))",
			"CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT, guid TEXT)",
			"CREATE INDEX ABMultiValueRecord ON ABMultiValue(record_id)",
			"CREATE TABLE ABMultiValueLabel (value TEXT, UNIQUE(value))",
			"CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key))",
			"CREATE TABLE ABMultiValueEntryKey (value TEXT, UNIQUE(value))",
			"CREATE TABLE ABPersonChanges (record INTEGER, type INTEGER, Image INTEGER, ExternalIdentifier TEXT, StoreID INTEGER)",
			"CREATE TABLE ABGroupChanges (record INTEGER, type INTEGER, ExternalIdentifier TEXT, StoreID INTEGER)",
			"INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('__ABDataBaseVersion', '1000')",
		};

		private static readonly string[] imagesSchema =
		{
			"CREATE TABLE ABThumbnailImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, format INTEGER, derived_from_format INTEGER, data BLOB, UNIQUE(record_id, format))",
			"CREATE TABLE ABFullSizeImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, crop_x INTEGER, crop_y INTEGER, crop_width INTEGER, crop_height INTEGER, data BLOB, UNIQUE(record_id))",
		};

		/// <summary>
		/// kABPerson...Property numbers the multi-values are stored under.
		/// </summary>
		private const int PhoneProperty = 3;
		private const int EmailProperty = 4;
		private const int AddressProperty = 5;
		private const int UrlProperty = 22;

		private void BuildAddressBook(string path, string imagesPath)
		{
			using (SqliteConnection db = Open(imagesPath))
			{
				foreach (string sql in imagesSchema)
				{
					Execute(db, sql);
				}
			}
			using (SqliteConnection db = Open(path))
			{
				foreach (string sql in addressBookSchema)
				{
					Execute(db, sql);
				}
				long account = Insert(db, "INSERT INTO ABAccount (AccountIdentifier, DefaultSourceID) VALUES (@id, 1)", "@id", NewGuid());
				long store = Insert(db, "INSERT INTO ABStore (Name, Type, AccountID, ConstraintsPath) VALUES (NULL, 0, @account, NULL)", "@account", account);
				Dictionary<string, long> labels = new Dictionary<string, long>();
				Dictionary<string, long> keys = new Dictionary<string, long>();
				double now = (DateTime.UtcNow - Epoch2001).TotalSeconds;
				List<long> people = new List<long>();
				JArray contacts = (JArray)this.seed["contacts"] ?? new JArray();
				foreach (JObject contact in contacts)
				{
					string first = (string)contact["first"];
					string last = (string)contact["last"];
					string birthday = (string)contact["birthday"];
					long person = Insert(db, "INSERT INTO ABPerson (First, Last, Middle, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, StoreID, DisplayName, guid) " +
						"VALUES (@first, @last, @middle, @org, @dept, @note, 0, @birthday, @job, @nick, @prefix, @suffix, @firstSort, @lastSort, @created, @created, @store, NULL, @guid)",
						"@first", first, "@last", last, "@middle", (string)contact["middle"],
						"@org", (string)contact["organization"], "@dept", (string)contact["department"], "@note", (string)contact["note"],
						"@birthday", birthday == null ? null : Seconds2001(birthday + "T12:00:00Z").ToString(CultureInfo.InvariantCulture),
						"@job", (string)contact["jobTitle"], "@nick", (string)contact["nickname"], "@prefix", (string)contact["prefix"], "@suffix", (string)contact["suffix"],
						"@firstSort", ((first ?? string.Empty) + " " + (last ?? string.Empty)).Trim().ToUpperInvariant(),
						"@lastSort", ((last ?? string.Empty) + " " + (first ?? string.Empty)).Trim().ToUpperInvariant(),
						"@created", (long)now, "@store", store, "@guid", NewGuid() + ":ABPerson");
					people.Add(person);
					this.AddValues(db, labels, person, PhoneProperty, (JArray)contact["phones"]);
					this.AddValues(db, labels, person, EmailProperty, (JArray)contact["emails"]);
					this.AddValues(db, labels, person, UrlProperty, (JArray)contact["urls"]);
					JArray addresses = (JArray)contact["addresses"];
					if (addresses != null)
					{
						int identifier = 0;
						foreach (JObject address in addresses)
						{
							long uid = Insert(db, "INSERT INTO ABMultiValue (record_id, property, identifier, label, value, guid) VALUES (@record, @property, @identifier, @label, NULL, @guid)",
								"@record", person, "@property", AddressProperty, "@identifier", identifier++, "@label", Label(db, labels, (string)address["label"]), "@guid", NewGuid());
							foreach (var part in new[] { "Street", "City", "State", "ZIP", "Country", "CountryCode" })
							{
								string value = (string)address[part];
								if (value != null)
								{
									Execute(db, "INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (@parent, @key, @value)",
										"@parent", uid, "@key", EntryKey(db, keys, part), "@value", value);
								}
							}
						}
					}
				}
				JArray groups = (JArray)this.seed["groups"];
				if (groups != null)
				{
					foreach (JObject group in groups)
					{
						long groupId = Insert(db, "INSERT INTO ABGroup (Name, StoreID, guid) VALUES (@name, @store, @guid)",
							"@name", (string)group["name"], "@store", store, "@guid", NewGuid() + ":ABGroup");
						foreach (JToken member in (JArray)group["members"] ?? new JArray())
						{
							Execute(db, "INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (@group, 0, @member)",
								"@group", groupId, "@member", people[(int)member]);
						}
					}
				}
			}
		}

		private void AddValues(SqliteConnection db, Dictionary<string, long> labels, long person, int property, JArray values)
		{
			if (values == null)
			{
				return;
			}
			int identifier = 0;
			foreach (JObject value in values)
			{
				Execute(db, "INSERT INTO ABMultiValue (record_id, property, identifier, label, value, guid) VALUES (@record, @property, @identifier, @label, @value, @guid)",
					"@record", person, "@property", property, "@identifier", identifier++, "@label", Label(db, labels, (string)value["label"]),
					"@value", (string)value["value"], "@guid", NewGuid());
			}
		}

		private static object Label(SqliteConnection db, Dictionary<string, long> labels, string label)
		{
			if (label == null)
			{
				return null;
			}
			long id;
			if (!labels.TryGetValue(label, out id))
			{
				id = Insert(db, "INSERT INTO ABMultiValueLabel (value) VALUES (@value)", "@value", label);
				labels[label] = id;
			}
			return id;
		}

		private static long EntryKey(SqliteConnection db, Dictionary<string, long> keys, string key)
		{
			long id;
			if (!keys.TryGetValue(key, out id))
			{
				id = Insert(db, "INSERT INTO ABMultiValueEntryKey (value) VALUES (@value)", "@value", key);
				keys[key] = id;
			}
			return id;
		}

		/// <summary>
		/// sms.db of iOS 10: one chat a thread with its handle, the messages joined to the chat.
		/// Dates count seconds from 2001.
		/// </summary>
		private void BuildMessages(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				foreach (string sql in smsSchema)
				{
					Execute(db, sql);
				}
				string accountGuid = NewGuid();
				string ownNumber = this.DeviceString("PhoneNumber", "+49 151 00000000").Replace(" ", string.Empty);
				JArray threads = (JArray)this.seed["threads"] ?? new JArray();
				foreach (JObject thread in threads)
				{
					string number = (string)thread["number"];
					string service = (string)thread["service"] ?? "SMS";
					string country = (string)thread["country"] ?? "de";
					long handle = Insert(db, "INSERT INTO handle (id, country, service, uncanonicalized_id) VALUES (@id, @country, @service, @raw)",
						"@id", number, "@country", country, "@service", service, "@raw", ((string)thread["raw"]) ?? number);
					NSDictionary properties = new NSDictionary();
					properties["CKChatPreviousAccountsDictionaryKey"] = new NSDictionary();
					byte[] propertyData = BinaryPropertyListWriter.WriteToArray(properties);
					long chat = Insert(db, "INSERT INTO chat (guid, style, state, account_id, properties, chat_identifier, service_name, room_name, account_login, is_archived, last_addressed_handle, display_name, group_id) " +
						"VALUES (@guid, 45, 3, @account, @properties, @identifier, @service, NULL, @login, 0, @own, NULL, @group)",
						"@guid", service + ";-;" + number, "@account", accountGuid, "@properties", propertyData, "@identifier", number,
						"@service", service, "@login", "P:" + ownNumber, "@own", ownNumber, "@group", NewGuid());
					Execute(db, "INSERT INTO chat_handle_join (chat_id, handle_id) VALUES (@chat, @handle)", "@chat", chat, "@handle", handle);
					foreach (JObject message in (JArray)thread["messages"] ?? new JArray())
					{
						bool fromMe = (bool?)message["fromMe"] ?? false;
						bool read = (bool?)message["read"] ?? true;
						long date = (long)Seconds2001((string)message["date"]);
						JArray attachments = (JArray)message["attachments"] ?? new JArray();
						string text = (string)message["text"] + new string('\uFFFC', attachments.Count);
						long id = Insert(db, "INSERT INTO message (guid, text, handle_id, service, account, account_guid, date, date_read, date_delivered, is_delivered, is_finished, is_from_me, is_read, is_sent, version, type, was_data_detected) " +
							"VALUES (@guid, @text, @handle, @service, @account, @accountGuid, @date, @dateRead, @dateDelivered, 1, 1, @fromMe, @read, @sent, 10, 0, 1)",
							"@guid", NewGuid(), "@text", text, "@handle", handle, "@service", service,
							"@account", "P:" + ownNumber, "@accountGuid", accountGuid, "@date", date,
							"@dateRead", read && !fromMe ? date + 60 : 0, "@dateDelivered", fromMe ? date + 2 : 0,
							"@fromMe", fromMe ? 1 : 0, "@read", fromMe || read ? 1 : 0, "@sent", fromMe ? 1 : 0);
						Execute(db, "INSERT INTO chat_message_join (chat_id, message_id) VALUES (@chat, @message)", "@chat", chat, "@message", id);
						// Each attachment's file is under ~/Library/SMS/Attachments/xx/yy/GUID/ in the
						// media domain.
						foreach (JObject attachment in attachments)
						{
							string guid = NewGuid();
							string hex = guid.Replace("-", string.Empty).ToLowerInvariant();
							string name = (string)attachment["name"];
							string relative = "Library/SMS/Attachments/" + hex.Substring(0, 2) + "/" + hex.Substring(2, 2) + "/" + guid + "/" + name;
							byte[] content = System.Text.Encoding.UTF8.GetBytes((string)attachment["text"] ?? name);
							this.attachmentFiles[relative] = content;
							long attachmentId = Insert(db, "INSERT INTO attachment (guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, transfer_name, total_bytes) VALUES (@guid, @date, @date, @filename, @uti, @mime, 5, @fromMe, @name, @size)",
								"@guid", guid, "@date", date, "@filename", "~/" + relative, "@uti", (string)attachment["uti"] ?? "public.jpeg", "@mime", (string)attachment["mime"],
								"@fromMe", fromMe ? 1 : 0, "@name", name, "@size", content.Length);
							Execute(db, "INSERT INTO message_attachment_join (message_id, attachment_id) VALUES (@message, @attachment)", "@message", id, "@attachment", attachmentId);
						}
					}
				}
			}
		}

		/// <summary>
		/// CallHistory.storedata: the Core Data store of the calls (ZCALLRECORD); ZDATE counts
		/// seconds from 2001.
		/// </summary>
		private void BuildCallHistory(string path)
		{
			using (SqliteConnection db = Open(path))
			{
				Execute(db, "CREATE TABLE ZCALLRECORD (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZADDRESS VARCHAR, ZDEVICE_ID VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZLOCATION VARCHAR, ZNAME VARCHAR, ZSERVICE_PROVIDER VARCHAR, ZUNIQUE_ID VARCHAR)");
				Execute(db, "CREATE INDEX ZCALLRECORD_ZDATE_INDEX ON ZCALLRECORD (ZDATE)");
				Execute(db, "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER)");
				Execute(db, "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB)");
				Execute(db, "INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES (1, @uuid, NULL)", "@uuid", NewGuid());
				int count = 0;
				foreach (JObject call in (JArray)this.seed["calls"] ?? new JArray())
				{
					count++;
					Execute(db, "INSERT INTO ZCALLRECORD (Z_PK, Z_ENT, Z_OPT, ZANSWERED, ZCALLTYPE, ZDISCONNECTED_CAUSE, ZFACE_TIME_DATA, ZNUMBER_AVAILABILITY, ZORIGINATED, ZREAD, ZDATE, ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE, ZLOCATION, ZNAME, ZSERVICE_PROVIDER, ZUNIQUE_ID) " +
						"VALUES (@pk, 2, 1, @answered, 1, 0, NULL, 0, @originated, 1, @date, @duration, @address, @country, @location, NULL, 'com.apple.Telephony', @uid)",
						"@pk", count, "@answered", ((bool?)call["answered"] ?? true) ? 1 : 0, "@originated", ((bool?)call["originated"] ?? false) ? 1 : 0,
						"@date", Seconds2001((string)call["date"]), "@duration", (double?)call["duration"] ?? 0.0, "@address", (string)call["address"],
						"@country", (string)call["country"] ?? "de", "@location", (string)call["location"], "@uid", NewGuid());
				}
				Execute(db, "INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (2, 'CallRecord', 0, @max)", "@max", count);
			}
		}

		/// <summary>
		/// The sms.db schema of iOS 10 (_ClientVersion 10000).
		/// </summary>
		private static readonly string[] smsSchema =
		{
			"CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0);",
			"CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
			"CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
			"CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER DEFAULT 1);",
			"CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
			"CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
			"CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
			"CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
			"CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
			"CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
			"CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
			"CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
			"CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
			"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT -1, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER, share_direction INTEGER, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid STRING DEFAULT NULL, balloon_bundle_id STRING DEFAULT NULL, payload_data BLOB, associated_message_type INTEGER DEFAULT 0, expressive_send_style_id STRING DEFAULT NULL, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER DEFAULT 0, message_summary_info BLOB DEFAULT NULL);",
			"CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
			"CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
			"CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
			"CREATE INDEX message_idx_handle ON message(handle_id, date);",
			"CREATE INDEX message_idx_handle_id ON message(handle_id);",
			"CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
			"CREATE INDEX message_idx_date ON message(date);",
			"CREATE INDEX message_idx_expire_state ON message(expire_state);",
			"CREATE INDEX message_idx_other_handle ON message(other_handle);",
			"CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
			"CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
			"CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
			"CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
			"CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
			"CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
			"CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
			"CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
			"CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
			"CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
			"CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
			"CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
			"CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
			"CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
			"CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
			"CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
			"INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '10000');",
		};

		#endregion
	}
}
