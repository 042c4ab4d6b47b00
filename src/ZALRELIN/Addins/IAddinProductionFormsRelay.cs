/*
 * Shows one of the forms named by AddinProductionFormsType as a modal dialog over an owner window,
 * passing a function id and string arguments, and returns the DialogResult.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	#endregion

	#region IAddinProductionFormsRelay Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("7903345B-5124-409F-AE37-4265ACA8044D")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinProductionFormsRelay
	{
		DialogResult ShowDialog(IWin32Window owner, AddinProductionFormsType formType, string funId, string[] args);
	}
	#endregion
}
