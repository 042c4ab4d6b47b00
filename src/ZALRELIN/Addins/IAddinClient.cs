/*
 * Contract a client implements so the host can start and stop it and reach its user interface.
 * Start receives the IAddinHost together with a client id and an argument string, and the getters
 * return the client's main form, main control and message filter.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	#endregion	

	#region IAddinClient Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("C5A1450F-6988-4C00-B1A7-147CFBC0A305")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinClient : IAddinObject, IAddinLocalization, IAddingClientEvents
	{
		bool Start( IAddinHost host, string clientId, string args );
		bool Exit();
		IAddinMessageFilter GetMessageFilter();
		IAddinForm GetMainForm();
		IAddinContainerControl GetMainControl();
	}
	#endregion
}
