/*
 * Top-level form contract built on IAddinControl that adds window state, closing, activation and
 * modal display over an owner window.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	#endregion

	#region IAddinForm Interface
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("CDFE7519-35A2-4101-BF07-765BAE3B49F6")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinForm : IAddinControl
	{
		/// <summary>
		/// Uses the COM-visible IFormWindowState enum, not the Windows Forms one.
		/// </summary>
		IFormWindowState	WindowState { get; set; }

		void Close();
		void Activate();
		DialogResult ShowDialog(IWin32Window owner);
	}
	#endregion
}
