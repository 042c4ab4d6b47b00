/*
 * Event side of the host; the ComEventInterface attribute pairs LanguageChanged with the
 * IAddingHostEventHandlers sink and AddingHostEventEventProvider, which forwards sink calls to the
 * event.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComEventInterface(typeof(IAddingHostEventHandlers), typeof(AddingHostEventEventProvider))]
	[Guid("0F8637EC-67B2-4530-AD2C-7798DDE6DF13")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddingHostEvents
	{
		[Obfuscation]
		event EventHandler LanguageChanged;
	}
}
