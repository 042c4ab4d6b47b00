using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.DriverInstall
{
	/// <summary>
	/// The COM class of the driver installer service behind IMGDriverInstService; created through
	/// the interface's CoClass.
	/// </summary>
	[ComImport]
	[Guid("0BB1A6F0-4D27-4C5B-9F0E-6C2E7E3C1D58")]
	[ClassInterface(ClassInterfaceType.None)]
	public class MGDriverInstService
	{
	}
}
