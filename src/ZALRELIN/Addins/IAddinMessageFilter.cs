/*
 * Filter a client hands over through IAddinClient.GetMessageFilter; it receives a window handle,
 * message id, both parameters and a result handle, and returns a bool.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IAddinMessageFilter Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("F3182E75-2099-49A0-BBE8-F6E5D15D816E")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinMessageFilter
	{
		bool PreFilterMessage( IntPtr hWnd, int msg, IntPtr WParam, IntPtr LParam, IntPtr result);
	}
	#endregion
}
