using System;

namespace ZALRELIN.UI.Main
{
	/// <summary>
	/// A page the main window opens for one of its entries (phone to phone, backup, restore). The
	/// main window makes a new one on every switch and disposes the one it leaves.
	/// </summary>
	internal interface IEntryPage
	{
		/// <summary>
		/// Sets the page up for the entry; backHandler runs when the user goes back home.
		/// </summary>
		void SetEntry(MainEntryType entryType, BackupFileType fileType, EventHandler backHandler);
	}
}
