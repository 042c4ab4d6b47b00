// Stand-in for the common part of the DORLAVIO.Ctrls skinned controls: the contracts every
// skinned control and container meets, the hit-test and tool-tip events, and the shared helper the
// controls use. In the stand-in every skinned control is a real Windows Forms control (a Label,
// Button, PictureBox, Panel, ...) that also meets these contracts; GControl is the contract they
// share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

namespace DORLAVIO.Ctrls
{
	/// <summary>
	/// A skinned control that can own windows.
	/// </summary>
	public interface IGControl : IWin32Window
	{
		Rectangle ClientRectangle { get; }
		Rectangle RectangleToScreen(Rectangle r);
		Form FindForm();
	}

	/// <summary>
	/// A skinned control that holds skinned controls.
	/// </summary>
	public interface IGControlContainer : IGControl
	{
		GControlCollection GControls { get; }
	}

	/// <summary>
	/// The controls a skinned container holds (its Windows Forms Controls), taking skinned
	/// controls as they are.
	/// </summary>
	public class GControlCollection : IEnumerable
	{
		private readonly Control owner;

		internal GControlCollection(Control owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return this.owner.Controls.Count; }
		}

		public Control this[int index]
		{
			get { return this.owner.Controls[index]; }
		}

		/// <summary>
		/// Adds as Windows Forms does (the first added is in front), except that a skinned image
		/// filling its container is the skin's background: it goes behind the other controls.
		/// </summary>
		public void Add(Control value)
		{
			this.owner.Controls.Add(value);
			foreach (Control control in this.owner.Controls)
			{
				if (control is GImage && control.Dock == DockStyle.Fill)
				{
					control.SendToBack();
					break;
				}
			}
		}

		public void Add<T>(T value) where T : class, GControl
		{
			this.Add((Control)(object)value);
		}

		public void Remove(Control value)
		{
			this.owner.Controls.Remove(value);
		}

		public void Remove<T>(T value) where T : class, GControl
		{
			this.owner.Controls.Remove((Control)(object)value);
		}

