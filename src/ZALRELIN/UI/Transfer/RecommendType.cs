/*
 * Which platform, if any, a recommendation targets, with None as the zero default.
 */
namespace ZALRELIN.UI.Transfer
{
	public enum RecommendType
	{
		None,
		Android,
		iOS,
		MGEF
	}
}
