namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IAddinWindow Interface
	/// <summary>
	/// The window every add-in control is; its members come through IWin32Window and IAddinControl.
	/// </summary>
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinWindow
	{
	}
	#endregion
}
