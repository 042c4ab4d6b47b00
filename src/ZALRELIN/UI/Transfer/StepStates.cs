/*
 * Coarser states of a transfer step, running from loading through committing to success.
 */
namespace ZALRELIN.UI.Transfer
{
	public enum StepStates
	{
		Normal,
		Loading,
		Loaded,
		Start,
		Commiting,
		Success
	}
}
