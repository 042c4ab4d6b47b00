using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// Contacts, messages, call logs and calendars copied between the Android phone stand-in and
	/// an iPhone stand-in, backed up into a .bak and restored from one, by the program's transfer
	/// task with the options the phone-to-phone page gives it; the destination's own data read
	/// back.
	/// </summary>
	[Collection("usbmuxd")]
	public class CopyBackupRestoreTests : IClassFixture<AndroidPhoneJobTests.PhoneFixture>
	{
		private const string AddressBookId = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
		private const string SmsId = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
		private const TransferOptions PageOptions = TransferOptions.ContactsDedupe | TransferOptions.MediaOverwrite | TransferOptions.ClearCallLog;

		private readonly IMobileDevice android;

		public CopyBackupRestoreTests(AndroidPhoneJobTests.PhoneFixture phone)
		{
			this.android = phone.Device;
		}

		private static void Transfer(IMobileDevice source, IMobileDevice dest, TransferContentType contents, TransferOptions options)
		{
			using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, contents, options, null, null))
			{
				task.Start();
				IPhoneJobTests.Run(task);
			}
		}

		/// <summary>
		/// The Android phone's answer to an adb shell command (its files).
		/// </summary>
		private static string Shell(string command)
		{
			string output;
			Assert.True(AdbHelper.Execute(null, "shell " + command, AndroidPhoneJobTests.Serial, out output), output);
			return output;
		}

		private static IMobileDevice OpenBackup(string path, BackupRestoreMode mode)
		{
			IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, mode);
			IPhoneJobTests.Run(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null));
			return backup;
		}

		private static void Close(IMobileDevice backup)
		{
			IPhoneJobTests.Run(backup.Connection.DisConnect(null, null));
			backup.Dispose();
		}

		[Fact]
		public void IPhoneCopiesToTheAndroidPhoneClearedFirst()
		{
			if (this.android == null)
			{
				return; // a real adb server runs on this computer
			}
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(1))
			{
				IMobileDevice iphone = phones.Connect(0);
				Transfer(iphone, this.android, TransferContentType.Contacts | TransferContentType.Messages | TransferContentType.CallLogs, PageOptions | TransferOptions.ClearDest);
				// The picture message's photo is on the phone, read back as the program reads a part.
				Assert.Equal(Photo(iphone), Photo(this.android));
			}
			Assert.Contains("ct=image/jpeg", AndroidPhoneJobTests.Query("content://mms/part"));
			string contacts = AndroidPhoneJobTests.Query("content://com.android.contacts/raw_contacts");
			Assert.Contains("display_name=Ben Okafor", contacts);
			Assert.DoesNotContain("display_name=Jonas Wolf", contacts);
			Assert.Contains("body=Great, see you there!", AndroidPhoneJobTests.Query("content://sms"));
			string calls = AndroidPhoneJobTests.Query("content://call_log/calls");
			Assert.Contains("number=+4915111111111", calls);
			Assert.DoesNotContain("number=+49 40 5550199", calls);
		}

		[Fact]
		public void AndroidPhoneCopiesToTheIPhone()
		{
			if (this.android == null)
			{
				return;
			}
			IContactManager contacts = this.android.ContactManager;
			IPhoneJobTests.Run(contacts.Load(null, null));
			IContact nora = contacts.Contacts.Add("Nora", string.Empty, "Falk");
			nora.PhoneNumbers.Add("Mobile", "+49 171 5550144");
			IPhoneJobTests.Run(nora.Save(null, null));
			IPhoneJobTests.Run(this.android.SmsManager.Threads.Load(null, null));
			foreach (ISmsThread thread in this.android.SmsManager.Threads)
			{
				IPhoneJobTests.Run(thread.Items.Load(null, null));
			}
			string[] bodies = this.android.SmsManager.Threads.SelectMany(t => t.Items).Select(i => i.Body).ToArray();

			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(1))
			{
				IMobileDevice iphone = phones.Connect(0);
				Transfer(this.android, iphone, TransferContentType.Contacts | TransferContentType.Messages, PageOptions);

				Assert.Equal(1, phones.Query(0, AddressBookId, "SELECT ROWID FROM ABPerson WHERE First = 'Nora' AND Last = 'Falk'").Rows.Count);
				DataTable messages = phones.Query(0, SmsId, "SELECT m.text FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID JOIN chat c ON c.ROWID = j.chat_id");
				Assert.NotEmpty(bodies);
				foreach (string body in bodies)
				{
					Assert.Contains(messages.Select(), row => (string)row["text"] == body);
				}
				// The phone's own conversations stay as they were.
				Assert.Contains(messages.Select(), row => (string)row["text"] == "Got them, thanks.");
			}
		}

		/// <summary>
		/// The bytes of the one photo a device's messages carry.
		/// </summary>
		private static byte[] Photo(IMobileDevice device)
		{
			Counts(device);
			IAttachment photo = device.SmsManager.Threads.SelectMany(t => t.Items).SelectMany(i => i.Attachments).Single(a => a.MimeType == "image/jpeg");
			using (Stream stream = photo.Open(FileStreamAccess.Read, FileOptions.None))
			using (MemoryStream copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}

		/// <summary>
		/// How many contacts, messages and calls a device holds, read through its managers.
		/// </summary>
		private static int[] Counts(IMobileDevice device)
		{
			IPhoneJobTests.Run(device.ContactManager.Load(null, null));
			IPhoneJobTests.Run(device.SmsManager.Threads.Load(null, null));
			int messages = 0;
			foreach (ISmsThread thread in device.SmsManager.Threads)
			{
				IPhoneJobTests.Run(thread.Items.Load(null, null));
				messages += thread.Items.Count;
			}
			IPhoneJobTests.Run(device.CallManager.CallLog.Load(null, null));
			return new[] { device.ContactManager.Contacts.Count, messages, device.CallManager.CallLog.Count };
		}

		/// <summary>
		/// The iPhone's contacts, messages and calls go into a new .bak, which holds as many of each
		/// when it is opened again.
		/// </summary>
		[Fact]
		public void IPhoneIsBackedUpAndTheBakReopensWithItsCounts()
		{
			string path = Path.Combine(Path.GetTempPath(), "iphone-backup-" + Guid.NewGuid().ToString("N") + ".bak");
			try
			{
				using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(1))
				{
					IMobileDevice iphone = phones.Connect(0);
					IMobileDevice backup = OpenBackup(path, BackupRestoreMode.Backup);
					Transfer(iphone, backup, TransferContentType.Contacts | TransferContentType.Messages | TransferContentType.CallLogs, TransferOptions.Default);
					Close(backup);

					IMobileDevice reopened = OpenBackup(path, BackupRestoreMode.Restore);
					try
					{
						int[] counts = Counts(iphone);
						Assert.DoesNotContain(0, counts);
						Assert.Equal(counts, Counts(reopened));
					}
					finally
					{
						reopened.Dispose();
					}
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// A backup's calendar the phone lacks, with its event, and a camera photo the phone lost go
		/// back onto the phone.
		/// </summary>
		[Fact]
		public void BakRestoresACalendarAndAPhotoToTheAndroidPhone()
		{
			if (this.android == null)
			{
				return;
			}
			string path = Path.Combine(Path.GetTempPath(), "android-restore-" + Guid.NewGuid().ToString("N") + ".bak");
			try
			{
				IMobileDevice backup = OpenBackup(path, BackupRestoreMode.Backup);
				Transfer(this.android, backup, TransferContentType.CameraPhotos | TransferContentType.Calendar, TransferOptions.Default);
				ICalendar work = backup.CalendarManager.Calendars.Add();
				work.Title = "Work";
				ICalendarEvent meeting = backup.CalendarManager.Events.Add();
				meeting.Title = "Team meeting";
				meeting.StartTime = new DateTime(2024, 3, 4, 9, 0, 0, DateTimeKind.Utc);
				meeting.EndTime = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);
				meeting.CalendarId = work.Id;
				IPhoneJobTests.Run(backup.CalendarManager.Calendars.Save(null, null));
				IPhoneJobTests.Run(backup.CalendarManager.Events.Save(null, null));
				Close(backup);
				Shell("rm /sdcard/DCIM/Camera/IMG_20190301_101500.jpg");

				IMobileDevice source = OpenBackup(path, BackupRestoreMode.Restore);
				try
				{
					Transfer(source, this.android, TransferContentType.CameraPhotos | TransferContentType.Calendar, PageOptions);
				}
				finally
				{
					source.Dispose();
				}
			}
			finally
			{
				File.Delete(path);
			}
			Assert.Contains("title=Team meeting", AndroidPhoneJobTests.Query("content://com.android.calendar/events"));
			Assert.Contains("IMG_20190301_101500.jpg", Shell("ls /sdcard/DCIM/Camera"));
		}

		/// <summary>
		/// The phone sends its call log in pages of 50; every page stays in the list.
		/// </summary>
		[Fact]
		public void LongCallLogKeepsEveryPage()
		{
			if (this.android == null)
			{
				return;
			}
			ICallItemList calls = this.android.CallManager.CallLog;
			IPhoneJobTests.Run(calls.Load(null, null));
			for (int i = 0; i < 60; i++)
			{
				calls.Add("+49 30 5550" + i.ToString("000"), new DateTime(2024, 1, 1).AddHours(i), TimeSpan.FromSeconds(i), CallType.Outgoing);
			}
			IPhoneJobTests.Run(calls.Save(null, null));

			IPhoneJobTests.Run(calls.Load(null, null));
			int rows = AndroidPhoneJobTests.Rows("content://call_log/calls");
			Assert.True(rows > 60);
			Assert.Equal(rows, calls.Count);
		}
	}
}
