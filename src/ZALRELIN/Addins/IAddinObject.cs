/*
 * Identity shared by host and client: read-only id, name, description, version and main module
 * path, all strings.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IAddinObject Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("C4B8B3BF-5304-4A39-AE39-22EE3B3E6B4E")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinObject
	{
		string Id {get;}
		string Name {get;}
		string Description {get;}
		string Version {get;}
		string MainModulePath { get; }
	}
	#endregion
}
