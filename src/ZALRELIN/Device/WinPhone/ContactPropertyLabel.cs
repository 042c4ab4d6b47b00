/*
 * An immutable contact property label: a numeric id, a stored label name, a display name, the
 * property type it applies to and its kind. Name and ToString both return the display name, while
 * LabelName returns the stored name.
 */
using DORLAVIO.Localization;

namespace ZALRELIN.Device.WinPhone
{
    class ContactPropertyLabel : IContactPropertyLabel
    {
        int id;
        string labelName;
        string dispName;
        PropertyLabelType labelType;
        PropertyLabelKind kind;
        public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
        {
            this.id = id;
            this.labelName = labelName;
            this.dispName = dispName;
            this.labelType = labelType;
            this.kind = kind;
        }

        public override string ToString()
        {
            return dispName;
        }

        public int Id { get { return id; } }
        public string Name { get { return dispName; } }
        public string LabelName { get { return labelName; } }
        public PropertyLabelType LabelType { get { return labelType; } }
        public PropertyLabelKind Kind { get { return kind; } }
    }
}
