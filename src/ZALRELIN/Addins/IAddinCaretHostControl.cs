/*
 * COM-visible dual interface for creating a caret from a bitmap handle and size, showing or hiding
 * it, and setting or reading its position; IAddinTopContainer includes it.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Drawing;
	#endregion

	#region IAddinCaretHostControl
	[ComVisible(true)]
	[Guid("5BD00C99-DEC7-4E45-BF16-3ABFA5CEFEF4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Obfuscation]
	public interface IAddinCaretHostControl
	{
		bool CreateCaret(IntPtr hbmp, Size caretSize);
		bool ShowCaret(bool fShow);
		bool SetCaretPos(Point pt);
		Point GetCaretPos();
	}
	#endregion

}
