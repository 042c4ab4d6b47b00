// Stand-in for MonoMac.AppKit.NSMenu and NSMenuItem: menus of items that keep their title,
// target, action and submenu; performing an item sends its action as a click would.
using System;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
	public class NSMenu : NSObject
	{
		private readonly List<NSMenuItem> items = new List<NSMenuItem>();

		public NSMenu(string aTitle)
		{
			Title = aTitle;
		}

		public string Title { get; set; }

		public int Count
		{
			get { return items.Count; }
		}

		public NSMenuItem ItemAt(int index)
		{
			return items[index];
		}

		public NSMenuItem[] ItemArray()
		{
			return items.ToArray();
		}

		public void AddItem(NSMenuItem newItem)
		{
			if (newItem == null)
				throw new ArgumentNullException("newItem");
			items.Add(newItem);
		}

		/// <summary>
		/// Sends the item's action to its target (or the first responder that takes it).
		/// </summary>
		public void PerformActionForItem(int index)
		{
			NSMenuItem item = items[index];
			NSApplication app = NSApplication.SharedApplication;
			if (app != null && item.Action != null)
				app.SendAction(item.Action, item.Target, item);
		}
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem(string title, Selector selectorAction, string charCode)
		{
			Title = title;
			Action = selectorAction;
			KeyEquivalent = charCode;
		}

		public string Title { get; set; }

		public Selector Action { get; set; }

		public NSObject Target { get; set; }

		public string KeyEquivalent { get; set; }

		public NSMenu Submenu { get; set; }

		public bool HasSubmenu
		{
			get { return Submenu != null; }
		}
	}
}
