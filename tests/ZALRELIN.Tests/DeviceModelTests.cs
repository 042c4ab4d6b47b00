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
}
