/*
 * Bit flags for the last parameter of IAddinTopContainer.ScrollWindow; each value is a distinct
 * bit, so several can be combined with bitwise OR.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	#endregion	

	#region AddinScrollWindowFlags
	[Obfuscation( ApplyToMembers = true )]
	public enum AddinScrollWindowFlags : int
	{
		None			= 0x0000,
		ScrollChildren	= 0x0001,
		Invalidate		= 0x0002,
		Erase			= 0x0004,
		SmoothScroll	= 0x0010
	}
	#endregion
}
