using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DORLAVIO.Ctrls;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.Connection;
using ZALRELIN.UI.Main;
using ZALRELIN.UI.MessageBoxes;
using ZALRELIN.UI.Transfer;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The Windows program's windows run one test at a time, apart from the other tests (they
	/// share the program's configuration and the one display).
	/// </summary>
	[CollectionDefinition("Windows program", DisableParallelization = true)]
	public class WindowsProgramCollection
	{
	}

	/// <summary>
	/// The Windows program's jobs that need no phone: a .bak device stands in for the phone. Run
	/// with a display (xvfb-run -a dotnet test).
	/// </summary>
	[Collection("Windows program")]
	public class WindowsJobsTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "windows-jobs-" + Guid.NewGuid().ToString("N"));
		private readonly string backups;
		private readonly string[] savedDirectories;
		private readonly string savedLatest;

		public WindowsJobsTests()
		{
			WindowsProgramTests.StartProgram();
			// Other tests make configurations of their own; the program's is made current again.
			typeof(Program).GetMethod("InitConfig", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			this.savedDirectories = Program.Config.Backup.BackupDirectories;
			this.savedLatest = Program.Config.Backup.LastestDirectory;
			this.backups = Path.Combine(this.dir, "Backups");
		}

		public void Dispose()
		{
			Program.Config.Backup.BackupDirectories = this.savedDirectories;
			Program.Config.Backup.LastestDirectory = this.savedLatest;
			if (Directory.Exists(this.dir))
				Directory.Delete(this.dir, true);
		}

		/// <summary>
		/// Runs show, which opens a modal window, and hands the newest window it opened to answer
		/// on each timer tick until all of them are closed. answer runs posted, so a window it opens
		/// in turn gets answered too.
		/// </summary>
		internal static void Answer(Action show, Action<Form> answer)
		{
			HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
			HashSet<Form> busy = new HashSet<Form>();
			Exception error = null;
			DateTime end = DateTime.Now.AddMinutes(2);
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => !before.Contains(f) && f.Visible);
					if (top == null || busy.Contains(top))
						return;
					busy.Add(top);
					top.BeginInvoke(new MethodInvoker(delegate
					{
						try
						{
							if (error != null || DateTime.Now > end)
								top.Close();
							else
								answer(top);
						}
						catch (Exception e)
						{
							error = e;
							top.Close();
						}
						busy.Remove(top);
					}));
				};
				timer.Start();
				show();
			}
			if (error != null)
				throw new InvalidOperationException("answering a window failed", error);
		}

		private static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Sets the backup folder the way the user does: in the settings window, then OK.
		/// </summary>
		private static void UseBackupFolder(string folder)
		{
			Answer(() => { using (SettingForm form = new SettingForm()) form.ShowDialog(); }, f =>
			{
				Find<Control>(f, "beBackupPath").Text = folder;
				Find<Button>(f, "btnOk").PerformClick();
			});
		}

		/// <summary>
		/// A new .bak holding contacts with the given names, left connected (a phone to write to).
		/// </summary>
		private static IMobileDevice NewDevice(string path, string displayName, params string[] givenNames)
		{
			IMobileDevice device = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
			Assert.True(device.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
			((DeviceInfoContent)device.DeviceInfo).DisplayName = displayName;
			Assert.True(((IMobileWriteSync)device.DeviceInfo).Save(null, null).WaitDone());
			Assert.True(device.ContactManager.Load(null, null).WaitDone());
			foreach (string name in givenNames)
				device.ContactManager.Contacts.Add(name, string.Empty, "Lee");
			Assert.True(device.ContactManager.Contacts.Save(null, null).WaitDone());
			return device;
		}

		/// <summary>
		/// A .bak holding contacts with the given names, closed.
		/// </summary>
		private static string MakeBackup(string path, string displayName, params string[] givenNames)
		{
			IMobileDevice device = NewDevice(path, displayName, givenNames);
			Assert.True(device.Connection.DisConnect(null, null).WaitDone());
			device.Dispose();
			return path;
		}

		private static string[] ContactNames(string path)
		{
			using (IMobileDevice device = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Restore))
			{
				Assert.True(device.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
				Assert.True(device.ContactManager.Load(null, null).WaitDone());
				return device.ContactManager.Contacts.Select(c => c.GivenName).OrderBy(n => n).ToArray();
			}
		}

		/// <summary>
		/// The transfer window the copy button opens, from its start until Finish (or Close) is
		/// clicked.
		/// </summary>
		private static DialogResult RunTransfer(MainEntryType entry, IMobileDevice source, IMobileDevice dest, TransferContentType contents, bool clearDest)
		{
			DialogResult result = DialogResult.None;
			Answer(() =>
			{
				using (TransferProgressForm form = new TransferProgressForm(entry, source, dest, contents, clearDest, null))
					result = form.ShowDialog();
			}, f =>
			{
				if (!(f is TransferProgressForm))
				{
					f.Close();
					return;
				}
				Button button = Find<Button>(f, "btnResult");
				if (button.Enabled && button.Text != "Cancel")
					button.PerformClick();
			});
			return result;
		}

		private static void WaitUntil(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < end; Thread.Sleep(10))
				Application.DoEvents();
		}

		/// <summary>
		/// The backup list of the restore page's source side, once it has loaded: backups in the
		/// list, or the "no backups" note.
		/// </summary>
		private static GCustomListView LoadedList(RestoreControl restore)
		{
			GCustomListView list = Find<GCustomListView>(restore, "clvRestoreList");
			Control none = Find<Control>(restore, "lbNoBackups");
			WaitUntil(() => list.Items.Count > 0 || none.Visible);
			return list;
		}

		/// <summary>
		/// The list's rows for the backups in this test's folder (the configured folders may hold
		/// others).
		/// </summary>
		private RestoreListItem[] Listed(GCustomListView list)
		{
			return list.Items.OfType<RestoreListItem>().Where(i => Path.GetDirectoryName(i.BackupFileInfo.FilePath) == this.backups).ToArray();
		}

		private static void WithBackupList(Action<RestoreControl, GCustomListView> body)
		{
			using (Form host = new Form())
			{
				RestoreControl restore = new RestoreControl(BackupFileType.SyroMex);
				restore.Dock = DockStyle.Fill;
				host.Controls.Add(restore);
				host.Show();
				body(restore, LoadedList(restore));
			}
		}

		[Fact]
		public void BackupOfADeviceGoesIntoTheBackupFolderAndIsListed()
		{
			UseBackupFolder(this.backups);
			IMobileDevice phone = BackupFileManager.CreateDevice(MakeBackup(Path.Combine(this.dir, "Pixel.bak"), "Pixel", "Ann", "Bob"), string.Empty, BackupRestoreMode.Restore);
			Assert.True(phone.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone());
			// What the Backup page's copy button does: a new .bak device for the phone, filled by
			// the transfer window.
			IMobileDevice backup = BackupFileManager.CreateDevice(phone);
			try
			{
				Assert.Equal(DialogResult.OK, RunTransfer(MainEntryType.Backup, phone, backup, TransferContentType.Contacts, false));
			}
			finally
			{
				backup.Connection.DisConnect(null, null).WaitDone();
				backup.Dispose();
				phone.Dispose();
			}

			WithBackupList((restore, list) =>
			{
				RestoreListItem item = Assert.Single(Listed(list));
				Assert.StartsWith("Pixel_", Path.GetFileName(item.BackupFileInfo.FilePath));
				Assert.Equal(new[] { "Ann", "Bob" }, ContactNames(item.BackupFileInfo.FilePath));
			});
		}

		[Fact]
		public void ChosenBackupIsCountedAndRestoredIntoAnotherDeviceClearedFirst()
		{
			UseBackupFolder(this.backups);
			MakeBackup(Path.Combine(this.backups, "Pixel_20240302_140309.bak"), "Pixel", "Ann", "Bob");
			string phonePath = Path.Combine(this.dir, "Phone.bak");
			IMobileDevice phone = NewDevice(phonePath, "Phone", "Old");
			try
			{
				using (Form host = new Form())
				{
					PhoneTransferMainControl page = new PhoneTransferMainControl();
					page.Dock = DockStyle.Fill;
					host.Controls.Add(page);
					page.SetEntry(MainEntryType.Restore, BackupFileType.SyroMex, delegate { });
					host.Show();
					// Checking a backup in the list makes it the restore's source; the page then
					// counts what it holds.
					GCustomListView list = LoadedList((RestoreControl)page.SourceControl);
					RestoreListItem item = Assert.Single(Listed(list));
					list.SelectedItem = item;
					item.Checked = true;
					Assert.Same(item.Device, page.SourceDevice);
					StatisticsItem contacts = Find<StatisticsItem>(page, "stContacts");
					WaitUntil(() => contacts.LoadState == StatisticsItem.StatLoadState.Loaded);
					Assert.Equal(2, contacts.TotalCount);

					// The page's copy button shows the trial window first (the licence stand-in
					// refuses), so the transfer window it would open is opened here.
					Assert.Equal(DialogResult.OK, RunTransfer(MainEntryType.Restore, page.SourceDevice, phone, TransferContentType.Contacts, true));
				}
			}
			finally
			{
				phone.Connection.DisConnect(null, null).WaitDone();
				phone.Dispose();
			}
			Assert.Equal(new[] { "Ann", "Bob" }, ContactNames(phonePath));
		}

		[Fact]
		public void DeletedBackupLeavesTheFolderAndTheList()
		{
			UseBackupFolder(this.backups);
			string path = MakeBackup(Path.Combine(this.backups, "Pixel_20240302_140309.bak"), "Pixel", "Ann");
			WithBackupList((restore, list) =>
			{
				RestoreListItem item = Assert.Single(Listed(list));
				list.SelectedItem = item;
				// The list's menu, Delete, then Yes in the question window, which names the backup.
				ToolStripItem delete = Find<Control>(restore, "lbPhoneName").ContextMenuStrip.Items["tsMenuDelete"];
				string shown = null;
				Answer(delete.PerformClick, f =>
				{
					shown = Find<Control>(f, "lbFileName").Text;
					Find<Button>(f, "btnYes").PerformClick();
				});
				Assert.Equal("Name: " + item.BackupFileInfo.Name, shown);
				Assert.Empty(Listed(list));
			});
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void TransferTaskHoldsEachChosenContentOnce()
		{
			IMobileDevice source = BackupFileManager.CreateDevice(MakeBackup(Path.Combine(this.dir, "Pixel.bak"), "Pixel", "Ann"), string.Empty, BackupRestoreMode.Restore);
			IMobileDevice dest = NewDevice(Path.Combine(this.dir, "Phone.bak"), "Phone");
			try
			{
				IMobileDeviceTransferTask task = MobileTransferTaskManager.GetTransferTask(source, dest,
					TransferContentType.Contacts | TransferContentType.Messages, TransferOptions.ContactsDedupe);
				Assert.Equal(new[] { typeof(ContactsTransferTask), typeof(MessagesTransferTask) },
					task.Tasks.Cast<object>().Select(t => t.GetType()).OrderBy(t => t.Name));
			}
			finally
			{
				MobileTransferTaskManager.RemoveTransferTask(source);
				dest.Dispose();
				source.Dispose();
			}
		}

		[Fact]
		public void QuestionBoxAnswersNo()
		{
			DialogResult answer = DialogResult.None;
			Answer(() => answer = SkinMessageBox.Show(null, "Are you sure to cancel Transfering?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question),
				f => WindowsProgramTests.FindAll<Button>(f).Single(b => b.Visible && b.Text == "No").PerformClick());
			Assert.Equal(DialogResult.No, answer);
		}
	}
}
