/*
 * Events a control raises when its visibility, enabled state, colours, font, bounds, client size,
 * focus or handle change; Invalidated uses AddinInvalidateEventHandler to carry the affected
 * rectangle instead of EventArgs.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("128D8D4F-25E8-4F1F-81D8-73FB080557E3")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinControlEvents
	{
		event EventHandler VisibleChanged;
		event EventHandler EnabledChanged;
		event EventHandler ForeColorChanged;
		event EventHandler BackColorChanged;
		event EventHandler FontChanged;
		event EventHandler BoundsChanged;
		event EventHandler ClientSizeChanged;
		event EventHandler GotFocus;
		event EventHandler LostFocus;
		event EventHandler HandleCreated;
		event EventHandler HandleDestroyed;
		event AddinInvalidateEventHandler Invalidated;
	}
}
