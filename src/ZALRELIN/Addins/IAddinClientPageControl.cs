/*
 * Page-level interface that exposes whether quitting is allowed and a page title that can be read
 * and written.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("29E9D116-8498-452A-B720-C5333EABA707")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinClientPageControl
	{		
		bool AllowQuit{get;}
		string PageTitle{get;set;}
	}
}
