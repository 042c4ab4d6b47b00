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
			Assert.True(((IMobileWriteSync)device.ContactManager.Contacts).Save(null, null).WaitDone());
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
	}
}
