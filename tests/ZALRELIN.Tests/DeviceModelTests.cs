using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
    public class DeviceModelTests
    {
        public class NoteRecord : DataRecord
        {
            public int id;
            public string text;
        }

        public interface INote : IDataItem
        {
            string Text { get; set; }
        }

        public class Note : DataItem<NoteRecord>, INote, IRWIntIdKeyDataItem
        {
            public Note(int id, string text)
            {
                this.Record.id = id;
                this.Record.text = text;
            }

            public int Id
            {
                get { return this.Record.id; }
                set { this.Record.id = value; }
            }

            public string Text
            {
                get { return this.Record.text; }
                set { this.Record.text = value; }
            }
        }

        public class NoteList : DataItemList<Note, INote>
        {
        }

        private static NoteList Loaded(params string[] texts)
        {
            NoteList list = new NoteList();
            for (int i = 0; i < texts.Length; i++)
            {
                Note note = new Note(i + 1, texts[i]);
                list.ListAdd(note);
                note.AcceptChanges();
            }
            return list;
        }

        [Fact]
        public void AddUpdateRemoveMarkStatesAndShowInChanges()
        {
            NoteList list = Loaded("a", "b");
            Note a = list.ToArray()[0];
            Note b = list.ToArray()[1];
            Assert.Empty(list.GetChanges());

            Note c = new Note(0, "c");
            list.Add(c);
            a.Text = "a2";
            list.Remove(b);

            Assert.Equal(DataItemState.New, c.ItemState);
            Assert.Equal(DataItemState.Modified, a.ItemState);
            Assert.Equal(DataItemState.Deleted, b.ItemState);
            Assert.Equal(2, list.Count);
            Assert.DoesNotContain<INote>(b, list);
            Assert.Equal(new[] { a, c, b }.OrderBy(n => n.Text), list.GetChanges().OrderBy(n => n.Text));

            a.Text = "a";
            Assert.Equal(DataItemState.NotChanged, a.ItemState);
        }

        [Fact]
        public void RemovingNewItemLeavesNoChange()
        {
            NoteList list = Loaded("a");
            Note c = new Note(0, "c");
            list.Add(c);
            list.Remove(c);
            Assert.Equal(DataItemState.Detached, c.ItemState);
            Assert.Empty(list.GetChanges());
            Assert.Single(list);
        }

        [Fact]
        public void AcceptChangesDropsDeletedAndKeepsEdits()
        {
            NoteList list = Loaded("a", "b");
            Note a = list.ToArray()[0];
            Note b = list.ToArray()[1];
            Note c = new Note(0, "c");
            list.Add(c);
            a.Text = "a2";
            b.Delete();

            list.AcceptChanges();

            Assert.Empty(list.GetChanges());
            Assert.Equal(new[] { "a2", "c" }, list.Select(n => n.Text).ToArray());
            Assert.Equal(DataItemState.NotChanged, a.ItemState);
            Assert.Equal(DataItemState.NotChanged, c.ItemState);
            Assert.Equal(DataItemState.Detached, b.ItemState);
        }

        [Fact]
        public void RejectChangesRestoresListAndRecords()
        {
            NoteList list = Loaded("a", "b");
            Note a = list.ToArray()[0];
            Note b = list.ToArray()[1];
            Note c = new Note(0, "c");
            list.Add(c);
            a.Text = "a2";
            list.Remove(b);

            list.RejectChanges();

            Assert.Empty(list.GetChanges());
            Assert.Equal(new[] { "a", "b" }, list.Select(n => n.Text).OrderBy(t => t).ToArray());
            Assert.Equal(DataItemState.Detached, c.ItemState);
            Assert.Equal(DataItemState.NotChanged, b.ItemState);
        }

        [Fact]
        public void DeletedItemAcceptedAloneLeavesTheList()
        {
            NoteList list = Loaded("a", "b");
            Note b = list.ToArray()[1];
            list.Remove(b);
            b.AcceptChanges();
            Assert.Empty(list.GetChanges());
            Assert.Single(list);
        }

        [Fact]
        public void UpdateIdRekeysItem()
        {
            NoteList list = Loaded("a");
            list.UpdateId(1, 42);
            Assert.NotNull(list.Find(42));
            Assert.Null(list.Find(1));
        }
    }
    public class DeviceConnectionModelTests
    {
        private class TestConnection : ZALRELIN.Device.Connection.VirtualDeviceConnection
        {
            public TestConnection(string id)
                : base(new DeviceBaseInfo(id), DeviceConnectionMode.WiFi)
            {
            }

            protected override bool DoConnect(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, System.IntPtr wndOwner, ConnectionOptions options)
            {
                return true;
            }
        }

        /// <summary>
        /// A device made for a connection: it answers Connection and notes Dispose.
        /// </summary>
        private class FakeDevice : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly IDeviceConnection connection;

            public FakeDevice(IDeviceConnection connection)
                : base(typeof(IMobileDevice))
            {
                this.connection = connection;
            }

            public bool Disposed { get; private set; }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_Connection")
                    result = this.connection;
                else if (call.MethodName == "Equals")
                    result = object.ReferenceEquals(call.Args[0], GetTransparentProxy());
                else if (call.MethodName == "GetHashCode")
                    result = System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
                else if (call.MethodName == "Dispose")
                    this.Disposed = true;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void DeviceManagerFollowsConnectionsTheHubAddsAndRemoves()
        {
            var connection = new TestConnection("test-device-1");
            FakeDevice fake = null;
            IMobileDevice inserted = null, removed = null;
            ZALRELIN.Device.Management.DeviceCreationHandler creation = (IDeviceConnection c, ref IMobileDevice device) =>
            {
                if (c == connection)
                {
                    fake = new FakeDevice(c);
                    device = (IMobileDevice)fake.GetTransparentProxy();
                }
            };
            ZALRELIN.Device.Management.DeviceListChangedEventHandler onInserted = d => inserted = d;
            ZALRELIN.Device.Management.DeviceListChangedEventHandler onRemoved = d => removed = d;
            ZALRELIN.Device.Management.DeviceManager.DeviceCreation += creation;
            ZALRELIN.Device.Management.DeviceManager.DeviceInserted += onInserted;
            ZALRELIN.Device.Management.DeviceManager.DeviceRemoved += onRemoved;
            try
            {
                ZALRELIN.Device.Management.ConnectionHub.Devices.Add(connection);

                Assert.NotNull(inserted);
                Assert.Same(connection, inserted.Connection);
                Assert.Contains(inserted, ZALRELIN.Device.Management.DeviceManager.Devices.ToArray());

                ZALRELIN.Device.Management.ConnectionHub.Devices.Remove(connection);

                Assert.Same(inserted, removed);
                Assert.DoesNotContain(inserted, ZALRELIN.Device.Management.DeviceManager.Devices.ToArray());
                // Kept for a quick replug until the connection is disposed.
                Assert.Same(inserted, ZALRELIN.Device.Management.DeviceManager.FindDevice(connection));
                Assert.False(fake.Disposed);
            }
            finally
            {
                ZALRELIN.Device.Management.DeviceManager.DeviceCreation -= creation;
                ZALRELIN.Device.Management.DeviceManager.DeviceInserted -= onInserted;
                ZALRELIN.Device.Management.DeviceManager.DeviceRemoved -= onRemoved;
            }
        }

        [Fact]
        public void DisplayNameJoinsMakerAndModelOnceAndChangesAreBatched()
        {
            var info = new DeviceBaseInfo("id-1");
            int changed = 0;
            info.Changed += (s, e) => changed++;

            info.BeginUpdate();
            info.Manufacturer = "Acme";
            info.Model = "X1";
            Assert.Equal(0, changed);
            info.EndUpdate();

            Assert.Equal(1, changed);
            Assert.Equal("Acme X1", info.DisplayName);
            info.Model = "ACME X2";
            Assert.Equal("ACME X2", info.DisplayName);
            info.Alias = "My phone";
            Assert.Equal("My phone", info.DisplayName);
        }

        [Fact]
        public void NodesWithoutSerialNumberAreTheSameDeviceByIdIgnoringCase()
        {
            var a = new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE2\5&1A2B");
            var b = new DeviceNodeInfo(@"usb\vid_18d1&pid_4ee2\5&1a2b");
            var c = new DeviceNodeInfo(@"USB\VID_18D1&PID_4EE2\6&FFFF");

            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(c));
            // The ids a device had: the current one first.
            c.ChangeId(@"USB\VID_18D1&PID_4EE2\7&0000");
            Assert.Equal(new[] { @"USB\VID_18D1&PID_4EE2\7&0000", @"USB\VID_18D1&PID_4EE2\6&FFFF" }, c.OldIds);
        }

        [Fact]
        public void ZippedFolderUnzipsToTheSameFiles()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ziphelper-" + System.Guid.NewGuid().ToString("N"));
            string source = System.IO.Path.Combine(root, "src");
            string target = System.IO.Path.Combine(root, "out");
            string zip = System.IO.Path.Combine(root, "driver.zip");
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(source, "x86"));
                System.IO.File.WriteAllText(System.IO.Path.Combine(source, "driver.inf"), "[Version]");
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(source, "x86", "driver.sys"), new byte[] { 1, 2, 3, 4 });

                ZipHelper.ZipDirectory(source, zip);
                AsyncTask task = ZipHelper.UnZipFileTask(zip, target, string.Empty);

                Assert.True(task.Start(true));
                Assert.Equal("[Version]", System.IO.File.ReadAllText(System.IO.Path.Combine(target, "driver.inf")));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, System.IO.File.ReadAllBytes(System.IO.Path.Combine(target, "x86", "driver.sys")));
            }
            finally
            {
                if (System.IO.Directory.Exists(root))
                    System.IO.Directory.Delete(root, true);
            }
        }
    }
}
