// Stand-in for the update framework (Product.Sparkle.SUUpdater): an update check that asks no
// server and so finds no update.
using System;
using MonoMac.Foundation;

namespace Product.Sparkle
{
	public class SUUpdater : NSObject
	{
		public SUUpdater()
		{
		}

		public DateTime? LastUpdateCheckDate { get; private set; }

		public void CheckForUpdates(NSObject sender)
		{
			LastUpdateCheckDate = DateTime.Now;
			Console.WriteLine("Update check: no update source is available; the program is up to date.");
		}
	}
}