		public void Clear()
		{
			this.owner.Controls.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return this.owner.Controls.GetEnumerator();
		}
	}

	/// <summary>
	/// What every skinned control is (in the stand-in, a Windows Forms control).
	/// </summary>
	public interface GControl : IGControl, IDisposable
	{
		string Name { get; set; }
		string Text { get; set; }
		object Tag { get; set; }
		bool Visible { get; set; }
		bool Enabled { get; set; }
		Font Font { get; set; }
		int Left { get; set; }
		int Top { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		DockStyle Dock { get; set; }
		Control Parent { get; set; }
	}

	public enum GControlHitTestCode
	{
		/// <summary>
		/// The control takes the mouse.
		/// </summary>
		Client,
		/// <summary>
		/// The mouse goes through to the control below.
		/// </summary>
		Transparent
	}

	public enum GWindowHitTestCode
	{
		/// <summary>
		/// No window part: the control's own.
		/// </summary>
		None,
		/// <summary>
		/// The window's caption: dragging moves the window.
		/// </summary>
		Caption
	}

	public class GControlHitTestEventArgs : EventArgs
	{
		private readonly Point position;

		public GControlHitTestEventArgs(Point position)
		{
			this.position = position;
		}

		/// <summary>
		/// The mouse position in the control's coordinates.
		/// </summary>
		public Point Position
		{
			get { return this.position; }
		}

		public GControlHitTestCode HitTestCode { get; set; }

		public GWindowHitTestCode WindowHitTestCode { get; set; }
	}

	public delegate void GControlHitTestEventHandler(object sender, GControlHitTestEventArgs e);

	public class GControlToolTipEventArgs : EventArgs
	{
		public GControlToolTipEventArgs(string text, Point position, Size size)
		{
			this.Text = text;
			this.Position = position;
			this.Size = size;
		}

		public string Text { get; set; }

		/// <summary>
		/// Where the tip shows, in screen coordinates.
		/// </summary>
		public Point Position { get; set; }

		/// <summary>
		/// The size of the tip; a zero height keeps the measured height.
		/// </summary>
		public Size Size { get; set; }
	}

	public delegate void GControlToolTipHandler(object sender, GControlToolTipEventArgs e);

	/// <summary>
	/// The hooks the shared helper calls on a skinned control.
	/// </summary>
	internal interface IGControlHooks
	{
		Control Control { get; }
		void RaiseHitTesting(GControlHitTestEventArgs e);
		void RaiseGetToolTip(GControlToolTipEventArgs e);
	}

	/// <summary>
	/// A skinned control told when the program's language changed.
	/// </summary>
	internal interface IGLanguageTarget
	{
		void NotifyLanguageChanged();
	}

	/// <summary>
	/// What the skinned controls share: tool tips, hit testing (mouse pass-through and dragging
	/// the window by a control), margins of docked controls, safe cross-thread calls and the
	/// language notifications.
	/// </summary>
	internal static class GControlSupport
	{
		private const int WM_NCHITTEST = 0x0084;
		private const int HTTRANSPARENT = -1;
		private const int HTCAPTION = 2;

		private static readonly ToolTip toolTip = CreateToolTip();
		private static readonly Dictionary<Control, Point> dragStarts = new Dictionary<Control, Point>();

		private static ToolTip CreateToolTip()
		{
			ToolTip tip = new ToolTip();
			tip.ShowAlways = true;
			tip.Popup += new PopupEventHandler(OnPopup);
			return tip;
		}

		private static void OnPopup(object sender, PopupEventArgs e)
		{
			IGControlHooks hooks = e.AssociatedControl as IGControlHooks;
			if (hooks == null)
				return;
			Point position = Cursor.Position;
			GControlToolTipEventArgs args = new GControlToolTipEventArgs(toolTip.GetToolTip(e.AssociatedControl), position, e.ToolTipSize);
			hooks.RaiseGetToolTip(args);
			Size size = args.Size;
			if (size.Width <= 0)
				size.Width = e.ToolTipSize.Width;
			if (size.Height <= 0)
				size.Height = e.ToolTipSize.Height;
			e.ToolTipSize = size;
		}

		public static string GetToolTip(Control control)
		{
			return toolTip.GetToolTip(control);
		}

		public static void SetToolTip(Control control, string text)
		{
			toolTip.SetToolTip(control, text);
		}

		/// <summary>
		/// Answers the window's hit test from the control's HitTesting event. True when the
		/// message was answered.
		/// </summary>
		public static bool HitTest(IGControlHooks hooks, ref Message m)
		{
			if (m.Msg != WM_NCHITTEST)
				return false;
			long lParam = m.LParam.ToInt64();
			Point screen = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
			GControlHitTestEventArgs e = new GControlHitTestEventArgs(hooks.Control.PointToClient(screen));
			hooks.RaiseHitTesting(e);
			if (e.HitTestCode == GControlHitTestCode.Transparent || e.WindowHitTestCode == GWindowHitTestCode.Caption)
			{
				m.Result = new IntPtr(HTTRANSPARENT);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Asks the control's HitTesting event about a mouse press. A caption answer starts
		/// dragging the window; a transparent one hands the press to the parent. True when the
		/// control itself should not handle it.
		/// </summary>
		public static bool MouseDown(IGControlHooks hooks, MouseEventArgs e)
		{
			GControlHitTestEventArgs args = new GControlHitTestEventArgs(e.Location);
			hooks.RaiseHitTesting(args);
			Control control = hooks.Control;
			if (args.WindowHitTestCode == GWindowHitTestCode.Caption && e.Button == MouseButtons.Left)
			{
				dragStarts[control] = control.PointToScreen(e.Location);
				return true;
			}
			if (args.HitTestCode == GControlHitTestCode.Transparent)
				return true;
			return false;
		}

		/// <summary>
		/// Moves the window while a drag started on the control. True while dragging.
		/// </summary>
		public static bool MouseMove(IGControlHooks hooks, MouseEventArgs e)
		{
			Control control = hooks.Control;
			Point start;
			if (!dragStarts.TryGetValue(control, out start))
				return false;
			Form form = control.FindForm();
			if (form == null || (e.Button & MouseButtons.Left) == 0)
			{
				dragStarts.Remove(control);
				return false;
			}
			Point now = control.PointToScreen(e.Location);
			form.Location = new Point(form.Left + now.X - start.X, form.Top + now.Y - start.Y);
			dragStarts[control] = now;
			return true;
		}

		/// <summary>
		/// Ends a drag. True when one was going on.
		/// </summary>
		public static bool MouseUp(IGControlHooks hooks)
		{
			return dragStarts.Remove(hooks.Control);
		}

		/// <summary>
		/// Whether a click at the point goes through the control.
		/// </summary>
		public static bool IsTransparent(IGControlHooks hooks, Point position)
		{
			GControlHitTestEventArgs args = new GControlHitTestEventArgs(position);
			hooks.RaiseHitTesting(args);
			return args.HitTestCode == GControlHitTestCode.Transparent || args.WindowHitTestCode == GWindowHitTestCode.Caption;
		}

		/// <summary>
		/// Shrinks docked children that ask for it by their margins (Windows Forms docking
		/// ignores margins).
		/// </summary>
		public static void ApplyDockMargins(Control container)
		{
			foreach (Control child in container.Controls)
			{
				if (child.Dock == DockStyle.None || !GetDockWithMargin(child))
					continue;
				Padding margin = child.Margin;
				Rectangle bounds = child.Bounds;
				Rectangle inner = new Rectangle(bounds.X + margin.Left, bounds.Y + margin.Top,
					Math.Max(0, bounds.Width - margin.Horizontal), Math.Max(0, bounds.Height - margin.Vertical));
				if (inner != bounds)
					child.Bounds = inner;
			}
		}

		private static readonly Dictionary<Control, bool> dockWithMargin = new Dictionary<Control, bool>();

		public static bool GetDockWithMargin(Control control)
		{
			bool value;
			return dockWithMargin.TryGetValue(control, out value) && value;
		}

		public static void SetDockWithMargin(Control control, bool value)
		{
			if (value)
			{
				if (!dockWithMargin.ContainsKey(control))
					control.Disposed += new EventHandler(OnDockWithMarginDisposed);
				dockWithMargin[control] = true;
			}
			else if (dockWithMargin.Remove(control))
			{
				control.Disposed -= new EventHandler(OnDockWithMarginDisposed);
			}
			if (control.Parent != null)
				control.Parent.PerformLayout();
		}

		private static void OnDockWithMarginDisposed(object sender, EventArgs e)
		{
			dockWithMargin.Remove((Control)sender);
		}

		/// <summary>
		/// Queues the method on the control's user-interface thread. A control without a window
		/// yet uses the nearest parent with one, or runs the method at once when there is none.
		/// Nothing runs for a disposed control. A queued method's exception goes to the program's
		/// Application.ThreadException handling, as an exception of the message loop does.
		/// </summary>
		public static IAsyncResult SafeBeginInvoke(Control control, Delegate method, object[] args)
		{
			if (control.IsDisposed || control.Disposing)
				return null;
			Control target = FindWindowed(control);
			if (target == null)
			{
				method.DynamicInvoke(args);
				return null;
			}
			try
			{
				return target.BeginInvoke(new MethodInvoker(delegate
				{
					try
					{
						if (!control.IsDisposed)
							method.DynamicInvoke(args);
					}
					catch (Exception e)
					{
						Application.OnThreadException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
					}
				}));
			}
			catch (InvalidOperationException)
			{
				// The window went away between the check and the call.
				return null;
			}
		}

		/// <summary>
		/// Runs the method on the control's user-interface thread and waits for it.
		/// </summary>
		public static object SafeInvoke(Control control, Delegate method, object[] args)
		{
			if (control.IsDisposed || control.Disposing)
				return null;
			Control target = FindWindowed(control);
			if (target == null || !target.InvokeRequired)
				return method.DynamicInvoke(args);
			try
			{
				return target.Invoke(method, args);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		private static Control FindWindowed(Control control)
		{
			for (Control c = control; c != null; c = c.Parent)
			{
				if (c.IsHandleCreated && !c.IsDisposed)
					return c;
			}
			return null;
		}

		/// <summary>
		/// Tells the control and everything in it that the language changed.
		/// </summary>
		public static void NotifyLanguageChanged(Control control)
		{
			IGLanguageTarget target = control as IGLanguageTarget;
			if (target != null)
				target.NotifyLanguageChanged();
			foreach (Control child in control.Controls)
				NotifyLanguageChanged(child);
		}

		private static readonly ConditionalWeakTable<Control, string> builtInTexts = new ConditionalWeakTable<Control, string>();

		/// <summary>
		/// Keeps the texts the controls in the container have before the program changes them
		/// (their texts in the built-in language).
		/// </summary>
		public static void RememberTexts(Control container)
		{
			foreach (Control child in container.Controls)
			{
				string text;
				if (!builtInTexts.TryGetValue(child, out text))
					builtInTexts.Add(child, child.Text);
				RememberTexts(child);
			}
		}

		/// <summary>
		/// Puts back a control's text in the built-in language; false when it is not known.
		/// </summary>
		public static bool RestoreText(Control control)
		{
			string text;
			if (!builtInTexts.TryGetValue(control, out text))
				return false;
			control.Text = text;
			return true;
		}
	}
}
