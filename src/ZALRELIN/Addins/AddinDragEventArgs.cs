namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region AddinDragEventArgs
	/// <summary>
	/// The drag-and-drop data handed by reference to an add-in drop target; no caller reads a member of it.
	/// </summary>
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = true)]
	public struct AddinDragEventArgs
	{
	}
	#endregion
}
