/*
 * Delegate type for IAddinControlEvents.Invalidated, which passes the sender and the invalidated
 * rectangle.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	using System.Drawing;
	#endregion	

	[Obfuscation( ApplyToMembers = true )]
	public delegate void AddinInvalidateEventHandler( object sender, Rectangle invalidRect );
}
