/*
 * Three choices, numbered from zero, read through IAddinProductionCustomize.CBSJumpType.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	#endregion

	#region CBSJumpType
	public enum CBSJumpType : int
	{
		Disable = 0,
		Jump,
		Hide
	}
	#endregion
}
