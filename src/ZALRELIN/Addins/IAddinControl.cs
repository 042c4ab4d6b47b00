/*
 * Core control contract that IAddinForm, IAddinContainerControl and IAddinTopContainer build on,
 * covering text, state, colours, font, bounds, focus, point conversion, message handling and
 * painting. Through IAddinControlEvents every implementation also exposes the change events listed
 * there.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing;
	#endregion	

	#region IAddinControl Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("B889331A-1F96-4C8F-8E31-B542F8B97411")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinControl : IAddinWindow, IWin32Window, IDisposable, IAddinControlEvents
	{
		string Text{get;set;}
		bool Created { get; }
		bool Visible {get;set;}
		bool Enabled {get;set;}
		bool Capture {get;set;}
		bool AllowDrop { get; set; }

		bool IsHandleCreated { get;}
		bool CanFocus { get;}
		bool Focused { get;}

		Color ForeColor {get;set;}
		Color BackColor {get;set;}
		Font Font {get;set;}
		Rectangle Bounds {get;set;}
		Rectangle ClientRectangle {get;}

		void Show();
		void Hide();
		void Invalidate(Rectangle rect);
		void Update();

		bool Focus();

		/// <summary>
		/// newBounds is passed by ref so the implementer can adjust a proposed rectangle before it
		/// is applied.
		/// </summary>
		void ApplyBoundsConstrains( ref Rectangle newBounds );
		void SetBounds( int x, int y, int width, int height, BoundsSpecified specified );
		Point PointToScreen( Point pt );
		Point PointToClient( Point pt );
		/// <summary>
		/// These convert points between screen, parent, client and window coordinates.
		/// </summary>
		Point PointToParent( Point pt );
		Point ParentToClient( Point pt );
		Point ClientToWindow( Point pt );
		Point WindowToClient( Point pt );

		IntPtr Perform(IntPtr hwnd, int msg, IntPtr WParam, IntPtr LParam);
		/// <summary>
		/// The bool is returned, and the message result is written back through the ref LResult.
		/// </summary>
		bool PreProcessMessage(IntPtr hwnd, int msg, IntPtr WParam, IntPtr LParam, ref IntPtr LResult);

		void PaintControl(IntPtr hdc, Rectangle clipRectangle);
		void Select(bool directed, bool forward);
		void Scale(SizeF includedFactor, SizeF excludedFactor);
   }
	#endregion
}
