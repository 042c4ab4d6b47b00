// Stand-in for MonoMac.AppKit.NSApplication and NSApplicationDelegate. Main creates the app
// delegate (the [Register]ed NSApplicationDelegate of the program, as the main nib would), gives
// it the standard application menu, calls its launch methods and then serves the main thread's
// run loop until Terminate or Stop. Sheets attach to windows and end through their did-end
// selector or action; modal sessions run a nested loop until StopModal. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching(NSNotification notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		public virtual void FinishedLaunching(NSObject notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		public virtual void WillTerminate(NSNotification notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		/// <summary>
		/// Whether the delegate's class implements the method (the protocol's methods are
		/// optional), as respondsToSelector: tells Cocoa.
		/// </summary>
		internal bool Implements(string methodName)
		{
			foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (method.Name == methodName && method.DeclaringType != typeof(NSApplicationDelegate))
					return true;
			}
			return false;
		}
	}

	public class NSApplication : NSObject
	{
		private sealed class ModalSession
		{
			public NSWindow Window;
			public bool Stopped;
			public int Code;
		}

		private sealed class SheetEnd
		{
			public NSObject Delegate;
			public Selector DidEnd;
			public IntPtr ContextInfo;
			public NSAction Action;
		}

		public const int NSRunStoppedResponse = -1000;
		public const int NSRunAbortedResponse = -1001;

		private static NSApplication sharedApplication;
		private readonly List<ModalSession> modalSessions = new List<ModalSession>();
		private readonly Dictionary<NSWindow, SheetEnd> sheetEnds = new Dictionary<NSWindow, SheetEnd>();
		private readonly List<NSWindow> windows = new List<NSWindow>();
		private volatile bool stopped;
		private volatile bool terminated;

		private NSApplication()
		{
		}

		public static NSApplication SharedApplication
		{
			get { return sharedApplication; }
		}

		public NSApplicationDelegate Delegate { get; set; }

		public NSMenu MainMenu { get; set; }

		/// <summary>
		/// The window of the innermost modal session, or null.
		/// </summary>
		public NSWindow ModalWindow
		{
			get
			{
				lock (modalSessions)
				{
					return modalSessions.Count == 0 ? null : modalSessions[modalSessions.Count - 1].Window;
				}
			}
		}

		/// <summary>
		/// The windows on screen.
		/// </summary>
		public NSWindow[] Windows
		{
			get
			{
				lock (windows)
				{
					return windows.ToArray();
				}
			}
		}

		/// <summary>
		/// Creates the shared application; the calling thread becomes the main thread.
		/// </summary>
		public static void Init()
		{
			if (sharedApplication != null)
				throw new InvalidOperationException("Init has already been called");
			RunLoopQueue.Main.Thread = System.Threading.Thread.CurrentThread;
			sharedApplication = new NSApplication();
		}

		/// <summary>
		/// Runs the application: launch methods of the delegate, then the main run loop until
		/// Terminate or Stop. Without a delegate set, the [Register]ed delegate class of the
		/// program (or of the assembly that calls Main, when the program is hosted) is made, as
		/// the main nib would.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void Main(string[] args)
		{
			Assembly caller = Assembly.GetCallingAssembly();
			if (sharedApplication == null)
				Init();
			NSApplication app = sharedApplication;
			if (app.Delegate == null)
				app.Delegate = CreateNibDelegate(Assembly.GetEntryAssembly()) ?? CreateNibDelegate(caller);
			if (app.MainMenu == null)
				app.MainMenu = app.CreateMainMenu();

			NSApplicationDelegate appDelegate = app.Delegate;
			NSNotification willFinish = NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app);
			NSNotificationCenter.DefaultCenter.PostNotificationName(willFinish.Name, app);
			if (appDelegate != null && appDelegate.Implements("WillFinishLaunching"))
				appDelegate.WillFinishLaunching(willFinish);
			NSNotification didFinish = NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app);
			NSNotificationCenter.DefaultCenter.PostNotificationName(didFinish.Name, app);
			if (appDelegate != null && appDelegate.Implements("FinishedLaunching"))
				appDelegate.FinishedLaunching(didFinish);

			RunLoopQueue.Main.Run(() => app.stopped || app.terminated);
		}

		/// <summary>
		/// Ends the application: the delegate's WillTerminate runs, then every run loop of the
		/// main thread ends and Main returns.
		/// </summary>
		[Export("terminate:")]
		public void Terminate(NSObject sender)
		{
			if (terminated)
				return;
			NSNotification notification = NSNotification.FromName("NSApplicationWillTerminateNotification", this);
			NSNotificationCenter.DefaultCenter.PostNotificationName(notification.Name, this);
			NSApplicationDelegate appDelegate = Delegate;
			if (appDelegate != null && appDelegate.Implements("WillTerminate"))
				appDelegate.WillTerminate(notification);
			terminated = true;
			RunLoopQueue.Main.Wake();
		}

		/// <summary>
		/// Stops the innermost modal session, or else the main run loop.
		/// </summary>
		[Export("stop:")]
		public void Stop(NSObject sender)
		{
			lock (modalSessions)
			{
				if (modalSessions.Count > 0)
				{
					StopModalWithCode(NSRunStoppedResponse);
					return;
				}
			}
			stopped = true;
			RunLoopQueue.Main.Wake();
		}

		/// <summary>
		/// Runs a modal session for the window on the main thread until StopModal; returns the
		/// code it was stopped with (NSRunAbortedResponse when the application terminates).
		/// </summary>
		public int RunModalForWindow(NSWindow theWindow)
		{
			if (theWindow == null)
				throw new ArgumentNullException("theWindow");
			if (!RunLoopQueue.Main.IsServingThread)
			{
				int result = 0;
				RunLoopQueue.Main.Send(() => result = RunModalForWindow(theWindow));
				return result;
			}
			ModalSession session = new ModalSession { Window = theWindow };
			lock (modalSessions)
			{
				modalSessions.Add(session);
			}
			theWindow.MakeKeyAndOrderFront(this);
			try
			{
				RunLoopQueue.Main.Run(() => session.Stopped || terminated);
			}
			finally
			{
				lock (modalSessions)
				{
					modalSessions.Remove(session);
				}
			}
			return session.Stopped ? session.Code : NSRunAbortedResponse;
		}

		public void StopModal()
		{
			StopModalWithCode(NSRunStoppedResponse);
		}

		/// <summary>
		/// Stops the innermost modal session; its RunModalForWindow returns the code.
		/// </summary>
		public void StopModalWithCode(int returnCode)
		{
			lock (modalSessions)
			{
				for (int i = modalSessions.Count - 1; i >= 0; i--)
				{
					if (!modalSessions[i].Stopped)
					{
						modalSessions[i].Stopped = true;
						modalSessions[i].Code = returnCode;
						break;
					}
				}
			}
			RunLoopQueue.Main.Wake();
		}

		public void BeginSheet(NSWindow sheet, NSWindow docWindow)
		{
			BeginSheet(sheet, docWindow, new SheetEnd());
		}

		/// <summary>
		/// Attaches the sheet; when it ends, didEndSelector is sent to modalDelegate with the
		/// sheet, the return code and contextInfo.
		/// </summary>
		public void BeginSheet(NSWindow sheet, NSWindow docWindow, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
		{
			BeginSheet(sheet, docWindow, new SheetEnd { Delegate = modalDelegate, DidEnd = didEndSelector, ContextInfo = contextInfo });
		}

		/// <summary>
		/// Attaches the sheet; onEnded runs when it ends.
		/// </summary>
		public void BeginSheet(NSWindow sheet, NSWindow docWindow, NSAction onEnded)
		{
			BeginSheet(sheet, docWindow, new SheetEnd { Action = onEnded });
		}

		private void BeginSheet(NSWindow sheet, NSWindow docWindow, SheetEnd end)
		{
			if (sheet == null)
				throw new ArgumentNullException("sheet");
			if (docWindow == null)
				throw new ArgumentNullException("docWindow");
			lock (sheetEnds)
			{
				sheetEnds[sheet] = end;
			}
			docWindow.AttachedSheet = sheet;
			sheet.SheetParent = docWindow;
			sheet.MakeKeyAndOrderFront(this);
		}

		public void EndSheet(NSWindow sheet)
		{
			EndSheet(sheet, NSRunStoppedResponse);
		}

		/// <summary>
		/// Detaches the sheet and calls what BeginSheet named; the sheet stays on screen until
		/// ordered out. A window that is not a sheet is left alone.
		/// </summary>
		public void EndSheet(NSWindow sheet, int returnCode)
		{
			if (sheet == null)
				throw new ArgumentNullException("sheet");
			SheetEnd end;
			lock (sheetEnds)
			{
				if (!sheetEnds.TryGetValue(sheet, out end))
					return;
				sheetEnds.Remove(sheet);
			}
			NSWindow parent = sheet.SheetParent;
			if (parent != null && parent.AttachedSheet == sheet)
				parent.AttachedSheet = null;
			sheet.SheetParent = null;
			if (end.Action != null)
				end.Action();
			else if (end.Delegate != null && end.DidEnd != null)
				Messaging.Send(end.Delegate, end.DidEnd, sheet, returnCode, end.ContextInfo);
		}

		internal void WindowOrderedFront(NSWindow window)
		{
			lock (windows)
			{
				if (!windows.Contains(window))
					windows.Add(window);
			}
		}

		/// <summary>
		/// When the last window is gone and the delegate asks for it, the application ends (on
		/// the main thread, after the close has finished).
		/// </summary>
		internal void WindowOrderedOut(NSWindow window, bool closed)
		{
			bool last;
			lock (windows)
			{
				last = windows.Remove(window) && windows.Count == 0;
			}
			if (closed && last)
			{
				RunLoopQueue.Main.Post(() =>
				{
					NSApplicationDelegate appDelegate = Delegate;
					if (Windows.Length == 0 && appDelegate != null && appDelegate.Implements("ApplicationShouldTerminateAfterLastWindowClosed")
					    && appDelegate.ApplicationShouldTerminateAfterLastWindowClosed(this))
						Terminate(this);
				});
			}
		}

		/// <summary>
		/// The delegate object the main nib creates: the program's registered NSApplicationDelegate.
		/// </summary>
		private static NSApplicationDelegate CreateNibDelegate(Assembly program)
		{
			if (program == null)
				return null;
			foreach (Type type in program.GetTypes())
			{
				if (!type.IsAbstract && typeof(NSApplicationDelegate).IsAssignableFrom(type)
				    && type.GetCustomAttributes(typeof(RegisterAttribute), false).Length > 0)
					return (NSApplicationDelegate)Activator.CreateInstance(type);
			}
			return null;
		}

		/// <summary>
		/// The main nib's menu: the application menu with an item for each action the delegate
		/// exports (targeted at it), then Hide (to the first responder) and Quit (to the
		/// application).
		/// </summary>
		private NSMenu CreateMainMenu()
		{
			string appName = AppDomain.CurrentDomain.FriendlyName;
			int dot = appName.LastIndexOf('.');
			if (dot > 0)
				appName = appName.Substring(0, dot);
			NSMenu appMenu = new NSMenu(appName);
			if (Delegate != null)
			{
				for (Type t = Delegate.GetType(); t != null && t != typeof(NSApplicationDelegate); t = t.BaseType)
				{
					foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						foreach (ActionAttribute action in method.GetCustomAttributes(typeof(ActionAttribute), false))
						{
							NSMenuItem actionItem = new NSMenuItem(action.Selector.TrimEnd(':'), new Selector(action.Selector), string.Empty);
							actionItem.Target = Delegate;
							appMenu.AddItem(actionItem);
						}
					}
				}
			}
			appMenu.AddItem(new NSMenuItem("Hide " + appName, new Selector("hide:"), "h"));
			NSMenuItem quit = new NSMenuItem("Quit " + appName, new Selector("terminate:"), "q");
			quit.Target = this;
			appMenu.AddItem(quit);

			NSMenu mainMenu = new NSMenu("MainMenu");
			NSMenuItem appItem = new NSMenuItem(appName, null, string.Empty);
			appItem.Submenu = appMenu;
			mainMenu.AddItem(appItem);
			return mainMenu;
		}

		/// <summary>
		/// Sends an action the way a menu item or control does: to the target, or with no target
		/// to the application delegate or else the application, whichever exports it.
		/// </summary>
		internal bool SendAction(Selector action, NSObject target, NSObject sender)
		{
			if (action == null)
				return false;
			if (target != null)
				return Messaging.Send(target, action, sender);
			foreach (NSObject responder in new NSObject[] { Delegate, this })
			{
				if (Messaging.Send(responder, action, sender))
					return true;
			}
			return false;
		}
	}
}
