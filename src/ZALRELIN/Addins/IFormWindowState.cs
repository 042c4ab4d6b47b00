/*
 * COM-visible window state used by IAddinForm.WindowState, with explicit values 0, 1 and 2.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IFormWindowState
	[ComVisible(true)]
	[Obfuscation]
	public enum IFormWindowState
	{
		Normal = 0,
		Minimized = 1,
		Maximized = 2
	}
	#endregion
}
