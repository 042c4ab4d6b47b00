// Stand-in for MonoMac.Foundation.NSNotification and NSNotificationCenter: named notifications
// that the center hands to the observers of that name, on the posting thread.
using System;
using System.Collections.Generic;

namespace MonoMac.Foundation
{
	public class NSNotification : NSObject
	{
		private NSNotification(string name, NSObject obj)
		{
			Name = name;
			Object = obj;
		}

		public string Name { get; private set; }

		public NSObject Object { get; private set; }

		public static NSNotification FromName(string name, NSObject obj)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			return new NSNotification(name, obj);
		}
	}

	public class NSNotificationCenter : NSObject
	{
		private sealed class Observer : NSObject
		{
			public string Name;
			public Action<NSNotification> Notify;
		}

		private static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter();
		private readonly List<Observer> observers = new List<Observer>();

		private NSNotificationCenter()
		{
		}

		public static NSNotificationCenter DefaultCenter
		{
			get { return defaultCenter; }
		}

		/// <summary>
		/// Calls notify for every notification of that name.
		/// </summary>
		public NSObject AddObserver(string aName, Action<NSNotification> notify)
		{
			if (notify == null)
				throw new ArgumentNullException("notify");
			Observer observer = new Observer { Name = aName, Notify = notify };
			lock (observers)
			{
				observers.Add(observer);
			}
			return observer;
		}

		public void PostNotificationName(string aName, NSObject anObject)
		{
			NSNotification notification = NSNotification.FromName(aName, anObject);
			Observer[] current;
			lock (observers)
			{
				current = observers.ToArray();
			}
			foreach (Observer observer in current)
			{
				if (observer.Name == null || observer.Name == aName)
					observer.Notify(notification);
			}
		}
	}
}
