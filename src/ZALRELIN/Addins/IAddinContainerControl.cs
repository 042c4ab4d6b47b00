/*
 * Contract for an add-in control placed inside an IAddinTopContainer. AssignParent hands the
 * control its container, and the Notify and OnForm methods carry the parent's closing, handle,
 * visibility, enabled, colour, font, cursor, size, location and focus changes to it, so the
 * control can react without subscribing to the parent.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	#endregion

	#region IAddinContainerControl Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("939AA2F8-BCC9-49E2-B88A-06981DA0BB4C")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinContainerControl : IAddinControl, IDisposable
	{
		void AssignParent( IAddinTopContainer container);
		/// <summary>
		/// Setting cancel through the ref parameter lets the control ask for the close to be
		/// stopped.
		/// </summary>
		void OnFormClosing( CloseReason CloseReason, ref bool cancel);
		void OnFormClosed( CloseReason CloseReason );
		void NotifyParentChanged(System.EventArgs e);
		void NotifyParentHandleCreated(System.EventArgs e);
		void NotifyParentHandleDestroyed(System.EventArgs e);
		void NotifyParentVisibleChanged(System.EventArgs e);
		void NotifyParentEnabledChanged(System.EventArgs e);
		void NotifyParentForeColorChanged(System.EventArgs e);
		void NotifyParentBackColorChanged(System.EventArgs e);
		void NotifyParentFontChanged(System.EventArgs e);
		void NotifyParentCursorChanged(System.EventArgs e);
		void NotifyParentClientSizeChanged(System.EventArgs e);
		void NotifyParentLocationChanged(System.EventArgs e);
		void NotifyGotFocus(System.EventArgs e);
		void NotifyLostFocus(System.EventArgs e);
		/// <summary>
		/// isInputKey is passed by ref so the control can mark keyData as a key it handles itself.
		/// </summary>
		void NotifyPreviewKeyDown( Keys keyData, ref bool isInputKey);
	}
	#endregion
}
