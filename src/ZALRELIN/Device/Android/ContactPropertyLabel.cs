/*
 * Keeps the table of contact property labels for phones, emails, IM, dates, addresses,
 * organizations and URLs, each with a numeric id, a name that searches match and a display name
 * from ML.GetText. The constructor seeds System labels, and CheckAdd adds User labels for names
 * that no search finds. Labels are found either by id with an exact type, or by case-insensitive
 * name with type and kind used as bit filters. Every scan and every Add holds the list's SyncRoot.
 * ContactPropertyLabel is the read-only entry the list holds.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using DORLAVIO.Localization;

#endregion

namespace ZALRELIN.Device.Android
{
    public class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList
    {

        public ContactPropertyLabelList()
            : base()
        {
            // Ids repeat across label types, so a label is identified by its id and type together:
            // Phone uses 1 to 20, Email 1 to 4, and IM starts at 0.
            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Phone);
            this.Add(2, "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Phone);
            // Cell shares id 2 with Mobile. An id lookup for Phone 2 finds Mobile, which comes
            // first, while a name lookup for "cell" finds this entry. When ML.GetText returns the
            // same text for both, GetLabels lists only Mobile.
            this.Add(2, "Cell", ML.GetText("INF_Mobile", "Cell"), PropertyLabelType.Phone);
            this.Add(3, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Phone);
            this.Add(4, "Work Fax", ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.Phone);
            this.Add(5, "Home Fax", ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.Phone);
            this.Add(6, "Pager", ML.GetText("INF_Pager", "Pager"), PropertyLabelType.Phone);
            this.Add(7, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Phone);
            this.Add(8, "Callback", ML.GetText("INF_CallBack", "Callback"), PropertyLabelType.Phone);
            this.Add(9, "Car", ML.GetText("INF_Car", "Car"), PropertyLabelType.Phone);
            this.Add(10, "Company Main", ML.GetText("INF_CompanyMain", "Company Main"), PropertyLabelType.Phone);
            this.Add(11, "Isdn", ML.GetText("INF_Isdn", "Isdn"), PropertyLabelType.Phone);
            this.Add(12, "Main", ML.GetText("INF_Main", "Main"), PropertyLabelType.Phone);
            this.Add(13, "Other Fax", ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.Phone);
            this.Add(14, "Radio", ML.GetText("INF_Radio", "Radio"), PropertyLabelType.Phone);
            this.Add(15, "Telex", ML.GetText("INF_Telex", "Telex"), PropertyLabelType.Phone);
            this.Add(16, "TTY TDD", ML.GetText("INF_TTYTDD", "TTY TDD"), PropertyLabelType.Phone);
            this.Add(17, "Work Mobile", ML.GetText("INF_WorkMobile", "Work Mobile"), PropertyLabelType.Phone);
            this.Add(18, "Work Pager", ML.GetText("INF_WorkPager", "Work Pager"), PropertyLabelType.Phone);
            this.Add(19, "Assistant", ML.GetText("INF_Assistant", "Assistant"), PropertyLabelType.Phone);
            this.Add(20, "RENVATEC", ML.GetText("INF_RENVATEC", "RENVATEC"), PropertyLabelType.Phone);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Email);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Email);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Email);
            this.Add(4, "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Email);


            this.Add(0, "AIM", ML.GetText("INF_AIM", "AIM"), PropertyLabelType.IM);
            this.Add(1, "MSN", ML.GetText("INF_MSN", "MSN"), PropertyLabelType.IM);
            this.Add(2, "Yahoo", ML.GetText("INF_Yahoo", "Yahoo"), PropertyLabelType.IM);
            this.Add(3, "Skype", ML.GetText("INF_Skype", "Skype"), PropertyLabelType.IM);
            this.Add(4, "QQ", ML.GetText("INF_QQ", "QQ"), PropertyLabelType.IM);
            this.Add(5, "Google Talk", ML.GetText("INF_GoogleTalk", "Google Talk"), PropertyLabelType.IM);
            this.Add(6, "ICQ", ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.IM);
            this.Add(7, "Jabber", ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.IM);
            this.Add(8, "Netmeeting", ML.GetText("INF_Netmeeting", "Netmeeting"), PropertyLabelType.IM);


            // GetLabels returns labels in list order, so the date labels come out as Anniversary,
            // Birthday, Other even though their ids run 1, 3, 2.
            this.Add(1, "Anniversary", ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.DateTime);
            this.Add(3, "Birthday", ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.DateTime);
            this.Add(2, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.DateTime);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Address);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Address);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Address);

            this.Add(1, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Organization);
            this.Add(2, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Organization);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Url);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Url);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Url);
        }

        internal ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            ContactPropertyLabel label = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
            // Every Add and every lookup in this class locks the same SyncRoot, so an add cannot
            // interleave with a scan made here.
            lock (this.SyncLock) base.Add(label);
            return label;
        }

        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            return this.Add(id, labelName, dispName, labelType, kind);
        }

        internal ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType)
        {
            // Labels added without a kind are System labels, as are all the constructor's entries.
            return this.Add(id, labelName, dispName, labelType, PropertyLabelKind.System);
        }

        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // The type must match exactly here, unlike the name search, which only needs
                    // the types to share a flag bit.
                    if (label.Id == id && label.LabelType == type)
                        return label;
                }
            }
            return null;
        }

        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            // A numeric string is looked up by id and exact type, so "2" with Phone finds Mobile.
            // Any other text goes to the name search across all kinds, so "cell" finds Cell.
            if (int.TryParse(idName, out id))
                return this.Find(id, type);
            return this.Find(idName, type, PropertyLabelKind.All);
        }

        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // Type and kind match when they share any flag bit with the arguments. The
                    // name is compared, ignoring case, with LabelName rather than with the display
                    // name, and the first match in list order wins.
                    if ((label.LabelType & type) != 0 && (label.Kind & kind) != 0 && string.Compare(name, label.LabelName, true) == 0)
                        return label;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts a named label to its numeric id in place when it is a known built-in label. An
        /// unknown name becomes a User label with id 0, and the property keeps the text, as it does
        /// for a known User label. Returns null for empty or already numeric names.
        /// </summary>
        public IContactPropertyLabel CheckAdd(INamedProperty nameProperty, PropertyLabelType labelType)
        {
            int id = 0;
            string name = nameProperty.Name;
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out id))
            {
                IContactPropertyLabel label = this.Find(name, labelType, PropertyLabelKind.All);
                if (label != null)
                {
                    // For a System label the text becomes the id: "Work" as a Phone label is
                    // rewritten to "3".
                    if (label.Kind != PropertyLabelKind.User) nameProperty.Name = label.Id.ToString();
                }
                else
                {
                    // id is 0 here because a failed TryParse sets it to 0. Both the label name and
                    // the display name are the raw text, so later case-insensitive searches find
                    // this entry.
                    label = this.Add(id, name, name, labelType, PropertyLabelKind.User);
                }
                return label;
            }
            return null;
        }

        public IContactPropertyLabel CheckAdd(string name, PropertyLabelType labelType)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out id))
            {
                // Unlike the other overload, this one searches only User labels, stores a new
                // label with type Any and leaves the caller's text unchanged.
                IContactPropertyLabel label = this.Find(name, PropertyLabelType.Any, PropertyLabelKind.User);
                if (label == null)
                {
                    label = this.Add(id, name, name, PropertyLabelType.Any, PropertyLabelKind.User);
                }
                return label;
            }
            return null;
        }

        public string GetLabelName(int id, PropertyLabelType type)
        {
            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // Returns the display Name, not LabelName, or an empty string when no label
                    // matches the id and type.
                    if (label.Id == id && label.LabelType == type) return label.Name;
                }
            }
            return string.Empty;
        }

        public string GetLabelName(string idName, PropertyLabelType type)
        {
            int id;
            // Only numeric strings are looked up. A name such as "Work" returns an empty string
            // and is not searched by name.
            if (int.TryParse(idName, out id))
            {
                lock (this.SyncLock)
                {
                    foreach (IContactPropertyLabel label in this)
                    {
                        if (label.Id == id && label.LabelType == type) return label.Name;
                    }
                }
            }
            return string.Empty;
        }

        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            string name = string.Empty;

            lock (this.SyncLock)
            {
                foreach (IContactPropertyLabel label in this)
                {
                    // A label qualifies only if its type holds every bit of the requested type.
                    // Comparing with the display Name of the last kept label drops a label only
                    // when it directly follows one with the same text, so equal names further
                    // apart are both kept.
                    if ((label.LabelType & type) == type && label.Name != name)
                    {
                        name = label.Name;
                        labels.Add(label);
                    }
                }
            }

            return labels.ToArray();
        }

        /// <summary>
        /// This is the underlying List's SyncRoot. Outside code that locks the same object is
        /// serialized with these methods.
        /// </summary>
        public object SyncLock { get { return ((ICollection)this).SyncRoot; } }
    }

    /// <summary>
    /// The values given to the constructor are never changed afterward.
    /// </summary>
    class ContactPropertyLabel : IContactPropertyLabel
    {
        private int id;
        private string labelName;
        private string dispName;
        private PropertyLabelType labelType;
        private PropertyLabelKind kind;

        public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            this.id = id;
            this.labelName = labelName;
            this.dispName = dispName;
            this.labelType = labelType;
            this.kind = kind;
        }

        /// <summary>
        /// Returns the localized display text, the same value as Name.
        /// </summary>
        public override string ToString()
        {
            return this.dispName;
        }

        public int Id { get { return this.id; } }
        /// <summary>
        /// Name is the display text, while LabelName is the text that name searches compare
        /// against.
        /// </summary>
        public string Name { get { return this.dispName; } }
        public string LabelName { get { return this.labelName; } }
        public PropertyLabelType LabelType { get { return this.labelType; } }
        public PropertyLabelKind Kind { get { return this.kind;  } }

    }
}
