/*
 * Shows windows as sheets on DocWindow through one shared instance. ShowModalWindow lets one
 * caller at a time show a window and does the work on the main thread. ShowWindowSheetForrespond
 * begins the sheet and runs a modal loop on DocWindow until SheetWindowDidEnd stores the return
 * code and stops that loop. The caller therefore gets the sheet's result synchronously.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MobileTrans
{
	public class TransferUIUtil : NSObject
	{
		private static volatile TransferUIUtil _instance = null; 
		private static readonly object lockHelper = new object(); 
		
		private TransferUIUtil()
		{
		}
		
		/// <summary>
		/// Double-checked locking: the volatile field lets the unlocked check see a finished
		/// instance, and the lock makes sure only one instance is created.
		/// </summary>
		public static TransferUIUtil SharedInstance () 
		{ 
			if (_instance == null) { 
				lock (lockHelper) { 
					if (_instance == null) 
						_instance = new TransferUIUtil();
				} 
			} 
			return _instance; 
		}
		
		private int sheetRetCode;
		
		public NSWindow DocWindow{ get; set; }
		
		public int ShowModalWindow(NSWindow window)
		{
			int ret = 0;
			
			lock (this) 
			{
				InvokeOnMainThread (delegate {
					NSWindow modalWin = NSApplication.SharedApplication.ModalWindow;
					// When a modal window already has a sheet attached, nothing is shown and 0 is
					// returned.
					if(modalWin == null || modalWin.AttachedSheet == null)
					{
						ret = ShowWindowSheetForrespond(window);
					}
				});
			}
			
			return ret;
		}
		
		[Export("ShowWindowSelector:")]
		public void ShowWindowSelector (NSObject obj)
		{
			if(DocWindow == null)
			{
				return;	
			} 
			NSWindow renameWin = obj as NSWindow;
			NSApplication.SharedApplication.BeginSheet(renameWin, DocWindow);
		}
		
		/// <summary>
		/// Runs the window app-modally and returns the code given to StopModalWithCode. Unlike
		/// ShowWindowSelector, it blocks.
		/// </summary>
		public int ShowModalWindowSelector (NSObject obj)
		{
				NSWindow renameWin = obj as NSWindow;
				return NSApplication.SharedApplication.RunModalForWindow (renameWin);
		}
		
		[Export("ShowWindowSheetForrespond:")]
		public int ShowWindowSheetForrespond (NSObject obj)
		{
			if(DocWindow == null)
			{
				return 0;	
			} 
			// Cleared before each sheet so the result comes only from this sheet's callback.
			sheetRetCode = 0;
			NSWindow renameWin = obj as NSWindow;
			
			NSApplication.SharedApplication.BeginSheet(renameWin, DocWindow, this, new Selector ("sheetDidEnd:returnCode:contextInfo:"), IntPtr.Zero);
			
			// Run the doc window as modal until the rename sheet returns.
			NSApplication.SharedApplication.RunModalForWindow (DocWindow);
			
			// Execution pauses above, until the rename sheet is dismissed.
			return sheetRetCode;
		}
		
		[Export("sheetDidEnd:returnCode:contextInfo:")]
		public void SheetWindowDidEnd (NSWindow sheet, int retCode, nint contextInfo)
		{
		    sheetRetCode = retCode;
		
		    // Close the sheet, and close the modal dialog.
		    sheet.OrderOut (this);
		    NSApplication.SharedApplication.StopModalWithCode (retCode);
		}
	}
}
