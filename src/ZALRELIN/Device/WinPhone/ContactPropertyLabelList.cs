/*
 * Holds the fixed table of contact property labels, one set per property type: phone number,
 * email, instant message, text, address, organization and website. The constructor fills it with
 * System labels whose display text comes from ML.GetText, and loading adds nothing. Labels are
 * found by id and type, by stored name, or listed per type for display; every lookup scans in
 * insertion order, so where two labels share an id or name the one added first wins.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device.Backup;
using ZALRELIN.Common;
using ZALRELIN.Device.WinPhone.Serialization;
using Newtonsoft.Json;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.WinPhone
{
    class ContactPropertyLabelList : ReadSyncList<IContactPropertyLabel>, IContactPropertyLabelList
    {
        const string LabelListName = "Labels.list";
        ContactManager owner;
        public ContactPropertyLabelList(ContactManager owner)
        {
            this.owner = owner;

            // Ids are unique only within a type: Home is id 1 for both phone numbers and email.
            // Among phone numbers Mobile and Cell share id 2, so Find(2, PhoneNumber) returns
            // Mobile, while a name lookup for cell returns the Cell entry.
            Add(1, "Home",  ML.GetText("INF_Home", "Home"), PropertyLabelType.PhoneNumber);
            Add(2, "Mobile",  ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.PhoneNumber);
            Add(2, "Cell",     ML.GetText("INF_Mobile", "Cell"), PropertyLabelType.PhoneNumber);
            Add(3, "Work",    ML.GetText("INF_Work", "Work"), PropertyLabelType.PhoneNumber);
            Add(4, "Work Fax",     ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.PhoneNumber);
            Add(5, "Home Fax",     ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.PhoneNumber);
            Add(6, "Pager",     ML.GetText("INF_Pager","Pager"), PropertyLabelType.PhoneNumber);
            Add(7, "Other",     ML.GetText("INF_Other", "Other"), PropertyLabelType.PhoneNumber);
            Add(8, "Callback",     ML.GetText("INF_CallBack" , "Callback"), PropertyLabelType.PhoneNumber);
            Add(9, "Car",     ML.GetText("INF_Car", "Car"), PropertyLabelType.PhoneNumber);
            Add(10, "Company Main",     ML.GetText("INF_CompanyMain", "Company Main"), PropertyLabelType.PhoneNumber);
            Add(11, "Isdn",     ML.GetText("INF_Isdn", "Isdn"), PropertyLabelType.PhoneNumber);
            Add(12, "Main",     ML.GetText("INF_Main", "Main"), PropertyLabelType.PhoneNumber);
            Add(13, "Other Fax",     ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.PhoneNumber);
            Add(14, "Radio",     ML.GetText("INF_Radio", "Radio"), PropertyLabelType.PhoneNumber);
            Add(15, "Telex",     ML.GetText("INF_Telex", "Telex"), PropertyLabelType.PhoneNumber);
            Add(16, "TTY TDD",     ML.GetText("INF_TTYTDD", "TTY TDD"), PropertyLabelType.PhoneNumber);
            Add(17, "Work Mobile",     ML.GetText("INF_WorkMobile", "Work Mobile"), PropertyLabelType.PhoneNumber);
            Add(18, "Work Pager",     ML.GetText("INF_WorkPager", "Work Pager"), PropertyLabelType.PhoneNumber);
            Add(19, "Assistant",     ML.GetText("INF_Assistant", "Assistant"), PropertyLabelType.PhoneNumber);
            Add(20, "RENVATEC",     ML.GetText("INF_RENVATEC", "RENVATEC"), PropertyLabelType.PhoneNumber);
            // These stored names reuse existing display texts: business shows the Work text and
            // personal the Mobile text, each under its own id.
            Add(21, "business",     ML.GetText("INF_Work", "Work"), PropertyLabelType.PhoneNumber);
            Add(22, "personal",     ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.PhoneNumber);

            Add(1, "Home",     ML.GetText("INF_Home", "Home"), PropertyLabelType.ContactEmail);
            Add(2, "Work",     ML.GetText("INF_Work", "Work"), PropertyLabelType.ContactEmail);
            Add(3, "Other",   ML.GetText("INF_Other", "Other") , PropertyLabelType.ContactEmail);
            Add(4, "Mobile",    ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.ContactEmail);
            // preferred, account and business are further stored names for email, shown with the
            // Other or Work text.
            Add(5, "preferred",     ML.GetText("INF_Other", "Other"), PropertyLabelType.ContactEmail);
            Add(6, "account",     ML.GetText("INF_Other", "Other") , PropertyLabelType.ContactEmail);
            Add(7, "business",     ML.GetText("INF_Work", "Work"), PropertyLabelType.ContactEmail);

            // Instant message ids start at 0, unlike the other types.
            Add(0, "AIM",     ML.GetText("INF_AIM", "AIM"), PropertyLabelType.InstantMessage);
            Add(1, "MSN",     ML.GetText("INF_MSN", "MSN"), PropertyLabelType.InstantMessage);
            Add(2, "Yahoo",     ML.GetText("INF_Yahoo", "Yahoo"), PropertyLabelType.InstantMessage);
            Add(3, "Skype",     ML.GetText("INF_Skype", "Skype"), PropertyLabelType.InstantMessage);
            Add(4, "QQ",     ML.GetText("INF_QQ", "QQ"), PropertyLabelType.InstantMessage);
            Add(5, "Google Talk",     ML.GetText("INF_GoogleTalk", "Google Talk"), PropertyLabelType.InstantMessage);
            Add(6, "ICQ",     ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.InstantMessage);
            Add(7, "Jabber",     ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.InstantMessage);
            Add(8, "Netmeeting",     ML.GetText("INF_Netmeeting", "Netmeeting"), PropertyLabelType.InstantMessage);

            // Added out of id order; lookups and GetLabels follow insertion order, so Birthday is
            // listed before Other.
            Add(1, "Anniversary",     ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.Text);
            Add(3, "Birthday",     ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.Text);
            Add(2, "Other",     ML.GetText("INF_Other", "Other"), PropertyLabelType.Text);

            Add(1, "Home",     ML.GetText("INF_Home", "Home"), PropertyLabelType.Address);
            Add(2, "Work",    ML.GetText("INF_Work", "Work"), PropertyLabelType.Address);
            Add(3, "Other",     ML.GetText("INF_Other", "Other"), PropertyLabelType.Address);

            Add(1, "Work",     ML.GetText("INF_Work", "Work"), PropertyLabelType.Organization);
            Add(2, "Other",     ML.GetText("INF_Other", "Other"), PropertyLabelType.Organization);

            Add(1, "Home",     ML.GetText("INF_Home", "Home"), PropertyLabelType.Website);
            Add(2, "Work",     ML.GetText("INF_Work", "Work"), PropertyLabelType.Website);
            Add(3, "Other",     ML.GetText("INF_Other", "Other"), PropertyLabelType.Website);
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// Appends a new label through the base list with no check for an existing id or name, so
        /// duplicates stay and the earlier one is found first.
        /// </summary>
        public IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind)
        {
            ContactPropertyLabel label = new ContactPropertyLabel(id, labelName, dispName, type, kind);
            base.Add(label);
            return label;
        }
        /// <summary>
        /// Shorthand used by the constructor that gives the label the System kind.
        /// </summary>
        internal IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType)
        {
            return Add(id, labelName, dispName, labelType, PropertyLabelKind.System);
        }

        /// <summary>
        /// Needs an exact type match and returns the first label with that id.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel l in this)
            {
                if (l.Id == id && l.LabelType == type) 
                    return l;
            }
            return null;
        }

        /// <summary>
        /// A numeric string is taken as an id, so "2" with PhoneNumber gives Mobile; any other text
        /// is matched against stored names across Local and System kinds.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            if (int.TryParse(idName, out id))
            {
                return Find(id, type);
            }
            return Find(idName, type, PropertyLabelKind.Local | PropertyLabelKind.System);
        }

        /// <summary>
        /// A label matches when the bitwise AND of its type with type is not Unknown, likewise for
        /// its kind with kind, and its stored name equals name ignoring case; for example
        /// Find("HOME", ContactEmail, System) returns the email Home label.
        /// </summary>
        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            foreach (IContactPropertyLabel l in this)
            {
                if ((l.LabelType & type) != PropertyLabelType.Unknown && (l.Kind & kind) != PropertyLabelKind.Unknown && string.Compare(name, l.LabelName, true) == 0)
                    return l;
            }
            return null;
        }

        /// <summary>
        /// Lists labels whose type includes every flag of type, skipping a label whose display name
        /// equals that of the last one kept; only the last kept name is compared, so equal names
        /// further apart both appear.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            string lastLabelName = string.Empty;
            foreach (IContactPropertyLabel l in this)
            {
                if ((l.LabelType & type) == type && l.Name != lastLabelName)
                {
                    lastLabelName = l.Name;
                    labels.Add(l);
                }
            }
            return labels.ToArray();
        }
    }
}
