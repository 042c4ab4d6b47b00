/*
 * Pairs GetDC with ReleaseDC for device-context handles passed as IntPtr; IAddinTopContainer
 * includes it.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Reflection;
	#endregion

	#region IAddinDeviceContext
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("36A0629C-5C75-4E3D-9821-4B0BB2ABC9E0")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinDeviceContext
	{
		IntPtr GetDC();
		void ReleaseDC( IntPtr dc );
	}
	#endregion
}
