/*
 * Top-level surface for embedded add-in controls. It joins control behaviour with device-context,
 * caret and IME services, component membership and ISynchronizeInvoke for calls from other
 * threads. It adds auto-scale settings, focus and keyboard cue flags, access to the underlying
 * Control and Form, modal cancellation and window scrolling.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	#endregion

	#region IAddinTopContainer Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("DC6331C4-F42A-4F79-B682-FECF3BFFBD2C")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinTopContainer : 
		IComponent,
		IAddinControl,			// inherit from IAddinWindow
		IAddinDeviceContext,
		IAddinCaretHostControl,
		IAddinImeContext,
		ISynchronizeInvoke
	{
		SizeF CurrentAutoScaleDimensions { get; }
		SizeF AutoScaleDimensions {get;set;}	
		AutoScaleMode AutoScaleMode{get;set;}
		bool IsTransparencyForm { get;}
		bool ShowFocusCues { get;}
		bool ShowKeyboardCues { get;}


		Control FindControl();
		Form FindForm();
		void SendCancelModal();
		/// <summary>
		/// flags takes AddinScrollWindowFlags values, which can be combined.
		/// </summary>
		void ScrollWindow(
			Point offset, 
			Rectangle scrollRect, 
			Rectangle clipRect, 
			Rectangle updateRect, 
			IntPtr hrgnUpdate, 
			AddinScrollWindowFlags flags );

	}
	#endregion
}
