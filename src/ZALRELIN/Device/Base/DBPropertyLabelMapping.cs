using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The labels of contact values as the address book database stores them. The phone's own
	/// labels are wrapped as "_$!&lt;Mobile&gt;!$_"; a label the user typed is stored as typed.
	/// </summary>
	public static class DBPropertyLabelMapping
	{
		private const string SystemLabelStart = "_$!<";
		private const string SystemLabelEnd = ">!$_";

		/// <summary>
		/// The name of a label: "_$!&lt;HomeFAX&gt;!$_" gives "HomeFAX", "Gym" gives "Gym". Null or
		/// empty stays as it is.
		/// </summary>
		public static string GetLabelName(string label)
		{
			if (string.IsNullOrEmpty(label))
			{
				return label;
			}
			if (label.Length > SystemLabelStart.Length + SystemLabelEnd.Length
				&& label.StartsWith(SystemLabelStart, StringComparison.Ordinal)
				&& label.EndsWith(SystemLabelEnd, StringComparison.Ordinal))
			{
				return label.Substring(SystemLabelStart.Length, label.Length - SystemLabelStart.Length - SystemLabelEnd.Length);
			}
			return label;
		}
	}
}
