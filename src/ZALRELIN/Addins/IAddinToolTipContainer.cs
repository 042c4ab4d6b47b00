/*
 * Callbacks through which controls tell their tooltip container that the mouse entered or left
 * them, that their tooltip changed, or that it should close; each passes the control itself.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	#endregion

	#region IAddinToolTipContainer
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("25FC6723-4C44-4631-BA02-2575FA9A758B")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinToolTipContainer
	{
		void OnControlCloseToolTip( IAddinControl sender );
		void OnToolTipChanged( IAddinControl sender );
		void OnControlMouseEnter( IAddinControl enterControl );
		void OnControlMouseLeave( IAddinControl leaveControl);
	}
	#endregion
}
