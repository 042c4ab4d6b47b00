/*
 * Lets a client report its log files for a given folder, returned as a single string.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("A3ECA2E5-5365-48C1-BEF2-4E5580740F4C")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinClientLog
	{
		string GetLogFiles(string folder);
	}
}
