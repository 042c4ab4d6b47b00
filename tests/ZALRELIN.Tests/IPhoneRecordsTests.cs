using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Transfer;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// An iPhone's records between two stand-in iPhones through the program's transfer task:
	/// each kind read from the source's databases, written into the destination's (a restore of
	/// the changed files) and read back from the destination's own copies.
	/// </summary>
	[Collection("usbmuxd")]
	public class IPhoneRecordsTests
	{
		private const string CalendarId = "2041457d5fe04d39d0ab481178355df6781e6858";
		private const string CallsId = "5a4935c78a5255723f707230a451d79c540d2741";
		private const string NotesId = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
		private const string BookmarksId = "d1f062e2da26192a6625d968274bfda8d07821e4";
		private const string HistoryId = "e74113c185fd8297e140cfcf9c99436c5cc06b57";
		private const string VoicemailId = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";
		private const string AlarmsId = "f30d6ef41c65177e0d949cbbefa7e114bb39a212";
		private const string BlockedId = "87e0d90ff42cd4c7453134571403103fb97af437";
		private const string SmsId = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
		private const int Wait = 180000;

		public IPhoneRecordsTests()
		{
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(Path.GetTempPath(), "iphone-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
			}
		}

		private static void Run(IAsyncTask task)
		{
			Assert.True(task.WaitDone(Wait) && task.IsSuccess, task.ErrorText);
		}

		private static void Transfer(IMobileDevice source, IMobileDevice dest, TransferContentType content, TransferOptions options)
		{
			using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, content, options, null, null))
			{
				task.Start();
				Assert.True(task.WaitDone(Wait) && task.IsSuccess, content + ": " + task.ErrorText);
			}
		}

		/// <summary>
		/// Two phones, the first's content of one kind copied onto the second.
		/// </summary>
		private static IPhoneJobTests.Phones Copy(TransferContentType content, TransferOptions options)
		{
			IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2);
			Transfer(phones.Connect(0), phones.Connect(1), content, options);
			return phones;
		}

		private static string[] Column(DataTable table, string column)
		{
			return table.Rows.Cast<DataRow>().Select(row => row[column] as string).ToArray();
		}

		[Fact]
		public void CallLogsAreAddedToTheDestinationsCallHistory()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.CallLogs, TransferOptions.Default))
			{
				DataTable calls = phones.Query(1, CallsId, "SELECT ZADDRESS, ZORIGINATED, ZANSWERED, CAST(ZDURATION AS INTEGER) AS ZDURATION FROM ZCALLRECORD ORDER BY Z_PK");
				Assert.Equal(6, calls.Rows.Count);
				// The source's calls come newest first.
				Assert.Equal(Column(calls, "ZADDRESS").Take(3), Column(calls, "ZADDRESS").Skip(3).Reverse());
				Assert.Equal(1L, Convert.ToInt64(calls.Rows[5]["ZORIGINATED"]));
				Assert.Equal(125L, Convert.ToInt64(calls.Rows[5]["ZDURATION"]));
				Assert.Equal(0L, Convert.ToInt64(calls.Rows[4]["ZANSWERED"]));
			}
		}

		[Fact]
		public void CalendarEventsReplaceTheDestinationsEventsAndLeaveItsReminders()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(source.CalendarManager.Load(null, null));
				ICalendarEvent party = source.CalendarManager.Events.Add();
				party.Title = "Garden party";
				party.StartTime = new DateTime(2024, 6, 1, 15, 0, 0, DateTimeKind.Local);
				party.EndTime = party.StartTime.AddHours(4);
				party.CalendarId = source.CalendarManager.Calendars.First(c => c.Title == "Home").Id;
				Run(source.CalendarManager.Save(null, null));

				Transfer(source, dest, TransferContentType.Calendar, TransferOptions.Default | TransferOptions.ClearDest);

				DataTable events = phones.Query(1, CalendarId, "SELECT i.summary, c.title FROM CalendarItem i JOIN Calendar c ON c.ROWID = i.calendar_id WHERE i.entity_type = 2 ORDER BY i.summary");
				Assert.Equal(new[] { "Dentist", "Garden party", "Team meeting" }, Column(events, "summary"));
				Assert.Equal(new[] { "Home", "Home", "Work" }, Column(events, "title"));
				// Each event, repeating or not, has its occurrence, which the phone's calendar shows.
				Assert.Equal(3, phones.Query(1, CalendarId, "SELECT o.event_id FROM OccurrenceCache o JOIN CalendarItem i ON i.ROWID = o.event_id WHERE i.entity_type = 2").Rows.Count);
				Assert.Equal(2, phones.Query(1, CalendarId, "SELECT ROWID FROM CalendarItem WHERE entity_type = 3").Rows.Count);
			}
		}

		[Fact]
		public void RemindersAreAddedToTheirListsOnTheDestination()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.Reminders, TransferOptions.Default))
			{
				DataTable reminders = phones.Query(1, CalendarId, "SELECT i.summary, c.title, i.priority FROM CalendarItem i JOIN Calendar c ON c.ROWID = i.calendar_id WHERE i.entity_type = 3 ORDER BY i.summary, i.ROWID");
				Assert.Equal(new[] { "Buy apples", "Buy apples", "Call the plumber", "Call the plumber" }, Column(reminders, "summary"));
				Assert.Equal(new[] { "Groceries", "Groceries", "DEFAULT_TASK_CALENDAR_NAME", "DEFAULT_TASK_CALENDAR_NAME" }, Column(reminders, "title"));
				Assert.Equal(1L, Convert.ToInt64(reminders.Rows[3]["priority"]));
			}
		}

		[Fact]
		public void NotesReplaceTheDestinationsNotes()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(source.NotesManager.Load(null, null));
				source.NotesManager.Folders.Add("Trips");
				Run(((IMobileWriteSync)source.NotesManager).Save(null, null));
				source.NotesManager.Folders.First(f => f.Title == "Trips").Items.Add("Lisbon", "Lisbon\nTram 28 early in the morning");
				Run(((IMobileWriteSync)source.NotesManager).Save(null, null));

				Transfer(source, dest, TransferContentType.Notes, TransferOptions.Default | TransferOptions.ClearDest);

				Run(dest.NotesManager.Load(null, null));
				Assert.Equal(new[] { "Ideas", "Lisbon", "Shopping" }, dest.NotesManager.Folders.SelectMany(f => f.Items).Select(n => n.Title).OrderBy(t => t));
				INoteItem lisbon = dest.NotesManager.Folders.First(f => f.Title == "Trips").Items.Single();
				Assert.Contains("Tram 28", lisbon.Content);
				Assert.Equal(3, phones.Query(1, NotesId, "SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT = 8 AND ZMARKEDFORDELETION = 0").Rows.Count);
			}
		}

		[Fact]
		public void BookmarksReplaceTheDestinationsBookmarks()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.BrowserMark, TransferOptions.Default | TransferOptions.ClearDest))
			{
				// The whole list is copied, its links in their folders.
				DataTable rows = phones.Query(1, BookmarksId, "SELECT b.title, b.url, p.title AS folder FROM bookmarks b LEFT JOIN bookmarks p ON p.id = b.parent WHERE b.special_id = 0 AND b.id > 0 ORDER BY b.title");
				Assert.Equal(new[] { "Example", "News", "Weather" }, Column(rows, "title"));
				Assert.Equal(new[] { "Root", "Root", "News" }, Column(rows, "folder"));
				Assert.Equal("https://weather.example.com/", rows.Rows[2]["url"]);
				Assert.Equal(3, phones.Query(1, BookmarksId, "SELECT id FROM bookmarks WHERE special_id <> 0 OR id = 0").Rows.Count);
			}
		}

		[Fact]
		public void SafariHistoryReplacesTheDestinationsHistory()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.BrowserHistory, TransferOptions.Default | TransferOptions.ClearDest))
			{
				DataTable rows = phones.Query(1, HistoryId, "SELECT i.url, v.title FROM history_items i JOIN history_visits v ON v.history_item = i.id ORDER BY v.visit_time");
				Assert.Equal(new[] { "https://www.example.com/", "https://weather.example.com/today" }, Column(rows, "url"));
				Assert.Equal(new[] { "Example Domain", "Weather today" }, Column(rows, "title"));
			}
		}

		[Fact]
		public void VoicemailsAreAddedWithTheirAudio()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.Voicemail, TransferOptions.Default))
			{
				DataTable rows = phones.Query(1, VoicemailId, "SELECT ROWID, sender, duration FROM voicemail ORDER BY ROWID");
				Assert.Equal(new[] { "+4915111111111", "+4915111111111" }, Column(rows, "sender"));
				Assert.Equal(14L, Convert.ToInt64(rows.Rows[1]["duration"]));
				string audio = phones.PhoneFile(1, MbdbFileParser.ComputeKey("HomeDomain", "Library/Voicemail/" + rows.Rows[1]["ROWID"] + ".amr"));
				Assert.Equal("#!AMR\nHi, it is Anna, call me back.", File.ReadAllText(audio));
			}
		}

		[Fact]
		public void AlarmsReplaceTheDestinationsAlarms()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(((IMobileReadSync)source.AlarmManager).Load(null, null));
				source.AlarmManager.Alarms.Add("Bakery", 5, 15, AlarmRepeats.Sat, false, true);
				Run(((IMobileWriteSync)source.AlarmManager).Save(null, null));

				Transfer(source, dest, TransferContentType.AlarmClock, TransferOptions.Default | TransferOptions.ClearDest);

				NSArray alarms = NSDictionary.FromFile(phones.PhoneFile(1, AlarmsId)).TryGetArray("Alarms", null);
				Assert.Equal(new[] { "Wake up", "Yoga", "Bakery" }, alarms.Cast<NSDictionary>().Select(a => a.TryGetString("title")));
				NSDictionary bakery = (NSDictionary)alarms[2];
				Assert.Equal(5, bakery.TryGetValue("hour", 0));
				Assert.Equal((int)AlarmRepeats.Sat, bakery.TryGetValue("daySetting", 0));
				Assert.False(bakery.TryGetValue("allowsSnooze", true));
			}
		}

		[Fact]
		public void BlockedNumbersAndAddressesReplaceTheDestinationsList()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.BlockedList, TransferOptions.Default | TransferOptions.ClearDest))
			{
				NSDictionary list = NSDictionary.FromFile(phones.PhoneFile(1, BlockedId));
				NSArray entries = list.TryGetArray("__kCMFBlockListStoreArrayKey", null);
				Assert.Equal(2, entries.Count);
				Assert.Equal("+4930999999", ((NSDictionary)entries[0]).TryGetDict("__kCMFItemPhoneNumberKey", null).TryGetString("__kCMFItemPhoneNumberNumberKey"));
				Assert.Equal("spam@example.net", ((NSDictionary)entries[1]).TryGetString("__kCMFItemEmailUnformattedKey"));
				Assert.Equal(2, list.TryGetValue("__kCMFBlockListStoreRevisionKey", 0));
			}
		}

		[Fact]
		public void MessagesKeepTheirAttachments()
		{
			using (IPhoneJobTests.Phones phones = Copy(TransferContentType.Messages, TransferOptions.Default | TransferOptions.ClearDest))
			{
				DataTable rows = phones.Query(1, SmsId,
					"SELECT m.text, a.filename, a.mime_type, a.transfer_name FROM message m JOIN message_attachment_join j ON j.message_id = m.ROWID JOIN attachment a ON a.ROWID = j.attachment_id");
				DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
				Assert.Equal("The stall: \uFFFC", row["text"]);
				Assert.Equal("image/jpeg", row["mime_type"]);
				string path = (string)row["filename"];
				Assert.StartsWith("~/Library/SMS/Attachments/", path);
				Assert.EndsWith("/stall.jpg", path);
				Assert.Equal("A picture of the market stall.", File.ReadAllText(phones.PhoneFile(1, MbdbFileParser.ComputeKey("MediaDomain", path.Substring(2)))));
			}
		}

		[Fact]
		public void AppIsArchivedOnTheSourceAndInstalledOnTheDestination()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(dest.AppManager.ClearAll(null, null));
				Assert.DoesNotContain("org.example.notebook", File.ReadAllText(phones.PhoneFile(1, "lockdown/apps.plist")));

				Transfer(source, dest, TransferContentType.Apps, TransferOptions.Default);

				Run(dest.AppManager.Applications.Load(null, null));
				IDeviceAppItem app = dest.AppManager.Applications.Find("org.example.notebook");
				Assert.NotNull(app);
				Assert.Equal("2.3.1", app.Version);
				Assert.Empty(Directory.GetFiles(phones.PhoneFile(0, "Media/ApplicationArchives")));
			}
		}

		/// <summary>
		/// Every record kind of an iPhone into a .bak (the backup device the program makes for a
		/// phone), and from the .bak onto another iPhone cleared first.
		/// </summary>
		[Fact]
		public void RecordsGoIntoABackupFileAndBackOntoAnotherIPhone()
		{
			const TransferContentType records = TransferContentType.CallLogs | TransferContentType.Calendar | TransferContentType.Reminders
				| TransferContentType.Notes | TransferContentType.BrowserMark | TransferContentType.BrowserHistory | TransferContentType.Voicemail
				| TransferContentType.AlarmClock | TransferContentType.BlockedList | TransferContentType.Messages;
			string folder = Path.Combine(Path.GetTempPath(), "iphone-backups-" + Guid.NewGuid().ToString("N"));
			string latest = BaseConfig.Instance.Backup.LastestDirectory;
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				Directory.CreateDirectory(folder);
				BaseConfig.Instance.Backup.LastestDirectory = folder;
				IMobileDevice backup = BackupFileManager.CreateDevice(source);
				try
				{
					Transfer(source, backup, records, TransferOptions.Default);
				}
				finally
				{
					backup.Connection.DisConnect(null, null).WaitDone();
					backup.Dispose();
					BaseConfig.Instance.Backup.LastestDirectory = latest;
				}
				string file = Directory.GetFiles(folder, "*.bak").Single();
				IMobileDevice restore = BackupFileManager.CreateDevice(file, string.Empty, BackupRestoreMode.Restore);
				Assert.True(restore.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				try
				{
					Transfer(restore, phones.Connect(1), records, TransferOptions.Default | TransferOptions.ClearDest);
				}
				finally
				{
					restore.Dispose();
					Directory.Delete(folder, true);
				}

				Assert.Equal(3, phones.Query(1, CallsId, "SELECT Z_PK FROM ZCALLRECORD").Rows.Count);
				Assert.Equal(new[] { "Dentist", "Team meeting" }, Column(phones.Query(1, CalendarId, "SELECT summary FROM CalendarItem WHERE entity_type = 2 ORDER BY summary"), "summary"));
				Assert.Equal(new[] { "Buy apples", "Call the plumber" }, Column(phones.Query(1, CalendarId, "SELECT summary FROM CalendarItem WHERE entity_type = 3 ORDER BY summary"), "summary"));
				Assert.Equal(new[] { "Ideas", "Shopping" }, Column(phones.Query(1, NotesId, "SELECT ZTITLE1 FROM ZICCLOUDSYNCINGOBJECT WHERE Z_ENT = 8 ORDER BY ZTITLE1"), "ZTITLE1"));
				Assert.Equal(new[] { "Example", "News", "Weather" }, Column(phones.Query(1, BookmarksId, "SELECT title FROM bookmarks WHERE special_id = 0 AND id > 0 ORDER BY title"), "title"));
				Assert.Equal(2, phones.Query(1, HistoryId, "SELECT id FROM history_items").Rows.Count);
				Assert.Equal(1, phones.Query(1, VoicemailId, "SELECT ROWID FROM voicemail").Rows.Count);
				Assert.Equal(2, NSDictionary.FromFile(phones.PhoneFile(1, AlarmsId)).TryGetArray("Alarms", null).Count);
				Assert.Equal(2, NSDictionary.FromFile(phones.PhoneFile(1, BlockedId)).TryGetArray("__kCMFBlockListStoreArrayKey", null).Count);
				Assert.Equal(6, phones.Query(1, SmsId, "SELECT ROWID FROM message").Rows.Count);
			}
		}
	}
}
