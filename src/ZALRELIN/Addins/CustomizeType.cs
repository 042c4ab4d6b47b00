/*
 * Customization kinds reported by IAddinProductionCustomize.CustomizeType; None is zero, the
 * default value.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	#endregion

	#region CustomizeType
	public enum CustomizeType : int
	{
		None = 0,
		Normal,
		DR
	}
	#endregion
}
