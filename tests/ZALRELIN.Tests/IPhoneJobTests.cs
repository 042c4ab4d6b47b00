using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The iPhone jobs against the phone stand-in (stubs/iPhone: usbmuxd on a port of 127.0.0.1,
	/// lockdown without SSL, AFC and the backup service over its folder), each test with phones
	/// of its own: the device manager finds the phone through the multiplexer, the connection
	/// pairs and connects, the device counts and reads the phone's contacts and messages (a
	/// backup of the phone's databases), a contact or message saved into the device reaches the
	/// phone's own database by a restore, and contacts and messages transfer from one iPhone to
	/// another.
	/// </summary>
	[Collection("usbmuxd")]
	public class IPhoneJobTests
	{
		private const string AddressBookId = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
		private const string SmsId = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
		private const int Wait = 120000;

		public IPhoneJobTests()
		{
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(Path.GetTempPath(), "iphone-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
			}
		}

		/// <summary>
		/// Running stand-in phones behind one multiplexer, and the program's devices for them.
		/// </summary>
		internal sealed class Phones : IDisposable
		{
			private readonly Process process;
			private readonly string[] dataDirs;
			private readonly string[] udids;
			private readonly IMobileDevice[] devices;

			public Phones(int count)
			{
				this.dataDirs = new string[count];
				this.udids = new string[count];
				this.devices = new IMobileDevice[count];
				StringBuilder arguments = new StringBuilder("-port 0 -stdin");
				for (int i = 0; i < count; i++)
				{
					this.dataDirs[i] = Path.Combine(Path.GetTempPath(), "iphone-tests-phone-" + Guid.NewGuid().ToString("N"));
					arguments.AppendFormat(" -data \"{0}\"", this.dataDirs[i]);
				}
				string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iPhone.exe");
				bool mono = Type.GetType("Mono.Runtime") != null;
				ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments.ToString());
				start.UseShellExecute = false;
				start.RedirectStandardInput = true;
				start.RedirectStandardOutput = true;
				this.process = Process.Start(start);
				// "usbmuxd listening on 127.0.0.1:PORT", then "device ID UDID" for each phone.
				string line = this.process.StandardOutput.ReadLine();
				Assert.NotNull(line);
				int port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
				for (int i = 0; i < count; i++)
				{
					line = this.process.StandardOutput.ReadLine();
					Assert.NotNull(line);
					this.udids[i] = line.Substring(line.LastIndexOf(' ') + 1);
				}
				// The rest of the phones' log is read so that they never block on a full pipe.
				Thread drain = new Thread(() => this.process.StandardOutput.ReadToEnd());
				drain.IsBackground = true;
				drain.Start();
				USBMuxdClient.EndPoint = new IPEndPoint(IPAddress.Loopback, port);
			}

			/// <summary>
			/// Scans for devices until the phone is listed, then connects it.
			/// </summary>
			public IMobileDevice Connect(int index)
			{
				IMobileDevice found = null;
				for (int i = 0; i < 20 && found == null; i++)
				{
					DeviceManager.ScanDevices(null, null).WaitDone(Wait);
					foreach (IMobileDevice device in DeviceManager.Devices.ToArray())
					{
						if (device.Connection.DeviceInfo.OSPlatform == MobilePlatformID.iOS && device.Connection.DeviceInfo.PSN == this.udids[index])
						{
							found = device;
						}
					}
					if (found == null)
					{
						Thread.Sleep(250);
					}
				}
				Assert.NotNull(found);
				this.devices[index] = found;
				IAsyncTask connect = found.Connection.BeginConnect(DeviceConnectionToStatus.Connected, IntPtr.Zero, ConnectionOptions.None, null, null);
				Assert.True(connect.WaitDone(Wait) && connect.IsSuccess, "connect: " + connect.ErrorText);
				Assert.True(found.Connection.IsOnline);
				return found;
			}

			/// <summary>
			/// A file of a phone's media folder (what AFC serves).
			/// </summary>
			public string MediaFile(int index, string path)
			{
				return Path.Combine(Path.Combine(this.dataDirs[index], "Media"), path);
			}

			/// <summary>
			/// A phone's own copy of one of its databases (in its backup-layout folder).
			/// </summary>
			public DataTable Query(int index, string fileId, string sql)
			{
				using (SqliteHelper db = new SqliteHelper(this.PhoneFile(index, fileId)))
				{
					return db.ExecuteDataTable(sql);
				}
			}

			/// <summary>
			/// A phone's own copy of one of its files (in its backup-layout folder), or a file of
			/// its data folder.
			/// </summary>
			public string PhoneFile(int index, string fileId)
			{
				return fileId.IndexOf('/') >= 0 ? Path.Combine(this.dataDirs[index], fileId)
					: Path.Combine(Path.Combine(Path.Combine(this.dataDirs[index], "Backup"), fileId.Substring(0, 2)), fileId);
			}

			public void Dispose()
			{
				foreach (IMobileDevice device in this.devices)
				{
					if (device != null)
					{
						device.Dispose();
					}
				}
				this.process.StandardInput.Close();
				if (!this.process.WaitForExit(10000))
				{
					this.process.Kill();
				}
				// The multiplexer's listener has seen the phones go before the next phones come.
				foreach (string udid in this.udids)
				{
					for (int i = 0; i < 50 && DeviceListener.Devices.FindDevice(udid) != null; i++)
					{
						Thread.Sleep(100);
					}
				}
				// A scan drops the gone phones from the hub, so later tests start with no device.
				DeviceManager.ScanDevices(null, null).WaitDone(Wait);
				foreach (string dir in this.dataDirs)
				{
					try
					{
						Directory.Delete(dir, true);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		internal static void Run(IAsyncTask task)
		{
			Assert.True(task.WaitDone(Wait) && task.IsSuccess, task.ErrorText);
		}

		[Fact]
		public void PhoneIsFoundThroughTheMultiplexerConnectsAndCountsItsContent()
		{
			using (Phones phones = new Phones(1))
			{
				IMobileDevice device = phones.Connect(0);
				Assert.Equal("Stand-in phone", device.DeviceInfo.CustomName);
				Run(device.Statistics.Load(null, null));
				Assert.Equal(3, device.Statistics.Contacts.Count);
				Assert.Equal(6, device.Statistics.Sms.Count);
				Assert.Equal(3, device.Statistics.Calllog.Count);
			}
		}

		[Fact]
		public void ContactsAndMessagesAreReadFromThePhonesDatabases()
		{
			using (Phones phones = new Phones(1))
			{
				IMobileDevice device = phones.Connect(0);
				Run(device.ContactManager.Load(null, null));
				IContact anna = null;
				foreach (IContact contact in device.ContactManager.Contacts)
				{
					if (contact.GivenName == "Anna")
					{
						anna = contact;
					}
				}
				Assert.NotNull(anna);
				Assert.Equal("Becker", anna.FamilyName);
				Assert.Equal("+49 151 11111111", anna.PhoneNumbers[0].Value);
				Assert.Equal("anna.becker@example.com", anna.Emails[0].Value);

				Run(((IMobileReadSync)device.SmsManager).Load(null, null));
				ISmsThread thread = device.SmsManager.Threads.Find(new[] { "+4915111111111" });
				Assert.NotNull(thread);
				Assert.Equal(4, thread.Items.Count);
				Assert.Contains(thread.Items, item => item.Body == "Great, see you there!" && !item.Read);
			}
		}

		[Fact]
		public void ContactSavedIntoTheDeviceReachesThePhonesAddressBook()
		{
			using (Phones phones = new Phones(1))
			{
				IMobileDevice device = phones.Connect(0);
				IContactManager contacts = device.ContactManager;
				Run(contacts.PrepareSave(PurposeOfPrepareSave.Merge, null, null));
				IContact dora = contacts.Contacts.Add("Dora", null, "Schmidt");
				dora.PhoneNumbers.Add("Mobile", "+49 160 5555555");
				dora.Emails.Add("Work", "dora@example.net");
				Run(((IMobileWriteSync)contacts).Save(null, null));

				DataTable rows = phones.Query(0, AddressBookId,
					"SELECT v.value, l.value AS label FROM ABPerson p JOIN ABMultiValue v ON v.record_id = p.ROWID LEFT JOIN ABMultiValueLabel l ON l.rowid = v.label WHERE p.First = 'Dora' AND p.Last = 'Schmidt' ORDER BY v.property");
				Assert.Equal(2, rows.Rows.Count);
				Assert.Equal("+49 160 5555555", rows.Rows[0]["value"]);
				Assert.Equal("_$!<Mobile>!$_", rows.Rows[0]["label"]);
				Assert.Equal("dora@example.net", rows.Rows[1]["value"]);
				Assert.Equal(4L, Convert.ToInt64(phones.Query(0, AddressBookId, "SELECT count(*) AS n FROM ABPerson").Rows[0]["n"]));
			}
		}

		[Fact]
		public void MessageSavedIntoTheDeviceReachesThePhonesMessageDatabase()
		{
			using (Phones phones = new Phones(1))
			{
				IMobileDevice device = phones.Connect(0);
				ISmsManager sms = device.SmsManager;
				Run(((IMobilePrepareSaveSync)sms).PrepareSave(PurposeOfPrepareSave.Merge, null, null));
				ISmsThread thread = sms.Threads.Add(0, new[] { "+4917099999999" }, DateTime.Now);
				ISmsItem message = thread.Items.Add(SmsType.Sms, "+4917099999999", "Hello from the computer");
				message.SendState = SmsSendState.Received;
				Run(((IMobileWriteSync)sms).Save(null, null));

				DataTable rows = phones.Query(0, SmsId,
					"SELECT m.text, m.is_from_me, h.id AS handle FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID JOIN chat c ON c.ROWID = j.chat_id LEFT JOIN handle h ON h.ROWID = m.handle_id WHERE c.chat_identifier = '+4917099999999'");
				Assert.Equal(1, rows.Rows.Count);
				Assert.Equal("Hello from the computer", rows.Rows[0]["text"]);
				Assert.Equal(0L, Convert.ToInt64(rows.Rows[0]["is_from_me"]));
				Assert.Equal("+4917099999999", rows.Rows[0]["handle"]);
				Assert.Equal(7L, Convert.ToInt64(phones.Query(0, SmsId, "SELECT count(*) AS n FROM message").Rows[0]["n"]));
			}
		}

		[Fact]
		public void ContactsTransferFromOneIPhoneToAnother()
		{
			using (Phones phones = new Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(source.ContactManager.Load(null, null));
				IContact erik = source.ContactManager.Contacts.Add("Erik", null, "Lund");
				erik.PhoneNumbers.Add("Mobile", "+46 70 1234567");
				Run(((IMobileWriteSync)source.ContactManager).Save(null, null));

				using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, TransferContentType.Contacts, TransferOptions.Default, null, null))
				{
					task.Start();
					Assert.True(task.WaitDone(Wait) && task.IsSuccess, task.ErrorText);
				}

				// The three contacts both phones had are merged, the new one is added.
				DataTable people = phones.Query(1, AddressBookId, "SELECT First, Last FROM ABPerson ORDER BY ROWID");
				Assert.Equal(4, people.Rows.Count);
				Assert.Equal("Erik", people.Rows[3]["First"]);
				DataTable phonesOfErik = phones.Query(1, AddressBookId,
					"SELECT v.value FROM ABPerson p JOIN ABMultiValue v ON v.record_id = p.ROWID WHERE p.First = 'Erik' AND v.property = 3");
				Assert.Equal("+46 70 1234567", phonesOfErik.Rows[0]["value"]);
			}
		}

		[Fact]
		public void MessagesTransferToAnIPhoneClearedFirst()
		{
			using (Phones phones = new Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				Run(((IMobileReadSync)source.SmsManager).Load(null, null));
				ISmsThread thread = source.SmsManager.Threads.Find(new[] { "+4915222222222" });
				thread.Items.Add(SmsType.Sms, "+4915222222222", "Only on the source");
				Run(((IMobileWriteSync)source.SmsManager).Save(null, null));

				using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, TransferContentType.Messages, TransferOptions.Default | TransferOptions.ClearDest, null, null))
				{
					task.Start();
					Assert.True(task.WaitDone(Wait) && task.IsSuccess, task.ErrorText);
				}

				// The destination's own messages were removed; it holds the source's seven.
				DataTable rows = phones.Query(1, SmsId,
					"SELECT m.text, c.chat_identifier FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID JOIN chat c ON c.ROWID = j.chat_id ORDER BY m.ROWID");
				Assert.Equal(7, rows.Rows.Count);
				Assert.Contains(rows.Select(), row => (string)row["text"] == "Only on the source" && (string)row["chat_identifier"] == "+4915222222222");
			}
		}
	}
}
