/*
 * Input method editor control for a host window: initialising the context, setting the mode and
 * open status, reading the mode, and exposing the raw context handle as HIMC.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	#endregion

	#region IAddinImeContext
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("F68A8319-C580-47B7-8F14-9632C1016971")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinImeContext 
	{
		void	InitImeContext();
		void	SetImeStatus(ImeMode imeMode);
		void	SetOpenStatus(bool open);
		ImeMode GetImeMode();
		IntPtr	HIMC{get;}
	}
	#endregion
}
