using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Transfer;

namespace ZALRELIN.Tests
{
	public class TransferTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "transfer-" + Guid.NewGuid().ToString("N"));

		public TransferTests()
		{
			// The transfer reads its settings (parallelism, cache folders) from the program's
			// configuration.
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(Path.GetTempPath(), "transfer-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// A new .bak in Backup mode, connected, with the given contacts saved in it.
		/// </summary>
		private static IMobileDevice NewBackup(string path, params string[] givenNames)
		{
			IMobileDevice device = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
			Assert.True(device.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
			Assert.True(((IMobileWriteSync)device.DeviceInfo).Save(null, null).WaitDone());
			Assert.True(device.ContactManager.Load(null, null).WaitDone());
			for (int i = 0; i < givenNames.Length; i++)
			{
				IContact contact = device.ContactManager.Contacts.Add(givenNames[i], string.Empty, "Lee");
				contact.PhoneNumbers.Add("mobile").Value = "555010" + i;
			}
			Assert.True(device.ContactManager.Contacts.Save(null, null).WaitDone());
			return device;
		}

		private string MakeSource(params string[] givenNames)
		{
			string path = Path.Combine(dir, "Source_20240302_140309.bak");
			IMobileDevice source = NewBackup(path, givenNames);
			Assert.True(source.Connection.DisConnect(null, null).WaitDone());
			source.Dispose();
			return path;
		}

		/// <summary>
		/// Runs the device transfer of contacts and returns the given names the destination holds
		/// once it is closed and opened again.
		/// </summary>
		private string[] Transfer(string sourcePath, IMobileDevice dest, string destPath, TransferOptions options)
		{
			IMobileDevice source = BackupFileManager.CreateDevice(sourcePath, string.Empty, BackupRestoreMode.Restore);
			try
			{
				using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, TransferContentType.Contacts, options, null, null))
				{
					task.Start();
					Assert.True(task.WaitDone(), task.ErrorText);
					Assert.Equal(2, task.TotalSucceededCount);
				}
				if (dest.Connection.IsOnline)
				{
					Assert.True(dest.Connection.DisConnect(null, null).WaitDone());
				}
			}
			finally
			{
				dest.Dispose();
				source.Dispose();
			}

			IMobileDevice reopened = BackupFileManager.CreateDevice(destPath, string.Empty, BackupRestoreMode.Restore);
			try
			{
				Assert.True(reopened.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				Assert.True(reopened.ContactManager.Load(null, null).WaitDone());
				return reopened.ContactManager.Contacts.Select(c => c.GivenName).OrderBy(n => n).ToArray();
			}
			finally
			{
				reopened.Dispose();
			}
		}

		[Fact]
		public void ContactsAreCopiedIntoANewBackup()
		{
			string sourcePath = MakeSource("Ann", "Bob");
			string destPath = Path.Combine(dir, "Dest_20240302_150000.bak");
			IMobileDevice dest = BackupFileManager.CreateDevice(destPath, string.Empty, BackupRestoreMode.Backup);

			string[] names = Transfer(sourcePath, dest, destPath, TransferOptions.Default);

			Assert.Equal(new[] { "Ann", "Bob" }, names);
		}

		[Fact]
		public void ClearDestinationFirstRemovesTheDestinationsOldContacts()
		{
			string sourcePath = MakeSource("Ann", "Bob");
			string destPath = Path.Combine(dir, "Dest_20240302_150000.bak");
			IMobileDevice dest = NewBackup(destPath, "Old");

			string[] names = Transfer(sourcePath, dest, destPath, TransferOptions.Default | TransferOptions.ClearDest);

			Assert.Equal(new[] { "Ann", "Bob" }, names);
		}

		/// <summary>
		/// Messages from one .bak into another that already holds one: Merge keeps it, ClearDest
		/// removes it (the destination's PrepareSave is asked with the transfer's purpose).
		/// </summary>
		[Theory]
		[InlineData(false, new[] { "Bye", "Hi", "Old" })]
		[InlineData(true, new[] { "Bye", "Hi" })]
		public void MessagesAreMergedOrReplacedInAnExistingBackup(bool clearDest, string[] expected)
		{
			Func<string, string[], IMobileDevice> newBackup = (path, bodies) =>
			{
				IMobileDevice device = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				Assert.True(device.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				Assert.True(((IMobileWriteSync)device.DeviceInfo).Save(null, null).WaitDone());
				Assert.True(device.SmsManager.Threads.Load(null, null).WaitDone());
				ISmsThread thread = device.SmsManager.Threads.Add(0, new string[] { "5550100" }, DateTime.Now);
				foreach (string body in bodies)
				{
					thread.Items.Add(SmsType.Sms, "5550100", body);
				}
				Assert.True(device.SmsManager.Threads.Save(null, null).WaitDone());
				return device;
			};
			string sourcePath = Path.Combine(dir, "Source_20240302_140309.bak");
			IMobileDevice source = newBackup(sourcePath, new[] { "Hi", "Bye" });
			Assert.True(source.Connection.DisConnect(null, null).WaitDone());
			source.Dispose();
			string destPath = Path.Combine(dir, "Dest_20240302_150000.bak");
			IMobileDevice dest = newBackup(destPath, new[] { "Old" });
			source = BackupFileManager.CreateDevice(sourcePath, string.Empty, BackupRestoreMode.Restore);
			TransferOptions options = clearDest ? TransferOptions.Default | TransferOptions.ClearDest : TransferOptions.Default;
			using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, TransferContentType.Messages, options, null, null))
			{
				task.Start();
				Assert.True(task.WaitDone(), task.ErrorText);
			}
			Assert.True(dest.Connection.DisConnect(null, null).WaitDone());
			dest.Dispose();
			source.Dispose();

			IMobileDevice reopened = BackupFileManager.CreateDevice(destPath, string.Empty, BackupRestoreMode.Restore);
			try
			{
				Assert.True(reopened.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				Assert.True(reopened.SmsManager.Threads.Load(null, null).WaitDone());
				Assert.Equal(expected, reopened.SmsManager.Threads.SelectMany(t => t.Items.Cast<ISmsItem>()).Select(i => i.Body).OrderBy(b => b).ToArray());
			}
			finally
			{
				reopened.Dispose();
			}
		}
	}
}
