/*
 * Holds the labels that name contact properties, loaded from and saved to the "Labels.list"
 * property list of the owner device. Load and save map each label to a ContactPropertyLabelRecord
 * and back, with the display name in Name and the key in LabelName. Lookups come in three forms:
 * by numeric id and exact type; by a name compared ignoring case, with type and kind flags that
 * only need to overlap; and by a string that is tried as an id first. GetLabels lists the labels
 * that have every flag of a type.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup {
    internal class ContactPropertyLabelList : ReadWriteSyncList<IContactPropertyLabel>, IContactPropertyLabelList {
        private const string LabelListName = "Labels.list";
        private ContactManager owner;

        public ContactPropertyLabelList(ContactManager owner) {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task, object userState) {
            // The loaded labels replace the current ones, so a second load does not duplicate them.
            LabelContent dummy = (LabelContent)owner.Device.FileManager.LoadPList(LabelListName, typeof(LabelContent));
            // When nothing is loaded, the current labels stay as they are and success is still
            // reported.
            if (dummy != null) {
                this.Clear();
                foreach (ContactPropertyLabelRecord r in dummy.Labels) {
                    // The record's Name carries the display name and LabelName carries the key,
                    // matching how OnSave writes them, so both survive a save and load.
                    ContactPropertyLabel label = new ContactPropertyLabel(r.Id, r.LabelName, r.Name, r.LabelType, r.Kind);
                    this.Add(label);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Writes the labels in list order; the result is what SavePList returns.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState) {
            LabelContent content = new LabelContent();
            List<ContactPropertyLabelRecord> list = new List<ContactPropertyLabelRecord>();
            foreach (IContactPropertyLabel l in this) {
                ContactPropertyLabelRecord r = new ContactPropertyLabelRecord();
                r.Id = l.Id;
                r.Name = l.Name;
                r.LabelName = l.LabelName;
                r.LabelType = l.LabelType;
                r.Kind = l.Kind;
                list.Add(r);
            }
            content.Labels = list.ToArray();
            return owner.Device.FileManager.SavePList(LabelListName, content);
        }

        /// <summary>
        /// No duplicate check: an id and type already present gives a second entry, and Find
        /// returns the earlier one.
        /// </summary>
        public IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind) {
            ContactPropertyLabel l = new ContactPropertyLabel(id, labelName, dispName, type, kind);
            this.Add(l);
            return l;
        }
        #region IContactPropertyLabelList Members

        /// <summary>
        /// Exact match on both id and type; the first in list order wins, and null is returned when
        /// none match.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type) {
            foreach (IContactPropertyLabel l in this) {
                if ((l.Id == id) && (l.LabelType == type)) {
                    return l;
                }
            }
            return null;
        }

        public IContactPropertyLabel Find(string idName, PropertyLabelType type) {
            int id;
            // A string that parses as an integer is looked up only as an id and never by name; for
            // example, "2" goes to Find(2, type). Any other string is matched by label name, with
            // PropertyLabelKind.All as the kind.
            if (Int32.TryParse(idName, out id)) {
                return Find(id, type);
            }
            else {
                return Find(idName, type, PropertyLabelKind.All);
            }
        }

        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind) {
            foreach (IContactPropertyLabel l in this) {
                // Type and kind each need to share only one flag with the label. The name is
                // compared with LabelName, not the display name, ignoring case.
                if (((l.LabelType & type) != 0) && ((l.Kind & kind) != 0) && (String.Compare(name, l.LabelName, true) == 0)) {
                    return l;
                }
            }
            return null;
        }

        public IContactPropertyLabel[] GetLabels(PropertyLabelType type) {
            List<IContactPropertyLabel> list = new List<IContactPropertyLabel>();
            string name = String.Empty;
            foreach (IContactPropertyLabel l in this) {
                // Unlike Find, every flag of type must be set on the label.
                if ((l.LabelType & type) == type) {
                    // Only a repeat of the last display name added is skipped, so duplicates are
                    // dropped only when adjacent: matching names A, A, B, A give A, B, A.
                    if (l.Name != name) {
                        name = l.Name;
                        list.Add(l);
                    }
                }
            }
            return list.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// Immutable: every value comes from the constructor.
    /// </summary>
    internal class ContactPropertyLabel : IContactPropertyLabel {
        private int id;
        private string labelName;
        private string dispName;
        private PropertyLabelType labelType;
        private PropertyLabelKind kind;

        public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind) {
            this.id = id;
            this.labelName = labelName;
            this.dispName = dispName;
            this.labelType = labelType;
            this.kind = kind;
        }

        /// <summary>
        /// Returns the display name, the same value as Name.
        /// </summary>
        public override string ToString() {
            return dispName;
        }

        #region PropertyLabel Member

        public int Id {
            get { return id; }
        }

        public string Name {
            get { return dispName; }
        }

        public string LabelName {
            get { return labelName; }
        }

        public PropertyLabelType LabelType {
            get { return labelType; }
        }

        public PropertyLabelKind Kind {
            get { return kind; }
        }

        #endregion
    }
}
