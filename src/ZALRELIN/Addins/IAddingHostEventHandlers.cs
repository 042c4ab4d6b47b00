/*
 * Sink interface for host events; AddingHostEventEventProvider advises itself against it, and
 * OnLanguageChanged has the fixed dispatch id 1.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("84085C02-FC40-4663-A762-F718D3AB3FEB")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddingHostEventHandlers
	{
		[Obfuscation]
		[DispId(1)]
		void OnLanguageChanged(object sender, System.EventArgs e);
	}
}
