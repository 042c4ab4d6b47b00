/*
 * What the host offers a client: its main form, a service container, process id, several paths, a
 * remoting address and Exit. Through the interfaces it extends, it also carries identity strings,
 * the active language and the LanguageChanged event.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.ComponentModel.Design;
	#endregion

	#region IAddinHost Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("3FEBBE55-F032-4CFD-9474-8747BF605E7D")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinHost : IAddinObject, IAddinLocalization, IAddingHostEvents
	{
		IAddinForm MainForm{get;}
		IServiceContainer Provider {get;}
		int PID{get;}

		bool Exit();
		string StartupPath { get; }
		string ExecutablePath {get;}
		string UserAppDataPath {get;}
		string RemotingUrl{get;}
	}
	#endregion
}
