/*
 * Shared by host and client so each exposes an active language as a string that can be read and
 * written.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("0017EFB9-8BC8-4AD1-8A07-2A138844D86E")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinLocalization
	{
		string ActiveLanguage{get;set;}
	}
}
