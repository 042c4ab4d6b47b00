/*
 * Events a client raises: application exit, a change in whether quitting is allowed, and a page
 * change.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	#endregion

	#region IAddingClientEvents
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("99E056F4-B327-4B77-A80D-F0911A7DBE28")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddingClientEvents
	{
		event EventHandler ApplicationExit;
		event EventHandler AllowQuitChanged;
		event EventHandler PageChanged;

	}
	#endregion
}
