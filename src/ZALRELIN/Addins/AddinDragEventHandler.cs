/*
 * Declares the delegate type for add-in drag events, whose event data is an AddinDragEventArgs.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	#endregion

	#region AddinDragEventHandler
	[Obfuscation( ApplyToMembers = true )]
	public delegate void AddinDragEventHandler( object sender, AddinDragEventArgs e );
	#endregion

}
