/*
 * Separate dual COM interface a client can also implement to report its AddinRunMode; it does not
 * extend IAddinClient.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IAddinClient2 Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("8D925B34-774C-48C2-95CC-89820EA450AE")]
	[ComVisible(true)]
	[Obfuscation]
	public interface IAddinClient2
	{
		AddinRunMode RunMode { get; }
	}
	#endregion
}
