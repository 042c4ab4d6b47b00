using System;
using System.Text;

namespace ZALRELIN.Device
{
    public static class IContactHelper
    {
        /// <summary>
        /// The name parts of a contact in the order prefix, given, middle, family, suffix, joined
        /// by single spaces (empty parts left out), for comparing two contacts' names.
        /// </summary>
        public static string GetFullNameForCompare(IContact contact)
        {
            if (contact == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (string part in new string[] { contact.Prefix, contact.GivenName, contact.MiddleName, contact.FamilyName, contact.Suffix })
            {
                if (!string.IsNullOrEmpty(part))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(' ');
                    }
                    sb.Append(part.Trim());
                }
            }
            return sb.ToString();
        }
    }
}
