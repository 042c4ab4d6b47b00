using System;
using System.IO;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Tests
{
	public class BackupDeviceTests
	{
		[Fact]
		public void ContactsAndMessagesWrittenToBakAreReadBackInRestoreMode()
		{
			string dir = Path.Combine(Path.GetTempPath(), "bak-" + Guid.NewGuid().ToString("N"));
			string path = Path.Combine(dir, "Phone_20240302_140309.bak");
			try
			{
				// Backup: a new .bak in a folder that does not exist yet, written the way a
				// transfer to the backup device writes it, then closed.
				IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				try
				{
					Assert.True(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
					Assert.True(((IMobileWriteSync)backup.DeviceInfo).Save(null, null).WaitDone());

					IContactList contacts = backup.ContactManager.Contacts;
					IContact ann = contacts.Add("Ann", string.Empty, "Lee");
					ann.PhoneNumbers.Add("mobile").Value = "5550100";
					contacts.Add("Bob", string.Empty, "Ray");
					Assert.True(contacts.Save(null, null).WaitDone());
					backup.ContactManager.Groups.Add("Work");
					Assert.True(backup.ContactManager.Groups.Save(null, null).WaitDone());
					backup.ContactManager.Accounts.Add("Phone");
					Assert.True(((IMobileWriteSync)backup.ContactManager.Accounts).Save(null, null).WaitDone());

					ISmsThreadList threads = backup.SmsManager.Threads;
					ISmsThread thread = threads.Add(0, new string[] { "5550100" }, DateTime.Now);
					thread.Items.Add(SmsType.Sms, "5550100", "See you at six");
					thread.Items.Add(SmsType.Sms, "5550100", "OK");
					Assert.True(threads.Save(null, null).WaitDone());

					Assert.True(backup.Connection.DisConnect(null, null).WaitDone());
				}
				finally
				{
					backup.Dispose();
				}
				Assert.True(File.Exists(path));

				// Restore: the same file opened again as a device.
				IMobileDevice restore = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Restore);
				try
				{
					Assert.True(restore.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());

					Assert.True(restore.ContactManager.Load(null, null).WaitDone());
					IContactList contacts = restore.ContactManager.Contacts;
					Assert.Equal(2, contacts.Count);
					IContact ann = contacts.FindByNumber("5550100");
					Assert.NotNull(ann);
					Assert.Equal("Ann", ann.GivenName);
					Assert.Equal("Lee", ann.FamilyName);
					Assert.Equal("mobile", ann.PhoneNumbers[0].Name);

					ISmsThreadList threads = restore.SmsManager.Threads;
					Assert.True(threads.Load(null, null).WaitDone());
					ISmsThread thread = Assert.Single(threads);
					Assert.Equal(new string[] { "5550100" }, thread.Numbers);
					Assert.Equal(2, thread.Items.Count);
					Assert.Equal("See you at six", thread.Items[0].Body);
					Assert.Equal("OK", thread.Items[1].Body);

					// A second load replaces what the first loaded, and what is added next takes ids
					// above the loaded ones.
					Assert.True(restore.ContactManager.Load(null, null).WaitDone());
					Assert.Single(restore.ContactManager.Groups);
					Assert.Single(restore.ContactManager.Accounts);
					Assert.Equal(3, contacts.Add("Cy", string.Empty, "Day").Id);
					Assert.NotEqual(thread.Id, threads.Add(0, new string[] { "5550101" }, DateTime.Now).Id);
					Assert.Equal(3, thread.Items.Add(SmsType.Sms, "5550100", "Late").Id);

					restore.Connection.DisConnect(null, null).WaitDone();
				}
				finally
				{
					restore.Dispose();
				}
			}
			finally
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		/// <summary>
		/// Run with a TZ east of UTC (e.g. Asia/Shanghai): a restored event keeps its start, and a
		/// repeat with no end keeps MinValue.
		/// </summary>
		[Fact]
		public void CalendarEventTimesComeBackFromBakUnchanged()
		{
			string path = Path.Combine(Path.GetTempPath(), "cal-" + Guid.NewGuid().ToString("N") + ".bak");
			DateTime start = new DateTime(2024, 3, 4, 9, 0, 0, DateTimeKind.Local);
			try
			{
				IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				try
				{
					Assert.True(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
					Assert.True(((IMobileWriteSync)backup.DeviceInfo).Save(null, null).WaitDone());
					ICalendarEvent daily = backup.CalendarManager.Events.Add();
					daily.StartTime = start;
					daily.EndTime = start.AddHours(1);
					daily.Repeat = CalendarEventRepeatType.Daily;
					Assert.True(backup.CalendarManager.Events.Save(null, null).WaitDone());
					Assert.True(backup.Connection.DisConnect(null, null).WaitDone());
				}
				finally
				{
					backup.Dispose();
				}

				IMobileDevice restore = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Restore);
				try
				{
					Assert.True(restore.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
					Assert.True(restore.CalendarManager.Load(null, null).WaitDone());
					ICalendarEvent daily = Assert.Single(restore.CalendarManager.Events);
					Assert.Equal(start, daily.StartTime);
					Assert.Equal(DateTime.MinValue, daily.RepeatUntilTime);
					restore.Connection.DisConnect(null, null).WaitDone();
				}
				finally
				{
					restore.Dispose();
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ThreadAddedWithANumberTakesTheGivenOrContactName()
		{
			string path = Path.Combine(Path.GetTempPath(), "sms-" + Guid.NewGuid().ToString("N") + ".bak");
			IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
			try
			{
				Assert.True(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				IContact ann = backup.ContactManager.Contacts.Add("Ann", string.Empty, "Lee");
				ann.PhoneNumbers.Add("mobile").Value = "5550100";
				ISmsThreadList threads = backup.SmsManager.Threads;
				// SmsThreadList is internal; its six-argument Add is reached by reflection.
				Func<string, string, ISmsThread> add = (number, name) => (ISmsThread)threads.GetType()
					.GetMethod("Add", new Type[] { typeof(int), typeof(string), typeof(int), typeof(string), typeof(string), typeof(DateTime) })
					.Invoke(threads, new object[] { 0, number, 0, name, "hi", DateTime.Now });
				Assert.Equal("Anna", add("5550199", "Anna").DisplayName);
				Assert.Equal(ann.FullName, add("5550100", string.Empty).DisplayName);
			}
			finally
			{
				backup.Dispose();
				File.Delete(path);
			}
		}

		[Fact]
		public void DirectoryOfAFileInASubfolderListsThatFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "arc-" + Guid.NewGuid().ToString("N") + ".bak");
			try
			{
				using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.ReadWrite))
				{
					foreach (string name in new string[] { "a/b/x.txt", "a/b/y.txt", "a/bc.txt" })
					{
						archive.GetFileInfo(name).Create(new MemoryStream(new byte[] { 1 }));
					}
				}
				using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.Read))
				{
					IArchiveFileInfo[] files = archive.GetFileInfo("a/b/x.txt").Directory.GetFiles(SearchOption.TopDirectoryOnly);
					Assert.Equal(new string[] { "a/b/x.txt", "a/b/y.txt" }, Array.ConvertAll(files, f => f.FullName));
					// A top-level folder has no parent folder inside the archive.
					Assert.Null(archive.GetDirectoryInfo("a").Parent);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
