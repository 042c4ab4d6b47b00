/*
 * Tooltip side of a control: whether it has a tip, notices when the tip is shown or closed, and a
 * query for the tip's content.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using System.Reflection;
	#endregion

	#region IAddinToolTipControl
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("91C8A71C-CD98-476B-A419-FBBFF94F233E")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinToolTipControl 
	{
		bool HasToolTip { get;}
		void InvokeToolTipShown(EventArgs e);
		void InvokeToolTipClosed(EventArgs e);
		/// <summary>
		/// Given the cursor position, it writes tipText and can adjust the tip bounds and cursor
		/// rectangle passed by ref, returning a bool.
		/// </summary>
		bool GetToolTip(Point cursorPos, ref Rectangle tipBounds, ref Rectangle cursorRect, out string tipText);
	}
	#endregion
}
