extern alias MobileTransExe;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The phone's jobs run alone: another class's phone on the same adb port, or the other
	/// classes' loads beside them, would share the phone and the machine with them.
	/// </summary>
	[CollectionDefinition("Android phone", DisableParallelization = true)]
	public class AndroidPhoneCollection
	{
	}

	/// <summary>
	/// The program's Android jobs against the phone stand-in (stubs/AndroidPhone), started as a
	/// process that plays the adb server on 127.0.0.1:5037 and the phone behind it: the hub's scan
	/// finds the phone, the device manager makes its device, the device connects (adb connect,
	/// device state, daemon start, port forward, daemon session), and its managers read and write
	/// the phone's contents.
	/// </summary>
	[Collection("Android phone")]
	public class AndroidPhoneJobTests : IClassFixture<AndroidPhoneJobTests.PhoneFixture>
	{
		internal const string Serial = "127.0.0.1:5555";

		private readonly PhoneFixture phone;

		public AndroidPhoneJobTests(PhoneFixture phone)
		{
			this.phone = phone;
		}

		/// <summary>
		/// The stand-in, playing a phone made from its seed (seed.xml beside it) that has not yet
		/// authorised this computer and lacks the daemon app, and the program's device for it
		/// once connected: found by the hub's scan, waiting for the user to allow debugging
		/// ("authorize" on the stand-in's input), installing the daemon from the APK where the
		/// program keeps it, starting it and opening its session. Device stays null when port
		/// 5037 is taken (a real adb server runs here).
		/// </summary>
		public sealed class PhoneFixture : IDisposable
		{
			public const string DaemonVersion = "7.6.0";

			public readonly Process Process;
			public readonly IMobileDevice Device;
			public readonly bool AskedForAuthorisation;
			private readonly string seedPath;
			private readonly string daemonApk;

			public PhoneFixture()
			{
				if (BaseConfig.Instance == null)
				{
					new BaseConfig(Path.Combine(Path.GetTempPath(), "android-phone-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
				}
				seedPath = Path.Combine(Path.GetTempPath(), "android-phone-seed-" + Guid.NewGuid().ToString("N") + ".xml");
				daemonApk = PrepareSeedAndDaemon(seedPath);

				Process = StartPhone(seedPath);
				if (Process == null)
				{
					return;
				}
				// Touching the device manager subscribes it to the hub; the hub's wireless scan lists
				// the phone (a network serial) as a connection.
				Assert.NotNull(DeviceManager.Devices);
				Assert.True(ConnectionHub.WirelessScan(null, null).WaitDone(60000));
				Device = DeviceManager.Devices.ToArray().FirstOrDefault(d => d.Connection.DeviceInfo.Id == Serial);
				Assert.NotNull(Device);
				IAsyncTask connect = Device.Connection.BeginConnect(DeviceConnectionToStatus.Online, IntPtr.Zero, ConnectionOptions.None, null, null);
				Stopwatch waited = Stopwatch.StartNew();
				while (Device.Connection.Status != DeviceConnectionStatus.NeedAuth && !connect.IsCompleted && waited.Elapsed.TotalSeconds < 60)
				{
					Thread.Sleep(100);
				}
				AskedForAuthorisation = Device.Connection.Status == DeviceConnectionStatus.NeedAuth;
				Process.StandardInput.WriteLine("authorize");
				Process.StandardInput.Flush();
				Assert.True(connect.WaitDone(180000));
			}

			/// <summary>
			/// Writes the seed (the stand-in's own, unauthorised and without the daemon app) and
			/// the daemon APK where the program looks for it; returns the APK's path. Kept apart
			/// from the constructor because the daemon settings are read once the program's
			/// settings exist.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private static string PrepareSeedAndDaemon(string seedPath)
			{
				XmlDocument seed = new XmlDocument();
				seed.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml"));
				seed.DocumentElement.SetAttribute("authorized", "false");
				XmlNode daemonPackage = seed.SelectSingleNode("/phone/package[@name='" + DaemonConfig.Current.PackageName + "']");
				daemonPackage.ParentNode.RemoveChild(daemonPackage);
				seed.Save(seedPath);
				string apk = DaemonConfig.Current.CommonPath;
				Directory.CreateDirectory(Path.GetDirectoryName(apk));
				File.WriteAllBytes(apk, BuildApk(DaemonConfig.Current.PackageName, 760, DaemonVersion));
				return apk;
			}

			/// <summary>
			/// Starts the stand-in, waiting while another test holds the port for a moment. Null
			/// when the port stays taken.
			/// </summary>
			private static Process StartPhone(string seedPath)
			{
				// The test project references the stand-in's project, so it is built beside the tests.
				string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AndroidPhone.exe");
				Assert.True(File.Exists(exe), exe);
				string arguments = "\"" + seedPath + "\"";
				for (int attempt = 0; attempt < 20; attempt++)
				{
					ProcessStartInfo info = Environment.OSVersion.Platform == PlatformID.Win32NT
						? new ProcessStartInfo(exe, arguments)
						: new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
					info.UseShellExecute = false;
					info.RedirectStandardInput = true;
					info.RedirectStandardOutput = true;
					Process process = Process.Start(info);
					string line = process.StandardOutput.ReadLine();
					if (line != null && line.StartsWith("ready", StringComparison.Ordinal))
					{
						return process;
					}
					process.WaitForExit(5000);
					process.Dispose();
					Thread.Sleep(500);
				}
				return null;
			}

			public void Dispose()
			{
				if (Device != null)
				{
					// The phone is ejected: adb disconnects it and the hub takes its connection out.
					// The hub disposes a lost connection (and the device manager its device) after a
					// few seconds; that is waited for while the stand-in still answers.
					using (ManualResetEvent disposed = new ManualResetEvent(false))
					{
						DeviceConnectionChangedEventHandler onDisposed = c =>
						{
							if (c == Device.Connection)
							{
								disposed.Set();
							}
						};
						ConnectionHub.ConnectionDisposed += onDisposed;
						Device.Connection.Eject(EjectDeviceOptions.None, null, null).WaitDone(60000);
						disposed.WaitOne(60000);
						ConnectionHub.ConnectionDisposed -= onDisposed;
					}
				}
				if (Process != null)
				{
					// The stand-in ends when its input closes.
					Process.StandardInput.Close();
					if (!Process.WaitForExit(10000))
					{
						Process.Kill();
					}
					Process.Dispose();
				}
				File.Delete(seedPath);
				File.Delete(daemonApk);
			}
		}

		/// <summary>
		/// An APK as the phone's package manager reads it: a zip whose AndroidManifest.xml is
		/// compiled (binary) XML, its manifest element naming the package and version.
		/// </summary>
		internal static byte[] BuildApk(string package, int versionCode, string versionName)
		{
			string[] strings = { "manifest", "package", "versionCode", "versionName", "http://schemas.android.com/apk/res/android", package, versionName };
			MemoryStream pool = new MemoryStream();
			BinaryWriter pw = new BinaryWriter(pool);
			int[] offsets = new int[strings.Length];
			for (int i = 0; i < strings.Length; i++)
			{
				offsets[i] = (int)pool.Length;
				pw.Write((ushort)strings[i].Length);
				pw.Write(System.Text.Encoding.Unicode.GetBytes(strings[i]));
				pw.Write((ushort)0);
			}
			while (pool.Length % 4 != 0)
			{
				pw.Write((byte)0);
			}
			MemoryStream xml = new MemoryStream();
			BinaryWriter w = new BinaryWriter(xml);
			int poolSize = 28 + 4 * strings.Length + (int)pool.Length;
			int elementSize = 36 + 3 * 20;
			w.Write((ushort)0x0003); w.Write((ushort)8); w.Write(8 + poolSize + elementSize + 24);
			// The string pool (UTF-16).
			w.Write((ushort)0x0001); w.Write((ushort)28); w.Write(poolSize);
			w.Write(strings.Length); w.Write(0); w.Write(0); w.Write(28 + 4 * strings.Length); w.Write(0);
			foreach (int offset in offsets)
			{
				w.Write(offset);
			}
			w.Write(pool.ToArray());
			// <manifest package=".." android:versionCode=".." android:versionName="..">
			w.Write((ushort)0x0102); w.Write((ushort)16); w.Write(elementSize); w.Write(1); w.Write(-1);
			w.Write(-1); w.Write(0); w.Write((ushort)20); w.Write((ushort)20); w.Write((ushort)3); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0);
			WriteAttribute(w, -1, 1, 5, 0x03, 5);
			WriteAttribute(w, 4, 2, -1, 0x10, versionCode);
			WriteAttribute(w, 4, 3, 6, 0x03, 6);
			// </manifest>
			w.Write((ushort)0x0103); w.Write((ushort)16); w.Write(24); w.Write(1); w.Write(-1); w.Write(-1); w.Write(0);

			MemoryStream apk = new MemoryStream();
			using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(apk))
			{
				zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("AndroidManifest.xml"));
				byte[] manifest = xml.ToArray();
				zip.Write(manifest, 0, manifest.Length);
				zip.CloseEntry();
			}
			return apk.ToArray();
		}

		private static void WriteAttribute(BinaryWriter w, int ns, int name, int raw, byte type, int data)
		{
			w.Write(ns); w.Write(name); w.Write(raw); w.Write((ushort)8); w.Write((byte)0); w.Write(type); w.Write(data);
		}

		[Fact]
		public void ConnectsAuthorisesAndInstallsTheDaemon()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return; // a real adb server runs on this computer
			}
			Assert.True(phone.AskedForAuthorisation);
			Assert.Equal(DeviceConnectionStatus.Connected, device.Connection.Status);
			string version;
			int versionCode;
			Assert.True(AdbHelper.GetPackageVersion(null, Serial, DaemonConfig.Current.PackageName, out version, out versionCode));
			Assert.Equal(PhoneFixture.DaemonVersion, version);
			Assert.Equal(760, versionCode);
		}

		[Fact]
		public void ConnectsAndCountsContents()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			Assert.IsType<AndroidDevice>(device);
			Assert.Equal(DeviceConnectionStatus.Connected, device.Connection.Status);
			Assert.Equal("NW-7 Lite", device.DeviceInfo.Model);

			// The counts are those of the phone's content providers (other tests add to them).
			Assert.True(device.Statistics.Load(null, null).WaitDone(60000));
			// The messages' count (SMS and MMS together) is loaded with the rest, not left dirty.
			Assert.False(device.Statistics.Msg.IsDirtied);
			Assert.Equal(Rows("content://com.android.contacts/raw_contacts"), device.Statistics.Contacts.Count);
			Assert.Equal(Rows("content://sms"), device.Statistics.Sms.Count);
			Assert.Equal(Rows("content://call_log/calls"), device.Statistics.Calllog.Count);
			Assert.Equal(Rows("content://com.android.calendar/events"), device.Statistics.Events.Count);
			Assert.True(device.Statistics.Photos.Count >= 2);
			Assert.True(device.Statistics.Sms.Count >= 3);
		}

		/// <summary>
		/// The macOS program's rows of a source phone: its page's start and the two phones' loaded
		/// events each start a pass over the rows at once, a pass starting the loads of the rows
		/// not loading yet over the one daemon session (the start's pass reads the messages in
		/// full, which reads the contacts too); each row counts its list when its load completes.
		/// </summary>
		[Fact]
		public void CountsEachContentWhenTheMacProgramLoadsThemTogether()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			// Read again, as after a lost connection.
			((AndroidDevice)device).Reset();
			MobileTransExe::MobileTrans.TransferItemList rows = new MobileTransExe::MobileTrans.TransferItemList(device, new MobileTrans.UI.Transface());
			rows.LoadStatisticsInfo(true);
			rows.LoadStatisticsInfo(false);
			rows.LoadStatisticsInfo(false);
			Assert.True(SpinWait.SpinUntil(() => rows.StContact.IsLoaded && rows.StSMS.IsLoaded && rows.StCallLog.IsLoaded && rows.StCalendar.IsLoaded, 60000));
			Assert.Equal(Rows("content://com.android.contacts/raw_contacts"), rows.StContact.TotalCount);
			Assert.Equal(Rows("content://call_log/calls"), rows.StCallLog.TotalCount);
			Assert.Equal(Rows("content://com.android.calendar/events"), rows.StCalendar.TotalCount);
		}

		[Fact]
		public void ReadsContacts()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			Assert.True(device.ContactManager.Load(null, null).WaitDone(60000));
			IContact anna = device.ContactManager.Contacts.First(c => c.FullName == "Anna Becker");
			Assert.Equal("+49 151 2345678", anna.PhoneNumbers.Single().Value);
			Assert.Equal("anna.becker@example.org", anna.Emails.Single().Value);
			Assert.Equal("Family", device.ContactManager.Groups.Single().Name);
			IContact jonas = device.ContactManager.Contacts.First(c => c.FullName == "Jonas Wolf");
			Assert.Equal(2, jonas.PhoneNumbers.Count);
		}

		[Fact]
		public void ReadsApps()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			// Readable as the macOS program asks before it offers the Apps row.
			Assert.Equal(MediaCapacitability.Read, device.AppManager.GetCapacitabilities() & MediaCapacitability.Read);
			Assert.True(device.AppManager.Applications.Load(null, null).WaitDone(60000));
			IDeviceAppItem notes = device.AppManager.Applications.Find("org.example.notes");
			Assert.NotNull(notes);
			Assert.False(notes.IsSystem);
		}

		/// <summary>
		/// The macOS program's Photos, Music and Videos rows of the phone load (a phone reached
		/// over adb has media) and Photos counts the pictures the phone holds.
		/// </summary>
		[Fact]
		public void CountsPhotosMusicAndVideosInTheMacProgram()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			MobileTransExe::MobileTrans.TransferItemList rows = new MobileTransExe::MobileTrans.TransferItemList(device, new MobileTrans.UI.Transface());
			rows.LoadStatisticsInfo(true);
			Assert.True(SpinWait.SpinUntil(() => rows.StPhoto.IsLoaded && rows.StMusic.IsLoaded && rows.StVideo.IsLoaded, 60000));
			string files;
			Assert.True(AdbHelper.Execute(null, "shell ls /sdcard/DCIM/Camera /sdcard/Pictures", Serial, out files), files);
			Assert.Equal(files.Split('\n').Count(f => f.EndsWith(".jpg", StringComparison.Ordinal)), rows.StPhoto.TotalCount);
		}

		[Fact]
		public void WritesAContact()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			IContactManager contacts = device.ContactManager;
			Assert.True(contacts.Load(null, null).WaitDone(60000));
			IContact lena = contacts.Contacts.Add("Lena", string.Empty, "Maier");
			lena.PhoneNumbers.Add("Mobile", "+49 171 5550123");
			// As the transfer job saves each contact it brings to the phone.
			Assert.True(lena.Save(null, null).WaitDone(60000));
			Assert.True(lena.Id > 0);

			// The phone holds it: its contact list, as the phone's content provider gives it.
			string rows;
			Assert.True(AdbHelper.Execute(null, "shell content query --uri content://com.android.contacts/raw_contacts", Serial, out rows));
			string row = rows.Split('\n').FirstOrDefault(r => r.Contains("display_name=Lena Maier"));
			Assert.True(row != null, rows);
			Assert.Contains(" _id=" + lena.Id + ",", row);

			// Read back from the phone, with its number.
			Assert.True(contacts.Load(null, null).WaitDone(60000));
			IContact stored = contacts.Contacts.Single(c => c.FullName == "Lena Maier");
			Assert.Equal("+49 171 5550123", stored.PhoneNumbers.Single().Value);
		}

		/// <summary>
		/// A contact read from the phone and edited in the program: its new full name and a date
		/// added reach the phone once saved, and the date removed again and saved is gone.
		/// </summary>
		[Fact]
		public void EditsAContactReadFromThePhone()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			IContactManager contacts = device.ContactManager;
			Assert.True(contacts.Load(null, null).WaitDone(60000));
			Assert.True(contacts.Contacts.Add("Paul", string.Empty, "Schmidt").Save(null, null).WaitDone(60000));
			Assert.True(contacts.Load(null, null).WaitDone(60000));
			IContact paul = contacts.Contacts.Single(c => c.FullName == "Paul Schmidt");
			paul.FullName = "Paul Schmidt (Work)";
			IContactDateProperty birthday = paul.Dates.Add("Birthday", new DateTime(1990, 4, 12));
			Assert.True(paul.Save(null, null).WaitDone(60000));
			Assert.Contains("display_name=Paul Schmidt (Work),", Query("content://com.android.contacts/raw_contacts"));
			paul.Dates.Remove(birthday);
			Assert.True(paul.Save(null, null).WaitDone(60000));

			Assert.True(contacts.Load(null, null).WaitDone(60000));
			Assert.Empty(contacts.Contacts.Single(c => c.FullName == "Paul Schmidt (Work)").Dates);
		}

		/// <summary>
		/// The backup job: the phone's contacts, messages, call logs, calendar, camera photos and
		/// apps go into a new backup file, which holds them when it is opened again (the photos with
		/// the bytes adb pulls from the phone).
		/// </summary>
		[Fact]
		public void BacksUpThePhone()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			string dir = Path.Combine(Path.GetTempPath(), "android-phone-backup-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string path = Path.Combine(dir, "Phone_20240302_140309.bak");
				IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(device, backup,
					TransferContentType.Contacts | TransferContentType.Messages | TransferContentType.CallLogs | TransferContentType.Calendar | TransferContentType.CameraPhotos | TransferContentType.Apps,
					TransferOptions.Default, null, null))
				{
					task.Start();
					Assert.True(task.WaitDone(), task.ErrorText);
				}
				if (backup.Connection.IsOnline)
				{
					Assert.True(backup.Connection.DisConnect(null, null).WaitDone());
				}
				backup.Dispose();

				IMobileDevice reopened = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Restore);
				try
				{
					Assert.True(reopened.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
					Assert.True(reopened.ContactManager.Load(null, null).WaitDone());
					Assert.Contains("Anna Becker", reopened.ContactManager.Contacts.Select(c => c.FullName));
					Assert.True(reopened.SmsManager.Threads.Load(null, null).WaitDone());
					Assert.Equal(new[] { "Are we still on for dinner?", "The plans are ready, call me.", "Yes, 7 pm at the usual place." },
						reopened.SmsManager.Threads.SelectMany(t => t.Items.Cast<ISmsItem>()).Select(i => i.Body).OrderBy(b => b).ToArray());
					Assert.True(reopened.CallManager.CallLog.Load(null, null).WaitDone());
					Assert.Equal(3, reopened.CallManager.CallLog.Count);
					// The phone's outgoing call stays outgoing, with its length in seconds.
					Assert.Equal(TimeSpan.FromSeconds(182), reopened.CallManager.CallLog.Single(c => c.Number == "+49 40 5550199" && c.CallType == CallType.Outgoing).Duration);
					Assert.True(reopened.CalendarManager.Load(null, null).WaitDone());
					Assert.Equal(new[] { "Anna's birthday", "Dentist" }, reopened.CalendarManager.Events.Select(e => e.Title).OrderBy(t => t).ToArray());
					Assert.True(reopened.AppManager.Applications.Load(null, null).WaitDone());
					Assert.Equal(14, reopened.AppManager.Applications.Find("org.example.notes").VersionCode);
					Assert.True(reopened.PhotoManager.Load(null, null).WaitDone());
					IPhoto photo = reopened.PhotoManager.Folders.SelectMany(f => f.Items.Cast<IPhoto>()).Single(p => p.FileName == "IMG_20190301_101500.jpg");
					string pulled = Path.Combine(dir, "pulled.jpg");
					string output;
					Assert.True(AdbHelper.Execute(null, "pull /sdcard/DCIM/Camera/IMG_20190301_101500.jpg " + pulled, Serial, out output), output);
					using (Stream stream = photo.Open(FileStreamAccess.Read, FileOptions.None))
					using (MemoryStream copy = new MemoryStream())
					{
						stream.CopyTo(copy);
						Assert.Equal(File.ReadAllBytes(pulled), copy.ToArray());
					}
				}
				finally
				{
					reopened.Dispose();
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// The restore job: a backup's contact, message and call go to the phone, whose content
		/// providers then hold them.
		/// </summary>
		[Fact]
		public void RestoresABackupToThePhone()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			string dir = Path.Combine(Path.GetTempPath(), "android-phone-restore-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string path = Path.Combine(dir, "Old_20240301_090000.bak");
				IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				Assert.True(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				Assert.True(((IMobileWriteSync)backup.DeviceInfo).Save(null, null).WaitDone());
				Assert.True(backup.ContactManager.Load(null, null).WaitDone());
				IContact tom = backup.ContactManager.Contacts.Add("Tom", string.Empty, "Becker");
				tom.PhoneNumbers.Add("Mobile", "+49 176 5550188");
				Assert.True(backup.ContactManager.Contacts.Save(null, null).WaitDone());
				Assert.True(backup.SmsManager.Threads.Load(null, null).WaitDone());
				ISmsThread thread = backup.SmsManager.Threads.Add(0, new string[] { "+49 176 5550188" }, DateTime.Now);
				thread.Items.Add(SmsType.Sms, "+49 176 5550188", "Hello from the backup");
				Assert.True(backup.SmsManager.Threads.Save(null, null).WaitDone());
				Assert.True(backup.CallManager.CallLog.Load(null, null).WaitDone());
				backup.CallManager.CallLog.Add("+49 176 5550188", new DateTime(2024, 2, 28, 9, 30, 0), TimeSpan.FromSeconds(42), CallType.Incoming);
				Assert.True(backup.CallManager.CallLog.Save(null, null).WaitDone());
				Assert.True(backup.CalendarManager.Load(null, null).WaitDone());
				ICalendar work = backup.CalendarManager.Calendars.Add();
				work.Title = "Work";
				ICalendarEvent meeting = backup.CalendarManager.Events.Add();
				meeting.Title = "Team meeting";
				meeting.StartTime = new DateTime(2024, 3, 4, 9, 0, 0, DateTimeKind.Utc);
				meeting.EndTime = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);
				meeting.CalendarId = work.Id;
				Assert.True(backup.CalendarManager.Calendars.Save(null, null).WaitDone());
				Assert.True(((IMobileWriteSync)backup.CalendarManager.Events).Save(null, null).WaitDone());
				Assert.True(backup.Connection.DisConnect(null, null).WaitDone());
				backup.Dispose();

				IMobileDevice source = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Restore);
				try
				{
					using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, device,
						TransferContentType.Contacts | TransferContentType.Messages | TransferContentType.CallLogs,
						TransferOptions.Default, null, null))
					{
						task.Start();
						Assert.True(task.WaitDone(), task.ErrorText);
					}
				}
				finally
				{
					source.Dispose();
				}

				Assert.Contains("display_name=Tom Becker", Query("content://com.android.contacts/raw_contacts"));
				Assert.Contains("body=Hello from the backup", Query("content://sms"));
				Assert.Contains("number=+49 176 5550188, name=", Query("content://call_log/calls"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// A file written to the phone through the daemon's file stream (as the jobs bring photos
		/// to the phone) is on the phone byte for byte, and its media store lists it.
		/// </summary>
		[Fact]
		public void WritesAFileToThePhone()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			string dir = Path.Combine(Path.GetTempPath(), "android-phone-file-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string local = Path.Combine(dir, "beach.jpg");
				byte[] data = new byte[100000];
				new Random(7).NextBytes(data);
				File.WriteAllBytes(local, data);
				Assert.True(device.FileManager.PutFile("/sdcard/Pictures/beach.jpg", new FileProvider(local), null, null).WaitDone(60000));

				string pulled = Path.Combine(dir, "pulled.jpg");
				string output;
				Assert.True(AdbHelper.Execute(null, "pull /sdcard/Pictures/beach.jpg " + pulled, Serial, out output), output);
				Assert.Equal(data, File.ReadAllBytes(pulled));
				Assert.True(device.PhotoManager.Load(null, null).WaitDone(60000));
				Assert.Contains(device.PhotoManager.Folders.SelectMany(f => f.Items.Cast<IPhoto>()), p => p.Path == "/sdcard/Pictures/beach.jpg");
				// Its details read again from the phone: a file on shared storage is writable.
				AndroidFileInfo2 written = new AndroidFileInfo2(((AndroidDevice)device).FileManager, null, "/sdcard/Pictures/beach.jpg");
				written.Refresh();
				Assert.False(written.IsReadOnly);
				// An empty file pulled back is there on the computer, empty.
				string empty = Path.Combine(dir, "empty.txt");
				File.WriteAllBytes(empty, new byte[0]);
				Assert.True(AdbHelper.Execute(null, "push " + empty + " /sdcard/Download/empty.txt", Serial, out output), output);
				string pulledEmpty = Path.Combine(dir, "pulled.txt");
				Assert.True(AdbHelper.Execute(null, "pull /sdcard/Download/empty.txt " + pulledEmpty, Serial, out output), output);
				Assert.True(File.Exists(pulledEmpty));
				Assert.Equal(0, new FileInfo(pulledEmpty).Length);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// The index of app documents brought to the phone, read again, keeps a document whose
		/// file is on the phone.
		/// </summary>
		[Fact]
		public void KeepsAppDocumentsOnThePhone()
		{
			IMobileDevice device = phone.Device;
			if (device == null)
			{
				return;
			}
			IAppDocumentManager docs = device.AppDocumentManager;
			Assert.True(docs.Load(null, null).WaitDone(60000));
			IAppDocumentFile doc = docs.Apps.Add("org.example.notes", "Notes", null).Documents.AddFile("todo.txt");
			string local = Path.GetTempFileName();
			try
			{
				File.WriteAllText(local, "milk");
				string output;
				Assert.True(AdbHelper.Execute(null, "push " + local + " " + doc.Path, Serial, out output), output);
			}
			finally
			{
				File.Delete(local);
			}
			Assert.True(docs.Apps.Save(null, null).WaitDone(60000));
			Assert.True(docs.Load(null, null).WaitDone(60000));
			Assert.Equal(doc.Path, docs.Apps.Find("org.example.notes").Documents.Single().Path);
		}

		internal static int Rows(string uri)
		{
			return Query(uri).Split('\n').Count(line => line.StartsWith("Row: ", StringComparison.Ordinal));
		}

		/// <summary>
		/// The rows of one of the phone's content providers (adb shell content query).
		/// </summary>
		internal static string Query(string uri)
		{
			string rows;
			Assert.True(AdbHelper.Execute(null, "shell content query --uri " + uri, Serial, out rows), rows);
			return rows;
		}
	}
}
