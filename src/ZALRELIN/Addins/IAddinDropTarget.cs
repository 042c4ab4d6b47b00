/*
 * Drop-target callbacks; enter, over and drop take AddinDragEventArgs by ref so the target can
 * write changes back, while leave takes plain EventArgs.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	#endregion

	#region IAddinDropTarget
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("F9AE806F-29D2-4AA2-86AA-39890F9B123E")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinDropTarget
	{
		void OnDragDrop( ref AddinDragEventArgs e);
		void OnDragEnter(ref AddinDragEventArgs e);
		void OnDragLeave(System.EventArgs e);
		void OnDragOver(ref AddinDragEventArgs e);
	}
	#endregion
}
